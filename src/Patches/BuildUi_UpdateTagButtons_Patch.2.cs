/*
 * Low-priority postfix on BuildUi.UpdateTagButtons, so it runs after higher-priority postfixes and
 * hands the updated build UI to MenuTitle. The Feature attribute tags it with the "Menu title"
 * feature.
 */
using HarmonyLib;
using PaintBrush.Core;
using PaintBrush.UI;

namespace PaintBrush.Patches
{
    [HarmonyPatch(typeof(BuildUi), "UpdateTagButtons")]
    [Feature(BuildUi_UpdateTagButtons_Patch.Feature)]
    internal static class BuildUi_UpdateTagButtons_Patch
    {
        public const string Feature = "Menu title";
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Low)]
        private static void Postfix(BuildUi __instance)
        {
            MenuTitle.AfterUpdateTagButtons(__instance);
        }
    }
}
