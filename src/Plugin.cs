/*
 * Plugin entry point: on load it keeps the BepInEx logger, binds the settings that the levelling
 * code reads through static fields, and then applies every Harmony patch in the assembly, so the
 * settings exist before any patch can run. Its OnGUI forwards each GUI event to the levelling
 * label.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace DigForHoe;

[BepInPlugin(GUID, NAME, VERSION)]
public class Plugin : BaseUnityPlugin
{
    public const string GUID = "dalvolin.DigForHoe";
    public const string NAME = "DigForHoe";
    public const string VERSION = "1.1.0";

    internal static ManualLogSource Log;
    internal static ConfigEntry<bool> DetailedLog;

    internal static ConfigEntry<bool> SmartLevel;
    internal static ConfigEntry<float> MaxChange;

    private void Awake()
    {
        Log = Logger;

        SmartLevel = Config.Bind("1 - Level ground", "SmartLevel", true,
            "The hoe's level ground keeps one height: that of the level ground right beside the stroke, else of your last stroke nearby, else of your feet. " +
            "Holding the alternative place key (Shift) always uses your feet, to start a new flat. Off = the game's own levelling.");
        // BepInEx keeps the value within 0.5 to 8 m; Ghost compares the worst step under a stroke
        // against it.
        MaxChange = Config.Bind("1 - Level ground", "MaxChange", 2f,
            new ConfigDescription("A stroke that would raise or dig the ground more than this many metres anywhere under it is refused.",
                new AcceptableValueRange<float>(0.5f, 8f)));
        DetailedLog = Config.Bind("9 - Debug", "DetailedLog", false,
            "Writes details to the BepInEx log.");

        new Harmony(GUID).PatchAll(typeof(Plugin).Assembly);
        Log.LogInfo(NAME + " " + VERSION + " loaded");
    }

    private void OnGUI()
    {
        Level.OnGUI();
    }

    /// <summary>
    /// Writes only when DetailedLog is on; callers build their strings before this check, so the
    /// formatting cost is paid either way.
    /// </summary>
    internal static void Debug(string msg)
    {
        if (DetailedLog.Value)
            Log.LogInfo(msg);
    }
}
