/*
 * Makes the hoe's level-ground stroke keep one chosen height. While aiming, the ghost postfix
 * picks a target height and samples the ground under the stroke for its largest step. It then
 * moves the ghost to the target, or marks the placement invalid when that step passes the
 * configured limit. Its results sit in static fields that the place prefix, the place postfix and
 * the on-screen label read later, so each ghost update must run before placing. A separate postfix
 * on the terrain operation levels the middle of every levelling stroke a second time.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace DigForHoe;

// The hoe's level ground keeps one height. The height comes from the levelled ground
// right beside the stroke, else from the last stroke nearby, else from the player's
// feet. Holding the alternative place key (Shift) always levels to feet height, to
// start a new flat. Strokes that would change the ground under them too much are
// refused.
[HarmonyPatch]
internal static class Level
{
    /// <summary>
    /// Reflection handles to private game members, resolved once when the class initialises; the
    /// small helpers below read or write through them on every call.
    /// </summary>
    static readonly FieldInfo GhostField = AccessTools.Field(typeof(Player), "m_placementGhost");
    static readonly FieldInfo PiecesField = AccessTools.Field(typeof(Player), "m_buildPieces");
    static readonly FieldInfo StatusField = AccessTools.Field(typeof(Player), "m_placementStatus");
    static readonly FieldInfo ModifiedField = AccessTools.Field(typeof(TerrainComp), "m_modifiedHeight");
    static readonly FieldInfo LevelDeltaField = AccessTools.Field(typeof(TerrainComp), "m_levelDelta");
    static readonly FieldInfo HmapField = AccessTools.Field(typeof(TerrainComp), "m_hmap");
    static readonly FieldInfo WidthField = AccessTools.Field(typeof(TerrainComp), "m_width");
    static readonly MethodInfo SetGhostValidMethod = AccessTools.Method(typeof(Player), "SetPlacementGhostValid");
    static readonly MethodInfo LevelTerrainMethod = AccessTools.Method(typeof(TerrainComp), "LevelTerrain");

    static GameObject GetGhost(Player p) => GhostField.GetValue(p) as GameObject;
    static PieceTable GetPieces(Player p) => PiecesField.GetValue(p) as PieceTable;
    /// <summary>
    /// The placement status is compared by its enum member name, so no reference to the game's
    /// private enum type is needed; SetInvalid likewise parses the member name against the field's
    /// own type.
    /// </summary>
    static bool StatusValid(Player p) => StatusField.GetValue(p).ToString() == "Valid";
    static void SetInvalid(Player p) => StatusField.SetValue(p, System.Enum.Parse(StatusField.FieldType, "Invalid"));

    static bool[] GetModified(TerrainComp t) => ModifiedField.GetValue(t) as bool[];
    static float[] GetLevelDelta(TerrainComp t) => LevelDeltaField.GetValue(t) as float[];
    static Heightmap GetHmap(TerrainComp t) => HmapField.GetValue(t) as Heightmap;
    static int GetWidth(TerrainComp t) => (int)WidthField.GetValue(t);

    // Share of the level radius that is levelled a second time, at the stroke's height.
    internal const float FlatMiddle = 0.85f;

    const float SameFlat = 0.15f;        // metres of spread counted as one flat area
    const float LastStrokeRange = 12f;   // metres from the last stroke to continue it
    /// <summary>
    /// How long after placing a stroke its height may still be reused, measured against Time.time.
    /// </summary>
    const float LastStrokeSeconds = 90f;

    // Where this stroke's height comes from, shown while aiming: the level ground
    // around the stroke, the last stroke, or the player's feet.
    static string _from = "";
    /// <summary>
    /// Starts far in the past, so before any stroke has been placed the elapsed-time test in Ghost
    /// fails and the last-stroke source is never chosen.
    /// </summary>
    static float _lastAt = -999f;

    /// <summary>
    /// These describe the most recent ghost update; the refusal prefix and the label act only while
    /// _active is set.
    /// </summary>
    static bool _active, _tooMuch;
    static float _change, _worst;           // level change at the stroke; worst step under it
    static float _lastH;
    static Vector3 _lastPos;
    /// <summary>
    /// _pendingH carries an accepted aim's target until the place postfix copies it into _lastH;
    /// _pending is set only when the aim was not refused.
    /// </summary>
    static float _pendingH;
    static bool _pending;

    /// <summary>
    /// A levelling stroke levels without raising; a null prefab or one without a TerrainOp yields
    /// false with op set to null.
    /// </summary>
    static bool IsLevelOp(GameObject prefab, out TerrainOp op)
    {
        op = prefab != null ? prefab.GetComponent<TerrainOp>() : null;
        return op != null && op.m_settings.m_level && !op.m_settings.m_raise;
    }

    /// <summary>
    /// Terrain height below the point; where no heightmap answers, h falls back to the point's own
    /// y and the result is false, so callers that ignore the return still get a number.
    /// </summary>
    static bool Ground(Vector3 at, out float h)
    {
        if (Heightmap.GetHeight(at, out h))
            return true;
        h = at.y;
        return false;
    }

    /// <summary>
    /// True only where the covering terrain compiler has the vertex marked modified with a level
    /// delta above 0.01 m, that is ground an earlier levelling actually moved; points outside the
    /// grid, or with any data missing, count as not levelled.
    /// </summary>
    static bool Levelled(Vector3 at)
    {
        TerrainComp tc = TerrainComp.FindTerrainCompiler(at);
        if (tc == null)
            return false;

        Heightmap hmap = GetHmap(tc);
        bool[] mod = GetModified(tc);
        float[] ld = GetLevelDelta(tc);
        if (hmap == null || mod == null || ld == null)
            return false;

        hmap.WorldToVertex(at, out int vx, out int vy);
        int w = GetWidth(tc) + 1;
        if (vx < 0 || vy < 0 || vx >= w || vy >= w)
            return false;
        // Vertices run width+1 to a row: with width 64, vertex (3, 2) sits at 2 * 65 + 3 = 133.
        int index = vy * w + vx;
        return index < mod.Length && mod[index] && Mathf.Abs(ld[index]) > 0.01f;
    }

    // Height of the levelled ground in rings around the stroke: of the heights found
    // there, the largest group agreeing to within SameFlat gives the height.
    static bool FlatAround(Vector3 center, float radius, out float height, out int count)
    {
        height = 0f;
        count = 0;

        List<float> hs = new List<float>();
        // Rings start 0.75 m outside the stroke and step 0.9 m up to radius + 2.6; for radius 2
        // that gives 2.75, 3.65 and 4.55 m, since 5.45 passes 4.6.
        for (float d = radius + 0.75f; d <= radius + 2.6f; d += 0.9f)
        {
            // About six samples per metre of ring radius and never fewer than 12; the 3.65 m ring
            // gets 22.
            int n = Mathf.Max(12, Mathf.RoundToInt(d * 6f));
            for (int i = 0; i < n; i++)
            {
                float a = i * (float)System.Math.PI * 2f / n;
                Vector3 p = center + new Vector3(Mathf.Cos(a) * d, 0f, Mathf.Sin(a) * d);
                // Only ground that a levelling has moved counts, so untouched natural terrain
                // never sets the height.
                if (!Ground(p, out float sh) || !Levelled(p))
                    continue;

                // Keep pits and faces out: neighbours roughly level with it too
                Ground(p + new Vector3(0.5f, 0f, 0f), out float hx);
                Ground(p + new Vector3(0f, 0f, 0.5f), out float hz);
                if (Mathf.Abs(hx - sh) > 0.1f || Mathf.Abs(hz - sh) > 0.1f)
                    continue;
                hs.Add(sh);
            }
        }
        // With fewer than three usable samples no flat is found, and Ghost falls back to the last
        // stroke or the feet.
        if (hs.Count < 3)
            return false;

        // Sliding window over the sorted heights: j advances until hs[i] - hs[j] is within
        // SameFlat, so j to i is the longest run ending at i; the widest run wins, the earliest
        // one on ties.
        hs.Sort();
        int best = 0, bestStart = 0;
        for (int i = 0, j = 0; i < hs.Count; i++)
        {
            while (hs[i] - hs[j] > SameFlat)
                j++;
            if (i - j + 1 > best)
            {
                best = i - j + 1;
                bestStart = j;
            }
        }
        if (best < 3)
            return false;
        // The middle of the winning run is its median: for 5.00, 5.05, 5.10, 5.40, 5.45 the run
        // 5.00 to 5.10 wins with 3 values and gives 5.05.
        height = hs[bestStart + best / 2];
        count = best;
        return true;
    }

    // Aiming with the levelling piece: picks the height the stroke levels to - the
    // level ground beside it, else the last stroke nearby, else the player's feet
    // (always the feet while the alternative place key is held) - and moves the ghost
    // to that height. The stroke is marked invalid if it would change the ground
    // under it by more than the configured amount.
    [HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
    [HarmonyPostfix]
    static void Ghost(Player __instance)
    {
        // Cleared on every update, so switching piece or an invalid placement leaves no stale
        // label or refusal behind.
        _active = false;
        _pending = false;

        if (!Plugin.SmartLevel.Value || __instance != Player.m_localPlayer)
            return;

        GameObject ghost = GetGhost(__instance);
        PieceTable pieces = GetPieces(__instance);
        if (ghost == null || !ghost.activeSelf || pieces == null || !IsLevelOp(pieces.GetSelectedPrefab(), out TerrainOp op))
            return;
        // Placements already invalid for other reasons are left alone and get no target.
        if (!StatusValid(__instance))
            return;

        Vector3 pos = ghost.transform.position;
        // Floored at 0.5 m so the rings and the sampling grid always cover some ground.
        float radius = Mathf.Max(0.5f, op.m_settings.m_levelRadius);

        float target;
        int around;
        // Either alternative place button forces feet height, skipping the flat-ground and
        // last-stroke sources.
        bool feet = ZInput.GetButton("AltPlace") || ZInput.GetButton("JoyAltPlace");
        if (!feet && FlatAround(pos, radius, out target, out around))
            _from = "the level ground beside it";
        else if (!feet && Time.time - _lastAt < LastStrokeSeconds && Vector3.Distance(Flat(pos), Flat(_lastPos)) < LastStrokeRange)
        {
            // The last stroke is reused only within 90 s of placing it and within 12 m of it,
            // measured horizontally.
            target = _lastH;
            _from = "your last stroke";
        }
        else
        {
            // Terrain under the player, or the player's own y where no heightmap answers.
            Ground(__instance.transform.position, out target);
            _from = "your feet";
        }

        Ground(pos, out float here);
        // Used only by the label and log: positive raises the ground at the stroke's centre,
        // negative digs it.
        _change = target - here;

        // The largest step across the area the stroke covers: digging into a ridge or
        // raising a pit is refused, even where the ground around is not a flat area.
        _worst = 0f;
        // 0.5 m grid over the stroke's square, skipping points outside the circle unless the
        // operation is square; _worst keeps the signed difference of largest size. Target 10 over
        // ground at 8.5 and 12.4 gives -2.4, a 2.4 m dig, refused at the default limit of 2.
        for (float dx = -radius; dx <= radius; dx += 0.5f)
            for (float dz = -radius; dz <= radius; dz += 0.5f)
            {
                if (!op.m_settings.m_square && dx * dx + dz * dz > radius * radius)
                    continue;
                if (Ground(pos + new Vector3(dx, 0f, dz), out float gh) && Mathf.Abs(target - gh) > Mathf.Abs(_worst))
                    _worst = target - gh;
            }
        _tooMuch = Mathf.Abs(_worst) > Plugin.MaxChange.Value;
        _active = true;

        // Lowered by the level offset, mirroring FlatCentre, which levels at the operation's
        // position plus that offset.
        pos.y = target - op.m_settings.m_levelOffset;
        ghost.transform.position = pos;
        if (_tooMuch)
        {
            // The status becomes Invalid and the ghost is passed false; _pending stays false, so
            // this aim is never remembered as a stroke.
            SetInvalid(__instance);
            SetGhostValidMethod?.Invoke(__instance, new object[] { false });
            return;
        }

        _pending = true;
        _pendingH = target;
    }

    static Vector3 Flat(Vector3 v) { v.y = 0f; return v; }

    [HarmonyPatch(typeof(Player), "TryPlacePiece")]
    [HarmonyPrefix]
    static bool Refuse(Player __instance)
    {
        // Returning false skips the game's placing and shows why instead; in every other case it
        // returns true and the game's method runs.
        if (!_active || !_tooMuch || __instance != Player.m_localPlayer)
            return true;
        __instance.Message(MessageHud.MessageType.Center, "Too far to " + (_worst > 0f ? "raise" : "dig") + " here (" + Mathf.Abs(_worst).ToString("0.0") + " m): level closer to this height first");
        return false;
    }

    [HarmonyPatch(typeof(Player), "TryPlacePiece")]
    [HarmonyPostfix]
    static void Placed(Player __instance, bool __result)
    {
        // Runs only after a placement that returned true for an aim that passed the check; later
        // aims can then continue at its height.
        if (!__result || !_pending || __instance != Player.m_localPlayer)
            return;
        GameObject ghost = GetGhost(__instance);
        _lastH = _pendingH;
        _lastAt = Time.time;
        // Taken from the ghost that Ghost moved, falling back to the player when there is no
        // ghost.
        _lastPos = ghost != null ? ghost.transform.position : __instance.transform.position;
        Plugin.Debug("[level] stroke at " + _lastH.ToString("0.00") + " (from " + _from + "), change " + _change.ToString("0.00") + " m, worst " + _worst.ToString("0.00") + " m");
    }

    // After every levelling terrain operation, the middle of its area is levelled
    // once more to the operation's height.
    [HarmonyPatch(typeof(TerrainComp), "InternalDoOperation")]
    [HarmonyPostfix]
    static void FlatCentre(TerrainComp __instance, Vector3 pos, TerrainOp.Settings modifier)
    {
        // There is no player check here, so every levelling operation reaching a terrain compiler
        // is affected; none is while SmartLevel is off.
        if (!Plugin.SmartLevel.Value || LevelTerrainMethod == null || modifier == null || !modifier.m_level || modifier.m_raise)
            return;
        // Levels once more at the operation's height over FlatMiddle of its radius, for radius 3
        // that is 2.55 m, keeping its square setting.
        LevelTerrainMethod.Invoke(__instance, new object[] { pos + Vector3.up * modifier.m_levelOffset, modifier.m_levelRadius * FlatMiddle, modifier.m_square });
    }

    internal static void OnGUI()
    {
        // Draws only on repaint events and only while the latest ghost update found an active
        // level aim.
        if (!_active || !Plugin.SmartLevel.Value || Event.current.type != EventType.Repaint)
            return;
        if (Player.m_localPlayer == null || !Player.m_localPlayer.InPlaceMode() || Hud.IsUserHidden())
            return;

        // Scaled against a 1080-pixel screen height: at 1440 the scale is 1.33, giving a 24 px
        // font and an 800 px wide box about 53 px below centre.
        float scale = Screen.height / 1080f;
        string text = _tooMuch
            ? "Too far to " + (_worst > 0f ? "raise" : "dig") + " here (" + Mathf.Abs(_worst).ToString("0.0") + " m)"
            : "Level " + (_change >= 0f ? "+" : "") + _change.ToString("0.0") + " m  ·  height of " + _from;

        // Big and just below centre.
        if (_label == null)
            _label = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.UpperCenter, fontStyle = FontStyle.Bold };
        _label.fontSize = Mathf.RoundToInt(18f * scale);
        Rect rect = new Rect(Screen.width / 2f - 300f * scale, Screen.height / 2f + 40f * scale, 600f * scale, 30f * scale);
        // A dark copy offset by 1.5 scaled pixels is drawn first as a shadow, then the coloured
        // text on top; GUI.color is restored so other GUI code is unaffected.
        Color old = GUI.color;
        GUI.color = new Color(0f, 0f, 0f, 0.8f);
        _label.normal.textColor = GUI.color;
        GUI.Label(new Rect(rect.x + 1.5f * scale, rect.y + 1.5f * scale, rect.width, rect.height), text, _label);
        GUI.color = Color.white;
        _label.normal.textColor = _tooMuch ? new Color(1f, 0.45f, 0.35f) : new Color(1f, 0.92f, 0.7f);
        GUI.Label(rect, text, _label);
        GUI.color = old;
    }

    /// <summary>
    /// Created lazily inside OnGUI because GUI.skin may only be used during GUI calls.
    /// </summary>
    static GUIStyle _label;
}
