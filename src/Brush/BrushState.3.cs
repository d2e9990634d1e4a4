/*
 * Holds the player's brush colour as hue, saturation and value, a strength percent, a 16-slot
 * palette and up to 8 recent colours, all as static state. Sync loads them from the player's
 * custom data when the player changes. Every setter limits its input, bumps Version and writes
 * everything back through Save. Readers such as the brush model compare Version to know when to
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace PaintBrush.Brush
{
    // The player's brush settings, kept in the player's custom data.
    internal static class BrushState
    {
        public const int PaletteSize = 16;
        public const int RecentSize = 8;

        private const string ColourKey = "PaintBrush_Colour";
        private const string PaletteKey = "PaintBrush_Palette";
        private const string RecentKey = "PaintBrush_Recent";

        // The player whose data was last loaded; loaded again only when the player changes.
        private static Player _loadedFor;

        // Bumped whenever any of it changes.
        public static int Version { get; private set; }

        // Stored as hue, saturation and value.
        public static float Hue { get; private set; } = 28f / 360f;
        public static float Saturation { get; private set; } = 0.75f;
        public static float Value { get; private set; } = 0.75f;
        public static int Strength { get; private set; } = 80;

        // Slots may be empty, so a colour keeps its position.
        public static Color32?[] Palette { get; } = new Color32?[PaletteSize];
        public static List<Color32> Recent { get; } = new List<Color32>();

        /// <summary>
        /// Computed from the HSV fields on every read and turned into byte channels.
        /// </summary>
        public static Color32 Color
        {
            get => UnityEngine.Color.HSVToRGB(Hue, Saturation, Value);
        }

        // What leaves the brush.
        public static Painting.PaintColor Paint
        {
            // Combines Color with Strength read as a percentage.
            get => Painting.PaintColor.FromPercent(Color, Strength);
        }

        // Reads the saved values whenever the player changes.
        public static void Sync(Player player)
        {
            // The same reference means nothing to reload. A null player clears _loadedFor, so Save
            // stops writing, and Version still bumps on any switch.
            if (player == _loadedFor) return;
            _loadedFor = player;
            if (player != null) Load(player.m_customData);
            Version++;
        }

        public static void SetHsv(float hue, float saturation, float value)
        {
            // Hue wraps, so 1.25 becomes 0.25; saturation and value are clamped to 0 to 1.
            Hue = Mathf.Repeat(hue, 1f);
            Saturation = Mathf.Clamp01(saturation);
            Value = Mathf.Clamp01(value);
            Changed();
        }

        // Keeps the hue where a colour has no saturation, and the saturation where it is black.
        public static void SetColor(Color32 color)
        {
            UnityEngine.Color.RGBToHSV(color, out float hue, out float saturation, out float value);
            // RGBToHSV reports hue 0 for greys and saturation 0 for black. Keeping the old values
            // means that raising the value again brings the previous tint back instead of grey or
            // red.
            if (value > 0f && saturation > 0f) Hue = hue;
            if (value > 0f) Saturation = saturation;
            Value = value;
            Changed();
        }

        public static void SetStrength(int percent)
        {
            Strength = Mathf.Clamp(percent, 0, 100);
            Changed();
        }

        // With color null the slot is emptied.
        public static void SetPaletteSlot(int index, Color32? color)
        {
            // Out-of-range indices are ignored without changing Version.
            if (index < 0 || index >= PaletteSize) return;
            Palette[index] = color;
            Changed();
        }

        // A colour moves to the front rather than appearing twice.
        public static void AddRecent()
        {
            Color32 color = Color;
            // Matched on red, green and blue only, so alpha plays no part.
            Recent.RemoveAll(c => Same(c, color));
            Recent.Insert(0, color);
            // Keeps at most RecentSize entries, dropping the oldest from the end.
            if (Recent.Count > RecentSize) Recent.RemoveRange(RecentSize, Recent.Count - RecentSize);
            Changed();
        }

        // Six uppercase hex digits.
        public static string ToHex(Color32 color)
        {
            return color.r.ToString("X2", CultureInfo.InvariantCulture) +
                   color.g.ToString("X2", CultureInfo.InvariantCulture) +
                   color.b.ToString("X2", CultureInfo.InvariantCulture);
        }

        public static bool TryParseHex(string text, out Color32 color)
        {
            color = default;
            // Surrounding spaces and any leading '#' are dropped. HexNumber rejects signs, so only
            // six hex digits pass: "#102030" gives red 16, green 32 and blue 48.
            text = text?.Trim().TrimStart('#');
            if (text == null || text.Length != 6 || !int.TryParse(text, NumberStyles.HexNumber,
                    CultureInfo.InvariantCulture, out int value))
            {
                return false;
            }
            // The byte casts keep the low eight bits of each shift; alpha is always opaque.
            color = new Color32((byte)(value >> 16), (byte)(value >> 8), (byte)value, 255);
            return true;
        }

        private static bool Same(Color32 a, Color32 b) => a.r == b.r && a.g == b.g && a.b == b.b;

        private static void Changed()
        {
            Version++;
            Save();
        }

        private static readonly string[] DefaultPalette =
        {
            "7A1F1F", "B5651D", "D9B44A", "3E6B3A", "2E4E7A", "5B3A6E", "EDE6D6", "2A2A2A",
        };

        /// <summary>
        /// Values whose key is missing or fails to parse keep their current state, not defaults. A
        /// missing palette key falls back to DefaultPalette, filling slots 0 to 7 and leaving 8 to
        /// 15 empty; empty or bad entries in a saved palette become empty slots at the same
        /// position.
        /// </summary>
        private static void Load(Dictionary<string, string> data)
        {
            if (data.TryGetValue(ColourKey, out string colour))
            {
                string[] parts = colour.Split(',');
                if (parts.Length == 4 &&
                    float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float hue) &&
                    float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float saturation) &&
                    float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float value) &&
                    int.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out int strength))
                {
                    Hue = Mathf.Repeat(hue, 1f);
                    Saturation = Mathf.Clamp01(saturation);
                    Value = Mathf.Clamp01(value);
                    Strength = Mathf.Clamp(strength, 0, 100);
                }
            }

            string[] paletteParts = data.TryGetValue(PaletteKey, out string palette)
                ? palette.Split(',')
                : DefaultPalette;
            for (int i = 0; i < PaletteSize; i++)
            {
                Palette[i] = i < paletteParts.Length && TryParseHex(paletteParts[i], out Color32 c)
                    ? c
                    : (Color32?)null;
            }

            Recent.Clear();
            if (data.TryGetValue(RecentKey, out string recent))
            {
                foreach (string part in recent.Split(','))
                {
                    // Stops at RecentSize even if more were saved.
                    if (Recent.Count >= RecentSize) break;
                    if (TryParseHex(part, out Color32 c)) Recent.Add(c);
                }
            }
        }

        private static void Save()
        {
            if (_loadedFor == null) return;
            Dictionary<string, string> data = _loadedFor.m_customData;

            // "R" writes the floats in round-trip form so Load gets back exactly the same values.
            data[ColourKey] = string.Join(",",
                Hue.ToString("R", CultureInfo.InvariantCulture),
                Saturation.ToString("R", CultureInfo.InvariantCulture),
                Value.ToString("R", CultureInfo.InvariantCulture),
                Strength.ToString(CultureInfo.InvariantCulture));

            string[] paletteParts = new string[PaletteSize];
            for (int i = 0; i < PaletteSize; i++)
            {
                // Empty slots write an empty string, so the commas keep each colour at its index.
                paletteParts[i] = Palette[i].HasValue ? ToHex(Palette[i].Value) : "";
            }
            data[PaletteKey] = string.Join(",", paletteParts);

            string[] recentParts = new string[Recent.Count];
            for (int i = 0; i < Recent.Count; i++) recentParts[i] = ToHex(Recent[i]);
            // An empty list saves as an empty string, which Load splits into one entry that fails
            // to parse, giving an empty list again.
            data[RecentKey] = string.Join(",", recentParts);
        }
    }
}
