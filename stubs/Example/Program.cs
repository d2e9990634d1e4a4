// The example: plays the loader's and the game's part through Host, and reads typed lines so that each
// of the mod's jobs can be tried by hand. Not part of the mod. Type "help" for the lines it takes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Bootstrap;
using PaintBrush.Brush;
using PaintBrush.Painting;
using PaintBrush.Palettes;
using UnityEngine;

internal static class Program
{
    private const string Help = @"Lines (one per line; a line starting with # is a comment):
  equip hammer|brush          put the hammer, or the paint brush (its key O), in hand
  select <prefab>             pick a piece of the tool in hand (wood_wall, wood_floor, stone_wall)
  place <prefab> <x> <y> <z>  place a piece as the player would; it gets the next number
  build <x> <y> <z>           use the tool in hand there, as a left click (the hammer places its piece)
  hover <n>|none              aim at piece n
  click left|middle|right [shift] [alt] [ctrl]   click with the modifiers held: left is Attack
                              (paint), middle Remove (clear; with shift, copy the colour)
  press <key> [shift] [alt] [ctrl]        press a key (Z, Y, O, Alpha1, ...)
  hold <key> / release <key>  keep a key down, let it go
  frames <n>                  run n frames
  menu open|close             the build menu (the paint panel shows in it with the brush)
  ui click <name>[#i] [right] [x y]    click the i-th on-screen UI object so named (x, y: 0-1 inside it)
  ui press <text>             click what shows that text (a menu row, a label)
  ui hover <name>[#i]         point at it;  ui leave <name>[#i]
  ui drag <name>[#i] <name>[#i]|out    drag one onto another, or out of the panel
  ui type <name>[#i] <text>   type into a field (InputField)
  answer <text>|yes|no        answer the game's text box or question
  reload <n>                  unload piece n and load it again from its saved data
  hammer select <n> ...|none  load the hammer plug-in (selection, types by prefab) and set its selection
  print                       the pieces, the brush, the menu, the hints and new messages
  quit";

    private static Host _host;

    /// <summary>The one argument, if given, is the config folder: settings and palettes kept there last.</summary>
    private static void Main(string[] args)
    {
        _host = new Host(args.FirstOrDefault());
        System.Console.WriteLine("PaintBrush example: the plug-in is loaded, the player holds a hammer. Type help.");
        _host.Place("wood_wall", new Vector3(0f, 0f, 0f));
        _host.Place("wood_wall", new Vector3(2f, 0f, 0f));
        _host.Place("wood_floor", new Vector3(0f, -1f, 1f));
        _host.Place("stone_wall", new Vector3(8f, 0f, 0f));
        PrintPieces();

        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            if (line == "quit")
                break;
            try
            {
                Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception e)
            {
                System.Console.WriteLine("? " + e.Message);
            }
            PrintMessages();
        }
    }

    private static KeyCode[] Modifiers(string[] words, int from) =>
        words.Skip(from).Select(w => w == "shift" ? KeyCode.LeftShift : w == "alt" ? KeyCode.LeftAlt :
            w == "ctrl" ? KeyCode.LeftControl : throw new ArgumentException("not a modifier: " + w)).ToArray();

    private static KeyCode Key(string name) =>
        name.Length == 1 && char.IsDigit(name[0]) ? KeyCode.Alpha0 + (name[0] - '0') :
        (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

    private static float F(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    private static GameObject Ui(string spec)
    {
        string[] parts = spec.Split('#');
        return _host.Ui(parts[0], parts.Length > 1 ? int.Parse(parts[1]) : 0);
    }

    private static void Run(string[] w)
    {
        switch (w[0])
        {
            case "help": System.Console.WriteLine(Help); break;
            case "equip": _host.Equip(w[1] == "brush" ? "PaintBrush" : "Hammer"); break;
            case "select": _host.Select(w[1]); break;
            case "place":
                Piece placed = _host.Place(w[1], new Vector3(F(w[2]), F(w[3]), F(w[4])));
                System.Console.WriteLine(placed != null ? $"piece {_host.Pieces.IndexOf(placed)} placed" : "not placed");
                break;
            case "build":
                Piece built = _host.Build(new Vector3(F(w[1]), F(w[2]), F(w[3])));
                System.Console.WriteLine(built != null ? $"piece {_host.Pieces.IndexOf(built)} built" : "nothing built");
                break;
            case "hover": _host.Hover(w[1] == "none" ? null : _host.Pieces[int.Parse(w[1])]); break;
            case "click": _host.Click(w[1] == "middle" ? 2 : w[1] == "right" ? 1 : 0, Modifiers(w, 2)); break;
            case "press": _host.Press(Key(w[1]), Modifiers(w, 2)); break;
            case "hold": _host.Key(true, Key(w[1])); break;
            case "release": _host.Key(false, Key(w[1])); break;
            case "frames": _host.Frames(int.Parse(w[1])); break;
            case "menu": _host.Menu(w[1] == "open"); break;
            case "answer": _host.Answer(string.Join(" ", w.Skip(1))); break;
            case "reload": _host.Reload(_host.Pieces[int.Parse(w[1])]); break;
            case "print": Print(); break;
            case "hammer":
                if (w[1] != "select")
                    throw new ArgumentException("hammer select <n> ...|none");
                if (!Chainloader.PluginInfos.ContainsKey(HammerPlugin.Guid))
                    Chainloader.Load(typeof(HammerPlugin));
                List<Piece> selection = w[2] == "none" ? new List<Piece>() : w.Skip(2).Select(n => _host.Pieces[int.Parse(n)]).ToList();
                HammerPlugin.Selected.Clear();
                HammerPlugin.Selected.AddRange(selection);
                System.Console.WriteLine("hammer selection: " + string.Join(" ", HammerPlugin.Selected.Select(p => _host.Pieces.IndexOf(p))));
                break;
            case "ui":
                switch (w[1])
                {
                    case "click":
                        bool right = w.Length > 3 && w[3] == "right";
                        int at = right ? 4 : 3;
                        if (w.Length > at + 1)
                            _host.ClickUi(Ui(w[2]), right ? 1 : 0, F(w[at]), F(w[at + 1]));
                        else
                            _host.ClickUi(Ui(w[2]), right ? 1 : 0);
                        break;
                    case "press": _host.ClickUi(_host.UiText(string.Join(" ", w.Skip(2)))); break;
                    case "hover": _host.PointerOver(Ui(w[2]), true); break;
                    case "leave": _host.PointerOver(Ui(w[2]), false); break;
                    case "drag": _host.DragUi(Ui(w[2]), w[3] == "out" ? null : Ui(w[3])); break;
                    case "type": _host.TypeUi(Ui(w[2]), string.Join(" ", w.Skip(3))); break;
                    default: throw new ArgumentException("ui click|hover|leave|drag|type");
                }
                break;
            default: throw new ArgumentException("unknown line; type help");
        }
    }

    private static void PrintPieces()
    {
        for (int i = 0; i < _host.Pieces.Count; i++)
        {
            Piece piece = _host.Pieces[i];
            if (piece == null)
            {
                System.Console.WriteLine($"piece {i}: gone");
                continue;
            }
            PaintColor paint = PaintedPieces.StoredPaint(piece);
            string stored = paint.IsNone ? "unpainted" : $"painted #{paint.R:X2}{paint.G:X2}{paint.B:X2} at {Mathf.RoundToInt(paint.Strength / 2.55f)}%";
            System.Console.WriteLine($"piece {i}: {Utils.GetPrefabName(piece.gameObject)} at {piece.transform.position}, {stored}, shown {Host.Shown(piece)}" +
                              (piece == _host.Hovered ? " (aimed at)" : ""));
        }
    }

    private static void Print()
    {
        PrintPieces();
        ItemDrop.ItemData item = _host.Player.GetRightItem();
        Piece tool = _host.Player.GetSelectedPiece();
        System.Console.WriteLine($"in hand: {(item != null ? Localization.instance.Localize(item.m_shared.m_name) : "nothing")}" +
                          (tool != null ? $", tool {Localization.instance.Localize(tool.m_name)}" : ""));
        GameObject ghost = _host.Player.m_placementGhost;
        if (ghost != null)
            System.Console.WriteLine($"placement ghost at {ghost.transform.position}, shown {Host.Shown(ghost.GetComponent<Piece>())}");
        System.Console.WriteLine($"brush: #{BrushState.ToHex(BrushState.Color)} at {BrushState.Strength}%, auto-paint {(BrushState.AutoPaint ? "on" : "off")}, " +
                          $"palette {PaletteLibrary.Active.Name}");
        string menu = _host.MenuText();
        if (menu.Length > 0)
        {
            System.Console.WriteLine("menu: " + menu);
            System.Console.WriteLine("palette: " + string.Join(" ", _host.Swatches().Take(24)));
        }
        foreach (string row in _host.HintRows(_host.BuildHints).Concat(_host.HintRows(_host.MenuHints)))
            System.Console.WriteLine("hint: " + row);
    }

    private static void PrintMessages()
    {
        foreach (string message in _host.Player.m_messages)
            System.Console.WriteLine("message: " + message);
        _host.Player.m_messages.Clear();
    }
}
