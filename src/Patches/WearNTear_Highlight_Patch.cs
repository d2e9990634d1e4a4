/*
 * Skips WearNTear.Highlight for a piece whenever PaintPreview says its preview is showing.
 */
using HarmonyLib;
using PaintBrush.Brush;
using PaintBrush.Core;

namespace PaintBrush.Patches {
    // The highlight tints the piece, so while a paint preview is shown on it the highlight is
    // skipped and the preview shows its true colour.
    [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.Highlight))]
    [Feature("True colour preview")]
    internal static class WearNTear_Highlight_Patch {
        public const string Feature = "True colour preview";

        [HarmonyPrefix]
        private static bool Prefix(WearNTear __instance) {
            // Returning false skips the original Highlight, so the piece keeps the preview's
            // colours.
            return !PaintPreview.HidesHighlight(__instance);
        }
    }
}
