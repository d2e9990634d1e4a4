/*
 * Switches the brush tools off the repair setting only while BuildUi.UpdatePieceButtons runs. The
 * finalizer switches it back after the original, and Harmony runs finalizers whether or not the
 * original throws.
 */
using HarmonyLib;

namespace PaintBrush.Patches
{
    [HarmonyPatch(typeof(BuildUi), "UpdatePieceButtons")]
    internal static class BuildUi_UpdatePieceButtons_Patch
    {
        [HarmonyPrefix]
        private static void Prefix()
        {
            PaintBrush.Brush.BrushPrefabs.SetToolsAsRepair(false);
        }
        [HarmonyFinalizer]
        private static void Finalizer()
        {
            PaintBrush.Brush.BrushPrefabs.SetToolsAsRepair(true);
        }
    }
}
