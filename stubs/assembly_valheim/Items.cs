// Stand-in for the game's item database and build pieces (ObjectDB, ItemDrop, Piece,
// CraftingStation, PieceTable): not the real game, only what DigForHoe and its host use.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public List<GameObject> m_items = new List<GameObject>();
    readonly Dictionary<string, GameObject> m_itemByName = new Dictionary<string, GameObject>();

    void Awake() => UpdateRegisters();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        UpdateRegisters();
    }

    void UpdateRegisters()
    {
        m_itemByName.Clear();
        foreach (GameObject item in m_items)
            m_itemByName[item.name] = item;
    }

    public GameObject GetItemPrefab(string name) => m_itemByName.TryGetValue(name, out GameObject item) ? item : null;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public Sprite GetIcon() => m_shared.m_icons != null && m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null;
    }

    public class SharedData
    {
        public PieceTable m_buildPieces;
        public GameObject m_spawnOnHitTerrain;
        public Sprite[] m_icons;
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name;
}

public class Piece : MonoBehaviour
{
    public string m_name;
    public string m_description;
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;
    public Sprite m_icon;
    public PieceCategory m_category;

    public enum PieceCategory { Misc = 0, Crafting = 1, Building = 2, Furniture = 3, All = 100 }

    /// <summary>One item that placing the piece costs.</summary>
    public class Requirement { }
}

/// <summary>
/// The pieces a tool can build, and the build menu over them: a piece is offered when the player
/// knows its m_name, in the list of its category, or in every list for All.
/// </summary>
public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
    HashSet<Piece> m_availablePieces = new HashSet<Piece>();
    HashSet<Piece> m_enabledPieces = new HashSet<Piece>();
    List<List<Piece>> m_availablePiecesByCategory = new List<List<Piece>>();
    Piece.PieceCategory m_selectedCategory;
    int m_selectedPiece = -1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateAvailable(HashSet<string> knownRecipes)
    {
        m_availablePieces.Clear();
        m_enabledPieces.Clear();
        m_availablePiecesByCategory.Clear();
        foreach (Piece.PieceCategory c in System.Enum.GetValues<Piece.PieceCategory>())
            if (c != Piece.PieceCategory.All)
                m_availablePiecesByCategory.Add(new List<Piece>());

        foreach (GameObject go in m_pieces)
        {
            Piece p = go != null ? go.GetComponent<Piece>() : null;
            if (p == null || !knownRecipes.Contains(p.m_name))
                continue;
            m_enabledPieces.Add(p);
            m_availablePieces.Add(p);
            for (int i = 0; i < m_availablePiecesByCategory.Count; i++)
                if (p.m_category == Piece.PieceCategory.All || (int)p.m_category == i)
                    m_availablePiecesByCategory[i].Add(p);
        }
    }

    /// <summary>For the host: a category's pieces as the build menu shows them.</summary>
    public List<Piece> GetPiecesInCategory(Piece.PieceCategory category) => m_availablePiecesByCategory[(int)category];

    /// <summary>For the host: selects the piece at that place in that category's menu.</summary>
    public void SetSelected(Piece.PieceCategory category, int index)
    {
        m_selectedCategory = category;
        m_selectedPiece = index;
    }

    public GameObject GetSelectedPrefab()
    {
        if ((int)m_selectedCategory >= m_availablePiecesByCategory.Count)
            return null;
        List<Piece> list = m_availablePiecesByCategory[(int)m_selectedCategory];
        return m_selectedPiece >= 0 && m_selectedPiece < list.Count ? list[m_selectedPiece].gameObject : null;
    }
}
