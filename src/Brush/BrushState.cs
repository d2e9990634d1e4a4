/*
 * Keeps the brush's colour as hue, saturation and value with a strength percent, plus the
 * auto-paint flag, the recent swatches and the shade run, all as shared static state. Sync ties
 * that state to one player: a new player triggers Load from its custom data. Every later setter
 * goes through Changed, which bumps Version and writes everything back to that player through
 * Save. Shades are computed from a base colour captured on the first pick, so stepping between
 * them does not drift. Load also moves a palette from the older per-character key into the palette
 * library when it differs from the old stock one.
 */
using System.Collections.Generic;
using System.Globalization;
using PaintBrush.Painting;
using PaintBrush.Palettes;
using UnityEngine;

namespace PaintBrush.Brush
{
    internal static class BrushState
    {
        /// <summary>How many recent swatches the bar keeps.</summary>
        public const int RecentSize = 16;

        /// <summary>How many entries the shade run has, the base colour in the middle.</summary>
        public const int ShadeCount = 9;
        private const int BaseShade = 4;
        /// <summary>
        /// Number of slots read from the old per-character palette; later entries are ignored.
        /// </summary>
        private const int MigratedSlots = 24;

        private const string ColourKey = "PaintBrush_Colour";
        private const string OldPaletteKey = "PaintBrush_Palette";
        private const string PaletteNameKey = "PaintBrush_PaletteName";
        private const string RecentKey = "PaintBrush_Recent";
        private const string AutoPaintKey = "PaintBrush_AutoPaint";

        /// <summary>Which player the local state was last read for; saves happen through it.</summary>
        private static Player _loadedFor;
        /// <summary>
        /// Null until a shade is picked; then it holds the wheel colour from before that pick, so
        /// the next shade is still measured from it.
        /// </summary>
        private static Color32? _shadeBase;

        public static void Sync(Player player)
        {
            // For the same player nothing is reloaded. A null player clears _loadedFor, so Save
            // then writes nothing, while Version still rises.
            if (player == _loadedFor)
                return;

            _loadedFor = player;

            if (player != null)
                Load(player);

            Version++;
        }

        public static float Hue { get; private set; } = 28f / 360f;
        public static float Saturation { get; private set; } = 0.75f;
        public static float Value { get; private set; } = 0.75f;
        public static int Strength { get; private set; } = 80;
        public static bool AutoPaint { get; private set; }

        /// <summary>Most recent first, no duplicates, capped at RecentSize.</summary>
        public static List<Color32> Recent { get; } = new();
        public static int ShadeIndex { get; private set; } = BaseShade;
        public static Color32?[] Palette => PaletteLibrary.Active.Colors;

        /// <summary>Bumped on every change, so the panel and bar wait until they are shown.</summary>
        public static int Version { get; private set; }

        public static Color32 Color => (Color32)UnityEngine.Color.HSVToRGB(Hue, Saturation, Value);
        public static PaintColor Paint => PaintColor.FromPercent(Color, Strength);

        /// <summary>The wheel colour the shade run is taken from.</summary>
        public static Color32 ShadeBase => _shadeBase ?? Color;

        /// <summary>0-3 are progressively darker, 5-8 lighter, measured from the base colour.</summary>
        public static Color32 Shade(int index)
        {
            Color32 baseColor = ShadeBase;
            // The step is 0.15 per index from the middle: index 0 is 60% toward black, index 2 is
            // 30% toward black, index 4 is the base itself and index 8 is 60% toward white.
            return (Color32)(index < BaseShade
                ? UnityEngine.Color.Lerp(baseColor, UnityEngine.Color.black, (BaseShade - index) * 0.15f)
                : UnityEngine.Color.Lerp(baseColor, UnityEngine.Color.white, (index - BaseShade) * 0.15f));
        }

        public static void UseShade(int index)
        {
            if (index < 0 || index >= ShadeCount)
                return;

            Color32 color = Shade(index);
            // Captured after the shade is computed but before ApplyRgb changes Color; moving this
            // below ApplyRgb would make the shade the new base.
            _shadeBase ??= Color;

            ApplyRgb(color);
            ShadeIndex = index;
            Changed();
        }

        public static void SetHsv(float hue, float saturation, float value)
        {
            // Hue wraps, so 1.25 becomes 0.25, while saturation and value are clamped to 0-1.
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

        private static void ApplyRgb(Color32 color)
        {
            UnityEngine.Color.RGBToHSV(color, out float hue, out float saturation, out float value);

            // keep the wheel position while the colour goes through black or grey
            if (value > 0f && saturation > 0f)
                Hue = hue;
            if (value > 0f)
                Saturation = saturation;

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

        public static void PalettesChanged()
        {
            Changed();
        }

        public static void AddRecent()
        {
            Color32 color = Color;
            // Equality ignores alpha. A colour already in the list moves to the front, so the
            // count does not grow; at 17 entries the last one is dropped.
            Recent.RemoveAll(c => Same(c, color));
            Recent.Insert(0, color);

            if (Recent.Count > RecentSize)
                Recent.RemoveRange(RecentSize, Recent.Count - RecentSize);

            Changed();
        }

        public static string ToHex(Color32 color)
        {
            // Six hex digits RRGGBB with no '#' and the alpha dropped, so (255,128,0) gives
            // FF8000.
            return color.r.ToString("X2", CultureInfo.InvariantCulture) +
                   color.g.ToString("X2", CultureInfo.InvariantCulture) +
                   color.b.ToString("X2", CultureInfo.InvariantCulture);
        }

        public static bool TryParseHex(string text, out Color32 color)
        {
            color = default;
            // Leading '#' characters and surrounding whitespace are stripped before the length
            // check; a null input stays null and fails.
            text = text?.Trim().TrimStart('#');

            if (text == null || text.Length != 6 ||
                !int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int rgb))
            {
                return false;
            }

            // Each cast keeps the low eight bits of its shift, so FF8000 gives 255, 128, 0, always
            // fully opaque.
            color = new Color32((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 255);
            return true;
        }

        private static bool Same(Color32 a, Color32 b)
        {
            return a.r == b.r && a.g == b.g && a.b == b.b;
        }

        public static void SetAutoPaint(bool on)
        {
            // An unchanged flag returns early, so nothing is bumped or saved.
            if (AutoPaint == on)
                return;

            AutoPaint = on;
            Changed();
        }

        private static void Changed()
        {
            Version++;
            Save();
        }

        private static void Load(Player player)
        {
            Dictionary<string, string> data = player.m_customData;

            if (data.TryGetValue(ColourKey, out string saved))
            {
                // Stored as hue,saturation,value,strength; any bad or missing part leaves the
                // current values untouched.
                string[] parts = saved.Split(',');

                if (parts.Length == 4 &&
                    float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float h) &&
                    float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float s) &&
                    float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float v) &&
                    int.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out int strength))
                {
                    Hue = Mathf.Repeat(h, 1f);
                    Saturation = Mathf.Clamp01(s);
                    Value = Mathf.Clamp01(v);
                    Strength = Mathf.Clamp(strength, 0, 100);
                }
            }

            // Only the text 1 turns it on; a missing key turns it off.
            AutoPaint = data.TryGetValue(AutoPaintKey, out string auto) && auto == "1";

            Recent.Clear();
            if (data.TryGetValue(RecentKey, out string recent))
            {
                foreach (string text in recent.Split(','))
                {
                    // Unparsable entries are skipped and at most RecentSize are kept, in saved
                    // order.
                    if (Recent.Count < RecentSize && TryParseHex(text, out Color32 swatch))
                        Recent.Add(swatch);
                }
            }

            ResetShades();

            // The saved name is read before the library loads, and it is applied only when no old
            // palette was moved in.
            string selected = data.TryGetValue(PaletteNameKey, out string name) ? name : null;
            // load here so the character screen can show swatches without the island
            // having been entered
            PaletteLibrary.Load();

            if (!MoveOldPalette(player))
                PaletteLibrary.Select(selected);
        }

        /// <summary>Earlier versions of the mod kept one palette per character.</summary>
        private static bool MoveOldPalette(Player player)
        {
            if (!player.m_customData.TryGetValue(OldPaletteKey, out string saved))
                return false;

            // The old key is removed even when nothing gets added, so the move runs once per
            // character.
            player.m_customData.Remove(OldPaletteKey);
            string[] entries = saved.Split(',');

            Palette migrated = new Palette(
                Localization.instance.Localize("$paintbrush_palette_migrated",
                    player.GetPlayerName()),
                null);
            bool any = false;

            for (int i = 0; i < MigratedSlots; i++)
            {
                migrated.Colors[i] = i < entries.Length && TryParseHex(entries[i], out Color32 c)
                    ? c : (Color32?)null;

                Color32? stock = i < StarterPalettes.OldDefault.Length && TryParseHex(StarterPalettes.OldDefault[i], out Color32 o)
                    ? o : (Color32?)null;
                // any becomes true once a slot differs from the old stock palette. A character who
                // never changed it, with every slot equal to stock, gets no extra palette.
                any |= !PaletteLibrary.Same(migrated.Colors[i], stock);
            }

            if (!any)
                return false;

            PaletteLibrary.Add(migrated);
            return true;
        }

        private static void Save()
        {
            // Before Sync has loaded a player, changes stay in memory only.
            if (_loadedFor == null)
                return;

            Dictionary<string, string> data = _loadedFor.m_customData;

            // Round-trip R formatting and the invariant culture let Load read back the same floats
            // on any locale.
            data[ColourKey] = string.Join(",",
                Hue.ToString("R", CultureInfo.InvariantCulture),
                Saturation.ToString("R", CultureInfo.InvariantCulture),
                Value.ToString("R", CultureInfo.InvariantCulture),
                Strength.ToString(CultureInfo.InvariantCulture));

            data[PaletteNameKey] = PaletteLibrary.Active.Name;
            data[AutoPaintKey] = AutoPaint ? "1" : "0";

            string[] recent = new string[Recent.Count];
            for (int i = 0; i < Recent.Count; i++)
                recent[i] = ToHex(Recent[i]);

            // An empty list is saved as an empty string, which Load splits into one entry that
            // fails the length check, so no swatches.
            data[RecentKey] = string.Join(",", recent);
        }
    }
}
