/*
 * Clears the brush tools' repair flag for the build menu's piece button update and sets it again
 * once the update is over.
 */
using HarmonyLib;
using PaintBrush.Brush;

namespace PaintBrush.Patches {
    // The brush tools are marked as repair tools, but the build menu has to lay out their pieces
    // as for building, so the flag is cleared for the update and restored afterwards. The restore
    // is in a finalizer so an exception in there can't leave the tools unmarked.
    [HarmonyPatch(typeof(BuildUi), nameof(BuildUi.UpdatePieceButtons))]
    internal static class BuildUi_UpdatePieceButtons_Patch {
        /// <summary>
        /// Runs before the game lays out the piece buttons, so they are built while the tools look
        /// like build tools.
        /// </summary>
        [HarmonyPrefix]
        private static void Prefix() {
            BrushPrefabs.SetToolsAsRepair(false);
        }

        /// <summary>
        /// Harmony runs a finalizer even when the original throws, and one returning void lets the
        /// exception carry on.
        /// </summary>
        [HarmonyFinalizer]
        private static void Finalizer() {
            BrushPrefabs.SetToolsAsRepair(true);
        }
    }
}
