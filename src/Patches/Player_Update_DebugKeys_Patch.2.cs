/*
 * Turns debug mode off for the local player's Update while a key combo is held, so debug-mode keys
 * don't fire alongside the combo. Harmony finds Prefix and Finalizer by name. The finalizer
 * restores the flag even when Update throws, and only when the prefix cleared it.
 */
using HarmonyLib;
using PaintBrush.Core;

namespace PaintBrush.Patches;

[HarmonyPatch(typeof(Player), nameof(Player.Update))]
[Feature("Combos skip debug keys")]
internal static class Player_Update_DebugKeys_Patch
{
    public const string Feature = "Combos skip debug keys";

    private static void Prefix(Player __instance, out bool __state)
    {
        __state = Player.m_debugMode
                  && __instance == Player.m_localPlayer
                  && KeyBinding.AnyComboDown();
        if (__state)
        {
            Player.m_debugMode = false;
        }
    }

    private static void Finalizer(bool __state)
    {
        if (__state)
        {
            Player.m_debugMode = true;
        }
    }
}
