/*
 * Keeps the phantom brush out of the game's own right-hand equipment setup. The prefix takes it
 * off m_rightItem and passes it through __state. The postfix puts it back and, for a player, sets
 * the right-hand visual directly from the item's prefab name hash and quality.
 */
using HarmonyLib;
using PaintBrush.Brush;

namespace PaintBrush.Patches;

[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.SetupVisEquipment))]
internal static class Humanoid_SetupVisEquipment_Patch
{
    [HarmonyPrefix]
    private static void Prefix(Humanoid __instance, out ItemDrop.ItemData __state)
    {
        var item = PhantomBrush.Item;
        __state = null;
        if (item != null && __instance.GetRightItem() == item)
        {
            __state = item;
            // Cleared only for the duration of the call; the postfix restores it.
            __instance.m_rightItem = null;
        }
    }

    [HarmonyPostfix]
    private static void Postfix(Humanoid __instance, ItemDrop.ItemData __state)
    {
        if (__state == null)
        {
            return;
        }

        __instance.m_rightItem = __state;
        if (__instance is Player player)
        {
            player.m_visEquipment?.SetRightItem(__state.m_dropPrefab.name.GetStableHashCode(), __state.m_quality);
        }
    }
}
