/*
 * Makes Inventory.ContainsItem report the phantom brush as present and leaves every other item to
 * the game's own check.
 */
using HarmonyLib;
using PaintBrush.Brush;
using UnityEngine;

namespace PaintBrush.Patches {
    // The phantom brush isn't really held in the inventory, but the game is told it is, so
    // selecting it and its pieces works like any other tool.
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.ContainsItem))]
    internal static class Inventory_ContainsItem_Patch {
        [HarmonyPrefix]
        private static bool Prefix(ItemDrop.ItemData item, ref bool __result) {
            // Returning true runs the original ContainsItem for any item that isn't the brush.
            if (PhantomBrush.Item == null || item != PhantomBrush.Item) {
                return true;
            }

            // Returning false skips the original, so the caller gets this true.
            __result = true;
            return false;
        }
    }
}
