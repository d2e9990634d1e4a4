/*
 * Turns a palette into a "PB1:" code and back. Encode writes the name and the slots as hex joined
 * by commas, stopping after the last filled slot. TryDecode reads that form and rejects anything
 * it can't parse.
 */
using PaintBrush.Brush;
using UnityEngine;

namespace PaintBrush.Palettes {
    // A palette as one line of text, for copying between computers. An empty slot leaves a
    // gap in the list rather than shifting the colours after it.
    internal static class PaletteCode {
        private const string Prefix = "PB1:";

        /// <summary>
        /// An empty palette encodes as the prefix, the name and a colon with nothing after it.
        /// </summary>
        public static string Encode(Palette palette) {
            string[] slots = new string[Palette.Size];
            // Index of the last filled slot. Empty slots after it are left out of the code, so
            // filling slots 0 and 2 gives "PB1:Name:7A1F1F,,D9B44A".
            int last = -1;
            for (int i = 0; i < slots.Length; i++) {
                Color32? color = palette.Colors[i];
                slots[i] = color.HasValue ? BrushState.ToHex(color.Value) : "";
                if (color.HasValue) {
                    last = i;
                }
            }

            // The name can't carry the separator, or Decode would split it in two.
            return Prefix + palette.Name.Replace(":", "") + ":" + string.Join(",", slots, 0, last + 1);
        }

        // False unless the text is a palette code with at least one colour in it. The
        // name goes through the library's own checks when the palette is added, so a
        // bad one is recovered there rather than refused here.
        public static bool TryDecode(string text, out Palette palette) {
            palette = null;
            // Spaces and surrounding backticks are removed before the prefix is checked.
            text = text?.Trim().Trim('`').Trim();
            // The prefix is matched without regard to case.
            if (string.IsNullOrEmpty(text) || !text.StartsWith(Prefix, System.StringComparison.OrdinalIgnoreCase)) {
                return false;
            }

            // The text is split at the first colon only, so the name is everything before it and
            // the slots are everything after.
            string[] parts = text.Substring(Prefix.Length).Split(new[] { ':' }, 2);
            if (parts.Length != 2) {
                return false;
            }

            // A blank name becomes "Palette".
            string name = parts[0].Trim();
            palette = new Palette(name.Length > 0 ? name : "Palette");

            string[] slots = parts[1].Split(',');
            bool any = false;
            // Slots past the 24th are ignored. A shorter list leaves the slots after it empty.
            for (int i = 0; i < Palette.Size && i < slots.Length; i++) {
                if (BrushState.TryParseHex(slots[i], out Color32 color)) {
                    palette.Colors[i] = color;
                    any = true;
                } else if (slots[i].Trim().Length > 0) {
                    // A blank slot is a gap, but text that isn't a colour rejects the whole code.
                    return false;
                }
            }

            // A code whose slots are all blank is rejected.
            return any;
        }
    }
}
