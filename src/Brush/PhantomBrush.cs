using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Managers;
using PaintBrush.Core;
using System.Collections.Generic;
using UnityEngine;

namespace PaintBrush.Brush
{
    // Puts the brush in hand from a key, without it having to be in the inventory.
    internal static class PhantomBrush
    {
        private const string ButtonName = "PaintBrush_Equip";

        /// <summary>
        /// Held in no inventory. It shares its prefab's shared data, so the settings made in
        /// BrushPrefabs apply to it.
        /// </summary>
        internal static ItemDrop.ItemData Item { get; private set; }

        private static KeyBinding _key;
        private static bool _knownRecipesRefreshed;

        // Jotunn registers the button under the mod's id.
        private static string ButtonQueryName => ButtonName + "!modmaker.paintbrush";

        public static void BindConfig(ConfigFile config)
        {
            _key = KeyBinding.Bind(config, "Keybinds", "Equip Paint Brush", KeyCode.O, KeyModifier.None,
                "Puts the paint brush in your hand, or puts it away. Rebindable from the in-game controls menu.");

            InputManager.Instance.AddButton("modmaker.paintbrush", new ButtonConfig
            {
                Name = ButtonName,
                Config = _key.KeyEntry
            });
        }

        // Runs every frame, so it guards on a player itself.
        public static void Update(Player player)
        {
            // Leaving the game drops the item and lets the next player get their recipes
            // refreshed.
            if (player == null)
            {
                Item = null;
                _knownRecipesRefreshed = false;
                return;
            }

            // Retried each frame until ObjectDB holds the brush prefab.
            Ensure();

            // Where BrushPrefabs has not registered yet, and nowhere a brush could be drawn from.
            if (Item == null)
            {
                return;
            }

            // Refreshed once per player rather than every frame.
            if (!_knownRecipesRefreshed)
            {
                _knownRecipesRefreshed = true;
                player.UpdateKnownRecipesList();
            }

            if (Keys.Blocked() || !KeyDown())
            {
                return;
            }

            Toggle(player);
        }

        // While the camera flies free the key is read directly rather than through the button.
        private static bool KeyDown()
        {
            if (GameCamera.InFreeFly())
            {
                return _key.IsDown();
            }

            return ZInput.GetButtonDown(ButtonQueryName) && _key.Accepts();
        }

        private static void Toggle(Player player)
        {
            // Compared by reference: a brush from the inventory held in hand is a different item,
            // so the key swaps in this one rather than putting that away.
            if (player.GetRightItem() == Item)
            {
                player.UnequipItem(Item, true);
            }
            else
            {
                player.EquipItem(Item, true);
            }
        }

        private static void Ensure()
        {
            // Built once; while ObjectDB is missing it is tried again next frame.
            if (Item != null || ObjectDB.instance == null)
            {
                return;
            }

            GameObject prefab = ObjectDB.instance.GetItemPrefab(BrushPrefabs.ItemName);
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;

            if (drop == null)
            {
                return;
            }

            // Full durability and quality 1, as a fresh item would have.
            Item = new ItemDrop.ItemData
            {
                m_shared = drop.m_itemData.m_shared,
                m_dropPrefab = prefab,
                m_stack = 1,
                m_quality = 1,
                m_variant = 0,
                m_durability = drop.m_itemData.m_shared.m_maxDurability,
                m_customData = new Dictionary<string, string>()
            };
        }
    }
}
