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
        string[] patched = Harmony.GetAllPatchedMethods()
            .Where(m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.GUID))
            .Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n).ToArray();
        Assert.Equal(new[] { "ObjectDB.Awake", "ObjectDB.CopyOtherDB", "PieceTable.UpdateAvailable", "Player.TryPlacePiece",
            "Player.UpdatePlacementGhost", "Settings.Serialize", "TerrainComp.InternalDoOperation" }, patched);
    }
}
