/*
 * Harmony prefix on BuildUi.NavigationUpdate. Returning false skips the original, so navigation
 * stops only while the panel is visible and the game's text box is open. A right-click that the
 * panel uses first has its BuildMenu button status reset.
 */
using HarmonyLib;
using PaintBrush.UI;
using UnityEngine;

namespace PaintBrush.Patches
{
    [HarmonyPatch(typeof(BuildUi), "NavigationUpdate")]
    internal static class BuildUi_NavigationUpdate_Patch
    {
        [HarmonyPrefix]
        private static bool Prefix()
        {
            if (!PaintPanel.Visible)
                return true;
            // Nothing the panel does may ride over somebody typing
            if (TextInput.IsVisible())
                return false;
            if (PaintPanel.UsesRightClick && Input.GetMouseButtonDown(1))
                ZInput.ResetButtonStatus("BuildMenu");
            return true;
        }
    }
}
