/*
 * Defines the built-in starter palettes as 24 hex strings each and builds fresh Palette objects
 * from them. Create yields one new palette per starter in the order listed, each carrying the
 * starter's id so it counts as built-in. Because it is a lazy iterator, each enumeration builds
 * new objects, so edits to a returned palette never change the table.
 */
using System.Collections.Generic;
using PaintBrush.Brush;
using UnityEngine;

namespace PaintBrush.Palettes;

internal static class StarterPalettes
{
    /// <summary>
    /// Each starter pairs an id, kept on the palette as its built-in marker, with a name that Load
    /// compares against own palettes' names when deciding whether to add the starter.
    /// </summary>
    private static readonly Starter[] All =
    {
        new Starter("banners", "Banners", new[]
        {
            "A83232", "D98E32", "E8D27A", "6E9A4E", "4F7FB0", "8C5FA8", "EDE6D6", "CFC4A8",
            "7A1F1F", "B5651D", "D9B44A", "3E6B3A", "2E4E7A", "5B3A6E", "B89A7A", "707070",
            "4E1212", "8A4A14", "B8902F", "2A4A26", "1C3354", "3D2650", "5A4A3A", "2A2A2A"
        }),
        new Starter("earth", "Earth & wood", new[]
        {
            "E8D7B5", "D4B58A", "C4A27A", "C79A5B", "B88A5A", "A07C55", "9C6B43", "806048",
            "A65E2E", "8A3B22", "7A5134", "6B4E3D", "5C3D26", "4A3628", "3B2A1E", "2E241C",
            "9E8F72", "7D7563", "5E4A3A", "8B7B4F", "6F6A3A", "5C6B3A", "4F5A35", "3A4A2A"
        }),
        new Starter("stone", "Stone & metal", new[]
        {
            "E6E6E0", "D4AF37", "C9A54A", "B87333", "8C5A2B", "5E3A2A", "7E6B5A", "9A8C7E",
            "D8D8D4", "B4B6B8", "A8ADB4", "9AA0A6", "8F9296", "6E7176", "646A70", "4A4D52",
            "6B7F7A", "4E6E8E", "5B6670", "3E4A52", "3A3F45", "2B2D30", "1E1E1E", "121314"
        }),
        new Starter("vivid", "Vivid", new[]
        {
            "F59A9A", "F5D29A", "C9F59A", "9AF5C9", "9AC9F5", "C99AF5", "FFFFFF", "000000",
            "EB2323", "EBB923", "87EB23", "23EB55", "28C7C7", "2850C7", "7728C7", "C7289F",
            "EB6E23", "D2EB23", "3CEB23", "23EBA0", "288BC7", "3C28C7", "B328C7", "C72863"
        })
    };

    public static readonly string[] OldDefault =
    {
        "7A1F1F", "B5651D", "D9B44A", "3E6B3A", "2E4E7A", "5B3A6E", "EDE6D6", "2A2A2A"
    };

    public static IEnumerable<Palette> Create()
    {
        foreach (var starter in All)
        {
            var palette = new Palette(starter.Name, starter.Id);
            Fill(palette.Colors, starter);
            yield return palette;
        }
    }

    /// <summary>
    /// Sets every slot: a slot past the starter's list, or one whose string doesn't parse as hex,
    /// becomes empty rather than keeping its old value.
    /// </summary>
    private static void Fill(Color32?[] colors, Starter starter)
    {
        for (var index = 0; index < colors.Length; index++)
        {
            colors[index] = index < starter.Colors.Length && BrushState.TryParseHex(starter.Colors[index], out var color)
                ? color
                : (Color32?)null;
        }
    }

    /// <summary>
    /// One starter's id, name and colour strings, fixed at construction.
    /// </summary>
    private sealed class Starter
    {
        public Starter(string id, string name, string[] colors)
        {
            Id = id;
            Name = name;
            Colors = colors;
        }

        public string Id { get; }
        public string Name { get; }
        public string[] Colors { get; }
    }
}
