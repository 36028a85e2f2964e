/*
 * Checks that loading reads the cfg, keeps its values in range and patches exactly the expected
 * game methods. It also checks that the detailed setup, dig and level lines appear only when
 * DetailedLog is on.
 */
using System.Linq;
using DigForHoe;
using HarmonyLib;
using Xunit;

public class PluginTests : HostTest
{
    [Fact]
    public void Loading_binds_the_settings_from_the_cfg_and_applies_every_patch()
    {
        string log = Output(() => Start("[1 - Level ground]\nSmartLevel = false\nMaxChange = 20\n"));

        Assert.Contains("[Info   :DigForHoe] DigForHoe 1.1.0 loaded", log);
        Assert.False(Plugin.SmartLevel.Value);
        Assert.Equal(8f, Plugin.MaxChange.Value);   // kept within 0.5 to 8
        Assert.False(Plugin.DetailedLog.Value);
        // Every method patched under the plug-in's id, as Type.Method and sorted, so the order the
        // patches were applied in does not matter.
        string[] patched = Harmony.GetAllPatchedMethods()
            .Where(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.GUID))
            .Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n).ToArray();
        Assert.Equal(new[] { "ObjectDB.Awake", "ObjectDB.CopyOtherDB", "PieceTable.UpdateAvailable", "Player.TryPlacePiece",
            "Player.UpdatePlacementGhost", "Settings.Serialize", "TerrainComp.InternalDoOperation" }, patched);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DetailedLog_writes_the_setup_dig_and_level_lines_only_when_on(bool on)
    {
        string log = Output(() =>
        {
            // The bool prints as True or False, which the cfg reads.
            Start("[9 - Debug]\nDetailedLog = " + on + "\n");
            World.EquipHoe();
            World.Select("Dig");
            World.Frame(-10f, -10f, attack: true);
            World.Select(World.LevelName);
            World.Frame(4f, 0f, attack: true);
        });

        Assert.Equal(on, log.Contains("[setup] added Dig to the hoe"));
        Assert.Equal(on, log.Contains("[dig] at (-10.00, 0.00, -10.00)"));
        // Standing at the origin, the level stroke at x = 4 takes the feet as its height: 0.8 down
        // to 0.
        Assert.Equal(on, log.Contains("[level] stroke at 0.00 (from your feet), change -0.80 m, worst -1.20 m"));
    }
}
