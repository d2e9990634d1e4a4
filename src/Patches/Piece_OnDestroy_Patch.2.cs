/*
 * Runs PaintedPieces' cleanup for a piece before the game's own OnDestroy runs.
 */
using HarmonyLib;
using PaintBrush.Painting;

namespace PaintBrush.Patches;

[HarmonyPatch(typeof(Piece), nameof(Piece.OnDestroy))]
internal static class Piece_OnDestroy_Patch
{
    [HarmonyPrefix]
    private static void Prefix(Piece __instance)
    {
        PaintedPieces.OnPieceDestroy(__instance);
    }
}
