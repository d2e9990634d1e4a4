/*
 * Keeps the palette list, its share codes and its JSON file. A Palette holds 24 optional colour
 * slots and counts as built-in when it carries a starter id. PaletteCode turns one palette into a
 * pasteable text code and back. PaletteLibrary keeps the user's own palettes ahead of the starter
 * palettes in one list, tracks the selected one by index, and sends every edit through Changed,
 * which rewrites the file and then notifies BrushState. Only own palettes are saved; starters are
 * rebuilt on every Load, which also runs on first access through Active or Add.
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

namespace PaintBrush.Palettes;

internal sealed class Palette
{
    public const int Size = 24;

    /// <summary>
    /// A non-null starter marks a built-in palette, and every slot starts empty.
    /// </summary>
    public Palette(string name, string starter = null)
    {
        Name = name;
        Starter = starter;
        Colors = new Color32?[Size];
    }

    public string Name { get; set; }
    public string Starter { get; }
    public bool IsBuiltIn => Starter != null;
    public bool Locked { get; set; }
    /// <summary>
    /// Built-ins can never be edited; own palettes can be, until they are locked.
    /// </summary>
    public bool Editable => !IsBuiltIn && !Locked;
    public Color32?[] Colors { get; }

    /// <summary>
    /// The copy has no starter and starts unlocked, so it is an editable own palette. Color32? is a
    /// value type, so the slots are copied by value.
    /// </summary>
    public Palette CopyAs(string name)
    {
        var copy = new Palette(name);
        Colors.CopyTo(copy.Colors, 0);
        return copy;
    }
}

internal static class PaletteCode
{
    private const string Prefix = "PB1:";

    /// <summary>
    /// Writes PB1:, then the name with colons removed, a colon, and the slot colours as
    /// comma-separated hex with blanks for empty slots. Trailing empty slots are dropped: colours
    /// only in slots 0 and 2 give three parts with the middle one blank, and an empty palette gives
    /// nothing after the second colon.
    /// </summary>
    public static string Encode(Palette palette)
    {
        var parts = new string[Palette.Size];
        var last = -1;
        for (var index = 0; index < parts.Length; index++)
        {
            var color = palette.Colors[index];
            parts[index] = color.HasValue ? BrushState.ToHex(color.Value) : "";
            if (color.HasValue)
            {
                last = index;
            }
        }

        // Colons are stripped from the name because TryDecode separates the name from the colours
        // at the first colon after the prefix.
        return Prefix + palette.Name.Replace(":", "") + ":" + string.Join(",", parts, 0, last + 1);
    }

    /// <summary>
    /// Returns true only when at least one colour parsed. palette can be non-null even when this
    /// returns false, so callers go by the result.
    /// </summary>
    public static bool TryDecode(string text, out Palette palette)
    {
        palette = null;
        // Strips spaces and backticks around the code, so a code pasted as inline code still
        // decodes.
        text = text?.Trim().Trim('`').Trim();
        if (string.IsNullOrEmpty(text) || !text.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var rest = text.Substring(Prefix.Length).Split(new[] { ':' }, 2);
        if (rest.Length != 2)
        {
            return false;
        }

        var name = rest[0].Trim();
        palette = new Palette(name.Length > 0 ? name : "Palette");

        var parts = rest[1].Split(',');
        var colored = false;
        // Parts past 24 are ignored and blank parts stay empty slots. Any other part that isn't
        // hex rejects the whole code.
        for (var index = 0; index < Palette.Size && index < parts.Length; index++)
        {
            if (BrushState.TryParseHex(parts[index], out var color))
            {
                palette.Colors[index] = color;
                colored = true;
            }
            else if (parts[index].Trim().Length > 0)
            {
                return false;
            }
        }

        return colored;
    }
}

internal static class PaletteLibrary
{
    public const int NameLimit = 24;
    private const string FileName = "norvedor.paintbrush.palettes.json";

    private static readonly List<Palette> All = new List<Palette>();
    private static int _active;

    /// <summary>
    /// The file sits in BepInEx's config folder.
    /// </summary>
    public static string FilePath => Path.Combine(Paths.ConfigPath, FileName);

    public static IReadOnlyList<Palette> Palettes => All;
    /// <summary>
    /// Loads on first read and clamps the stored index, so a stale _active never reads past the end
    /// of the list.
    /// </summary>
    public static Palette Active
    {
        get
        {
            if (All.Count == 0)
            {
                Load();
            }
            return All[Mathf.Clamp(_active, 0, All.Count - 1)];
        }
    }

    /// <summary>
    /// Own palettes always sit before the built-ins, so counting up to the first built-in gives
    /// both their number and the insert position at the end of them.
    /// </summary>
    private static int OwnCount
    {
        get
        {
            var index = 0;
            while (index < All.Count && !All[index].IsBuiltIn)
            {
                index++;
            }

            return index;
        }
    }

    public static void Load()
    {
        // Remembers the selection by name so it survives the reload; if that name is gone, the
        // first palette is selected.
        var previous = All.Count > 0 ? Active.Name : null;
        All.Clear();

        var path = FilePath;
        if (File.Exists(path))
        {
            try
            {
                var data = JsonConvert.DeserializeObject<FileData>(File.ReadAllText(path));
                foreach (var item in data?.Palettes ?? new List<PaletteData>())
                {
                    All.Add(FromData(item));
                }
            }
            catch (Exception error)
            {
                // On a read or parse failure the file is copied aside to .bad and the list starts
                // empty, so the next save, which rewrites the file, doesn't lose its contents.
                Logger.LogWarning($"Couldn't read {path}, keeping it as {path}.bad and starting again: {error.Message}");
                try
                {
                    File.Copy(path, path + ".bad", true);
                }
                catch (Exception copyError)
                {
                    Logger.LogWarning($"Couldn't keep a copy of {path}: {copyError.Message}");
                }

                All.Clear();
            }
        }

        // Starters are added after the own palettes. A starter is skipped when an own palette
        // already has its name, compared without case.
        foreach (var starter in StarterPalettes.Create())
        {
            if (IndexOf(starter.Name, null) < 0)
            {
                All.Add(starter);
            }
        }

        // IndexOf returns -1 for a null or missing name, which Max turns into 0.
        _active = Mathf.Max(0, IndexOf(previous, null));
    }

    public static bool Select(string name)
    {
        var index = IndexOf(name, null);
        if (index < 0)
        {
            return false;
        }

        Select(index);
        return true;
    }

    /// <summary>
    /// Out-of-range indices are ignored without notifying.
    /// </summary>
    public static void Select(int index)
    {
        if (index >= 0 && index < All.Count)
        {
            _active = index;
            BrushState.PalettesChanged();
        }
    }

    public static void Cycle(int step)
    {
        if (All.Count == 0)
        {
            return;
        }

        // Mathf.Repeat wraps in both directions: at index 0 of 5 palettes, a step of -1 selects 4.
        Select((int)Mathf.Repeat(_active + step, All.Count));
    }

    /// <summary>
    /// Empties one slot of the active palette and saves; refused for built-in or locked palettes.
    /// </summary>
    public static bool Clear(int index)
    {
        if (!Active.Editable || index < 0 || index >= NameLimit)
        {
            return false;
        }

        Active.Colors[index] = null;
        Changed();
        return true;
    }

    /// <summary>
    /// If any slot already holds a colour within 1 per channel of the new one, that slot and index
    /// are swapped instead, so Place doesn't add a near-duplicate. For example, placing a colour
    /// already in slot 3 into slot 7 moves it to 7 and puts 7's old content in 3.
    /// </summary>
    public static bool Place(int index, Color32 color)
    {
        if (!Active.Editable || index < 0 || index >= NameLimit)
        {
            return false;
        }

        var colors = Active.Colors;
        for (var other = 0; other < colors.Length; other++)
        {
            if (colors[other].HasValue && Near(colors[other].Value, color, 1))
            {
                return Swap(other, index);
            }
        }

        colors[index] = color;
        Changed();
        return true;
    }

    public static bool Swap(int a, int b)
    {
        if (!Active.Editable || a < 0 || a >= NameLimit || b < 0 || b >= NameLimit)
        {
            return false;
        }

        // Swapping a slot with itself succeeds without saving.
        if (a != b)
        {
            var colors = Active.Colors;
            var moved = colors[a];
            colors[a] = colors[b];
            colors[b] = moved;
            Changed();
        }

        return true;
    }

    /// <summary>
    /// Renames on a name clash. If the active palette is an own palette, the new one goes right
    /// after it; otherwise it goes at the end of the own palettes. The new palette is then
    /// selected. Either position keeps own palettes ahead of built-ins.
    /// </summary>
    public static Palette Add(Palette palette)
    {
        if (All.Count == 0)
        {
            Load();
        }

        palette.Name = UniqueName(palette.Name, null);
        var insert = All.Count > 0 && !Active.IsBuiltIn ? _active + 1 : OwnCount;
        All.Insert(insert, palette);
        _active = insert;
        Changed();
        return palette;
    }

    public static void Rename(Palette palette, string name)
    {
        name = Clean(name);
        // Blank names, unchanged names and palettes not in the list are ignored. A clash gets a
        // number suffix from UniqueName, which skips the palette being renamed.
        if (!palette.Editable || name.Length == 0 || name == palette.Name || !All.Contains(palette))
        {
            return;
        }

        palette.Name = UniqueName(name, palette);
        Changed();
    }

    public static bool CanDelete => !Active.IsBuiltIn;

    public static void Delete()
    {
        if (!Active.Editable)
        {
            return;
        }

        // Removing shifts the next palette into the same index, and the clamp selects the new last
        // palette when the deleted one was last.
        All.RemoveAt(_active);
        _active = Mathf.Clamp(_active, 0, All.Count - 1);
        Changed();
    }

    /// <summary>
    /// Built-ins can't be locked, and the file is rewritten only when the state actually changes.
    /// </summary>
    public static bool SetLocked(Palette palette, bool locked)
    {
        if (palette.IsBuiltIn)
        {
            return false;
        }

        if (palette.Locked != locked)
        {
            palette.Locked = locked;
            Changed();
        }

        return true;
    }

    /// <summary>
    /// Appends the first free number and shortens the base so the result stays within NameLimit. If
    /// 'Palette' is taken, the result is 'Palette 2', and a 24-character name keeps its first 22
    /// characters before ' 2'. Matching ignores case and skips except, so a palette doesn't clash
    /// with itself.
    /// </summary>
    public static string UniqueName(string name, Palette except)
    {
        name = Clean(name);
        if (name.Length == 0)
        {
            name = "Palette";
        }

        if (IndexOf(name, except) < 0)
        {
            return name;
        }

        for (var n = 2; ; n++)
        {
            var suffix = " " + n;
            var candidate = (name.Length + suffix.Length > NameLimit
                ? name.Substring(0, NameLimit - suffix.Length).TrimEnd()
                : name) + suffix;
            if (IndexOf(candidate, except) < 0)
            {
                return candidate;
            }
        }
    }

    public static bool Same(Color32? a, Color32? b)
    {
        // Two empty slots are the same; otherwise both must hold a colour with identical RGB.
        // Alpha isn't compared here or in Near.
        return a.HasValue == b.HasValue && (!a.HasValue || Near(a.Value, b.Value, 0));
    }

    public static bool Near(Color32 a, Color32 b, int tolerance = 1)
    {
        return Mathf.Abs(a.r - b.r) <= tolerance
               && Mathf.Abs(a.g - b.g) <= tolerance
               && Mathf.Abs(a.b - b.b) <= tolerance;
    }

    private static string Clean(string name)
    {
        // Line breaks become spaces so a name stays on one line; the result is trimmed and cut to
        // NameLimit.
        name = (name ?? "").Replace("\n", " ").Replace("\r", " ").Trim();
        return name.Length <= NameLimit ? name : name.Substring(0, NameLimit).TrimEnd();
    }

    private static int IndexOf(string name, Palette except)
    {
        if (name == null)
        {
            return -1;
        }

        for (var index = 0; index < All.Count; index++)
        {
            if (!ReferenceEquals(All[index], except) && string.Equals(All[index].Name, name, StringComparison.OrdinalIgnoreCase))
            {
                return index;
            }
        }

        return -1;
    }

    /// <summary>
    /// The file is written before listeners hear of the change.
    /// </summary>
    private static void Changed()
    {
        Save();
        BrushState.PalettesChanged();
    }

    private static Palette FromData(PaletteData data)
    {
        // Names from the file go through UniqueName against the palettes already loaded, so a
        // duplicate in the file becomes 'Name 2' and a missing name becomes 'Palette'. Unreadable
        // colours become empty slots, and entries past 24 are ignored.
        var palette = new Palette(UniqueName(data.Name, null)) { Locked = data.Locked };
        for (var index = 0; index < Palette.Size && data.Colors != null && index < data.Colors.Count; index++)
        {
            palette.Colors[index] = BrushState.TryParseHex(data.Colors[index], out var color) ? color : (Color32?)null;
        }

        return palette;
    }

    private static void Save()
    {
        var file = new FileData();
        foreach (var palette in All)
        {
            // Built-ins are skipped because Load recreates them.
            if (palette.IsBuiltIn)
            {
                continue;
            }

            var data = new PaletteData { Name = palette.Name, Locked = palette.Locked };
            foreach (var color in palette.Colors)
            {
                data.Colors.Add(color.HasValue ? BrushState.ToHex(color.Value) : "");
            }
            file.Palettes.Add(data);
        }

        var path = FilePath;
        // Writes to a temporary file first, so a failed write leaves the existing file in place;
        // the old file is deleted only after the new one is fully written. Errors are only logged,
        // and the in-memory list is kept as it is.
        var temp = path + ".tmp";
        try
        {
            File.WriteAllText(temp, JsonConvert.SerializeObject(file, Formatting.Indented));
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            File.Move(temp, path);
        }
        catch (Exception error)
        {
            Logger.LogWarning($"Couldn't save the palettes to {path}: {error.Message}");
        }
    }

    private sealed class FileData
    {
        public List<PaletteData> Palettes = new List<PaletteData>();
    }

    private sealed class PaletteData
    {
        public string Name;
        public bool Locked;
        public List<string> Colors = new List<string>();
    }
}
