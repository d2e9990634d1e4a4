/*
 * Lets the brush tools take over a repair: when BrushTools.TryUse handles the tool and piece,
 * returning false skips the game's own repair.
 */
using HarmonyLib;
using PaintBrush.Brush;

namespace PaintBrush.Patches;

[HarmonyPatch(typeof(Player), nameof(Player.Repair))]
internal static class Player_Repair_Patch
{
    [HarmonyPrefix]
    private static bool Prefix(Player __instance, ItemDrop.ItemData toolItem, Piece repairPiece)
    {
        return !BrushTools.TryUse(__instance, toolItem, repairPiece);
    }
}
