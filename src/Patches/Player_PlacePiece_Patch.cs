/*
 * Runs Auto-Paint around the game's placement of a piece: BeforePlace notes the selected piece,
 * and AfterPlace paints the instance that Piece_SetCreator_Patch caught.
 */
using HarmonyLib;
using PaintBrush.Core;
using PaintBrush.Painting;

namespace PaintBrush.Patches {
    [HarmonyPatch(typeof(Player), nameof(Player.PlacePiece))]
    [Feature(AutoPaint.Feature)]
    internal static class Player_PlacePiece_Patch {
        [HarmonyPrefix]
        private static void Prefix(Player __instance, Piece piece) {
            AutoPaint.BeforePlace(__instance, piece);
        }

        [HarmonyPostfix]
        private static void Postfix() {
            AutoPaint.AfterPlace();
        }
    }
}
