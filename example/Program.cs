// A short session in the stand-in game: the plug-in loads, the hoe gets Dig, Dig lowers the ground,
// and level ground keeps one height. Settings come from BepInEx/config/dalvolin.DigForHoe.cfg in the
// directory this runs in.
using System;
using System.Linq;

var loader = World.LoadPlugin();
// The player stands at (0, 0) on World.Slope.
World world = new World(loader, World.Slope);
world.EquipHoe();
Console.WriteLine("Hoe menu: " + string.Join(", ", world.Menu.Select(p => p.m_name)));

Console.WriteLine("-- Dig at (-10, -10)");
Console.WriteLine("selected Dig: " + world.Select("Dig"));
float before = World.Height(-10f, -10f);
world.Frame(-10f, -10f, attack: true);
Console.WriteLine($"ground before {before:0.00}, after {World.Height(-10f, -10f):0.00}");

world.Select(World.LevelName);
Stroke(world, 1, 4f, "from the feet");
Stroke(world, 2, 7f, "beside the first");
Stroke(world, 3, 10f, "over a step of more than 2 m");

static void Stroke(World world, int n, float x, string what)
{
    Console.WriteLine($"-- Level stroke {n} at ({x}, 0), {what}");
    world.Frame(x, 0f);
    Console.WriteLine($"ghost height {world.Ghost.y:0.00}, ghost valid: {world.Player.PlacementGhostValid}");
    world.Repaint();
    world.Frame(x, 0f, attack: true);
    Console.WriteLine("ground along z = 0: " + string.Join("  ", Enumerable.Range((int)x - 3, 7).Select(i => $"x={i}: {World.Height(i, 0f):0.00}")));
}
