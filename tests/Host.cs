using System.IO;
using DigForHoe;
using HarmonyLib;
using UnityEngine;
using Xunit;

// The plug-in, the game stand-in and Harmony are process-wide, as in the game: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the plug-in as the loader does, with a given cfg file, and builds a world for it.</summary>
public abstract class HostTest : System.IDisposable
{
    static readonly string Dir = Path.Combine(Path.GetTempPath(), "DigForHoe.Tests");

    protected World World;

    protected World Start(string cfg = "", System.Func<float, float, float> ground = null, bool withRaise = true)
    {
        Directory.CreateDirectory(Path.Combine(Dir, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(Dir, "BepInEx", "config", Plugin.GUID + ".cfg"), cfg);
        Directory.SetCurrentDirectory(Dir);
        // A new load patches anew; the last one's patches go first, so none runs twice.
        new Harmony(Plugin.GUID).UnpatchAll(Plugin.GUID);
        World?.Destroy();
        World = new World(World.LoadPlugin(), ground ?? World.Slope, withRaise);
        return World;
    }

    /// <summary>What the action writes to the console: the log, the messages and the screen.</summary>
    protected static string Output(System.Action action)
    {
        TextWriter old = System.Console.Out;
        StringWriter output = new StringWriter();
        System.Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            System.Console.SetOut(old);
        }
        return output.ToString();
    }

    protected static void Stand(Player player, float x, float z) => player.transform.position = new Vector3(x, 0f, z);

    public void Dispose() => World?.Destroy();
}
