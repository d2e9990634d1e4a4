/*
 * Each test drives one player-facing job of the brush through the simulated Host: it places
 * pieces, sets the aim with Hover, and sends mouse clicks and key presses with modifier keys held,
 * or clicks, types into and drags elements of the build-menu panel. The assertions read what the
 * job left behind: the paint stored on a piece, the material name the piece shows, the static
 * BrushState and PaletteLibrary, and the player's on-screen messages. BrushState, PaletteLibrary
 * and the loaded plug-ins outlive a single test, so tests that switch on AutoPaint or load the
 * hammer plug-in undo that in a finally block.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using PaintBrush.Brush;
using PaintBrush.Painting;
using PaintBrush.Palettes;
using UnityEngine;
using Xunit;

// One test per job, driven as the player drives it: through the host's input, the build menu and the panel.
public class JobTests
{
    /// <summary>
    /// Reads the paint recorded on the piece; Host.Shown is used separately where the tests check
    /// what the piece looks like.
    /// </summary>
    private static PaintColor Stored(Piece piece) => PaintedPieces.StoredPaint(piece);

    private static Piece Wall(Host host, Vector3 at, string prefab = "wood_wall") => host.Place(prefab, at);

    /// <summary>A new wall painted with the brush by a click, still aimed at.</summary>
    private static Piece PaintedWall(Host host)
    {
        // Paints with whatever colour and strength the brush holds when called; the wall stays
        // hovered, so the caller can click it again straight away.
        Piece wall = Wall(host, World.Spot());
        host.Hover(wall);
        host.Click(0);
        return wall;
    }

    [Fact]
    public void Paint_ClearAndPick_FromTheMouse()
    {
        Host host = World.Ready();
        Piece wall = Wall(host, World.Spot());
        string vanilla = Host.Shown(wall);
        BrushState.SetColor(new Color32(200, 40, 40, 255));
        BrushState.SetStrength(60);
        host.Hover(wall);

        // Button 0 paints at the brush's colour and strength, and the stored value must equal
        // FromPercent at 60 percent.
        host.Click(0);
        Assert.Equal(PaintColor.FromPercent(new Color32(200, 40, 40, 255), 60), Stored(wall));
        host.Hover(null);
        Assert.EndsWith("_painted", Host.Shown(wall));

        BrushState.SetColor(new Color32(10, 10, 200, 255));
        BrushState.SetStrength(100);
        host.Hover(wall);
        // Shift with button 2 picks the wall's paint back into the brush: colour 200,40,40 becomes
        // hex C8 28 28 (200 = 0xC8, 40 = 0x28), and strength returns to the 60 set before, undoing
        // the changes of the two lines above.
        host.Click(2, KeyCode.LeftShift);
        Assert.Equal("C82828", BrushState.ToHex(BrushState.Color).TrimStart('#'));
        Assert.Equal(60, BrushState.Strength);

        // Button 2 without Shift clears the paint, so the wall shows the same material name that
        // was read before it was painted.
        host.Click(2);
        Assert.True(Stored(wall).IsNone);
        host.Hover(null);
        Assert.Equal(vanilla, Host.Shown(wall));
    }

    [Fact]
    public void UndoAndRedo_FromTheirKeys()
    {
        Host host = World.Ready();
        Piece wall = PaintedWall(host);
        PaintColor painted = Stored(wall);

        // Ctrl+Z takes back the single paint stroke, and Ctrl+Y puts back exactly the value it
        // had.
        host.Press(KeyCode.Z, KeyCode.LeftControl);
        Assert.True(Stored(wall).IsNone);
        host.Press(KeyCode.Y, KeyCode.LeftControl);
        Assert.Equal(painted, Stored(wall));
    }

    [Fact]
    public void AutoPaint_FromThePanel_PaintsTheGhostAndThePlacedPiece()
    {
        Host host = World.Ready();
        host.Menu(true);
        // The AutoPaint toggle lives on the panel, so the build menu is opened first and closed
        // before building.
        host.ClickUi(host.Ui("AutoPaint"));
        Assert.True(BrushState.AutoPaint);
        host.Menu(false);
        try
        {
            host.Equip("Hammer");
            host.Select("wood_floor");
            host.Player.m_placePoint = World.Spot();
            host.Frames(2);
            // After the frames pass, the placement ghost must already show the brush's paint
            // before anything is built.
            Assert.Equal(BrushState.Paint, GhostPaint.Current(host.Player.m_placementGhost));

            Piece placed = host.Build(host.Player.m_placePoint);
            Assert.Equal(BrushState.Paint, Stored(placed));
        }
        finally
        {
            // BrushState is static, so AutoPaint is switched off even when an assertion fails;
            // otherwise later tests would find their placed pieces painted.
            BrushState.SetAutoPaint(false);
        }
    }

    [Fact]
    public void AltClick_PaintsTheConnectedPieces()
    {
        Host host = World.Ready();
        Vector3 at = World.Spot();
        // By the test's expectations the two walls 2 units apart and the floor below between them
        // form one connected group, while the stone wall 8 units away touches none of them.
        Piece left = Wall(host, at), right = Wall(host, at + new Vector3(2f, 0f, 0f));
        Piece floor = Wall(host, at + new Vector3(0f, -1f, 1f), "wood_floor");
        Piece apart = Wall(host, at + new Vector3(8f, 0f, 0f), "stone_wall");
        host.Hover(left);

        host.Click(0, KeyCode.LeftAlt);

        Assert.All(new[] { left, right, floor }, piece => Assert.Equal(BrushState.Paint, Stored(piece)));
        Assert.True(Stored(apart).IsNone);
        // The message counts the three pieces that were painted.
        Assert.Contains("[TopLeft] Painted 3 pieces", host.Player.m_messages);
    }

    private static void WithHammer(System.Action run)
    {
        // Loads the hammer plug-in through the Chainloader so the brush finds it and its
        // selection; the finally block removes it and clears the selection, so other tests run
        // without it.
        Chainloader.Load(typeof(HammerPlugin));
        try
        {
            run();
        }
        finally
        {
            Chainloader.PluginInfos.Remove(HammerPlugin.Guid);
            HammerPlugin.Selected.Clear();
        }
    }

    [Fact]
    public void TypeReach_WalksThroughTheSameType_AndTypeInBuild_ThroughAll() => WithHammer(() =>
    {
        Host host = World.Ready();
        Vector3 at = World.Spot();
        // The two walls touch only through the floor between them.
        Piece near = Wall(host, at), far = Wall(host, at + new Vector3(0f, 0f, 2f));
        Piece floor = Wall(host, at + new Vector3(0f, -1f, 1f), "wood_floor");
        host.Hover(near);

        // Alt+Ctrl reaches only through pieces of the clicked wall's type, so the far wall, joined
        // to it only by the floor, and the floor itself stay bare.
        host.Click(0, KeyCode.LeftAlt, KeyCode.LeftControl);
        Assert.Equal(BrushState.Paint, Stored(near));
        Assert.True(Stored(far).IsNone);
        Assert.True(Stored(floor).IsNone);

        host.Click(2, KeyCode.LeftAlt, KeyCode.LeftControl, KeyCode.LeftShift);
        // With Shift added the walk goes through pieces of every type but still paints only the
        // clicked type: the far wall is reached through the floor, and the floor stays bare.
        host.Click(0, KeyCode.LeftAlt, KeyCode.LeftControl, KeyCode.LeftShift);
        Assert.Equal(BrushState.Paint, Stored(far));
        Assert.True(Stored(floor).IsNone);
    });

    [Fact]
    public void Click_OnTheHammersSelection_PaintsTheWholeSelection() => WithHammer(() =>
    {
        Host host = World.Ready();
        Piece first = Wall(host, World.Spot()), second = Wall(host, World.Spot()), other = Wall(host, World.Spot());
        // Only two of the three walls are in the hammer's selection, and the hovered wall is one
        // of them.
        HammerPlugin.Selected.AddRange(new[] { first, second });
        host.Hover(first);

        // A plain click on a selected piece paints every selected piece and leaves the unselected
        // one bare, and the message counts the selection.
        host.Click(0);

        Assert.Equal(BrushState.Paint, Stored(second));
        Assert.True(Stored(other).IsNone);
        Assert.Contains("[TopLeft] Painted 2 selected pieces", host.Player.m_messages);
    });

    [Fact]
    public void Panel_PickerAndFields_SetTheBrush()
    {
        Host host = World.Ready();
        host.Menu(true);

        // The two numbers are the click position inside the element, each from 0 to 1, so the
        // top-right corner of the square gives saturation 1 and value 1, and the middle of the hue
        // bar gives hue 0.5.
        host.ClickUi(host.Ui("Square"), 0, 1f, 1f);
        Assert.Equal(1f, BrushState.Saturation, 2);
        Assert.Equal(1f, BrushState.Value, 2);
        host.ClickUi(host.Ui("Hue"), 0, 0.5f, 0.5f);
        Assert.Equal(0.5f, BrushState.Hue, 2);

        // The index picks among the panel's input fields: field 4 takes the hex text, field 0 the
        // red channel and field 3 the strength.
        host.TypeUi(host.Ui("InputField", 4), "#00ff00");
        Assert.Equal(new Color32(0, 255, 0, 255), BrushState.Color);
        host.TypeUi(host.Ui("InputField", 0), "128");
        Assert.Equal(128, BrushState.Color.r);
        host.TypeUi(host.Ui("InputField", 3), "35");
        Assert.Equal(35, BrushState.Strength);
        // With red set to 128 (0x80) and green still at 255 from the hex field, the panel shows
        // 80FF00.
        Assert.Contains("Hex 80FF00", host.MenuText());
        host.Menu(false);
    }

    [Fact]
    public void Panel_Swatches_PickPaletteShadeAndRecentColours()
    {
        Host host = World.Ready();
        PaletteLibrary.Select(0);
        host.Menu(true);
        Color32 slot = BrushState.Palette[3].Value;

        // Swatches 0 to 23 are the palette slots, so swatch 3 applies palette slot 3.
        host.ClickUi(host.Ui("Swatch", 3));
        Assert.Equal(slot, BrushState.Color);

        // Swatch 24 + 16 = 40 is the first shade, which lies after the 24 palette swatches and the
        // 16 recent-colour swatches.
        host.ClickUi(host.Ui("Swatch", 24 + 16));
        Assert.Equal(0, BrushState.ShadeIndex);
        Assert.Equal(BrushState.Shade(0), BrushState.Color);

        BrushState.SetColor(new Color32(1, 2, 3, 255));
        BrushState.AddRecent();
        // The brush is moved off the recent colour first, so clicking swatch 24, the newest recent
        // colour, must change it back to 1,2,3.
        BrushState.SetColor(slot);
        host.ClickUi(host.Ui("Swatch", 24));
        Assert.Equal(new Color32(1, 2, 3, 255), BrushState.Color);
        host.Menu(false);
    }

    [Fact]
    public void PresetMenu_NewNamedPalette_EditedAndDeleted()
    {
        Host host = World.Ready();
        host.Menu(true);
        int count = PaletteLibrary.Palettes.Count;

        host.ClickUi(host.Ui("More"));
        // "More" opens the preset menu; "New palette" asks for a name, which Answer gives, and the
        // new palette becomes the active one.
        host.ClickUi(host.UiText("New palette"));
        host.Answer("Barn");
        Assert.Equal(count + 1, PaletteLibrary.Palettes.Count);
        Assert.Equal("Barn", PaletteLibrary.Active.Name);

        // Shift-click stores the brush colour, a drag moves it, a right click empties the slot.
        BrushState.SetColor(new Color32(90, 20, 20, 255));
        // Shift is held only around the click, so that click stores the brush colour into slot 0
        // instead of picking up the slot.
        host.Key(true, KeyCode.LeftShift);
        host.ClickUi(host.Ui("Swatch", 0));
        host.Key(false, KeyCode.LeftShift);
        Assert.Equal(new Color32(90, 20, 20, 255), BrushState.Palette[0]);
        host.DragUi(host.Ui("Swatch", 0), host.Ui("Swatch", 5));
        Assert.Null(BrushState.Palette[0]);
        Assert.Equal(new Color32(90, 20, 20, 255), BrushState.Palette[5]);
        host.ClickUi(host.Ui("Swatch", 5), 1);
        Assert.Null(BrushState.Palette[5]);
        // Dragging from the Current swatch stores the brush colour into slot 7, and dragging that
        // slot to no target empties it.
        host.ClickUi(host.Ui("Current"));
        host.DragUi(host.Ui("Current"), host.Ui("Swatch", 7));
        host.DragUi(host.Ui("Swatch", 7), null);
        Assert.Null(BrushState.Palette[7]);

        host.ClickUi(host.Ui("More"));
        host.ClickUi(host.UiText("Delete"));
        // Delete needs a second click on its confirmation before the palette goes.
        host.ClickUi(host.UiText("Click again to delete"));
        Assert.Equal(count, PaletteLibrary.Palettes.Count);
        Assert.DoesNotContain(PaletteLibrary.Palettes, p => p.Name == "Barn");
        host.Menu(false);
    }

    [Fact]
    public void PaletteCode_CopiedAndPasted_AddsTheSamePalette()
    {
        Host host = World.Ready();
        PaletteLibrary.Select(0);
        host.Menu(true);
        Palette source = PaletteLibrary.Active;

        host.ClickUi(host.Ui("More"));
        // Copying puts the palette's code in the system clipboard, and pasting reads it back as a
        // new palette that is not built in, has the same slots and becomes active.
        host.ClickUi(host.UiText("Copy code"));
        Assert.False(string.IsNullOrEmpty(GUIUtility.systemCopyBuffer));
        host.ClickUi(host.Ui("More"));
        host.ClickUi(host.UiText("Paste code"));

        Palette pasted = PaletteLibrary.Active;
        Assert.NotSame(source, pasted);
        Assert.False(pasted.IsBuiltIn);
        Assert.Equal(source.Colors, pasted.Colors);
        Assert.Contains(host.Player.m_messages, m => m.StartsWith("[TopLeft] Added "));
        // Deleting the pasted palette puts the library back to its earlier count for later tests.
        PaletteLibrary.Delete();
        host.Menu(false);
    }

    [Fact]
    public void StarterPalettes_AreBuiltIn_AndTheArrowsCycleThem()
    {
        Host host = World.Ready();
        PaletteLibrary.Select(0);
        host.Menu(true);
        int builtIn = StarterPalettes.Create().Count();
        Assert.True(builtIn > 1);
        // Every palette that StarterPalettes creates appears in the library marked as built in,
        // and there are at least two, so Next has a different one to move to.
        Assert.Equal(builtIn, PaletteLibrary.Palettes.Count(p => p.IsBuiltIn));
        string first = PaletteLibrary.Active.Name;

        host.ClickUi(host.Ui("Next"));
        Assert.NotEqual(first, PaletteLibrary.Active.Name);
        // A built-in palette is named in the panel with a "(built-in)" suffix.
        Assert.Contains(PaletteLibrary.Active.Name + " (built-in)", host.MenuText());
        host.ClickUi(host.Ui("Previous"));
        Assert.Equal(first, PaletteLibrary.Active.Name);
        host.Menu(false);
    }

    [Fact]
    public void KeyHints_ShowTheBrushRows_WithTheBrushOnly()
    {
        Host host = World.Ready();
        // The rows are compared as the host reports them, key tokens included; with the brush
        // equipped, the build hints hold the brush's rows.
        List<string> rows = host.HintRows(host.BuildHints);
        Assert.Contains("Paint $KEY_Attack", rows);
        Assert.Contains("Connected pieces Left Alt", rows);

        host.Equip("Hammer");
        // With the hammer equipped the brush's rows are not added.
        Assert.DoesNotContain(host.HintRows(host.BuildHints), row => row.StartsWith("Paint "));

        host.Equip("PaintBrush");
        host.Menu(true);
        Assert.DoesNotContain(host.HintRows(host.MenuHints), row => row.StartsWith("Search"));
        // Hovering a swatch adds its "Use colour" row, and moving the pointer off it is sent again
        // so the menu is left as it was found.
        host.PointerOver(host.Ui("Swatch", 2), true);
        Assert.Contains(host.HintRows(host.MenuHints), row => row.StartsWith("Use colour"));
        host.PointerOver(host.Ui("Swatch", 2), false);
        host.Menu(false);
    }

    [Fact]
    public void MenuTitle_ReplacesTheSearchRow_ForTheBrush()
    {
        Host host = World.Ready();
        host.Menu(true);
        Assert.StartsWith("Building Paint Brush", host.MenuText());
        // Ui throws when no element has the name, which shows the search help row is missing while
        // the brush is equipped.
        Assert.Throws<System.ArgumentException>(() => host.Ui("InputHelp"));

        host.Menu(false);
        host.Equip("Hammer");
        host.Menu(true);
        Assert.DoesNotContain("Paint Brush", host.MenuText());
        // With the hammer equipped the menu keeps its own title and search row.
        Assert.NotNull(host.Ui("InputHelp"));
        host.Menu(false);
    }

    [Fact]
    public void SavedPaint_IsShownAgain_WhenThePieceWakes()
    {
        Host host = World.Ready();
        Piece wall = PaintedWall(host);
        PaintColor painted = Stored(wall);
        host.Hover(null);

        // Reload brings the piece back from its saved data; the paint stored on it must survive
        // and be shown again on the new piece.
        Piece back = host.Reload(wall);

        Assert.Equal(painted, Stored(back));
        Assert.EndsWith("_painted", Host.Shown(back));
    }
}
