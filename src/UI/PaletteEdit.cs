/*
 * Guards every edit and lock toggle on the active palette. Built-in palettes are refused with a
 * message, locked ones go through a yes/no unlock popup, and unlocked ones run the edit directly.
 * Each entry point returns early while another popup is visible, so popups are not stacked.
 * Messages go to the local player's centre HUD and are dropped when there is no local player.
 */
using System;
using PaintBrush.Palettes;

namespace PaintBrush.UI
{
    internal static class PaletteEdit
    {
        // Every route into a change to the active palette goes through this, so the lock needs enforcing in exactly one place
        public static void Run(Func<bool> edit)
        {
            if (UnifiedPopup.IsVisible())
                return;
            Palette palette = PaletteLibrary.Active;
            if (palette.IsBuiltIn)
            {
                Message("$paintbrush_msg_builtin_locked");
                return;
            }
            if (palette.Locked)
                AskUnlock(palette, edit);
            else
                edit();
        }
        public static void ToggleLock()
        {
            if (UnifiedPopup.IsVisible())
                return;
            Palette palette = PaletteLibrary.Active;
            // A false result from SetLocked is reported as the built-in lock. On success,
            // palette.Locked already holds the new state, so the message names the state just set.
            if (!PaletteLibrary.SetLocked(palette, !palette.Locked))
                Message("$paintbrush_msg_builtin_locked");
            else
                Message(Localization.instance.Localize(palette.Locked ? "$paintbrush_msg_palette_locked" : "$paintbrush_msg_palette_unlocked", palette.Name));
        }
        public static void AskUnlock(Palette palette, Func<bool> then)
        {
            // No popup to ask with - editing is refused, loudly, rather than silently unlocking anything
            if (!UnifiedPopup.IsAvailable() || UnifiedPopup.IsVisible())
            {
                Message(Localization.instance.Localize("$paintbrush_msg_unlock_first", palette.Name));
                return;
            }
            // Yes pops the popup, unlocks, and runs the edit only if the same palette is still
            // active, which guards against the selection changing while the popup was open. No
            // only pops. The bool the edit returns is not used.
            UnifiedPopup.Push(new YesNoPopup(Localization.instance.Localize("$paintbrush_unlock_header"), Localization.instance.Localize("$paintbrush_unlock_text", palette.Name), () =>
            {
                UnifiedPopup.Pop();
                PaletteLibrary.SetLocked(palette, false);
                if (then != null && PaletteLibrary.Active == palette)
                    then();
            }, UnifiedPopup.Pop, false, false));
        }
        private static void Message(string text)
        {
            if (Player.m_localPlayer != null)
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, text);
        }
    }
}
