// Stand-in for the game's terrain and its network plumbing (TerrainOp, Heightmap, TerrainComp,
// ZNetView, ZNetScene, ZPackage, Utils, StringExtensionMethods): not the real game. A placed terrain
// piece sends its operation as the stable hash of its prefab's name; the terrain compiler looks the
// prefab up and applies that prefab's settings to the heights.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class TerrainOp : MonoBehaviour
{
    public Settings m_settings = new Settings();
    public EffectList m_onPlacedEffect = new EffectList();
    public GameObject m_spawnOnPlaced;
    public float m_chanceToSpawn;
    public int m_maxSpawned;
    public bool m_spawnAtMaxLevelDepth;

    /// <summary>A placed piece hands its operation to the terrain under it and removes itself.</summary>
    void Awake()
    {
        ZPackage pkg = new ZPackage();
        m_settings.Serialize(pkg, gameObject);
        TerrainComp comp = TerrainComp.FindTerrainCompiler(transform.position);
        if (comp != null)
            comp.ApplyOperation(pkg, transform.position);
        Destroy(gameObject);
    }

    public class Settings
    {
        public float m_levelOffset;
        public bool m_level;
        public float m_levelRadius;
        public bool m_square;
        public bool m_raise;
        public float m_raiseRadius;
        public float m_raiseDelta;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Serialize(ZPackage pkg, GameObject prefab) => pkg.Write(Utils.GetPrefabName(prefab.name).GetStableHashCode());
    }
}

/// <summary>Marks an object that is synchronised over the network.</summary>
public class ZNetView : MonoBehaviour { }

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    void Awake() => instance = this;

    public GameObject GetPrefab(int hash) => m_prefabs.Find(p => p.name.GetStableHashCode() == hash);
}

public class ZPackage
{
    readonly List<byte> m_data = new List<byte>();
    int m_read;

    public void Write(int data) => m_data.AddRange(System.BitConverter.GetBytes(data));

    public int ReadInt()
    {
        int value = System.BitConverter.ToInt32(m_data.ToArray(), m_read);
        m_read += 4;
        return value;
    }
}

public static class Utils
{
    /// <summary>The name without the "(Clone)" that instantiating adds.</summary>
    public static string GetPrefabName(string name)
    {
        int clone = name.IndexOf("(Clone)");
        return clone < 0 ? name : name.Substring(0, clone);
    }
}

public static class StringExtensionMethods
{
    /// <summary>A hash that is the same in every run (FNV-1a over the characters).</summary>
    public static int GetStableHashCode(this string str)
    {
        uint hash = 2166136261;
        foreach (char c in str)
            hash = unchecked((hash ^ c) * 16777619);
        return unchecked((int)hash);
    }
}

/// <summary>
/// A square grid of (m_width+1)² world heights, m_scale metres apart and centred on its position;
/// the host sets the heights with SetHeights.
/// </summary>
public class Heightmap : MonoBehaviour
{
    static readonly List<Heightmap> s_heightmaps = new List<Heightmap>();

    public int m_width = 64;
    public float m_scale = 1f;
    internal float[] m_heights;

    void Awake()
    {
        m_heights = new float[(m_width + 1) * (m_width + 1)];
        s_heightmaps.Add(this);
    }

    /// <summary>For the host: sets each vertex to height(x, z) of its world position.</summary>
    public void SetHeights(System.Func<float, float, float> height)
    {
        for (int y = 0; y <= m_width; y++)
            for (int x = 0; x <= m_width; x++)
            {
                Vector3 v = VertexToWorld(x, y);
                m_heights[y * (m_width + 1) + x] = height(v.x, v.z);
            }
    }

    internal Vector3 VertexToWorld(int x, int y) =>
        new Vector3(transform.position.x + (x - m_width / 2f) * m_scale, 0f, transform.position.z + (y - m_width / 2f) * m_scale);

    /// <summary>The point in vertex units: 0 to m_width across the grid.</summary>
    void ToGrid(Vector3 worldPos, out float x, out float y)
    {
        x = (worldPos.x - transform.position.x) / m_scale + m_width / 2f;
        y = (worldPos.z - transform.position.z) / m_scale + m_width / 2f;
    }

    /// <summary>The nearest vertex; outside the grid when the point is.</summary>
    public void WorldToVertex(Vector3 worldPos, out int x, out int y)
    {
        ToGrid(worldPos, out float fx, out float fy);
        x = Mathf.RoundToInt(fx);
        y = Mathf.RoundToInt(fy);
    }

    /// <summary>The active heightmap that covers the point, or null.</summary>
    internal static Heightmap Find(Vector3 worldPos)
    {
        foreach (Heightmap h in s_heightmaps)
        {
            h.ToGrid(worldPos, out float fx, out float fy);
            if (h.gameObject.activeInHierarchy && fx >= 0f && fy >= 0f && fx <= h.m_width && fy <= h.m_width)
                return h;
        }
        return null;
    }

    /// <summary>The ground height at the point, interpolated between the four vertices around it.</summary>
    public static bool GetHeight(Vector3 worldPos, out float height)
    {
        height = 0f;
        Heightmap h = Find(worldPos);
        if (h == null)
            return false;
        h.ToGrid(worldPos, out float fx, out float fy);
        int x = System.Math.Min((int)fx, h.m_width - 1), y = System.Math.Min((int)fy, h.m_width - 1);
        float tx = fx - x, ty = fy - y;
        int row = h.m_width + 1, i = y * row + x;
        height = (h.m_heights[i] * (1f - tx) + h.m_heights[i + 1] * tx) * (1f - ty)
            + (h.m_heights[i + row] * (1f - tx) + h.m_heights[i + row + 1] * tx) * ty;
        return true;
    }
}

/// <summary>
/// The terrain compiler beside a Heightmap: applies terrain operations to its heights and records
/// which vertices were modified and how far levelling moved each.
/// </summary>
public class TerrainComp : MonoBehaviour
{
    Heightmap m_hmap;
    int m_width;
    bool[] m_modifiedHeight;
    float[] m_levelDelta;

    void Awake()
    {
        m_hmap = GetComponent<Heightmap>();
        m_width = m_hmap.m_width;
        m_modifiedHeight = new bool[(m_width + 1) * (m_width + 1)];
        m_levelDelta = new float[(m_width + 1) * (m_width + 1)];
    }

    public static TerrainComp FindTerrainCompiler(Vector3 pos)
    {
        Heightmap h = Heightmap.Find(pos);
        return h != null ? h.GetComponent<TerrainComp>() : null;
    }

    /// <summary>A received operation: the hash of the prefab whose TerrainOp settings apply at pos.</summary>
    public void ApplyOperation(ZPackage pkg, Vector3 pos)
    {
        int hash = pkg.ReadInt();
        GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(hash) : null;
        TerrainOp op = prefab != null ? prefab.GetComponent<TerrainOp>() : null;
        if (op == null)
        {
            System.Console.WriteLine("[TerrainComp] no terrain operation for prefab hash " + hash);
            return;
        }
        InternalDoOperation(pos, op.m_settings);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void InternalDoOperation(Vector3 pos, TerrainOp.Settings modifier)
    {
        if (modifier.m_level)
            LevelTerrain(pos + Vector3.up * modifier.m_levelOffset, modifier.m_levelRadius, modifier.m_square);
        if (modifier.m_raise)
            ForEachVertex(pos, modifier.m_raiseRadius, false, (i, t) =>
            {
                m_hmap.m_heights[i] += modifier.m_raiseDelta;
                m_modifiedHeight[i] = true;
            });
    }

    /// <summary>
    /// Moves each vertex within the radius toward worldPos.y: fully in the inner half, less toward
    /// the edge.
    /// </summary>
    void LevelTerrain(Vector3 worldPos, float radius, bool square)
    {
        ForEachVertex(worldPos, radius, square, (i, t) =>
        {
            float delta = (worldPos.y - m_hmap.m_heights[i]) * (t <= 0.5f ? 1f : (1f - t) * 2f);
            m_hmap.m_heights[i] += delta;
            m_levelDelta[i] += delta;
            m_modifiedHeight[i] = true;
        });
    }

    /// <summary>Calls apply(index, distance / radius) for each vertex within the circle, or the square.</summary>
    void ForEachVertex(Vector3 center, float radius, bool square, System.Action<int, float> apply)
    {
        for (int y = 0; y <= m_width; y++)
            for (int x = 0; x <= m_width; x++)
            {
                Vector3 v = m_hmap.VertexToWorld(x, y);
                float dx = System.Math.Abs(v.x - center.x), dz = System.Math.Abs(v.z - center.z);
                float t = (square ? System.Math.Max(dx, dz) : (float)System.Math.Sqrt(dx * dx + dz * dz)) / radius;
                if (t <= 1f)
                    apply(y * (m_width + 1) + x, t);
            }
    }
}
