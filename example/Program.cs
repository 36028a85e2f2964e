// A short session in the stand-in game: the plug-in loads, the hoe gets Dig, Dig lowers the ground,
// and level ground keeps one height. Settings come from BepInEx/config/dalvolin.DigForHoe.cfg in the
// directory this runs in.
using System;
using System.Linq;

var loader = World.LoadPlugin();
// Flat at 0 west of x = 0, rising 0.2 m per metre to the east.
World world = new World(loader, (x, z) => Math.Max(0f, 0.2f * x));
world.Player.transform.position = new UnityEngine.Vector3(0f, 0f, 0f);
world.EquipHoe();
Console.WriteLine("Hoe menu: " + string.Join(", ", world.Menu.Select(p => p.m_name)));
