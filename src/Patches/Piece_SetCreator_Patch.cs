/*
 * The game marks the instance it has just placed with its creator; Auto-Paint picks it up here.
 */
using HarmonyLib;
using PaintBrush.Core;
using PaintBrush.Painting;

namespace PaintBrush.Patches {
    [HarmonyPatch(typeof(Piece), nameof(Piece.SetCreator))]
    [Feature(AutoPaint.Feature)]
    internal static class Piece_SetCreator_Patch {
        [HarmonyPostfix]
        private static void Postfix(Piece __instance) {
            AutoPaint.OnCreated(__instance);
        }
    }
}
