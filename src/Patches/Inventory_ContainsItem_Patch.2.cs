/*
 * Makes Inventory.ContainsItem report true for the phantom brush item and skips the original
 * check, so the brush counts as present whatever the inventory holds.
 */
using HarmonyLib;
using PaintBrush.Brush;

namespace PaintBrush.Patches;

[HarmonyPatch(typeof(Inventory), nameof(Inventory.ContainsItem))]
internal static class Inventory_ContainsItem_Patch
{
    [HarmonyPrefix]
    private static bool Prefix(ItemDrop.ItemData item, ref bool __result)
    {
        if (PhantomBrush.Item != null && item == PhantomBrush.Item)
        {
            __result = true;
            return false;
        }

        return true;
    }
}
