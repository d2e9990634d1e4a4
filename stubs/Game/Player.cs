// Stand-in for the game's characters (Character, Humanoid, Player, VisEquipment, ZSyncAnimation):
// plain working replacement, not the game. The player's per-frame work reads the stub input;
// what it aims at (m_hoveringPiece) and where it places (m_placePoint) are set by the host.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZSyncAnimation : MonoBehaviour
{
    public string m_lastTrigger;
    public int m_triggerCount;

    public void SetTrigger(string name)
    {
        m_lastTrigger = name;
        m_triggerCount++;
    }
}

/// <summary>What the character shows in hand: the item by prefab-name hash and a copy of its prefab.</summary>
public class VisEquipment : MonoBehaviour
{
    public int m_currentRightItemHash;
    public int m_currentRightItemVariant;
    public GameObject m_rightItemInstance;

    public void SetRightItem(int hash, int variant)
    {
        if (hash == m_currentRightItemHash && variant == m_currentRightItemVariant && (hash == 0 || m_rightItemInstance != null))
            return;
        m_currentRightItemHash = hash;
        m_currentRightItemVariant = variant;
        if (m_rightItemInstance != null)
            Object.Destroy(m_rightItemInstance);
        m_rightItemInstance = null;

        GameObject prefab = hash != 0 && ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(hash) : null;
        if (prefab == null)
            return;
        ZNetView.m_forceDisableInit = true;
        try
        {
            m_rightItemInstance = Object.Instantiate(prefab, transform.position, transform.rotation);
            m_rightItemInstance.transform.SetParent(transform, true);
        }
        finally
        {
            ZNetView.m_forceDisableInit = false;
        }
    }
}

public class Character : MonoBehaviour
{
    public ZNetView m_nview;
    public ZSyncAnimation m_zanim;
    public Transform m_eye;
    public Vector3 m_lookDir = Vector3.forward;

    /// <summary>Turns the body to where the character looks, kept level.</summary>
    public void FaceLookDirection()
    {
        Vector3 flat = new Vector3(m_lookDir.x, 0f, m_lookDir.z);
        if (flat.sqrMagnitude > 1e-6f)
            transform.rotation = Quaternion.LookRotation(flat.normalized);
    }
}

public class Humanoid : Character
{
    public Inventory m_inventory = new Inventory();
    public ItemDrop.ItemData m_rightItem;
    public VisEquipment m_visEquipment;

    public Inventory GetInventory() => m_inventory;
    public ItemDrop.ItemData GetRightItem() => m_rightItem;

    /// <summary>Puts an item from the inventory in the right hand.</summary>
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !m_inventory.ContainsItem(item))
            return false;
        if (m_rightItem != null && m_rightItem != item)
            m_rightItem.m_equipped = false;
        m_rightItem = item;
        item.m_equipped = true;
        SetupEquipment();
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || m_rightItem != item)
            return;
        item.m_equipped = false;
        m_rightItem = null;
        SetupEquipment();
    }

    protected void SetupEquipment()
    {
        SetPlaceMode(m_rightItem?.m_shared?.m_buildPieces);
        SetupVisEquipment(m_visEquipment, false);
    }

    protected virtual void SetPlaceMode(PieceTable buildPieces) { }

    /// <summary>Shows the right-hand item (by its drop prefab's name) on the visible equipment.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupVisEquipment(VisEquipment visEq, bool isRagdoll)
    {
        if (visEq == null)
            return;
        ItemDrop.ItemData item = m_rightItem;
        int hash = item != null && item.m_dropPrefab != null ? item.m_dropPrefab.name.GetStableHashCode() : 0;
        visEq.SetRightItem(hash, item != null ? item.m_quality : 0);
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public static bool m_debugMode;

    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public string m_playerName = "Player";
    public long m_playerID = 1;

    public PieceTable m_buildPieces;
    public GameObject m_placementGhost;
    public int m_removeRayMask = -1;
    public float m_placeDelay = 0.4f;
    public float m_lastToolUseTime = -1000f;
    public bool m_debugFly;
    public bool m_noPlacementCost;
    public HashSet<string> m_knownRecipes = new HashSet<string>();
    public List<PieceTable> m_tempOwnedPieceTables = new List<PieceTable>();

    /// <summary>Stub only: the piece the player aims at, set by the host.</summary>
    public Piece m_hoveringPiece;
    /// <summary>Stub only: where the placement ghost sits and pieces go down.</summary>
    public Vector3 m_placePoint;
    /// <summary>Stub only: messages shown to the player, localized, as "[Type] text", oldest first.</summary>
    public List<string> m_messages = new List<string>();

    private WearNTear m_highlighted;

    internal override void AfterCopy()
    {
        m_inventory = new Inventory();
        m_customData = new Dictionary<string, string>(m_customData);
        m_knownRecipes = new HashSet<string>();
        m_tempOwnedPieceTables = new List<PieceTable>();
        m_messages = new List<string>();
    }

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_zanim = GetComponent<ZSyncAnimation>() ?? gameObject.AddComponent<ZSyncAnimation>();
        m_visEquipment = GetComponent<VisEquipment>() ?? gameObject.AddComponent<VisEquipment>();
    }

    public void OnDestroy()
    {
        if (m_localPlayer == this)
            m_localPlayer = null;
    }

    public void SetLocalPlayer() => m_localPlayer = this;

    public string GetPlayerName() => m_playerName;
    public long GetPlayerID() => m_playerID;

    public Piece GetHoveringPiece() => m_hoveringPiece != null ? m_hoveringPiece : null;
    public Piece GetSelectedPiece() => m_buildPieces != null ? m_buildPieces.GetSelectedPiece() : null;
    public bool InPlaceMode() => m_buildPieces != null;

    public bool InRepairMode()
    {
        Piece selected = GetSelectedPiece();
        return selected != null && selected.m_repairPiece;
    }

    /// <summary>
    /// Nothing is drawn, unlike the game, which hands the message to its HUD; here the localized
    /// line is kept, and past 50 lines the oldest is dropped.
    /// </summary>
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        string text = Localization.instance.Localize(msg);
        m_messages.Add("[" + type + "] " + (amount > 0 ? text + " x" + amount : text));
        if (m_messages.Count > 50)
            m_messages.RemoveAt(0);
    }

    protected override void SetPlaceMode(PieceTable buildPieces)
    {
        m_buildPieces = buildPieces;
        UpdateKnownRecipesList();
    }

    /// <summary>Learns the pieces of every piece table the inventory offers.</summary>
    public void UpdateKnownRecipesList()
    {
        // Every piece of every owned table is learned at once and never forgotten, unlike the
        // game, which learns a piece only once its materials are known.
        m_tempOwnedPieceTables.Clear();
        m_inventory.GetAllPieceTables(m_tempOwnedPieceTables);
        foreach (PieceTable table in m_tempOwnedPieceTables)
        {
            foreach (GameObject prefab in table.m_pieces)
            {
                Piece piece = prefab != null ? prefab.GetComponent<Piece>() : null;
                if (piece != null)
                    m_knownRecipes.Add(piece.m_name);
            }
        }
    }

    /// <summary>Per frame for the local player: debug keys, ghost, hover highlight, use of the tool.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (this != m_localPlayer)
            return;
        bool takeInput = !(Menu.IsVisible() || InventoryGui.IsVisible() || Console.IsVisible() || TextInput.IsVisible()
                           || (Chat.instance != null && Chat.instance.HasFocus()));
        if (takeInput && m_debugMode)
            UpdateDebugKeys();
        UpdatePlacementGhost();
        UpdateHover();
        if (takeInput && !Hud.IsPieceSelectionVisible())
            UpdatePlacement();
    }

    /// <summary>The debug-mode keys: Z toggles flying, B toggles free building.</summary>
    public void UpdateDebugKeys()
    {
        if (Input.GetKeyDown(KeyCode.Z))
            m_debugFly = !m_debugFly;
        if (Input.GetKeyDown(KeyCode.B))
            m_noPlacementCost = !m_noPlacementCost;
    }

    private void UpdateHover()
    {
        WearNTear hovered = InPlaceMode() && GetHoveringPiece() != null ? GetHoveringPiece().GetComponent<WearNTear>() : null;
        if (m_highlighted != null && m_highlighted != hovered)
            m_highlighted.ResetHighlight();
        m_highlighted = hovered;
        if (hovered != null)
            hovered.Highlight();
    }

    /// <summary>Keeps a copy of the selected piece (without network view) at m_placePoint.</summary>
    private void UpdatePlacementGhost()
    {
        Piece selected = InPlaceMode() ? GetSelectedPiece() : null;
        if (selected == null || selected.m_repairPiece)
        {
            if (m_placementGhost != null)
                Object.Destroy(m_placementGhost);
            m_placementGhost = null;
            return;
        }

        if (m_placementGhost == null || Utils.GetPrefabName(m_placementGhost) != selected.gameObject.name)
        {
            if (m_placementGhost != null)
                Object.Destroy(m_placementGhost);
            ZNetView.m_forceDisableInit = true;
            try
            {
                m_placementGhost = Object.Instantiate(selected.gameObject, m_placePoint, Quaternion.identity);
            }
            finally
            {
                ZNetView.m_forceDisableInit = false;
            }
        }
        m_placementGhost.transform.position = m_placePoint;
    }

    /// <summary>Attack uses the tool: repair with a repair piece selected, otherwise places the piece.</summary>
    private void UpdatePlacement()
    {
        // Unlike the game, placing costs no stamina or materials, and m_noPlacementCost changes
        // nothing here; only the delay, a missing selection and wards (checked in PlacePiece) stop
        // a placement.
        if (!InPlaceMode() || !ZInput.GetButtonDown("Attack") || Time.time - m_lastToolUseTime < m_placeDelay)
            return;
        Piece selected = GetSelectedPiece();
        if (selected == null)
            return;
        m_lastToolUseTime = Time.time;
        if (selected.m_repairPiece)
            Repair(GetRightItem(), selected);
        else
            PlacePiece(selected, m_placePoint, m_placementGhost != null ? m_placementGhost.transform.rotation : Quaternion.identity, true);
    }

    /// <summary>Makes an instance of the piece prefab at the spot, made by this player.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool PlacePiece(Piece piece, Vector3 pos, Quaternion rot, bool doAttack)
    {
        if (piece == null || !PrivateArea.CheckAccess(pos))
            return false;
        GameObject made = Object.Instantiate(piece.gameObject, pos, rot);
        Piece placed = made.GetComponent<Piece>();
        if (placed != null)
            placed.SetCreator(GetPlayerID());
        ItemDrop.ItemData tool = GetRightItem();
        if (doAttack && tool != null && m_zanim != null)
            m_zanim.SetTrigger(tool.m_shared.m_attack.m_attackAnimation);
        return true;
    }

    /// <summary>Repairs the aimed-at piece.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Repair(ItemDrop.ItemData toolItem, Piece repairPiece)
    {
        Piece hovering = GetHoveringPiece();
        if (!InPlaceMode() || hovering == null)
            return;
        if (!PrivateArea.CheckAccess(hovering.transform.position))
            return;
        WearNTear wear = hovering.GetComponent<WearNTear>();
        if (wear != null && wear.Repair())
        {
            if (toolItem != null && m_zanim != null)
                m_zanim.SetTrigger(toolItem.m_shared.m_attack.m_attackAnimation);
            Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$msg_repaired", hovering.m_name));
        }
        else
        {
            Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$msg_doesnotneedrepair", hovering.m_name));
        }
    }

    /// <summary>Selects the aimed-at piece's entry in the build table; false when it has none.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CopyPiece()
    {
        Piece hovering = GetHoveringPiece();
        return hovering != null && m_buildPieces != null && m_buildPieces.SetSelected(hovering);
    }
}
