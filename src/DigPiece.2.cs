using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace DigForHoe
{
    [HarmonyPatch]
    internal static class DigPiece
    {
        internal const string PieceName = "DigForHoe_dig";

        private static GameObject _holder;
        private static GameObject _piece;
        private static int _digHash;
        private static string _digName;

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        [HarmonyPostfix]
        private static void OnObjectDBAwake(ObjectDB __instance) { Setup(__instance); }

        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        [HarmonyPostfix]
        private static void OnCopyOtherDB(ObjectDB __instance) { Setup(__instance); }

        private static void Setup(ObjectDB db)
        {
            GameObject hoe = db.GetItemPrefab("Hoe");
            GameObject pick = db.GetItemPrefab("PickaxeAntler");
            if (hoe == null || pick == null)
                return;

            PieceTable table = hoe.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
            GameObject dig = pick.GetComponent<ItemDrop>().m_itemData.m_shared.m_spawnOnHitTerrain;
            if (table == null || dig == null)
                return;

            TerrainOp digOp = dig.GetComponentInChildren<TerrainOp>();
            if (digOp == null)
            {
                Plugin.Log.LogWarning("Pickaxe dig has no TerrainOp: " + dig.name);
                return;
            }

            if (table.m_pieces.Exists(p => p != null && p.name == PieceName))
                return;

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
                Object.DontDestroyOnLoad(_holder);
                _piece = Object.Instantiate(raise, _holder.transform);
                _piece.name = PieceName;

                ZNetView view = _piece.GetComponent<ZNetView>();
                if (view != null)
                    Object.DestroyImmediate(view);

                TerrainOp op = _piece.GetComponent<TerrainOp>();
                op.m_settings = digOp.m_settings;
                op.m_onPlacedEffect = digOp.m_onPlacedEffect;
                op.m_spawnOnPlaced = digOp.m_spawnOnPlaced;
                op.m_chanceToSpawn = digOp.m_chanceToSpawn;
                op.m_maxSpawned = digOp.m_maxSpawned;
                op.m_spawnAtMaxLevelDepth = digOp.m_spawnAtMaxLevelDepth;

                Piece piece = _piece.GetComponent<Piece>();
                piece.m_name = "Dig";
                piece.m_description = "Lowers the ground like a pickaxe hit, where you aim.";
                piece.m_resources = new Piece.Requirement[0];

                Sprite icon = pick.GetComponent<ItemDrop>().m_itemData.GetIcon();
                if (icon != null)
                    piece.m_icon = icon;

                _digName = Utils.GetPrefabName(digOp.gameObject.name);
                _digHash = StringExtensionMethods.GetStableHashCode(_digName);
                Plugin.Debug("[setup] dig piece built from " + raise.name + ", uses " + _digName +
                    " (raise " + digOp.m_settings.m_raise + " delta " + digOp.m_settings.m_raiseDelta +
                    " radius " + digOp.m_settings.m_raiseRadius + ")");
            }

            int slot = table.m_pieces.FindIndex(p => p != null && p.GetComponent<TerrainOp>() != null
                && p.GetComponent<TerrainOp>().m_settings.m_raise && p.GetComponent<TerrainOp>().m_settings.m_raiseDelta > 0f);

            if (slot >= 0)
                table.m_pieces.Insert(slot + 1, _piece);
            else
                table.m_pieces.Add(_piece);

            Plugin.Debug("[setup] added Dig to the hoe");
        }

        private static GameObject FindRaise(List<GameObject> pieces)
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

        [HarmonyPatch(typeof(PieceTable), "UpdateAvailable")]
        [HarmonyPostfix]
        private static void ShowInMenu(PieceTable __instance)
        {
            if (_piece == null || !__instance.m_pieces.Contains(_piece))
                return;

            Piece piece = _piece.GetComponent<Piece>();
            Traverse t = Traverse.Create(__instance);
            HashSet<Piece> available = t.Field<HashSet<Piece>>("m_availablePieces").Value;
            if (available == null || available.Contains(piece))
                return;

            HashSet<Piece> enabled = t.Field<HashSet<Piece>>("m_enabledPieces").Value;
            if (enabled != null)
                enabled.Add(piece);
            available.Add(piece);

            List<List<Piece>> byCategory = t.Field<List<List<Piece>>>("m_availablePiecesByCategory").Value;
            if (byCategory == null)
                return;

            int category = (int)piece.m_category;
            for (int i = 0; i < byCategory.Count; i++)
            {
                if (category != 100 && i != category)
                    continue;
                List<Piece> list = byCategory[i];
                int slot = list.FindIndex(p => p != null && p.gameObject.name == "raise_v2");
                if (slot >= 0)
                    list.Insert(slot + 1, piece);
                else
                    list.Add(piece);
            }
        }

        [HarmonyPatch(typeof(TerrainOp.Settings), "Serialize")]
        [HarmonyPrefix]
        private static bool Serialize(ZPackage pkg, GameObject prefab)
        {
            if (_digHash == 0 || prefab == null || Utils.GetPrefabName(prefab.name) != PieceName)
                return true;

            pkg.Write(_digHash);
            Plugin.Debug("[dig] at " + prefab.transform.position);
            return false;
        }
    }
}
