// The host's part, shared by the example and the tests: loads the plug-in as the loader does and
// builds a small stand-in world for it (a terrain, the hoe with its pieces, the antler pickaxe, the
// networked prefabs, an ObjectDB and a player), then plays it as the game would.
using System.Collections.Generic;
using DigForHoe;
using HarmonyLib;
using UnityEngine;

public class World
{
    public const string LevelName = "Level ground", RaiseName = "Raise ground", PathName = "Path";

    public readonly GameObject Root, LevelPiece, RaisePiece, PickaxeDig, Hoe, Pickaxe;
    public readonly PieceTable HoePieces;
    public readonly Player Player;
    public ObjectDB Db;
    public readonly GameObject Loader;

    /// <summary>Does the loader's part: creates the plug-in, which binds its settings and patches the game.</summary>
    public static GameObject LoadPlugin()
    {
        GameObject loader = new GameObject("BepInEx");
        loader.AddComponent<Plugin>();
        return loader;
    }

    /// <summary>ground(x, z) gives the terrain's height; withRaise = false leaves raise ground off the hoe.</summary>
    public World(GameObject loader, System.Func<float, float, float> ground, bool withRaise = true)
    {
        Loader = loader;
        Root = new GameObject("World");
        GameObject terrain = Child(Root, "Terrain");
        terrain.AddComponent<Heightmap>().SetHeights(ground);
        terrain.AddComponent<TerrainComp>();

        // Prefabs sit under an inactive holder, so they never wake; their placed clones do.
        GameObject prefabs = Child(Root, "Prefabs");
        prefabs.SetActive(false);
        LevelPiece = TerrainPiece(prefabs, "level_v2", LevelName, s =>
        {
            s.m_level = true;
            s.m_levelRadius = 2f;
        });
        RaisePiece = TerrainPiece(prefabs, "raise_v2", RaiseName, s =>
        {
            s.m_raise = true;
            s.m_raiseRadius = 2f;
            s.m_raiseDelta = 0.5f;
        });
        // A piece that changes no height, listed after raise ground.
        GameObject path = TerrainPiece(prefabs, "path_v2", PathName, s => { });
        Piece raise = RaisePiece.GetComponent<Piece>();
        raise.m_resources = new[] { new Piece.Requirement() };
        raise.m_craftingStation = Child(prefabs, "Workbench").AddComponent<CraftingStation>();
        raise.m_craftingStation.m_name = "Workbench";

        PickaxeDig = Child(prefabs, "pickaxe_dig");
        PickaxeDig.AddComponent<ZNetView>();
        TerrainOp.Settings dig = PickaxeDig.AddComponent<TerrainOp>().m_settings;
        dig.m_raise = true;
        dig.m_raiseRadius = 1.5f;
        dig.m_raiseDelta = -0.5f;

        HoePieces = Child(prefabs, "HoePieces").AddComponent<PieceTable>();
        HoePieces.m_pieces.Add(LevelPiece);
        if (withRaise)
            HoePieces.m_pieces.Add(RaisePiece);
        HoePieces.m_pieces.Add(path);
        Hoe = Child(prefabs, "Hoe");
        Hoe.AddComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = HoePieces;
        Pickaxe = Child(prefabs, "PickaxeAntler");
        ItemDrop.SharedData pick = Pickaxe.AddComponent<ItemDrop>().m_itemData.m_shared;
        pick.m_spawnOnHitTerrain = PickaxeDig;
        pick.m_icons = new[] { new Sprite { name = "antler pickaxe" } };

        Child(Root, "ZNetScene").AddComponent<ZNetScene>().m_prefabs.AddRange(new[] { LevelPiece, RaisePiece, PickaxeDig });
        Db = WakeObjectDB(Hoe, Pickaxe);

        Player = Child(Root, "Player").AddComponent<Player>();
        Player.m_knownPieces.UnionWith(new[] { LevelName, RaiseName, PathName });
        // Earlier strokes in this process lie more than 90 s back.
        Time.time += 1000f;
    }

    /// <summary>Flat at 0 west of x = 0, rising 0.2 m per metre to the east.</summary>
    public static float Slope(float x, float z) => System.Math.Max(0f, 0.2f * x);

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    static GameObject TerrainPiece(GameObject prefabs, string name, string pieceName, System.Action<TerrainOp.Settings> settings)
    {
        GameObject go = Child(prefabs, name);
        go.AddComponent<Piece>().m_name = pieceName;
        go.AddComponent<ZNetView>();
        settings(go.AddComponent<TerrainOp>().m_settings);
        return go;
    }

    /// <summary>An ObjectDB filled while inactive, then woken as the game starts it.</summary>
    public ObjectDB WakeObjectDB(params GameObject[] items)
    {
        GameObject go = Child(Root, "ObjectDB");
        go.SetActive(false);
        ObjectDB db = go.AddComponent<ObjectDB>();
        db.m_items.AddRange(items);
        go.SetActive(true);
        return db;
    }

    public void Destroy() => Object.Destroy(Root);

    /// <summary>Equips the hoe: the build menu recalculates what it offers.</summary>
    public void EquipHoe() => Player.SetBuildPieces(HoePieces);

    public List<Piece> Menu => HoePieces.GetPiecesInCategory(Piece.PieceCategory.Misc);

    /// <summary>Selects the piece of that m_name in the hoe's menu; false when the menu lacks it.</summary>
    public bool Select(string pieceName)
    {
        int at = Menu.FindIndex(p => p.m_name == pieceName);
        HoePieces.SetSelected(Piece.PieceCategory.Misc, at);
        return at >= 0;
    }

    /// <summary>Aims at (x, z) and runs one frame; with attack, the Attack button is held through it.</summary>
    public void Frame(float x, float z, bool attack = false, params string[] held)
    {
        Player.m_aimPoint = new Vector3(x, 0f, z);
        Time.time += 1f;
        ZInput.SetButton("Attack", attack);
        foreach (string button in held)
            ZInput.SetButton(button, true);
        Player.gameObject.SendMessage("Update");
        ZInput.SetButton("Attack", false);
        foreach (string button in held)
            ZInput.SetButton(button, false);
    }

    /// <summary>Sends the plug-in a Repaint GUI event, so it draws its label.</summary>
    public void Repaint()
    {
        Event.current = new Event { type = EventType.Repaint };
        Loader.SendMessage("OnGUI");
    }

    public Vector3 Ghost => Traverse.Create(Player).Field<GameObject>("m_placementGhost").Value.transform.position;

    public static float Height(float x, float z)
    {
        Heightmap.GetHeight(new Vector3(x, 0f, z), out float h);
        return h;
    }
}
