using System.Collections.Generic;
using PaintBrush.Painting;
using UnityEngine;

namespace PaintBrush.Brush
{
    // The brush's colour, strength, recent colours and shade row, kept in the player's custom data.
    internal static class BrushState
    {
        /// <summary>
        /// Recent never holds more than this: AddRecent trims to it and Load stops reading past it.
        /// </summary>
        public const int RecentSize = 16;
        public const int ShadeCount = 9;
        private const int BaseShade = 4;       // the picked colour, in the middle of the row
        /// <summary>
        /// Slots read from an older save's palette; any slot the saved text lacks or can't parse
        /// becomes empty.
        /// </summary>
        private const int OldPaletteSize = 24;

        private const string ColourKey = "PaintBrush_Colour";
        private const string OldPaletteKey = "PaintBrush_Palette";
        private const string PaletteNameKey = "PaintBrush_PaletteName";
        private const string RecentKey = "PaintBrush_Recent";

        public static float Hue { get; private set; } = 28f / 360f;
        public static float Saturation { get; private set; } = 0.75f;
        public static float Value { get; private set; } = 0.75f;
        public static int Strength { get; private set; } = 80;
        public static List<Color32> Recent { get; } = new List<Color32>();

        // The active palette's colours.
        public static Color32?[] Palette => Palettes.PaletteLibrary.Active.Colors;

        /// <summary>
        /// Raised on every change and on each switch of player, so anything that draws the brush
        /// can redraw when its stored copy differs.
        /// </summary>
        public static int Version { get; private set; }
        public static int ShadeIndex { get; private set; } = BaseShade;

        private static Player _loadedFor;
        private static Color32? _shadeBase; // the colour the shades were taken from, null while they go with it

        public static Color32 Color => UnityEngine.Color.HSVToRGB(Hue, Saturation, Value);
        public static PaintColor Paint => PaintColor.FromPercent(Color, Strength);

        public static Color32 ShadeBase => _shadeBase ?? Color;

        /// <summary>
        /// Each step from the middle moves 0.15 towards black (below) or white (above): index 0 is
        /// the base 60% of the way to black, index 8 is 60% of the way to white, and index 4 is the
        /// base itself.
        /// </summary>
        public static Color32 Shade(int index)
        {
            Color32 baseColour = ShadeBase;

            return index < BaseShade
                ? UnityEngine.Color.Lerp(baseColour, UnityEngine.Color.black, (BaseShade - index) * 0.15f)
                : UnityEngine.Color.Lerp(baseColour, UnityEngine.Color.white, (index - BaseShade) * 0.15f);
        }

        // Picking a shade keeps the row it came from, and which one was picked, until the colour
        // is set anew.
        public static void UseShade(int index)
        {
            if (index < 0 || index >= ShadeCount)
            {
                return;
            }

            // Only the first pick fixes the base. Later picks still fan out from that colour, not
            // from the shade just applied, so the row stays put.
            _shadeBase ??= Color;
            ApplyRgb(Shade(index));
            ShadeIndex = index;
            Changed();
        }

        // A different player means a different save, and customData is the only player-side place
        // the mod can keep anything.
        public static void Sync(Player player)
        {
            // For the same player, or null again, nothing reloads and Version stays.
            if (player == _loadedFor)
            {
                return;
            }

            _loadedFor = player;

            // With no player, _loadedFor is null and Save writes nothing; the values in memory
            // stay as they were.
            if (player != null)
            {
                Load(player);
            }

            Version++;
        }

        // Moving the hue bar sends the shades off with the colour they fanned out from.
        public static void SetHsv(float hue, float saturation, float value)
        {
            // Hue wraps rather than clamps: 1.25 becomes 0.25.
            Hue = Mathf.Repeat(hue, 1f);
            Saturation = Mathf.Clamp01(saturation);
            Value = Mathf.Clamp01(value);
            ResetShades();
            Changed();
        }

        public static void SetColor(Color32 color)
        {
            ApplyRgb(color);
            ResetShades();
            Changed();
        }

        // A colour with no saturation has no hue to report, so the hue already set is kept - and a
        // black one keeps the saturation too.
        private static void ApplyRgb(Color32 color)
        {
            UnityEngine.Color.RGBToHSV(color, out float hue, out float saturation, out float value);

            if (value > 0f && saturation > 0f)
            {
                Hue = hue;
            }

            if (value > 0f)
            {
                Saturation = saturation;
            }

            Value = value;
        }

        private static void ResetShades()
        {
            _shadeBase = null;
            ShadeIndex = BaseShade;
        }

        public static void SetStrength(int percent)
        {
            Strength = Mathf.Clamp(percent, 0, 100);
            Changed();
        }

        // Editing a palette leaves the colour alone, but what shows it still has to redraw.
        public static void PalettesChanged()
        {
            Changed();
        }

        public static void AddRecent()
        {
            Color32 color = Color;

            // Matching ignores alpha. A colour already in the list moves to the front instead of
            // appearing twice.
            Recent.RemoveAll(c => Same(c, color));
            Recent.Insert(0, color);

            if (Recent.Count > RecentSize)
            {
                Recent.RemoveRange(RecentSize, Recent.Count - RecentSize);
            }

            Changed();
        }

        /// <summary>
        /// Alpha is dropped: (255, 128, 0) gives "FF8000".
        /// </summary>
        public static string ToHex(Color32 color) =>
            color.r.ToString("X2", System.Globalization.CultureInfo.InvariantCulture)
            + color.g.ToString("X2", System.Globalization.CultureInfo.InvariantCulture)
            + color.b.ToString("X2", System.Globalization.CultureInfo.InvariantCulture);

        // Six hex digits, with or without a leading '#'.
        public static bool TryParseHex(string text, out Color32 color)
        {
            color = default;
            text = text?.Trim().TrimStart('#');

            // Exactly six digits keeps the value within 24 bits, so the shifts below give r, g and
            // b: "FF8000" is 255, 128, 0. Alpha is always 255.
            if (text == null || text.Length != 6 || !int.TryParse(text, System.Globalization.NumberStyles.HexNumber,
                System.Globalization.CultureInfo.InvariantCulture, out int value))
            {
                return false;
            }

            color = new Color32((byte)(value >> 16), (byte)(value >> 8), (byte)value, 255);

            return true;
        }

        private static bool Same(Color32 a, Color32 b) => a.r == b.r && a.g == b.g && a.b == b.b;

        /// <summary>
        /// Every change is written to customData at once.
        /// </summary>
        private static void Changed()
        {
            Version++;
            Save();
        }

        // ---------- persistence ----------

        private static void Load(Player player)
        {
            Dictionary<string, string> data = player.m_customData;

            if (data.TryGetValue(ColourKey, out string colour))
            {
                string[] parts = colour.Split(',');

                // All four fields must parse, or the saved colour is ignored and the current
                // values stay. Each is clamped as the setters do.
                if (parts.Length == 4
                    && float.TryParse(parts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float hue)
                    && float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float saturation)
                    && float.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value)
                    && int.TryParse(parts[3], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int strength))
                {
                    Hue = Mathf.Repeat(hue, 1f);
                    Saturation = Mathf.Clamp01(saturation);
                    Value = Mathf.Clamp01(value);
                    Strength = Mathf.Clamp(strength, 0, 100);
                }
            }

            // Cleared even with no saved list, so one character's recent colours never carry over
            // to another.
            Recent.Clear();

            if (data.TryGetValue(RecentKey, out string recent))
            {
                foreach (string hex in recent.Split(','))
                {
                    if (Recent.Count < RecentSize && TryParseHex(hex, out Color32 color))
                    {
                        Recent.Add(color);
                    }
                }
            }

            // The shade row isn't saved, so it starts afresh from the loaded colour.
            ResetShades();

            // A palette carried over from an older save is selected in place of the named one.
            string starter = data.TryGetValue(PaletteNameKey, out string named) ? named : null;

            // The library is loaded before the migration adds to it.
            Palettes.PaletteLibrary.Load();

            if (!MoveOldPalette(player))
            {
                Palettes.PaletteLibrary.Select(starter);
            }
        }

        // Older saves kept the palette in the player's customData; one that differs from the old
        // default becomes a copy in the library, under this character's name.
        private static bool MoveOldPalette(Player player)
        {
            if (!player.m_customData.TryGetValue(OldPaletteKey, out string saved))
            {
                return false;
            }

            // Removed before anything is compared, so the migration runs at most once per save,
            // even when nothing is copied.
            player.m_customData.Remove(OldPaletteKey);

            string[] parts = saved.Split(',');
            Palettes.Palette migrated = new Palettes.Palette(
                Localization.instance.Localize("$paintbrush_palette_migrated", player.GetPlayerName()), null);

            bool differs = false;

            for (int i = 0; i < OldPaletteSize; i++)
            {
                migrated.Colors[i] = i < parts.Length && TryParseHex(parts[i], out Color32 color) ? color : (Color32?)null;
                differs |= !Palettes.PaletteLibrary.Same(migrated.Colors[i],
                    i < Palettes.StarterPalettes.OldDefault.Length
                    && TryParseHex(Palettes.StarterPalettes.OldDefault[i], out Color32 old) ? old : (Color32?)null);
            }

            // Identical to the old default: nothing is added and the named palette is selected as
            // usual.
            if (!differs)
            {
                return false;
            }

            Palettes.PaletteLibrary.Add(migrated);

            return true;
        }

        private static void Save()
        {
            // Until a player is synced there is nowhere to write.
            if (_loadedFor == null)
            {
                return;
            }

            Dictionary<string, string> data = _loadedFor.m_customData;
            var ci = System.Globalization.CultureInfo.InvariantCulture;

            // "R" round-trips each float exactly. The invariant culture keeps a decimal comma from
            // clashing with the comma separator that Load splits on.
            data[ColourKey] = string.Join(",",
                Hue.ToString("R", ci), Saturation.ToString("R", ci), Value.ToString("R", ci), Strength.ToString(ci));
            data[PaletteNameKey] = Palettes.PaletteLibrary.Active.Name;

            string[] hex = new string[Recent.Count];
            for (int i = 0; i < Recent.Count; i++)
            {
                hex[i] = ToHex(Recent[i]);
            }

            // An empty list saves as an empty string, which Load reads as one unparseable entry
            // and skips.
            data[RecentKey] = string.Join(",", hex);
        }
    }
}
