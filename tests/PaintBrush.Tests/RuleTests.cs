/*
 * The tests hold the rules the brush's jobs rest on: which patches load when the config names a
 * feature as off, how key bindings treat modifiers and an open menu, how BrushState parses hex,
 * steps shades, clamps strength and keeps its recent list, how PaintColor and palette codes pack
 * their values, how the palette library guards built-in palettes and saves edits, which pieces a
 * stroke may paint, and how the undo history is bounded. Several tests reach into static or
 * private state through reflection or config entries; each puts back what it changed in a finally
 * block, so later tests see the plug-in as it was loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using PaintBrush.Brush;
using PaintBrush.Core;
using PaintBrush.History;
using PaintBrush.Painting;
using PaintBrush.Palettes;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The rules, branches and error paths the mod's jobs rest on; each test fails when its rule breaks.
public class RuleTests
{
    private static PaintColor Stored(Piece piece) => PaintedPieces.StoredPaint(piece);

    /// <summary>
    /// A fresh file name under the temp folder per call; with saveOnInit false nothing is written
    /// until the first Bind, which saves because SaveOnConfigSet starts as true.
    /// </summary>
    private static ConfigFile TempConfig() =>
        new ConfigFile(Path.Combine(Path.GetTempPath(), "paintbrush-rules-" + Guid.NewGuid().ToString("N") + ".cfg"), false);

    private static ConfigEntry<T> Entry<T>(Host host, string section, string key)
    {
        // TryGetEntry fails both for a key that was never bound and for one bound with another
        // type; the message names the section and key that failed.
        Assert.True(host.Plugin.Config.TryGetEntry(section, key, out ConfigEntry<T> entry), section + "/" + key);
        return entry;
    }

    /// <summary>
    /// Colours are compared with the library's own closeness test, since converting through hue,
    /// saturation and value can shift a channel slightly.
    /// </summary>
    private static bool Near(Color32 a, Color32 b) => PaletteLibrary.Near(a, b);

    private static void Brush(Color32 color, int strength = 80)
    {
        BrushState.SetColor(color);
        BrushState.SetStrength(strength);
    }

    /// <summary>Walls at x, x+2, x+4...: each touches the next only.</summary>
    private static Piece[] Row(Host host, int count)
    {
        Vector3 at = World.Spot();
        // Walls at x, x + 2, x + 4 and so on; for count 3 that is offsets 0, 2 and 4 on the x
        // axis.
        return Enumerable.Range(0, count).Select(i => host.Place("wood_wall", at + new Vector3(2f * i, 0f, 0f))).ToArray();
    }

    // ----- Core -----

    private static IEnumerable<string> Owners(Type type, string method) =>
        Harmony.GetPatchInfo(AccessTools.Method(type, method))?.Owners ?? Enumerable.Empty<string>();

    [Fact]
    public void SafePatcher_FeatureTurnedOffInConfig_IsNeverPatched()
    {
        World.Ready();
        // PatchAll keeps its state in statics: run it on a Harmony and config of its own, then put
        // the plug-in's state back.
        Type patcher = typeof(SafePatcher);
        var features = (Dictionary<string, List<Type>>)AccessTools.Field(patcher, "Features").GetValue(null);
        var off = (HashSet<string>)AccessTools.Field(patcher, "Off").GetValue(null);
        // The lists are copied with ToList, because the originals are cleared below and would
        // otherwise lose the saved entries.
        var savedFeatures = features.ToDictionary(p => p.Key, p => p.Value.ToList());
        var savedOff = off.ToList();
        object savedHarmony = AccessTools.Field(patcher, "_harmony").GetValue(null);
        object savedLog = AccessTools.Field(patcher, "_log").GetValue(null);

        ConfigFile config = TempConfig();
        // Matched without regard to case, items trimmed, blanks and unknown names skipped.
        config.Bind("Debug", "DisabledFeatures", "").Value = " paint AS you build , , No such feature";
        var harmony = new Harmony("paintbrush.ruletests");
        features.Clear();
        off.Clear();
        try
        {
            // Patching succeeds with the paint-as-you-build feature off: neither of its targets,
            // PlacePiece and SetCreator, gets a patch from this Harmony instance, while the key
            // hints are patched as usual.
            Assert.True(SafePatcher.PatchAll(harmony, config, BepInEx.Logging.Logger.CreateLogSource("RuleTests")));
            Assert.False(SafePatcher.IsOn(AutoPaint.Feature));
            Assert.True(SafePatcher.IsOn("Key hints"));
            Assert.DoesNotContain(harmony.Id, Owners(typeof(Player), nameof(Player.PlacePiece)));
            Assert.DoesNotContain(harmony.Id, Owners(typeof(Piece), nameof(Piece.SetCreator)));
            Assert.Contains(harmony.Id, Owners(typeof(KeyHints), nameof(KeyHints.UpdateHints)));
        }
        finally
        {
            // By owner: UnpatchAll and Unpatch(method, patch) drop the plug-in's own patches too,
            // since both instances patch with the same methods.
            foreach (var method in harmony.GetPatchedMethods().ToList())
                harmony.Unpatch(method, HarmonyPatchType.All, harmony.Id);
            features.Clear();
            foreach (var pair in savedFeatures) features[pair.Key] = pair.Value;
            off.Clear();
            off.UnionWith(savedOff);
            AccessTools.Field(patcher, "_harmony").SetValue(null, savedHarmony);
            AccessTools.Field(patcher, "_log").SetValue(null, savedLog);
            // ModEnabled is set back to true as part of restoring the plug-in's state.
            AccessTools.Property(patcher, nameof(SafePatcher.ModEnabled)).SetValue(null, true);
        }
        // After the restore the plug-in's own patches remain in place and this instance owns none
        // of them.
        Assert.True(SafePatcher.IsOn(AutoPaint.Feature));
        Assert.Contains(PaintBrush.PaintBrushPlugin.Guid, Owners(typeof(Player), nameof(Player.PlacePiece)));
        Assert.Contains(PaintBrush.PaintBrushPlugin.Guid, Owners(typeof(KeyHints), nameof(KeyHints.UpdateHints)));
        Assert.DoesNotContain(harmony.Id, Owners(typeof(KeyHints), nameof(KeyHints.UpdateHints)));
    }

    [Fact]
    public void KeyBinding_NeedsItsModifier_AndAPlainKeyGivesWayToAHeldCombo()
    {
        World.Ready();
        // A plain Z bound with no modifier, in its own temp config so the plug-in's settings are
        // untouched.
        KeyBinding plain = KeyBinding.Bind(TempConfig(), "Keybinds", "Plain Z", KeyCode.Z, KeyModifier.None, "");
        KeyBinding undo = PaintHistory.UndoKey;
        Assert.Equal("Ctrl + Z", undo.ToString());

        // With Z alone the plain binding fires and Ctrl+Z does not; once a control key is held,
        // the Ctrl+Z binding fires and the plain Z stops counting as down.
        Input.SetKey(KeyCode.Z, true);
        Assert.True(plain.IsDown());
        Assert.False(undo.IsDown());
        Input.SetKey(KeyCode.RightControl, true); // either side counts
        Assert.True(undo.IsDown());
        Assert.False(plain.IsDown());
        Input.SetKey(KeyCode.RightControl, false);
        Input.SetKey(KeyCode.Z, false);
        World.Host.Frames(1);

        plain.KeyEntry.Value = KeyCode.None; // a binding with no key is off
        Assert.False(plain.IsHeld());
    }

    [Fact]
    public void UndoKey_IgnoresZAlone_AndAnOpenMenu()
    {
        Host host = World.Ready();
        Piece wall = host.Place("wood_wall", World.Spot());
        Brush(new Color32(30, 140, 60, 255));
        host.Hover(wall);
        host.Click(0);
        PaintColor painted = Stored(wall);
        Assert.False(painted.IsNone);

        // Z without Ctrl is not the undo key, so the paint stays.
        host.Press(KeyCode.Z);
        Assert.Equal(painted, Stored(wall));

        GameObject root = new GameObject("MenuRoot"), before = Menu.instance.m_root;
        // Giving the menu a root object counts as an open menu, so Keys.Blocked is true and Ctrl+Z
        // does nothing until the root is put back.
        Menu.instance.m_root = root;
        try
        {
            Assert.True(Keys.Blocked());
            host.Press(KeyCode.Z, KeyCode.LeftControl);
            Assert.Equal(painted, Stored(wall));
        }
        finally
        {
            Menu.instance.m_root = before;
            Object.Destroy(root);
        }

        Assert.False(Keys.Blocked());
        host.Press(KeyCode.Z, KeyCode.LeftControl);
        // With the menu closed again the same Ctrl+Z does undo the paint.
        Assert.True(Stored(wall).IsNone);
    }

    // ----- BrushState -----

    [Fact]
    public void Hex_ReadsSixDigitsWithOrWithoutHash_AndWritesThemBack()
    {
        // Surrounding spaces, a missing hash and even a doubled hash are all accepted, and case
        // does not matter.
        foreach (string text in new[] { "FF8000", "#ff8000", "  ##Ff8000 " })
        {
            Assert.True(BrushState.TryParseHex(text, out Color32 color), text);
            Assert.Equal(new Color32(255, 128, 0, 255), color);
        }
        // Alpha is left out of the hex text (alpha 7 still gives FF8000), and each channel is
        // written as two upper-case digits, so 10 gives 0A.
        Assert.Equal("FF8000", BrushState.ToHex(new Color32(255, 128, 0, 7)));
        Assert.Equal("0A0B0C", BrushState.ToHex(new Color32(10, 11, 12, 255)));
    }

    [Fact]
    public void Hex_RejectsWrongLengthsAndNonHex()
    {
        // Rejected: five or seven digits, a non-hex letter, an inner space, a 0x prefix and a
        // sign.
        foreach (string text in new[] { null, "", "#", "FF800", "FF80000", "GG8000", "FF 800", "0xFF80", "-FFFFF" })
            Assert.False(BrushState.TryParseHex(text, out _), text ?? "null");
    }

    [Fact]
    public void Shades_RunDarkToLight_AroundABaseThatDoesNotDrift()
    {
        World.Ready();
        Color32 start = new Color32(120, 90, 60, 255);
        BrushState.SetColor(start);
        Color32 origin = BrushState.Color;
        Assert.True(Near(start, origin));
        // A newly set colour starts its shade run at index 4, the shade that matches the base,
        // with darker shades below it and lighter ones above.
        Assert.Equal(4, BrushState.ShadeIndex);
        for (int i = 1; i < BrushState.ShadeCount; i++)
        {
            Color32 darker = BrushState.Shade(i - 1), lighter = BrushState.Shade(i);
            // Darker to lighter is measured by the sum of the three channels, which must rise
            // strictly from each shade to the next.
            Assert.True(darker.r + darker.g + darker.b < lighter.r + lighter.g + lighter.b, "shade " + i);
        }
        Assert.True(Near(origin, BrushState.Shade(4)));

        BrushState.UseShade(1);
        Assert.Equal(1, BrushState.ShadeIndex);
        Assert.True(Near(BrushState.Shade(1), BrushState.Color));
        BrushState.UseShade(7); // measured from the first base, not from shade 1
        Assert.True(Near(origin, BrushState.ShadeBase));
        Assert.True(Near(BrushState.Shade(7), BrushState.Color));
        Assert.True(BrushState.Color.r > origin.r);

        BrushState.UseShade(BrushState.ShadeCount); // off the end: ignored
        Assert.Equal(7, BrushState.ShadeIndex);

        BrushState.SetColor(new Color32(10, 20, 200, 255)); // a new colour starts a new run
        Assert.Equal(4, BrushState.ShadeIndex);
        Assert.Equal(BrushState.Color, BrushState.ShadeBase);
    }

    [Fact]
    public void Strength_IsClampedTo0To100_AndZeroIsNoPaint()
    {
        World.Ready();
        BrushState.SetColor(new Color32(200, 30, 30, 255));
        BrushState.SetStrength(150);
        // 150 is clamped to 100, which gives the full paint strength of 255; -20 is clamped to 0,
        // which means no paint at all.
        Assert.Equal(100, BrushState.Strength);
        Assert.Equal(255, BrushState.Paint.Strength);
        BrushState.SetStrength(-20);
        Assert.Equal(0, BrushState.Strength);
        Assert.True(BrushState.Paint.IsNone);
        BrushState.SetStrength(80);
    }

    [Fact]
    public void Recent_KeepsNoDuplicates_NewestFirst_AtMost16()
    {
        World.Ready();
        BrushState.Recent.Clear();
        var added = new List<Color32>();
        // Twenty colours with red values 0, 10, ..., 190 are added; only the 16 newest are kept,
        // so added[4] to added[19] remain and added[3] is gone.
        for (int i = 0; i < 20; i++)
        {
            BrushState.SetColor(new Color32((byte)(10 * i), 50, 90, 255));
            added.Add(BrushState.Color);
            BrushState.AddRecent();
        }
        Assert.Equal(BrushState.RecentSize, BrushState.Recent.Count);
        Assert.Equal(BrushState.ToHex(added[19]), BrushState.ToHex(BrushState.Recent[0]));
        Assert.DoesNotContain(BrushState.Recent, c => BrushState.ToHex(c) == BrushState.ToHex(added[3]));

        BrushState.SetColor(added[10]);
        // Re-adding a colour already in the list moves it to the front instead of adding a second
        // copy, so the count stays at 16.
        BrushState.AddRecent();
        Assert.Equal(BrushState.RecentSize, BrushState.Recent.Count);
        Assert.Equal(BrushState.ToHex(added[10]), BrushState.ToHex(BrushState.Recent[0]));
        Assert.Single(BrushState.Recent, c => BrushState.ToHex(c) == BrushState.ToHex(added[10]));
    }

    // ----- PaintColor -----

    [Fact]
    public void PaintColor_PacksAndUnpacks_AndZeroStrengthIsNone()
    {
        var paint = new PaintColor(200, 2, 3, 204);
        // Red, green, blue and strength take one byte each, highest first: 200, 2, 3, 204 are C8,
        // 02, 03, CC.
        Assert.Equal(unchecked((int)0xC80203CC), paint.Pack());
        Assert.Equal(paint, PaintColor.Unpack(paint.Pack()));
        // Zero strength packs to 0 whatever the colour, and unpacking any value whose lowest byte
        // is 0 gives None with its colour bytes dropped.
        Assert.Equal(0, new PaintColor(9, 9, 9, 0).Pack());

        PaintColor none = PaintColor.Unpack(0x11223300);
        Assert.True(none.IsNone);
        Assert.Equal(0, none.R);
        Assert.Equal(PaintColor.None, none);
    }

    [Fact]
    public void PaintColor_FromPercent_MapsToStrengthAndClamps()
    {
        var color = new Color32(1, 2, 3, 255);
        Assert.True(PaintColor.FromPercent(color, 0).IsNone);
        Assert.True(PaintColor.FromPercent(color, -5).IsNone);
        // Percent is scaled to 0 to 255 and rounded: 1 percent is 2.55 and gives 3, 80 percent
        // gives 204; values outside 0 to 100 are clamped first, and the colour passes through
        // unchanged.
        Assert.Equal(3, PaintColor.FromPercent(color, 1).Strength);
        Assert.Equal(204, PaintColor.FromPercent(color, 80).Strength);
        Assert.Equal(255, PaintColor.FromPercent(color, 100).Strength);
        Assert.Equal(255, PaintColor.FromPercent(color, 250).Strength);
        Assert.Equal(color, PaintColor.FromPercent(color, 50).Color);
    }

    // ----- Palettes -----

    [Fact]
    public void PaletteCode_RoundTripsNameAndSlots_GapsIncluded()
    {
        var palette = new Palette("Bark:Moss");
        palette.Colors[0] = new Color32(0x7A, 0x1F, 0x1F, 255);
        palette.Colors[2] = new Color32(0xD9, 0xB4, 0x4A, 255);

        string code = PaletteCode.Encode(palette);
        // The colon is dropped from the name, because colons separate the code's fields; an empty
        // slot leaves an empty field between commas, and empty slots after the last colour are
        // left off.
        Assert.Equal("PB1:BarkMoss:7A1F1F,,D9B44A", code);
        // Decoding tolerates spaces, backticks and lower case, and the name comes back as written
        // in the code, lower case included.
        Assert.True(PaletteCode.TryDecode(" `" + code.ToLowerInvariant() + "` ", out Palette back));
        Assert.Equal("barkmoss", back.Name);
        Assert.Equal(palette.Colors[0], back.Colors[0]);
        Assert.Null(back.Colors[1]);
        Assert.Equal(palette.Colors[2], back.Colors[2]);
        Assert.All(back.Colors.Skip(3), slot => Assert.Null(slot));
    }

    [Fact]
    public void PaletteCode_RejectsTextThatIsNotACode()
    {
        // Rejected: blank text, colours without a prefix, another version, a missing or empty
        // colour part, a code with only gaps, and a slot that is not hex.
        foreach (string text in new[] { null, "", "   ", "7A1F1F,D9B44A", "PB2:Name:7A1F1F", "PB1:Name", "PB1:Name:", "PB1:Name:,,", "PB1:Name:7A1F1F,nope" })
            Assert.False(PaletteCode.TryDecode(text, out _), text ?? "null");
    }

    [Fact]
    public void PaletteLibrary_BuiltInPalettesRefuseEveryEdit()
    {
        World.Ready();
        int builtIn = PaletteLibrary.Palettes.ToList().FindIndex(p => p.IsBuiltIn);
        Assert.True(builtIn >= 0);
        PaletteLibrary.Select(builtIn);
        Palette active = PaletteLibrary.Active;
        Color32?[] before = (Color32?[])active.Colors.Clone();
        int count = PaletteLibrary.Palettes.Count;

        // Each edit on a built-in palette reports false; the assertions below check that none of
        // them changed the slots, the lock, the palette count or the active palette.
        Assert.False(PaletteLibrary.Place(0, new Color32(1, 2, 3, 255)));
        Assert.False(PaletteLibrary.Clear(0));
        Assert.False(PaletteLibrary.Swap(0, 1));
        Assert.False(PaletteLibrary.SetLocked(active, true));
        Assert.False(PaletteLibrary.CanDelete);
        PaletteLibrary.Delete();

        Assert.Equal(count, PaletteLibrary.Palettes.Count);
        Assert.Same(active, PaletteLibrary.Active);
        Assert.Equal(before, active.Colors);
        Assert.False(active.Locked);
    }

    [Fact]
    public void PaletteLibrary_OwnPaletteEdits_AreSavedAndLoadedBack()
    {
        World.Ready();
        Color32 red = new Color32(200, 10, 10, 255), green = new Color32(10, 200, 10, 255), blue = new Color32(10, 10, 200, 255);
        Palette own = PaletteLibrary.Add(new Palette("Rule tests"));
        try
        {
            Assert.Same(own, PaletteLibrary.Active);
            Assert.True(PaletteLibrary.Place(0, red));
            Assert.True(PaletteLibrary.Place(3, blue));
            // Trace: red goes to slot 0 and blue to slot 3, the swap moves red to slot 5, slot 3
            // is cleared and green goes to slot 1.
            Assert.True(PaletteLibrary.Swap(0, 5));
            Assert.True(PaletteLibrary.Clear(3));
            Assert.True(PaletteLibrary.Place(1, green));
            // A colour close to one already in the palette moves that colour to the new slot
            // instead of adding another, so red leaves slot 5 for slot 7 and keeps its own value.
            Assert.True(PaletteLibrary.Place(7, new Color32(201, 11, 10, 255))); // near red: moves it
            Assert.Null(own.Colors[5]);
            Assert.Equal(red, own.Colors[7]);
            Assert.True(PaletteLibrary.SetLocked(own, true));
            // A locked palette refuses Place.
            Assert.False(PaletteLibrary.Place(2, blue));
            // The name is already in the library file, so the edits were saved without an explicit
            // save call.
            Assert.Contains("Rule tests", File.ReadAllText(PaletteLibrary.FilePath));

            // Load rebuilds the palettes from the file as new objects, with the lock, the slots
            // and the active choice kept.
            PaletteLibrary.Load();
            Palette back = PaletteLibrary.Active;
            Assert.NotSame(own, back);
            Assert.Equal("Rule tests", back.Name);
            Assert.True(back.Locked);
            Assert.False(back.IsBuiltIn);
            Assert.Equal(green, back.Colors[1]);
            Assert.Equal(red, back.Colors[7]);
            Assert.Equal(2, back.Colors.Count(c => c.HasValue));
            own = back;

            // Added before anything has read the library: the saved palettes are loaded first, not written over.
            ((List<Palette>)typeof(PaletteLibrary).GetField("All", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            Assert.Equal("Rule tests 2", PaletteLibrary.Add(new Palette("Rule tests")).Name);
            Assert.Contains(PaletteLibrary.Palettes, p => p.IsBuiltIn);
            PaletteLibrary.Delete();
            PaletteLibrary.Load();
            own = PaletteLibrary.Palettes.Single(p => p.Name == "Rule tests");
            Assert.DoesNotContain(PaletteLibrary.Palettes, p => p.Name == "Rule tests 2");
        }
        finally
        {
            // The lock set above is cleared before Delete, and the final Load confirms the palette
            // is gone from the file as well.
            PaletteLibrary.Select(PaletteLibrary.Palettes.ToList().IndexOf(own));
            PaletteLibrary.SetLocked(own, false);
            PaletteLibrary.Delete();
        }
        PaletteLibrary.Load();
        Assert.DoesNotContain(PaletteLibrary.Palettes, p => p.Name == "Rule tests");
    }

    // ----- Painting -----

    [Fact]
    public void PieceWithoutCreator_CannotBePainted()
    {
        Host host = World.Ready();
        Piece placed = host.Place("wood_wall", World.Spot());
        // Instantiated straight from the prefab instead of through host.Place, so it has a valid
        // network view but no creator.
        GameObject made = Object.Instantiate(host.Prefabs["wood_wall"], World.Spot(), Quaternion.identity);
        Piece piece = made.GetComponent<Piece>();
        try
        {
            Assert.True(PaintedPieces.CanPaint(placed));
            Assert.True(piece.m_nview.IsValid());
            Assert.False(PaintedPieces.CanPaint(piece));
            Brush(new Color32(90, 40, 160, 255));
            host.Hover(piece);
            host.Click(0);
            // Clicking such a piece gives a centre message and stores nothing.
            Assert.Contains("[Center] This can't be painted", host.Player.m_messages);
            Assert.True(Stored(piece).IsNone);
        }
        finally
        {
            host.Hover(null);
            Object.Destroy(made);
        }
    }

    [Fact]
    public void AltClick_LeavesWardedPiecesOut_AndCountsThem()
    {
        Host host = World.Ready();
        Piece[] walls = Row(host, 3);
        GameObject ward = new GameObject("ward", typeof(PrivateArea));
        ward.transform.position = walls[2].transform.position;
        PrivateArea area = ward.GetComponent<PrivateArea>();
        // The ward sits on the third wall with a radius of 0.5, so the other walls, 2 and 4 units
        // away, are outside it.
        area.m_radius = 0.5f;
        try
        {
            Brush(new Color32(20, 90, 200, 255));
            host.Hover(walls[0]);
            host.Click(0, KeyCode.LeftAlt);
            Assert.Equal(BrushState.Paint, Stored(walls[0]));
            Assert.Equal(BrushState.Paint, Stored(walls[1]));
            Assert.True(Stored(walls[2]).IsNone);
            Assert.Contains("[TopLeft] Painted 2 pieces", host.Player.m_messages);
            Assert.Contains("[TopLeft] 1 pieces are protected by a ward", host.Player.m_messages);

            // Aimed straight at the warded piece: nothing is written, and the ward flashes.
            host.Hover(walls[2]);
            host.Click(0);
            Assert.True(Stored(walls[2]).IsNone);
            Assert.True(area.m_flashed);
        }
        finally
        {
            host.Hover(null);
            Object.Destroy(ward);
        }
    }

    [Fact]
    public void AltClick_StopsAtMaxConnectedPieces()
    {
        Host host = World.Ready();
        ConfigEntry<int> max = Entry<int>(host, "Painting", "Max Connected Pieces");
        int saved = max.Value;
        try
        {
            max.Value = 0;
            Assert.Equal(1, ConnectedPieces.MaxPieces); // never below 1

            // With a limit of 2 and three walls in a row, the stroke stops after the first two and
            // says where it stopped.
            max.Value = 2;
            Piece[] walls = Row(host, 3);
            Brush(new Color32(200, 160, 20, 255));
            host.Hover(walls[0]);
            host.Click(0, KeyCode.LeftAlt);
            Assert.Equal(BrushState.Paint, Stored(walls[1]));
            Assert.True(Stored(walls[2]).IsNone);
            Assert.Contains("[TopLeft] Stopped at 2 pieces", host.Player.m_messages);
            Assert.Contains("[TopLeft] Painted 2 pieces", host.Player.m_messages);

            // A run of exactly the limit is not cut short.
            max.Value = 3;
            host.Player.m_messages.Clear();
            Brush(new Color32(20, 160, 200, 255));
            host.Click(0, KeyCode.LeftAlt);
            Assert.All(walls, wall => Assert.Equal(BrushState.Paint, Stored(wall)));
            Assert.DoesNotContain(host.Player.m_messages, m => m.Contains("Stopped"));
        }
        finally
        {
            // The config value is put back even when an assertion fails, because setting it
            // changes the plug-in's live config.
            max.Value = saved;
        }
    }

    // ----- History -----

    [Fact]
    public void History_KeepsOnlyItsSize()
    {
        Host host = World.Ready();
        ConfigEntry<int> size = Entry<int>(host, "Undo", "History Size");
        int saved = size.Value;
        try
        {
            size.Value = 1;
            // The history is reset after the size changes, so only strokes made under the new size
            // are counted.
            PaintHistory.Reset();
            Piece first = host.Place("wood_wall", World.Spot()), second = host.Place("wood_wall", World.Spot());
            Brush(new Color32(160, 60, 120, 255));
            host.Hover(first);
            host.Click(0);
            host.Hover(second);
            host.Click(0);

            // With room for one step only the second stroke can be undone; the first stroke's
            // paint stays and a second undo finds nothing.
            host.Press(KeyCode.Z, KeyCode.LeftControl);
            Assert.True(Stored(second).IsNone);
            Assert.False(PaintHistory.CanUndo);
            host.Press(KeyCode.Z, KeyCode.LeftControl);
            Assert.Contains("[TopLeft] Nothing to undo", host.Player.m_messages);
            Assert.Equal(BrushState.Paint, Stored(first));
        }
        finally
        {
            size.Value = saved;
        }
    }

    [Fact]
    public void History_NewPaintClearsRedo()
    {
        Host host = World.Ready();
        PaintHistory.Reset();
        Piece first = host.Place("wood_wall", World.Spot()), second = host.Place("wood_wall", World.Spot());
        Brush(new Color32(60, 160, 120, 255));
        host.Hover(first);
        host.Click(0);
        host.Press(KeyCode.Z, KeyCode.LeftControl);
        Assert.True(Stored(first).IsNone);
        Assert.True(PaintHistory.CanRedo);

        host.Hover(second);
        // A new stroke made after an undo empties the redo list, so Ctrl+Y has nothing to bring
        // back and the first wall stays bare.
        host.Click(0);
        Assert.False(PaintHistory.CanRedo);
        host.Press(KeyCode.Y, KeyCode.LeftControl);
        Assert.Contains("[TopLeft] Nothing to redo", host.Player.m_messages);
        Assert.True(Stored(first).IsNone);
    }
}
