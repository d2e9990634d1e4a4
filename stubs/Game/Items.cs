// Stand-in for the game's items (ItemDrop with ItemData/SharedData, Attack, Inventory, ObjectDB):
// plain working replacement, not the game. Items are plain values held in lists.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    // A copied item (Instantiate) gets its own data, as the engine's serialized copy would.
    internal override void AfterCopy()
    {
        m_itemData = m_itemData.Clone();
        m_itemData.m_shared = m_itemData.m_shared.Clone();
    }

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public float m_durability = 100f;
        public bool m_equipped;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        /// <summary>A copy with its own custom data; the shared data stays shared.</summary>
        public ItemData Clone()
        {
            ItemData copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public Sprite[] m_icons = new Sprite[0];
            public float m_maxDurability = 100f;
            public bool m_useDurability = true;
            public bool m_canBeReparied = true;
            public PieceTable m_buildPieces;
            public Attack m_attack = new Attack();

            public SharedData Clone()
            {
                SharedData copy = (SharedData)MemberwiseClone();
                copy.m_icons = (Sprite[])m_icons.Clone();
                copy.m_attack = new Attack { m_attackAnimation = m_attack.m_attackAnimation };
                return copy;
            }
        }
    }
}

public class Attack
{
    public string m_attackAnimation = "";
}

public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    /// <summary>
    /// This inventory has no grid, stacking or size limit, unlike the game's: an item is appended
    /// unless it is null or that same object is already held.
    /// </summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null || m_inventory.Contains(item))
            return false;
        m_inventory.Add(item);
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ContainsItem(ItemDrop.ItemData item)
    {
        return m_inventory.Contains(item);
    }

    /// <summary>Adds the piece table of each held tool that has one, each table once.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetAllPieceTables(List<PieceTable> tables)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            PieceTable table = item.m_shared?.m_buildPieces;
            if (table != null && !tables.Contains(table))
                tables.Add(table);
        }
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public GameObject GetItemPrefab(string name) => GetItemPrefab(name.GetStableHashCode());

    public GameObject GetItemPrefab(int hash)
    {
        foreach (GameObject item in m_items)
        {
            if (item != null && item.name.GetStableHashCode() == hash)
                return item;
        }
        return null;
    }
}
