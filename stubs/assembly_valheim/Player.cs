// Stand-in for the game's player and input (Player, ZInput, Hud, MessageHud, EffectList): not the
// real game. The host sets where the player stands and aims, equips build pieces, holds buttons
// and sends Update.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    /// <summary>For the host: the m_name of each piece this player knows.</summary>
    public HashSet<string> m_knownPieces = new HashSet<string>();
    /// <summary>For the host: the point the player aims at; the ghost drops to the ground below it.</summary>
    public Vector3 m_aimPoint;

    GameObject m_placementGhost;
    PieceTable m_buildPieces;
    PlacementStatus m_placementStatus;
    bool m_placementGhostValid;

    enum PlacementStatus { Valid, Invalid }

    void Awake() => m_localPlayer = this;

    /// <summary>For the host: equips a tool's build pieces (null puts it away).</summary>
    public void SetBuildPieces(PieceTable pieces)
    {
        m_buildPieces = pieces;
        pieces?.UpdateAvailable(m_knownPieces);
    }

    /// <summary>For the host: whether the ghost shows a valid placement.</summary>
    public bool PlacementGhostValid => m_placementGhostValid;

    public bool InPlaceMode() => m_buildPieces != null;

    public void Message(MessageHud.MessageType type, string msg) => System.Console.WriteLine("[message " + type + "] " + msg);

    GameObject Selected => m_buildPieces != null ? m_buildPieces.GetSelectedPrefab() : null;

    void Update()
    {
        UpdatePlacementGhost();
        GameObject selected = Selected;
        if (selected != null && ZInput.GetButton("Attack"))
            TryPlacePiece(selected.GetComponent<Piece>());
    }

    void UpdatePlacementGhost()
    {
        if (Selected == null)
        {
            m_placementGhost?.SetActive(false);
            return;
        }
        m_placementGhost ??= new GameObject("ghost");
        m_placementGhost.SetActive(true);
        bool ground = Heightmap.GetHeight(m_aimPoint, out float h);
        m_placementGhost.transform.position = ground ? new Vector3(m_aimPoint.x, h, m_aimPoint.z) : m_aimPoint;
        m_placementStatus = ground ? PlacementStatus.Valid : PlacementStatus.Invalid;
        SetPlacementGhostValid(ground);
    }

    void SetPlacementGhostValid(bool valid) => m_placementGhostValid = valid;

    [MethodImpl(MethodImplOptions.NoInlining)]
    bool TryPlacePiece(Piece piece)
    {
        if (m_placementStatus != PlacementStatus.Valid)
            return false;
        Instantiate(piece.gameObject, m_placementGhost.transform.position);
        return true;
    }
}

public static class ZInput
{
    static readonly HashSet<string> s_held = new HashSet<string>();

    public static bool GetButton(string name) => s_held.Contains(name);

    /// <summary>For the host: holds or releases a button.</summary>
    public static void SetButton(string name, bool held)
    {
        if (held)
            s_held.Add(name);
        else
            s_held.Remove(name);
    }
}

public static class Hud
{
    /// <summary>For the host: the player has hidden the HUD.</summary>
    public static bool s_userHidden;

    public static bool IsUserHidden() => s_userHidden;
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}

public class EffectList { }
