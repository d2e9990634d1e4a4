/*
 * After the game refreshes its key hints, lets the brush hints and then the menu hints adjust
 * them, so the menu's changes are applied last.
 */
using HarmonyLib;
using PaintBrush.Core;
using PaintBrush.UI;

namespace PaintBrush.Patches;

[HarmonyPatch(typeof(KeyHints), nameof(KeyHints.UpdateHints))]
[Feature("Key hints")]
internal static class KeyHints_UpdateHints_Patch
{
    public const string Feature = "Key hints";

    [HarmonyPostfix]
    private static void Postfix(KeyHints __instance)
    {
        BrushKeyHints.AfterUpdateHints(__instance);
        MenuKeyHints.AfterUpdateHints(__instance);
    }
}
