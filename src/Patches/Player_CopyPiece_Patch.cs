/*
 * Makes Player.CopyPiece report no copy while the brush is equipped, and leaves it to the game
 * otherwise.
 */
using HarmonyLib;
using PaintBrush.Brush;

namespace PaintBrush.Patches {
    // While the brush is equipped, a build piece offers no copy. The brush only paints them, and
    // CopyPiece would hand back a build menu entry that places one.
    [HarmonyPatch(typeof(Player), nameof(Player.CopyPiece))]
    internal static class Player_CopyPiece_Patch {
        [HarmonyPrefix]
        private static bool Prefix(Player __instance, ref bool __result) {
            if (!BrushTools.IsEquipped(__instance)) {
                return true;
            }

            // Returning false skips the original CopyPiece, so the caller sees false.
            __result = false;
            return false;
        }
    }
}
