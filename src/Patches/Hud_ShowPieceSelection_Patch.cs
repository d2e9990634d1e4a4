/*
 * Tells the paint panel that the build menu has opened, so the brush table's grid is hidden at once.
 */
using HarmonyLib;
using PaintBrush.UI;

namespace PaintBrush.Patches {
    [HarmonyPatch(typeof(Hud), nameof(Hud.ShowPieceSelection))]
    internal static class Hud_ShowPieceSelection_Patch {
        [HarmonyPostfix]
        private static void Postfix(Hud __instance) {
            PaintPanel.MenuOpened(__instance.m_buildUi);
        }
    }
}
