/*
 * Hands each piece to PaintedPieces once the game's own Awake has finished for it.
 */
using HarmonyLib;
using PaintBrush.Painting;

namespace PaintBrush.Patches;

[HarmonyPatch(typeof(Piece), nameof(Piece.Awake))]
internal static class Piece_Awake_Patch
{
    [HarmonyPostfix]
    private static void Postfix(Piece __instance)
    {
        PaintedPieces.OnPieceAwake(__instance);
    }
}
