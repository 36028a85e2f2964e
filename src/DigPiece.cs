/*
 * Builds the Dig piece once per process the first time an object database holds both the hoe and
 * the antler pickaxe. On every later setup it inserts that same piece into the hoe's piece list if
 * the list lacks it. The piece lives under an inactive holder, so the clone never runs on its own.
 * After the piece table recalculates what it offers, the piece is forced into the available set
 * and its category list. When its terrain operation is serialised, the stable hash of the
 * pickaxe's dig prefab is written instead, which needs Setup to have run first.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

// The hoe gets a Dig piece: a copy of its own raise-ground piece that carries the
// antler pickaxe's terrain settings and effects. When it is sent, the terrain
// operation is written under the pickaxe's dig prefab instead of this piece.

namespace DigForHoe;

[HarmonyPatch]
internal static class DigPiece
{
    /// <summary>
    /// The piece's object name; Setup checks for it to avoid duplicates, and Serialize compares
    /// prefab names against it.
    /// </summary>
    internal const string PieceName = "DigForHoe_dig";

    static GameObject _holder;   // parent kept inactive, so a clone does not Awake on its own
    static GameObject _piece;
    /// <summary>
    /// Name and stable hash of the pickaxe's dig prefab; a hash of zero tells Serialize that Setup
    /// has not built the piece yet.
    /// </summary>
    static int _digHash;
    static string _digName;

    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    [HarmonyPostfix]
    static void OnObjectDBAwake(ObjectDB __instance) => Setup(__instance);

    /// <summary>
    /// Hooked too because a database can also be filled from another one, and each such pass needs
    /// the piece in the hoe's list.
    /// </summary>
    [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB))]
    [HarmonyPostfix]
    static void OnCopyOtherDB(ObjectDB __instance) => Setup(__instance);

    static void Setup(ObjectDB db)
    {
        GameObject hoe = db.GetItemPrefab("Hoe");
        GameObject pick = db.GetItemPrefab("PickaxeAntler");
        if (hoe == null || pick == null)
            return;

        PieceTable table = hoe.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
        GameObject template = pick.GetComponent<ItemDrop>().m_itemData.m_shared.m_spawnOnHitTerrain;
        if (table == null || template == null)
            return;

        TerrainOp src = template.GetComponentInChildren<TerrainOp>();
        if (src == null)
        {
            Plugin.Log.LogWarning("Pickaxe dig has no TerrainOp: " + template.name);
            return;
        }

        // ObjectDB.Awake runs for every world; make sure this only happens once.
        if (table.m_pieces.Exists(p => p != null && p.name == PieceName))
            return;

        // Cloned once and reused; later databases only get the existing piece inserted.
        if (_piece == null)
        {
            GameObject raise = FindRaise(table.m_pieces);
            if (raise == null)
            {
                Plugin.Log.LogWarning("Hoe 'raise ground' piece not found");
                return;
            }

            _holder = new GameObject("DigForHoe_templates");
            _holder.SetActive(false);
            Object.DontDestroyOnLoad(_holder);  // kept across scene loads

            // Instantiating under the inactive holder keeps the clone inactive, so its components
            // do not start while it serves as a template.
            _piece = Object.Instantiate(raise, _holder.transform);
            _piece.name = PieceName;

            // The clone's ZNetView is destroyed at once, so the template piece carries no network
            // view.
            ZNetView nv = _piece.GetComponent<ZNetView>();
            if (nv != null)
                Object.DestroyImmediate(nv);

            TerrainOp dst = _piece.GetComponent<TerrainOp>();
            // How the ground changes and what is spawned or played all come from the pickaxe's
            // dig; the rest of the clone stays the raise piece's.
            dst.m_settings = src.m_settings;
            dst.m_onPlacedEffect = src.m_onPlacedEffect;
            dst.m_spawnOnPlaced = src.m_spawnOnPlaced;
            dst.m_chanceToSpawn = src.m_chanceToSpawn;
            dst.m_maxSpawned = src.m_maxSpawned;
            dst.m_spawnAtMaxLevelDepth = src.m_spawnAtMaxLevelDepth;

            Piece p = _piece.GetComponent<Piece>();
            p.m_name = "Dig";
            p.m_description = "Lowers the ground like a pickaxe hit, where you aim.";
            // An empty requirement array makes the piece cost nothing.
            p.m_resources = new Piece.Requirement[0];

            // The pickaxe's dig is not bound to a workbench around it, so the hoe's
            // copy should not be either. Cleared on the piece only.
            if (p.m_craftingStation != null)
                Plugin.Debug("[setup] dig no longer needs " + p.m_craftingStation.m_name + " nearby");
            p.m_craftingStation = null;

            Sprite icon = pick.GetComponent<ItemDrop>().m_itemData.GetIcon();
            if (icon != null)
                p.m_icon = icon;

            // Name of the object holding the dig's TerrainOp, passed through Utils.GetPrefabName;
            // its stable hash is what Serialize writes.
            _digName = Utils.GetPrefabName(src.gameObject.name);
            _digHash = _digName.GetStableHashCode();

            Plugin.Debug("[setup] dig piece built from " + raise.name + ", uses " + _digName + " (raise " + src.m_settings.m_raise + " delta " + src.m_settings.m_raiseDelta + " radius " + src.m_settings.m_raiseRadius + ")");
        }

        // Right after the hoe's own raise piece when it has one, else at the end.
        int at = table.m_pieces.FindIndex(p => p != null && p.GetComponent<TerrainOp>() != null && p.GetComponent<TerrainOp>().m_settings.m_raise && p.GetComponent<TerrainOp>().m_settings.m_raiseDelta > 0f);
        if (at >= 0)
            table.m_pieces.Insert(at + 1, _piece);
        else
            table.m_pieces.Add(_piece);

        Plugin.Debug("[setup] added Dig to the hoe");
    }

    /// <summary>
    /// First non-null piece whose terrain operation raises by a positive delta, or null.
    /// </summary>
    static GameObject FindRaise(List<GameObject> pieces)
    {
        foreach (GameObject p in pieces)
        {
            if (p == null)
                continue;
            TerrainOp op = p.GetComponent<TerrainOp>();
            if (op != null && op.m_settings.m_raise && op.m_settings.m_raiseDelta > 0f)
                return p;
        }
        return null;
    }

    // Makes the Dig piece available in the build menu, next to raise ground in its
    // category, when the table's available pieces do not hold it yet.
    [HarmonyPatch(typeof(PieceTable), nameof(PieceTable.UpdateAvailable))]
    [HarmonyPostfix]
    static void ShowInMenu(PieceTable __instance)
    {
        // Acts only for tables holding the Dig piece, and only when a recalculation left it out of
        // the available set.
        if (_piece == null || !__instance.m_pieces.Contains(_piece))
            return;

        Piece p = _piece.GetComponent<Piece>();
        Traverse t = Traverse.Create(__instance);
        HashSet<Piece> available = t.Field<HashSet<Piece>>("m_availablePieces").Value;
        if (available == null || available.Contains(p))
            return;

        HashSet<Piece> enabledPieces = t.Field<HashSet<Piece>>("m_enabledPieces").Value;
        if (enabledPieces != null)
            enabledPieces.Add(p);
        available.Add(p);

        List<List<Piece>> groups = t.Field<List<List<Piece>>>("m_availablePiecesByCategory").Value;
        if (groups == null)
            return;
        // With category All the piece goes into every category list; otherwise only into the list
        // at its own category index.
        int cat = (int)p.m_category;
        for (int i = 0; i < groups.Count; i++)
        {
            if (cat != (int)Piece.PieceCategory.All && i != cat)
                continue;
            List<Piece> list = groups[i];
            // Right after the entry whose object is named raise_v2, else at the end of the list.
            int at = list.FindIndex(x => x != null && x.gameObject.name == "raise_v2");
            if (at >= 0)
                list.Insert(at + 1, p);
            else
                list.Add(p);
        }
    }

    // Only dig is written under another prefab; raise ground and leveling go out unchanged.
    [HarmonyPatch(typeof(TerrainOp.Settings), nameof(TerrainOp.Settings.Serialize))]
    [HarmonyPrefix]
    static bool Serialize(ZPackage pkg, GameObject prefab)
    {
        // Any other prefab, or any call before Setup has set the hash, runs the game's own
        // Serialize.
        if (_digHash == 0 || prefab == null || Utils.GetPrefabName(prefab.name) != PieceName)
            return true;
        // Only the dig hash is written and the original method is skipped.
        pkg.Write(_digHash);
        Plugin.Debug("[dig] at " + prefab.transform.position);
        return false;
    }
}
