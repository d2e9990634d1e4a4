/*
 * Skips the game's piece highlight whenever PaintPreview says to hide it, so the preview shows the
 * paint's true colour.
 */
using HarmonyLib;
using PaintBrush.Brush;
using PaintBrush.Core;

namespace PaintBrush.Patches;

[HarmonyPatch(typeof(WearNTear), nameof(WearNTear.Highlight))]
[Feature("True colour preview")]
internal static class WearNTear_Highlight_Patch
{
    public const string Feature = "True colour preview";

    [HarmonyPrefix]
    private static bool Prefix(WearNTear __instance)
    {
        return !PaintPreview.HidesHighlight(__instance);
    }
}
