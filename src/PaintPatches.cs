/*
 * Harmony hooks that apply a piece's stored paint once it wakes, and clear its painted materials
 * as it is destroyed.
 */
using HarmonyLib;
using PaintBrush.Painting;
using UnityEngine;

namespace PaintBrush;

internal static class PaintPatches
{
    [HarmonyPatch(typeof(Piece), nameof(Piece.Awake))]
    private static class Piece_Awake_Patch
    {
        /// <summary>
        /// A postfix, so the stored paint is read after the game's own Awake has run.
        /// </summary>
        private static void Postfix(Piece __instance) => PaintedPieces.OnPieceAwake(__instance);
    }

    [HarmonyPatch(typeof(Piece), nameof(Piece.OnDestroy))]
    private static class Piece_OnDestroy_Patch
    {
        /// <summary>
        /// A prefix, so slots are cleared before the game's own OnDestroy runs.
        /// </summary>
        private static void Prefix(Piece __instance) => PaintedPieces.OnPieceDestroy(__instance);
    }
}
