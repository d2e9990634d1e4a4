/*
 * Adds the phantom brush's piece table to whatever list GetAllPieceTables has built.
 */
using System.Collections.Generic;
using HarmonyLib;
using PaintBrush.Brush;
using UnityEngine;

namespace PaintBrush.Patches {
    // Adds the brush's piece table to the inventory's list, so the build menu has a row for it
    // even though nothing in the inventory carries it.
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.GetAllPieceTables))]
    internal static class Inventory_GetAllPieceTables_Patch {
        [HarmonyPostfix]
        private static void Postfix(List<PieceTable> tables) {
            // With no brush item, or no piece table on it, the list is left alone.
            PieceTable table = PhantomBrush.Item?.m_shared?.m_buildPieces;

            // The Contains check stops the table from being listed twice when it is already in the
            // list.
            if (table != null && !tables.Contains(table)) {
                tables.Add(table);
            }
        }
    }
}
