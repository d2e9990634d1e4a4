// Stand-in for the game's build pieces (Piece, PieceTable, CraftingStation, WearNTear): plain
// working replacement, not the game. Only values; nothing is drawn or simulated.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc = 0, Crafting = 1, BuildingWorkbench = 2, BuildingStonecutter = 3, Furniture = 4, All = 100 }

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }

    /// <summary>Every piece awake with a valid network view (so not prefabs nor ghosts).</summary>
    public static List<Piece> s_allPieces = new List<Piece>();
    private static readonly int s_creatorKey = "creator".GetStableHashCode();

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public PieceCategory m_category;
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;
    public bool m_repairPiece;
    public ZNetView m_nview;

    internal override void AfterCopy() => m_resources = (Requirement[])m_resources.Clone();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.IsValid() && !s_allPieces.Contains(this))
            s_allPieces.Add(this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroy()
    {
        s_allPieces.Remove(this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCreator(long uid)
    {
        if (m_nview != null && m_nview.IsValid())
            m_nview.GetZDO().Set(s_creatorKey, uid);
    }

    public long GetCreator() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetLong(s_creatorKey) : 0L;

    public bool IsPlacedByPlayer() => GetCreator() != 0L;
}

/// <summary>The pieces a tool builds. The selection is an index into m_pieces.</summary>
public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
    public bool m_canRemovePieces = true;
    public bool m_canRemoveFeasts = true;
    public bool m_hideAdvancedMenu;
    public int m_selectedPiece;

    internal override void AfterCopy() => m_pieces = new List<GameObject>(m_pieces);

    public Piece GetSelectedPiece()
    {
        if (m_selectedPiece < 0 || m_selectedPiece >= m_pieces.Count || m_pieces[m_selectedPiece] == null)
            return null;
        return m_pieces[m_selectedPiece].GetComponent<Piece>();
    }

    public void SetSelected(int index) => m_selectedPiece = index;

    /// <summary>Selects the entry whose prefab has this piece's prefab name; false when none has.</summary>
    public bool SetSelected(Piece piece)
    {
        string name = piece != null ? Utils.GetPrefabName(piece.gameObject) : null;
        for (int i = 0; i < m_pieces.Count; i++)
        {
            if (m_pieces[i] != null && m_pieces[i].name == name)
            {
                m_selectedPiece = i;
                return true;
            }
        }
        return false;
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

/// <summary>A piece's health and hover highlight.</summary>
public class WearNTear : MonoBehaviour
{
    public float m_health = 100f;
    public float m_healthNow = 100f;
    public bool m_highlighted;
    public ZNetView m_nview;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_healthNow = m_health;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Highlight()
    {
        m_highlighted = true;
    }

    public void ResetHighlight() => m_highlighted = false;

    /// <summary>Back to full health; false when there was nothing to repair.</summary>
    public bool Repair()
    {
        if (m_healthNow >= m_health)
            return false;
        m_healthNow = m_health;
        return true;
    }
}
