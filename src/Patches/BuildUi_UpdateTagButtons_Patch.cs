/*
 * Passes the build menu to MenuTitle each time the game has refreshed its tag buttons.
 */
using HarmonyLib;
using PaintBrush.Core;
using PaintBrush.UI;

namespace PaintBrush.Patches {
    // Runs late, after other postfixes have set up the tag buttons, so MenuTitle sees
    // what's there.
    [HarmonyPatch(typeof(BuildUi), nameof(BuildUi.UpdateTagButtons))]
    [Feature("Menu title")]
    internal static class BuildUi_UpdateTagButtons_Patch {
        public const string Feature = "Menu title";

        [HarmonyPostfix]
        [HarmonyPriority(Priority.Low)]
        private static void Postfix(BuildUi __instance) {
            // Harmony fills __instance with the BuildUi whose UpdateTagButtons has just run.
            MenuTitle.AfterUpdateTagButtons(__instance);
        }
    }
}
