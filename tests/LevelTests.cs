/*
 * Tests the level-ground helper: the height it levels to, the refusal of strokes that change the
 * ground too much, the on-screen label and the SmartLevel switch. Level starts a world with a cfg,
 * equips the hoe and selects level. Aim moves the ghost for one frame without placing and returns
 * what a Repaint then draws. The test ground rises 0.2 m per metre of x, so it stands at 0.8 at x
 * = 4 and at 2.0 at x = 10.
 */
using DigForHoe;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class LevelTests : HostTest
{
    World Level(string cfg = "")
    {
        Start(cfg);
        World.EquipHoe();
        World.Select(World.LevelName);
        return World;
    }

    /// <summary>Aims at (x, z) for one frame and returns the label drawn then.</summary>
    string Aim(float x, float z, params string[] held)
    {
        World.Frame(x, z, false, held);
        return Output(World.Repaint);
    }

    [Fact]
    public void The_height_comes_from_level_ground_beside_the_stroke_else_the_last_stroke_else_the_feet()
    {
        Level();
        // Standing at the origin, a stroke at x = 4 takes the 0.8 there down to the feet at 0:
        // -0.8.
        Assert.Contains("[screen] Level -0.8 m  ·  height of your feet", Aim(4f, 0f));
        Assert.Equal(0f, World.Ghost.y, 3);
        World.Frame(4f, 0f, attack: true);
        Assert.Equal(0f, World.Height(4f, 0f), 3);

        Stand(World.Player, 1f, 0f);   // feet at 0.2
        // At x = 7 the flattened stroke at x = 4 is the level ground beside it, so 1.4 goes to 0,
        // not to the feet at 0.2.
        Assert.Contains("Level -1.4 m  ·  height of the level ground beside it", Aim(7f, 0f));
        Assert.Contains("Level -0.8 m  ·  height of your last stroke", Aim(4f, 8f));
        Assert.Equal(0f, World.Ghost.y, 3);
        foreach (string key in new[] { "AltPlace", "JoyAltPlace" })
        {
            // Either alt-place key forces the feet: 0.8 - 0.2 = -0.6, and the ghost rises to 0.2.
            Assert.Contains("Level -0.6 m  ·  height of your feet", Aim(4f, 8f, key));
            Assert.Equal(0.2f, World.Ghost.y, 3);
        }
    }

    [Fact]
    public void The_last_stroke_counts_for_90_s_and_within_12_m()
    {
        Level();
        World.Frame(4f, 0f, attack: true);
        Stand(World.Player, 1f, 0f);
        // The stroke at (4, 0) is 11.9 m away, inside the 12 m; 12.1 m is outside.
        Assert.Contains("your last stroke", Aim(4f, 11.9f));
        Assert.Contains("your feet", Aim(4f, 12.1f));
        Time.time += 86f;   // the frames add 1 s each: 89 s after the stroke
        Assert.Contains("your last stroke", Aim(4f, 8f));
        // One frame later the stroke is 90 s old and no longer counts.
        Assert.Contains("your feet", Aim(4f, 8f));
    }

    [Fact]
    public void A_stroke_that_would_change_the_ground_more_than_MaxChange_is_refused()
    {
        Level();
        // With the feet at 0, the worst change under the stroke is 2.4 m, more than the default
        // limit, so the ghost turns invalid.
        Assert.Contains("[screen] Too far to dig here (2.4 m)", Aim(10f, 0f));
        Assert.False(World.Player.PlacementGhostValid);
        string placing = Output(() => World.Frame(10f, 0f, attack: true));
        Assert.Contains("[message Center] Too far to dig here (2.4 m): level closer to this height first", placing);
        // Refused: the ground at x = 11 keeps its 2.2.
        Assert.Equal(2.2f, World.Height(11f, 0f), 3);

        Stand(World.Player, 12f, 0f);   // feet at 2.4, the ground there at 0 to 0.4
        Assert.Contains("Too far to raise here (2.4 m)", Aim(0f, 0f));
    }

    [Fact]
    public void MaxChange_from_the_cfg_sets_the_limit()
    {
        Level("[1 - Level ground]\nMaxChange = 3\n");
        World.Frame(10f, 0f, attack: true);
        // A limit of 3 lets the 2.4 m stroke through, and x = 11 comes down to the feet at 0.
        Assert.Equal(0f, World.Height(11f, 0f), 3);
    }

    [Fact]
    public void Other_pieces_invalid_placements_and_other_players_are_left_alone()
    {
        Level();
        Assert.Equal("", Aim(40f, 0f));   // off the terrain: the game has it invalid already

        World.Select(World.RaiseName);
        Assert.Equal("", Aim(10f, 0f));
        // Raise gets no label, and its ghost stays on the ground at 2.0.
        Assert.Equal(2f, World.Ghost.y, 3);

        World.Select(World.LevelName);
        new GameObject("Other player").AddComponent<Player>();   // wakes as the local player
        Assert.Equal("", Aim(10f, 0f));
        Assert.Equal(2f, World.Ghost.y, 3);
    }

    [Fact]
    public void The_label_is_drawn_on_Repaint_while_placing_with_the_HUD_shown_sized_to_the_screen()
    {
        Level();
        World.Frame(4f, 0f);
        try
        {
            Screen.height = 1440;
            Assert.Contains("[screen] Level", Output(World.Repaint));
            // The font scales with the screen: 24 at 1440 rows.
            Assert.Equal(24, Traverse.Create(typeof(Level)).Field<GUIStyle>("_label").Value.fontSize);

            Event.current = new Event { type = EventType.Layout };
            Assert.Equal("", Output(() => World.Loader.SendMessage("OnGUI")));
            Hud.s_userHidden = true;
            Assert.Equal("", Output(World.Repaint));
            Hud.s_userHidden = false;
            World.Player.SetBuildPieces(null);
            Assert.Equal("", Output(World.Repaint));
        }
        finally
        {
            // Screen height and the HUD flag are static, so they go back for later tests.
            Screen.height = 1080;
            Hud.s_userHidden = false;
        }
    }

    [Fact]
    public void With_SmartLevel_off_the_game_levels_alone_and_with_it_on_the_middle_ends_flat()
    {
        // Off, the feet at 0 play no part: the stroke levels to the ground at its centre, 2.0.
        Level("[1 - Level ground]\nSmartLevel = false\n");
        Assert.Equal("", Aim(10f, 0f));
        Assert.Equal(2f, World.Ghost.y, 3);
        World.Frame(10f, 0f, attack: true);
        Assert.Equal(2f, World.Height(11f, 0f), 3);   // a step of 2.4 m under it was not refused
        float plain = World.Height(11f, 1f);

        Level();
        Stand(World.Player, 10f, -5f);   // on, the feet level with the centre give the same height
        World.Frame(10f, 0f, attack: true);
        float flat = World.Height(11f, 1f);
        // With SmartLevel on, the rise above 2 at (11, 1) is under nine tenths of the rise with it
        // off.
        Assert.True(flat - 2f < (plain - 2f) * 0.9f, $"on {flat}, off {plain}");
    }
}
