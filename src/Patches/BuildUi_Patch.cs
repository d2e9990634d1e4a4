using HarmonyLib;

namespace PaintBrush.Patches
{
    /// <summary>
    /// Tools are not treated as repair tools while the piece buttons are
    /// rebuilt, and are set back afterwards even if the rebuild throws.
    /// </summary>
    [HarmonyPatch(typeof(BuildUi), nameof(BuildUi.UpdatePieceButtons))]
    internal static class BuildUi_UpdatePieceButtons_Patch
    {
        [HarmonyPrefix]
        private static void Prefix()
        {
            // The prefix returns nothing, so the original rebuild always runs.
            Brush.BrushPrefabs.SetToolsAsRepair(false);
        }

        [HarmonyFinalizer]
        private static void Finalizer()
        {
            // A finalizer runs whether or not the rebuild threw. Returning nothing leaves any
            // exception to propagate.
            Brush.BrushPrefabs.SetToolsAsRepair(true);
        }
    }

    /// <summary>
    /// Runs late, after most other postfixes of the same method, so the menu
    /// title set here is not overwritten by them.
    /// </summary>
    [HarmonyPatch(typeof(BuildUi), nameof(BuildUi.UpdateTagButtons))]
    internal static class BuildUi_UpdateTagButtons_Patch
    {
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Low)]
        private static void Postfix(BuildUi __instance)
        {
            UI.MenuTitle.AfterUpdateTagButtons(__instance);
        }
    }

    /// <summary>
    /// Takes the phantom brush out of the right hand while the visible
    /// equipment is set up, then puts it back and shows its model directly.
    /// </summary>
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.SetupVisEquipment))]
    internal static class Humanoid_SetupVisEquipment_Patch
    {
        [HarmonyPrefix]
        private static void Prefix(Humanoid __instance, out ItemDrop.ItemData __state)
        {
            // __state carries the phantom to the postfix. It stays null when the phantom is not in
            // the right hand, and the postfix then does nothing.
            ItemDrop.ItemData phantom = Brush.PhantomBrush.Item;
            __state = null;

            if (phantom != null && __instance.GetRightItem() == phantom)
            {
                __state = phantom;
                // Clearing the field makes the setup treat the right hand as empty.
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

            // The item goes back before the model is shown, so the hand holds the phantom again
            // after the call.
            __instance.m_rightItem = __state;

            if (__instance is Player player)
            {
                // The model is set from the stable hash of the drop prefab's name, with ?.
                // skipping players without visible equipment.
                player.m_visEquipment?.SetRightItem(
                    __state.m_dropPrefab.name.GetStableHashCode(),
                    __state.m_quality
                );
            }
        }
    }

    /// <summary>
    /// The phantom brush counts as being in every inventory.
    /// </summary>
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.ContainsItem))]
    internal static class Inventory_ContainsItem_Patch
    {
        [HarmonyPrefix]
        private static bool Prefix(ItemDrop.ItemData item, ref bool __result)
        {
            // Returning false skips the original check, leaving __result true for the phantom.
            if (Brush.PhantomBrush.Item != null && item == Brush.PhantomBrush.Item)
            {
                __result = true;
                return false;
            }

            return true;
        }
    }
}
