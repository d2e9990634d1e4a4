/*
 * Clears the game's debug flag around the local player's Update while a combo is held, and sets it
 * again afterwards.
 */
using HarmonyLib;
using PaintBrush.Core;

namespace PaintBrush.Patches {
    // Combo keys can overlap the game's debug keys, so debug mode is switched off for the
    // local player's update while a combo is down, and switched back on afterwards.
    [HarmonyPatch(typeof(Player), nameof(Player.Update))]
    [Feature("Combos skip debug keys")]
    internal static class Player_Update_DebugKeys_Patch {
        public const string Feature = "Combos skip debug keys";

        /// <summary>
        /// Harmony finds these methods by their names. __state records whether this prefix switched
        /// debug mode off, so the finalizer only puts back what was changed here, and it does so
        /// even if Update throws.
        /// </summary>
        private static void Prefix(Player __instance, out bool __state) {
            __state = Player.m_debugMode && __instance == Player.m_localPlayer && KeyBinding.AnyComboDown();
            if (__state) {
                Player.m_debugMode = false;
            }
        }

        private static void Finalizer(bool __state) {
            if (__state) {
                Player.m_debugMode = true;
            }
        }
    }
}
