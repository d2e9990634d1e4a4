/*
 * Offers each repair action to BrushTools first. A true from TryUse skips the game's Repair, and a
 * false lets it run.
 */
using HarmonyLib;
using PaintBrush.Brush;

namespace PaintBrush.Patches {
    // The brush works through the repair action. When it has handled the piece, the game's own
    // Repair is skipped.
    [HarmonyPatch(typeof(Player), nameof(Player.Repair))]
    internal static class Player_Repair_Patch {
        [HarmonyPrefix]
        private static bool Prefix(Player __instance, ItemDrop.ItemData toolItem, Piece repairPiece) {
            return !BrushTools.TryUse(__instance, toolItem, repairPiece);
        }
    }
}
