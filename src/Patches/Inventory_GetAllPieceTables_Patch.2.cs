/*
 * Adds the phantom brush's build piece table to the game's list of piece tables after the original
 * method has gathered them.
 */
using System.Collections.Generic;
using HarmonyLib;
using PaintBrush.Brush;

namespace PaintBrush.Patches;

[HarmonyPatch(typeof(Inventory), nameof(Inventory.GetAllPieceTables))]
internal static class Inventory_GetAllPieceTables_Patch
{
    [HarmonyPostfix]
    private static void Postfix(List<PieceTable> tables)
    {
        var table = PhantomBrush.Item?.m_shared?.m_buildPieces;
        // The Contains check keeps the table from appearing twice.
        if (table != null && !tables.Contains(table))
        {
            tables.Add(table);
        }
    }
}
