/*
 * Hides the phantom brush from SetupVisEquipment by emptying the right hand for the call, then
 * puts it back and shows its model. The prefix hands the brush to the postfix through __state, and
 * a null there means nothing was taken out.
 */
using HarmonyLib;
using PaintBrush.Brush;
using UnityEngine;

namespace PaintBrush.Patches {
    // The phantom brush is taken out of the right hand while the game sets up the visible
    // equipment, then put back afterwards.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.SetupVisEquipment))]
    internal static class Humanoid_SetupVisEquipment_Patch {
        [HarmonyPrefix]
        private static void Prefix(Humanoid __instance, out ItemDrop.ItemData __state) {
            ItemDrop.ItemData brush = PhantomBrush.Item;
            __state = null;

            // The hand is only emptied when the brush is what it holds, so other items go through
            // the game's setup as they are.
            if (brush != null && __instance.GetRightItem() == brush) {
                __state = brush;
                __instance.m_rightItem = null;
            }
        }

        [HarmonyPostfix]
        private static void Postfix(Humanoid __instance, ItemDrop.ItemData __state) {
            if (__state == null) {
                return;
            }

            __instance.m_rightItem = __state;

            // A player shows the brush's model in the right hand.
            if (__instance is Player player) {
                // The visible item is chosen by the stable hash of the drop prefab's name,
                // together with the item's quality.
                player.m_visEquipment?.SetRightItem(__state.m_dropPrefab.name.GetStableHashCode(), __state.m_quality);
            }
        }
    }
}
