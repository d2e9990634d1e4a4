/*
 * Holds every palette in one list, your own first and the built-in starters after them, with an
 * index for the one in use. Load fills the list from the JSON file and then adds the starters.
 * Every change to a palette ends in Changed, which writes the file and then tells BrushState.
 * Names are kept unique without regard to case, since Select, Load and the starter check all find
 * palettes by name. Active and Add load on first use, so nothing has to call Load before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using Jotunn;
using Newtonsoft.Json;
using PaintBrush.Brush;
using UnityEngine;
using Logger = Jotunn.Logger;

namespace PaintBrush.Palettes {
    // The palettes and the one in use. Saved on change to a plain file in the config
    // folder rather than in the BepInEx configuration file - it's data rather than a
    // setting, and there can be as much of it as you like.
    internal static class PaletteLibrary {
        /// <summary>
        /// Palette names are cut to 24 characters.
        /// </summary>
        public const int NameLimit = 24;

        /// <summary>
        /// Written into BepInEx's config folder.
        /// </summary>
        private const string FileName = "norvedor.paintbrush.palettes.json";

        // The built-in palettes are rebuilt on every load, so all that's saved out is
        // your own.
        private static readonly List<Palette> All = new();
        /// <summary>
        /// Index into All of the palette in use. It can run past the end after a removal, so Active
        /// clamps it.
        /// </summary>
        private static int _active;

        public static string FilePath => Path.Combine(Paths.ConfigPath, FileName);

        /// <summary>
        /// Read-only view of the live list, in the same order as the indexes that Select and the
        /// slot edits take.
        /// </summary>
        public static IReadOnlyList<Palette> Palettes => All;

        // The palette in use.
        public static Palette Active {
            // After Load the list isn't empty, because either saved palettes were read or all four
            // starters were added to an empty list.
            get {
                if (All.Count == 0) {
                    Load();
                }

                return All[Mathf.Clamp(_active, 0, All.Count - 1)];
            }
        }

        // How many of the palettes at the front are your own rather than built-in.
        private static int OwnCount {
            // This relies on your own palettes staying at the front. Load puts them there, Add
            // inserts inside or at the end of that run, and Delete only removes your own.
            get {
                int n = 0;
                while (n < All.Count && !All[n].IsBuiltIn) {
                    n++;
                }

                return n;
            }
        }

        /// <summary>
        /// Rebuilds All from the file and the starters. The index is found again by name
        /// afterwards, so it falls back to the first palette when the name is gone.
        /// </summary>
        public static void Load() {
            // The selected palette is kept by name across the reload.
            string selected = All.Count > 0 ? Active.Name : null;
            // Clearing first means a reload replaces the list instead of adding to it.
            All.Clear();

            string path = FilePath;
            if (File.Exists(path)) {
                try {
                    FileData data = JsonConvert.DeserializeObject<FileData>(File.ReadAllText(path));
                    // A file with no palette list reads as none.
                    foreach (PaletteData palette in data?.Palettes ?? new List<PaletteData>()) {
                        // FromData makes each name unique against those already read, so two saved
                        // palettes with the same name come back as "Wood" and "Wood 2".
                        All.Add(FromData(palette));
                    }
                } catch (Exception e) {
                    // An unreadable file is copied aside and the library starts from the
                    // built-in palettes.
                    Logger.LogWarning($"Couldn't read {path}, keeping it as {path}.bad and starting again: {e.Message}");
                    try {
                        File.Copy(path, path + ".bad", overwrite: true);
                    } catch (Exception copyError) {
                        Logger.LogWarning($"Couldn't keep a copy of {path}: {copyError.Message}");
                    }

                    // Palettes read before the failure are dropped too, so a bad file gives the
                    // starters alone.
                    All.Clear();
                }
            }

            // A starter is left out when one of your own palettes already has its name, since
            // names are unique.
            foreach (Palette palette in StarterPalettes.Create()) {
                if (IndexOf(palette.Name, null) < 0) {
                    All.Add(palette);
                }
            }

            // IndexOf returns -1 for a null or missing name, and Max turns that into the first
            // palette.
            _active = Mathf.Max(0, IndexOf(selected, null));
        }

        // False if there's no palette under that name - files can be hand edited, so a
        // selected name can outlive its palette.
        public static bool Select(string name) {
            // The name is matched without regard to case.
            int index = IndexOf(name, null);
            if (index < 0) {
                return false;
            }

            Select(index);
            return true;
        }

        /// <summary>
        /// An index outside the list is ignored. Selecting doesn't save to disk; it only tells
        /// BrushState.
        /// </summary>
        public static void Select(int index) {
            if (index >= 0 && index < All.Count) {
                _active = index;
                BrushState.PalettesChanged();
            }
        }

        public static void Cycle(int step) {
            if (All.Count > 0) {
                // Repeat wraps either way. With 6 palettes, active 0 and step -1, Repeat(-1, 6) is
                // 5, the last palette.
                Select((int) Mathf.Repeat(_active + step, All.Count));
            }
        }

        /// <summary>
        /// Empties one slot of the active palette. It returns false when the palette can't be
        /// edited or the index is outside 0 to 23.
        /// </summary>
        public static bool Clear(int index) {
            if (!Active.Editable || index < 0 || index >= Palette.Size) {
                return false;
            }

            Active.Colors[index] = null;
            Changed();
            return true;
        }

        // False if the palette is built-in or locked, or the slot is off the end.
        public static bool Place(int index, Color32 color) {
            // Puts a colour in one slot of the active palette.
            if (!Active.Editable || index < 0 || index >= Palette.Size) {
                return false;
            }

            Color32?[] colors = Active.Colors;

            // One colour, one slot - if it's already being used elsewhere, move it instead
            // of filling a second one.
            for (int i = 0; i < colors.Length; i++) {
                // Near allows a difference of 1 in each channel. With 7B1F20 already in slot 3,
                // placing 7A1F1F in slot 5 swaps slots 3 and 5, and the stored 7B1F20 is kept.
                if (colors[i].HasValue && Near(colors[i].Value, color)) {
                    // When the match is already in the target slot, Swap changes nothing and still
                    // returns true.
                    return Swap(i, index);
                }
            }

            // With no match, the colour goes into the slot and overwrites whatever was there.
            colors[index] = color;
            Changed();
            return true;
        }

        // False if the palette is built-in or locked, or either index is off the end.
        public static bool Swap(int a, int b) {
            // Exchanges two slots of the active palette, and either one may be empty.
            if (!Active.Editable || a < 0 || a >= Palette.Size || b < 0 || b >= Palette.Size) {
                return false;
            }

            // A swap of a slot with itself succeeds without saving.
            if (a != b) {
                Color32?[] colors = Active.Colors;
                (colors[a], colors[b]) = (colors[b], colors[a]);
                Changed();
            }

            return true;
        }

        // A new palette goes after the active one, or after your own palettes if a
        // built-in one is active, and becomes the selected one. The name is made
        // unique, since palettes are found by name.
        public static Palette Add(Palette palette) {
            // Loaded first like Active, so the saved palettes are kept and the name is checked
            // against them too.
            if (All.Count == 0) {
                Load();
            }

            // The name is checked against every palette before the insert, so it can't clash with
            // itself.
            palette.Name = UniqueName(palette.Name, null);
            // With your palettes A and B, then the four starters, and A active, the new one goes
            // at 1. With a starter active, it goes at OwnCount, which is 2, just ahead of the
            // starters.
            int at = All.Count > 0 && !Active.IsBuiltIn ? _active + 1 : OwnCount;
            All.Insert(at, palette);
            // The new palette becomes active without going through Select, and Changed below still
            // tells BrushState.
            _active = at;
            Changed();
            return palette;
        }

        public static void Rename(Palette palette, string name) {
            name = Clean(name);
            // Nothing happens for an empty cleaned name, one that matches exactly, or a palette
            // that isn't in the library. A change of case alone does go through.
            if (palette.Editable && name.Length > 0 && name != palette.Name && All.Contains(palette)) {
                // The palette is passed as the one to skip, so its own current name doesn't count
                // as a clash.
                palette.Name = UniqueName(name, palette);
                Changed();
            }
        }

        // The active palette, unless it's built-in.
        public static bool CanDelete => !Active.IsBuiltIn;

        /// <summary>
        /// Removes the active palette, but only when it is editable, so a locked one stays put.
        /// </summary>
        public static void Delete() {
            if (Active.Editable) {
                All.RemoveAt(_active);
                // The index stays where it was, so the next palette moves up into its place. When
                // the last one was removed, the index is clamped to the new end.
                _active = Mathf.Clamp(_active, 0, All.Count - 1);
                Changed();
            }
        }

        // Built-in palettes can't be locked - they can't be edited anyway.
        public static bool SetLocked(Palette palette, bool locked) {
            // True for any palette of your own, whether or not its state changed. The file is only
            // written on a change.
            if (palette.IsBuiltIn) {
                return false;
            }

            if (palette.Locked != locked) {
                palette.Locked = locked;
                Changed();
            }

            return true;
        }

        /// <summary>
        /// Cleans the name, then adds " 2", " 3" and so on until it matches no palette other than
        /// `except`.
        /// </summary>
        public static string UniqueName(string name, Palette except) {
            name = Clean(name);
            if (name.Length == 0) {
                name = "Palette";
            }

            if (IndexOf(name, except) < 0) {
                return name;
            }

            // The loop ends because there are only so many palettes to clash with.
            for (int copy = 2; ; copy++) {
                string end = " " + copy;
                // The base is shortened to leave room for the number. A 24-character name becomes
                // its first 22 characters, trimmed, followed by " 2".
                string candidate = (name.Length + end.Length > NameLimit
                    ? name.Substring(0, NameLimit - end.Length).TrimEnd()
                    : name) + end;
                if (IndexOf(candidate, except) < 0) {
                    return candidate;
                }
            }
        }

        // Colours straight from hex agree to the byte, so an exact compare is the
        // right check for them.
        public static bool Same(Color32? a, Color32? b) {
            // Two empty slots count as the same. An empty slot and a colour don't.
            return a.HasValue == b.HasValue && (!a.HasValue || Near(a.Value, b.Value, 0));
        }

        // Colours that differ by a count or so are taken as the same colour.
        public static bool Near(Color32 a, Color32 b, int tolerance = 1) {
            // Only red, green and blue are compared, so alpha makes no difference.
            return Mathf.Abs(a.r - b.r) <= tolerance && Mathf.Abs(a.g - b.g) <= tolerance && Mathf.Abs(a.b - b.b) <= tolerance;
        }

        /// <summary>
        /// Line breaks become spaces, the ends are trimmed and the result is cut to 24 characters.
        /// A null name gives an empty string.
        /// </summary>
        private static string Clean(string name) {
            name = (name ?? "").Replace("\n", " ").Replace("\r", " ").Trim();
            return name.Length <= NameLimit ? name : name.Substring(0, NameLimit).TrimEnd();
        }

        private static int IndexOf(string name, Palette except) {
            if (name == null) {
                return -1;
            }

            for (int i = 0; i < All.Count; i++) {
                // The match ignores case, and `except` is skipped by reference, not by name.
                if (!ReferenceEquals(All[i], except) && string.Equals(All[i].Name, name, StringComparison.OrdinalIgnoreCase)) {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// The file is written before BrushState hears of the change.
        /// </summary>
        private static void Changed() {
            Save();
            BrushState.PalettesChanged();
        }

        private static Palette FromData(PaletteData data) {
            // A loaded palette has no Starter, so it counts as one of your own.
            Palette palette = new(UniqueName(data.Name, null)) { Locked = data.Locked };
            // Stored colours past the 24th are dropped. A missing colour list leaves every slot
            // empty.
            for (int i = 0; i < Palette.Size && data.Colors != null && i < data.Colors.Count; i++) {
                // An entry that doesn't parse as hex, including the "" Save writes, becomes an
                // empty slot.
                palette.Colors[i] = BrushState.TryParseHex(data.Colors[i], out Color32 color) ? color : (Color32?) null;
            }

            return palette;
        }

        /// <summary>
        /// Writes the palettes you made, in list order, as indented JSON with all 24 slots each.
        /// </summary>
        private static void Save() {
            FileData data = new();
            foreach (Palette palette in All) {
                // Built-in palettes are skipped because Load rebuilds them.
                if (palette.IsBuiltIn) {
                    continue;
                }

                PaletteData stored = new() { Name = palette.Name, Locked = palette.Locked };
                foreach (Color32? color in palette.Colors) {
                    // An empty slot is stored as "" so each colour stays in its slot.
                    stored.Colors.Add(color.HasValue ? BrushState.ToHex(color.Value) : "");
                }

                data.Palettes.Add(stored);
            }

            // Write aside and swap it in, so a crash or a full disk mid-write doesn't
            // take the whole library with it.
            string path = FilePath;
            string tempPath = path + ".tmp";
            try {
                File.WriteAllText(tempPath, JsonConvert.SerializeObject(data, Formatting.Indented));
                // File.Move won't replace an existing file, so the old one is deleted first.
                if (File.Exists(path)) {
                    File.Delete(path);
                }

                File.Move(tempPath, path);
            } catch (Exception e) {
                // A failed save is only logged, and the palettes in memory stay as they are.
                Logger.LogWarning($"Couldn't save the palettes to {path}: {e.Message}");
            }
        }

        /// <summary>
        /// The file's top-level object, with a single "Palettes" array.
        /// </summary>
        private sealed class FileData {
            public List<PaletteData> Palettes = new();
        }

        /// <summary>
        /// One saved palette. Its colours are hex strings, with "" for an empty slot.
        /// </summary>
        private sealed class PaletteData {
            public string Name;
            public bool Locked;
            public List<string> Colors = new();
        }
    }
}
