/*
 * Runs both sets of key hints after the game's UpdateHints. The brush's run first and the menu's
 * second, so the menu's changes come last.
 */
using HarmonyLib;
using PaintBrush.Core;
using PaintBrush.UI;

namespace PaintBrush.Patches {
    // After the game has set up its key hints, the brush's and the menu's own hints are applied.
    [HarmonyPatch(typeof(KeyHints), nameof(KeyHints.UpdateHints))]
    [Feature("Key hints")]
    internal static class KeyHints_UpdateHints_Patch {
        public const string Feature = "Key hints";

        [HarmonyPostfix]
        private static void Postfix(KeyHints __instance) {
            BrushKeyHints.AfterUpdateHints(__instance);
            MenuKeyHints.AfterUpdateHints(__instance);
        }
    }
}
