/*
 * Checks the Dig piece the plug-in gives the hoe. It is built once from the pickaxe dig's terrain
 * operation and sits after raise ground in the piece list and build menu. It is skipped with a
 * warning when either source is missing, and when placed it lowers the ground as a pickaxe hit
 * does. Each test calls Start for a fresh world, then drives ObjectDB wake-up, equipping,
 * selection and frames through World.
 */
using System.Collections.Generic;
using System.Linq;
using DigForHoe;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class DigTests : HostTest
{
    /// <summary>
    /// Object names in list order, so a piece list compares as one string array.
    /// </summary>
    static string[] Names(IEnumerable<GameObject> pieces) => pieces.Select(p => p.name).ToArray();

    [Fact]
    public void The_hoe_gets_one_free_Dig_after_raise_ground_made_from_the_pickaxe_dig()
    {
        Start();
        World.WakeObjectDB(World.Hoe, World.Pickaxe);
        // Runs the setup a second time over the same DB; the list below still holds a single Dig,
        // so a repeat must not add another.
        World.Db.CopyOtherDB(World.Db);

        Assert.Equal(new[] { "level_v2", "raise_v2", DigPiece.PieceName, "path_v2" }, Names(World.HoePieces.m_pieces));
        GameObject dig = World.HoePieces.m_pieces[2];
        Assert.True(dig.activeSelf);
        // Active itself under an inactive ancestor, so the prefab never runs in the scene.
        Assert.False(dig.activeInHierarchy);
        Assert.Null(dig.GetComponent<ZNetView>());
        Piece piece = dig.GetComponent<Piece>();
        Assert.Equal("Dig", piece.m_name);
        // No resources and no station: the piece costs nothing to place.
        Assert.Empty(piece.m_resources);
        Assert.Null(piece.m_craftingStation);
        Assert.Equal("antler pickaxe", piece.m_icon.name);
        TerrainOp.Settings s = dig.GetComponent<TerrainOp>().m_settings;
        Assert.True(s.m_raise);
        // These values give the heights in the placement test: 0.5 m down within 1.5 m of the
        // point.
        Assert.Equal(-0.5f, s.m_raiseDelta);
        Assert.Equal(1.5f, s.m_raiseRadius);
    }

    [Fact]
    public void Setup_warns_and_adds_nothing_without_a_raise_piece_or_a_dig_TerrainOp()
    {
        // The piece is built once per process: forget it, as a fresh game would not have it yet.
        Traverse.Create(typeof(DigPiece)).Field("_piece").SetValue(null);
        string log = Output(() => Start(withRaise: false));
        Assert.Contains("[Warning:DigForHoe] Hoe 'raise ground' piece not found", log);
        Assert.Equal(new[] { "level_v2", "path_v2" }, Names(World.HoePieces.m_pieces));

        Object.DestroyImmediate(World.PickaxeDig.GetComponent<TerrainOp>());
        log = Output(() => World.WakeObjectDB(World.Hoe, World.Pickaxe));
        Assert.Contains("[Warning:DigForHoe] Pickaxe dig has no TerrainOp: pickaxe_dig", log);
    }

    [Fact]
    public void Dig_joins_the_build_menu_after_raise_v2_and_every_list_when_its_category_is_All()
    {
        Start();
        World.EquipHoe();
        Assert.Equal(new[] { World.LevelName, World.RaiseName, "Dig", World.PathName }, World.Menu.Select(p => p.m_name));
        Assert.True(World.Select("Dig"));
        Assert.Equal(DigPiece.PieceName, World.HoePieces.GetSelectedPrefab().name);

        Piece dig = World.Menu[2];
        // Dig is one object shared by every test in the process, so the finally block puts Misc
        // back.
        try
        {
            dig.m_category = Piece.PieceCategory.All;
            World.EquipHoe();
            foreach (Piece.PieceCategory c in new[] { Piece.PieceCategory.Misc, Piece.PieceCategory.Crafting, Piece.PieceCategory.Furniture })
                Assert.Contains(dig, World.HoePieces.GetPiecesInCategory(c));
            // Category All keeps its place: still third, right after raise.
            Assert.Equal(2, World.Menu.IndexOf(dig));
        }
        finally
        {
            dig.m_category = Piece.PieceCategory.Misc;
        }
    }

    [Fact]
    public void Placing_Dig_lowers_the_ground_like_a_pickaxe_hit_and_other_pieces_keep_their_own_operation()
    {
        Start();
        World.EquipHoe();
        World.Select("Dig");
        World.Frame(-10f, -10f, attack: true);
        Assert.Equal(-0.5f, World.Height(-10f, -10f), 3);
        Assert.Equal(-0.5f, World.Height(-11f, -10f), 3);   // within the dig's 1.5 m
        Assert.Equal(0f, World.Height(-12f, -10f), 3);

        World.Select(World.RaiseName);
        World.Frame(-20f, -10f, attack: true);
        // Raise keeps its own operation: 0.5 m up, not Dig's 0.5 m down.
        Assert.Equal(0.5f, World.Height(-20f, -10f), 3);

        // A hash that the scene does not know changes nothing.
        ZNetScene.instance.m_prefabs.Remove(World.PickaxeDig);
        World.Select("Dig");
        string log = Output(() => World.Frame(-10f, -10f, attack: true));
        // Still the -0.5 from the first dig, not -1.0.
        Assert.Equal(-0.5f, World.Height(-10f, -10f), 3);
        Assert.Contains("no terrain operation for prefab hash", log);
    }
}
