/*
 * Builds and drives a colour picker that sits above the piece grid of the build menu while a brush
 * tool's menu is open. Update runs every frame: it hides the panel and restores the grid when the
 * brush menu is not shown, and otherwise builds the widgets once through Create, lowers the grid,
 * places the panel in the freed space and calls Refresh. The drag areas, input fields and swatches
 * write straight into BrushState, and Refresh reads the state back into every widget only when
 * BrushState.Version or the sampled texture has changed. The _updating flag stops field listeners
 * from writing back the text that Refresh itself puts into them, and game input is blocked only
 * while one of the panel's fields has focus.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx.Configuration;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PaintBrush.UI
{
    /// <summary>
    /// A colour picker shown with the building menu while the brush is held.
    ///
    /// The panel is parented to the menu's selection window, so it belongs to
    /// the menu's canvas.
    ///
    /// The grid of pieces has its top edge lowered by the picker's height plus
    /// a gap, and the picker is placed in the space this frees.
    /// </summary>
    internal static class PaintPanel
    {
        // Everything measures from the top left corner.
        private const float Width = 1004f;
        /// <summary>
        /// Height 272 plus Gap 18 gives the 290 used for Shift, which is written as a literal, so a
        /// change to either value has to be copied into Shift by hand.
        /// </summary>
        private const float Height = 272f;
        private const float Gap = 18f;

        /// <summary>
        /// How far the grid's top edge is lowered: the picker's height plus its
        /// gap.
        /// </summary>
        private const float Shift = 290f;

        /// <summary>
        /// SquareSize is also the height of the hue bar and the scale for the knob and marker
        /// positions. The 64-pixel textures are stretched to it with bilinear filtering.
        /// </summary>
        private const float SquareSize = 250f;
        private const int SquareResolution = 64;
        private const int GradientResolution = 64;

        /// <summary>
        /// Wood stands in for the piece colour whenever no piece is sampled, in both the preview
        /// and the strength gradient.
        /// </summary>
        private static readonly Color LabelColor = new(1f, 0.72f, 0.36f);
        private static readonly Color TextColor = new(0.85f, 0.78f, 0.65f);
        private static readonly Color EmptySlot = new(0.12f, 0.09f, 0.07f, 0.9f);
        private static readonly Color Wood = new(0.45f, 0.32f, 0.2f);

        /// <summary>
        /// The panel root is null until Create succeeds. Unity's == also treats a destroyed root as
        /// null, in which case Update builds the panel again.
        /// </summary>
        private static RectTransform _root;
        /// <summary>
        /// Set when the menu layout is not found, so Create is tried only once instead of every
        /// frame.
        /// </summary>
        private static bool _failed;
        private static bool _updating;
        /// <summary>
        /// Mirrors the last value passed to GUIManager.BlockInput, so the calls always alternate
        /// between true and false.
        /// </summary>
        private static bool _blocking;

        private static Texture2D _squareTexture;
        private static Texture2D _hueTexture;
        private static Sprite _white;
        private static Sprite _ring;

        private static RectTransform _squareKnob;
        private static RectTransform _hueMarker;
        private static readonly List<SliderRow> Rows = new();
        private static readonly List<InputField> Fields = new();

        private static InputField _hex;
        private static Image _current;
        private static RawImage _vanilla;
        private static RawImage _painted;
        /// <summary>
        /// These array lengths set how many swatches CreateSwatches lays out and how many slots
        /// Refresh reads from BrushState.
        /// </summary>
        private static readonly Swatch[] PaletteSwatches = new Swatch[16];
        private static readonly Swatch[] RecentSwatches = new Swatch[8];

        /// <summary>
        /// These cache what the widgets currently show. The value -1 and a null sample force a full
        /// refresh.
        /// </summary>
        private static int _shownVersion = -1;
        private static float _shownHue = -1f;
        /// <summary>
        /// The grid whose top edge is currently lowered by Shift, or null if none is.
        /// </summary>
        private static RectTransform _shiftedView;
        private static Texture _shownSample;
        private static Color32 _sampleAverage;

        /// <summary>
        /// Shows, places and refreshes the panel while the brush's build menu
        /// is open, and hides it otherwise.
        /// </summary>
        public static void Update(Player player)
        {
            // Hud.instance can be null, and in that case the panel is treated as not showing.
            BuildUi ui = Hud.instance != null ? Hud.instance.m_buildUi : null;
            bool showing = player != null && ui != null && Hud.IsPieceSelectionVisible()
                && Brush.BrushPrefabs.IsBrushTable(ui.m_currentBuildTool);

            if (!showing)
            {
                if (_root != null && _root.gameObject.activeSelf)
                {
                    _root.gameObject.SetActive(false);
                }

                // This runs on every hidden frame but costs nothing once the grid has been
                // restored, because ShiftGrid returns early when the view is unchanged.
                ShiftGrid(null);
                SetBlocking(false);
                return;
            }

            // Because of short-circuiting, Create runs only when there is no root and no earlier
            // failure. After a failure the panel stays unavailable.
            if (_root == null && (_failed || !Create(ui)))
            {
                return;
            }

            if (!_root.gameObject.activeSelf)
            {
                _root.gameObject.SetActive(true);
                // Forces a full repaint on every reopen, even if the version and the sample match
                // what was last shown.
                _shownVersion = -1;
            }

            Position(ui);
            Refresh();

            // Block game input while one of the panel's fields is being typed in.
            SetBlocking(AnyFieldFocused());
        }

        /// <summary>
        /// GUIManager.BlockInput takes keyboard input as well, which is why this
        /// happens while a field has focus rather than all the time the brush is
        /// up - the latter would make WASD unusable.
        /// </summary>
        private static void SetBlocking(bool block)
        {
            if (block != _blocking)
            {
                _blocking = block;
                GUIManager.BlockInput(block);
            }
        }

        private static bool AnyFieldFocused()
        {
            foreach (InputField f in Fields)
            {
                if (f != null && f.isFocused)
                {
                    return true;
                }
            }

            return false;
        }

        // ---------------------------------------------------------------------
        // Geometry
        // ---------------------------------------------------------------------

        /// <summary>
        /// Lowers the grid's top edge so the picker fits above it. Reverses the
        /// change on the previous <paramref name="view"/>, since this follows
        /// the menu's selected tab and tabs have different grids.
        /// </summary>
        private static void ShiftGrid(RectTransform view)
        {
            // Without this early return, the per-frame calls from Position would lower the grid by
            // another 290 units every frame.
            if (_shiftedView == view)
            {
                return;
            }

            if (_shiftedView != null)
            {
                // Puts back the 290 taken from the previously shifted grid before a different
                // grid, or none, is shifted.
                _shiftedView.offsetMax += new Vector2(0f, Shift);
            }

            _shiftedView = view;

            if (view != null)
            {
                view.offsetMax -= new Vector2(0f, Shift);
            }
        }

        private static void Position(BuildUi ui)
        {
            RectTransform view = ui.m_pieceView;

            if (view == null)
            {
                return;
            }

            ShiftGrid(view);

            // The panel belongs to the panel's parent rather than to the grid,
            // so the grid's corner is transformed through that parent.
            RectTransform root = (RectTransform)_root.parent;
            Vector3[] corners = new Vector3[4];
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 1 is
            // the grid's top-left corner.
            view.GetWorldCorners(corners);

            Vector3 topLeft = root.InverseTransformPoint(corners[1]);
            // The root is anchored at its parent's top-left, so subtracting xMin and yMax turns
            // the local point into an offset from that corner. The grid's top has just been
            // lowered by 290, and adding Shift puts the panel's top where the grid's top used to
            // be. The 272-tall panel then leaves an 18-unit gap above the grid.
            _root.anchoredPosition = new Vector2(topLeft.x - root.rect.xMin, topLeft.y - root.rect.yMax + Shift);
        }

        // ---------------------------------------------------------------------
        // State
        // ---------------------------------------------------------------------

        /// <summary>
        /// Brings the panel up to date with the brush state and with the sample
        /// of the piece under the cursor, which the preview and the strength
        /// gradient use.
        /// </summary>
        private static void Refresh()
        {
            Texture texture = null;
            bool transparent = false;

            // If no piece is aimed at, the texture stays null and the preview and strength
            // gradient fall back to Wood.
            Piece aimed = Brush.PaintPreview.LastAimed;

            if (aimed != null)
            {
                Painting.PaintedPieces.SampleTexture(aimed, out texture, out transparent);
            }

            // Nothing changed since last frame, and this runs every frame.
            if (Brush.BrushState.Version == _shownVersion && texture == _shownSample)
            {
                return;
            }

            // The average colour is recomputed only when the sampled texture changes, and it feeds
            // the strength row's gradient.
            if (texture != _shownSample)
            {
                _shownSample = texture;
                _sampleAverage = texture != null ? Painting.PaintTextures.AverageColor(texture, transparent) : (Color32)Wood;
            }

            _shownVersion = Brush.BrushState.Version;

            // Setting InputField.text raises onValueChanged. This flag makes the listeners ignore
            // those calls, so Refresh does not write its own values back into BrushState.
            _updating = true;

            try
            {
                Color32 color = Brush.BrushState.Color;

                // The square is repainted only on a hue change. Create sets _shownHue to -1 so
                // that the first refresh paints it.
                if (!Mathf.Approximately(_shownHue, Brush.BrushState.Hue))
                {
                    _shownHue = Brush.BrushState.Hue;
                    FillSquare(_shownHue);
                }

                // The knob is placed from the square's top-left corner, with value 1 at the top.
                // For example, saturation 0.5 and value 0.8 give (125, -50).
                _squareKnob.anchoredPosition = new Vector2(
                    Brush.BrushState.Saturation * SquareSize,
                    -(1f - Brush.BrushState.Value) * SquareSize
                );

                // Only y moves, with hue 0 at the bottom to match row 0 of the hue texture. For
                // example, hue 0.25 gives -187.5.
                _hueMarker.anchoredPosition = new Vector2(
                    _hueMarker.anchoredPosition.x,
                    -(1f - Brush.BrushState.Hue) * SquareSize
                );

                foreach (SliderRow row in Rows)
                {
                    float width;

                    // Every gradient is rebuilt on each refresh because ColorAt reads the current
                    // colour or sample. Pixel i samples t = i / 63, so the end pixels are exactly
                    // t = 0 and t = 1.
                    for (int i = 0; i < GradientResolution; i++)
                    {
                        row.Gradient.SetPixel(i, 0, row.ColorAt(i / (float)(GradientResolution - 1)));
                    }

                    row.Gradient.Apply();

                    width = row.Track.rectTransform.rect.width;
                    // The handle's x is the value's share of the track width. For example, 51 of
                    // 255 on a 200-wide track gives 40.
                    row.Handle.anchoredPosition = new Vector2(row.Get() / (float)row.Max * width, row.Handle.anchoredPosition.y);

                    // A focused field is left alone so that text being typed is not replaced in
                    // the middle of an edit.
                    if (!row.Field.isFocused)
                    {
                        row.Field.text = row.Get().ToString(CultureInfo.InvariantCulture);
                    }
                }

                if (!_hex.isFocused)
                {
                    _hex.text = Brush.BrushState.ToHex(color);
                }

                _current.color = color;

                if (texture != null)
                {
                    _vanilla.texture = texture;
                    _vanilla.color = Color.white;

                    _painted.texture = Painting.PaintTextures.GetPreview(texture, transparent, Brush.BrushState.Paint);
                    _painted.color = Color.white;
                }
                else
                {
                    // With no sample, the painted box shows Wood blended toward the brush colour
                    // by strength. For example, strength 40 moves it 40% of the way.
                    _vanilla.texture = Texture2D.whiteTexture;
                    _vanilla.color = Wood;

                    _painted.texture = Texture2D.whiteTexture;
                    _painted.color = Color.Lerp(Wood, color, Brush.BrushState.Strength / 100f);
                }

                for (int i = 0; i < PaletteSwatches.Length; i++)
                {
                    // BrushState.Palette must hold at least 16 entries. A null entry is drawn as
                    // an empty slot.
                    PaletteSwatches[i].Image.color = Brush.BrushState.Palette[i] ?? EmptySlot;
                }

                for (int i = 0; i < RecentSwatches.Length; i++)
                {
                    // Slots beyond the number of recent colours are drawn as empty.
                    bool filled = i < Brush.BrushState.Recent.Count;
                    RecentSwatches[i].Image.color = filled ? (Color)Brush.BrushState.Recent[i] : EmptySlot;
                }
            }
            finally
            {
                // Resetting the flag in finally means an exception during refresh cannot leave
                // every field listener ignored from then on.
                _updating = false;
            }
        }

        /// <summary>
        /// Redrawn only when the hue changes, since the square's colours depend
        /// on nothing else.
        /// </summary>
        private static void FillSquare(float hue)
        {
            for (int y = 0; y < SquareResolution; y++)
            {
                for (int x = 0; x < SquareResolution; x++)
                {
                    // x maps to saturation and y to value, each running from 0 to 1 across the 64
                    // pixels, with value 1 in the top row.
                    _squareTexture.SetPixel(x, y, Color.HSVToRGB(hue, x / (float)(SquareResolution - 1), y / (float)(SquareResolution - 1)));
                }
            }

            _squareTexture.Apply();
        }

        // ---------------------------------------------------------------------
        // Building
        // ---------------------------------------------------------------------

        private static bool Create(BuildUi ui)
        {
            // The panel is parented to this child of the build menu. If it is missing, the warning
            // is logged once and _failed stops further attempts.
            Transform selectionWindow = ui.transform.Find("bar/SelectionWindow");

            if (selectionWindow == null)
            {
                _failed = true;
                Jotunn.Logger.LogWarning("Build menu layout not as expected, the paint brush colour picker is unavailable.");
                return false;
            }

            // A rebuild adds new rows and fields, so stale entries from an earlier, destroyed
            // panel are dropped first.
            Rows.Clear();
            Fields.Clear();
            _shownVersion = -1;
            _shownHue = -1f;
            _shownSample = null;

            // The is null check tests only the C# reference, so these sprites are made once and
            // reused by every rebuild.
            if (_white is null)
            {
                _white = Sprite.Create(Texture2D.whiteTexture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            }

            if (_ring is null)
            {
                _ring = MakeRing();
            }

            // The root must exist before the Create calls below, since they all parent their
            // widgets to it. Position moves it to its final place on each frame.
            _root = Box(selectionWindow, "PaintBrush_Panel", 0f, 0f, Width, Height);

            CreatePicker();
            CreateSliders();
            CreatePreview();
            CreateSwatches();

            return true;
        }

        private static void CreatePicker()
        {
            _squareTexture = new Texture2D(SquareResolution, SquareResolution, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };

            RawImage square = Raw(_root, "Square", 0f, 0f, SquareSize, SquareSize, _squareTexture);

            DragArea squareArea = square.gameObject.AddComponent<DragArea>();
            // Dragging in the square keeps the hue and takes saturation from p.x and value from
            // p.y.
            squareArea.Changed = p => Brush.BrushState.SetHsv(Brush.BrushState.Hue, p.x, p.y);

            Image knob = Image(square.transform, "Knob", 0f, 0f, 16f, 16f, Color.white, _ring);
            _squareKnob = knob.rectTransform;
            _squareKnob.pivot = new Vector2(0.5f, 0.5f);
            // The knob ignores raycasts so that it does not catch drags meant for the square
            // beneath it.
            knob.GetComponent<Image>().raycastTarget = false;

            _hueTexture = new Texture2D(1, 180, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };

            for (int y = 0; y < _hueTexture.height; y++)
            {
                // Each of the 180 rows holds a fully saturated, full-value colour whose hue is row
                // / 179.
                _hueTexture.SetPixel(0, y, Color.HSVToRGB(y / (float)(_hueTexture.height - 1), 1f, 1f));
            }

            _hueTexture.Apply();

            RawImage hue = Raw(_root, "Hue", SquareSize + 12f, 0f, 22f, SquareSize, _hueTexture);

            DragArea hueArea = hue.gameObject.AddComponent<DragArea>();
            // Only the hue changes here, capped at 0.999 so that dragging to the top edge gives a
            // hue just below 1.
            hueArea.Changed = p => Brush.BrushState.SetHsv(Mathf.Min(p.y, 0.999f), Brush.BrushState.Saturation, Brush.BrushState.Value);

            // At x -5 and 32 wide, the marker sticks out 5 units on each side of the 22-wide bar.
            // The pivot keeps its vertical middle on the hue point.
            Image marker = Image(hue.transform, "Marker", -5f, 0f, 32f, 4f, Color.white, _white);
            marker.raycastTarget = false;
            marker.rectTransform.pivot = new Vector2(0f, 0.5f);
            Swatch.Style(marker.gameObject.AddComponent<Outline>());
            _hueMarker = marker.rectTransform;
        }

        private static void CreateSliders()
        {
            // Rows sit 44 units apart. The RGB rows run from 0 to 255, and their gradients sweep
            // one channel while keeping the other two.
            AddRow("R", 0f, 255, () => Brush.BrushState.Color.r, v => SetChannel(0, v), t => WithChannel(0, t));
            AddRow("G", 44f, 255, () => Brush.BrushState.Color.g, v => SetChannel(1, v), t => WithChannel(1, t));
            AddRow("B", 88f, 255, () => Brush.BrushState.Color.b, v => SetChannel(2, v), t => WithChannel(2, t));
            // The strength row runs from 0 to 100, and its gradient goes from the sampled piece's
            // average colour to the brush colour.
            AddRow("$paintbrush_panel_strength", 132f, 100, () => Brush.BrushState.Strength, Brush.BrushState.SetStrength, t => Color.Lerp(_sampleAverage, Brush.BrushState.Color, t));

            Label(_root, "$paintbrush_panel_hex", 318f, 184f, 78f, 32f, LabelColor);

            _hex = Field(_root, 400f, 184f, 110f, 32f, InputField.ContentType.Alphanumeric, 7);
            // A hex value is applied only when the edit ends. If it does not parse, _shownVersion
            // is reset so that the next refresh writes the current colour back into the field.
            _hex.onEndEdit.AddListener(text =>
            {
                if (!_updating && Brush.BrushState.TryParseHex(text, out Color32 color))
                {
                    Brush.BrushState.SetColor(color);
                }
                else
                {
                    _shownVersion = -1;
                }
            });

            _current = Image(_root, "Current", 522f, 184f, 154f, 32f, Color.white, _white);
            _current.raycastTarget = false;
            Swatch.Style(_current.gameObject.AddComponent<Outline>());

            Label(_root, "$paintbrush_panel_hint", 318f, 232f, 358f, 24f, TextColor, 14);
        }

        private static void AddRow(string label, float y, int max, Func<int> get, Action<int> set, Func<float, Color> colorAt)
        {
            Label(_root, label, 318f, y, 78f, 32f, LabelColor);

            Texture2D gradient = new(GradientResolution, 1, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };

            RawImage track = Raw(_root, "Track", 400f, y + 5f, 200f, 22f, gradient);
            Swatch.Style(track.gameObject.AddComponent<Outline>());

            DragArea area = track.gameObject.AddComponent<DragArea>();
            // A drag sets the value in proportion to the track. For example, p.x 0.25 on the
            // strength row gives 25.
            area.Changed = p => set(Mathf.RoundToInt(p.x * max));

            // At y 11 the 30-tall handle is centred on the 22-tall track and overhangs it by 4
            // units above and below.
            Image handle = Image(track.transform, "Handle", 0f, 11f, 6f, 30f, Color.white, _white);
            handle.raycastTarget = false;
            handle.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            Swatch.Style(handle.gameObject.AddComponent<Outline>());

            InputField field = Field(_root, 612f, y, 64f, 32f, InputField.ContentType.IntegerNumber, 3);
            field.onValueChanged.AddListener(text =>
            {
                // Each parsed keystroke is applied at once, clamped to the row's range. For
                // example, typing 300 in R sets 255, while the field keeps showing 300 until the
                // edit ends and the reset below lets Refresh rewrite it.
                if (!_updating && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                {
                    set(Mathf.Clamp(value, 0, max));
                }
            });

            field.onEndEdit.AddListener(_ =>
            {
                // Refreshes a field an invalid entry left showing something else.
                _shownVersion = -1;
            });

            Rows.Add(new SliderRow
            {
                Track = track,
                Gradient = gradient,
                Handle = handle.rectTransform,
                Field = field,
                Max = max,
                Get = get,
                Set = set,
                ColorAt = colorAt
            });
        }

        private static void SetChannel(int channel, int value)
        {
            Color32 c = Brush.BrushState.Color;
            // The value is clamped before the byte cast so that a value outside 0 to 255 cannot
            // wrap. Channel 2, and any other index, goes to blue.
            byte v = (byte)Mathf.Clamp(value, 0, 255);

            switch (channel)
            {
                case 0: c.r = v; break;
                case 1: c.g = v; break;
                default: c.b = v; break;
            }

            Brush.BrushState.SetColor(c);
        }

        private static Color WithChannel(int channel, float t)
        {
            // Converting from Color32 gives channels between 0 and 1, so t replaces one channel
            // with indexes 0, 1 and 2 meaning r, g and b.
            Color c = Brush.BrushState.Color;
            c[channel] = t;
            return c;
        }

        private static void CreatePreview()
        {
            // The piece's own texture beside a copy of it recoloured with the
            // current settings.
            _vanilla = Raw(_root, "Vanilla", 712f, 0f, 140f, 88f, Texture2D.whiteTexture);
            _painted = Raw(_root, "Painted", 862f, 0f, 140f, 88f, Texture2D.whiteTexture);

            Swatch.Style(_vanilla.gameObject.AddComponent<Outline>());
            Swatch.Style(_painted.gameObject.AddComponent<Outline>());
            _vanilla.raycastTarget = false;
            _painted.raycastTarget = false;

            Label(_root, "$paintbrush_panel_vanilla", 712f, 92f, 140f, 20f, TextColor, 14).alignment = TextAnchor.MiddleCenter;
            Label(_root, "$paintbrush_panel_painted", 862f, 92f, 140f, 20f, TextColor, 14).alignment = TextAnchor.MiddleCenter;
        }

        /// <summary>
        /// 16 palette swatches in two rows of eight, and one row of eight
        /// recently used colours.
        /// </summary>
        private static void CreateSwatches()
        {
            const float size = 30f;

            Label(_root, "$paintbrush_panel_palette", 712f, 116f, Shift, 20f, LabelColor, 16);

            for (int i = 0; i < PaletteSwatches.Length; i++)
            {
                // A for loop shares one variable across iterations, so each lambda captures its
                // own copy instead of the loop's final value.
                int index = i;
                // Swatches step by 36, which is a size of 30 plus a gap of 6. For example, i = 10
                // lands in column 2 of row 1, at (784, 176).
                Swatch s = MakeSwatch(712f + (i % 8) * (size + 6f), 140f + (i / 8) * (size + 6f));
                s.Clicked = button => OnPaletteClick(index, button);
                PaletteSwatches[index] = s;
            }

            Label(_root, "$paintbrush_panel_recent", 712f, 214f, Shift, 20f, LabelColor, 16);

            for (int i = 0; i < RecentSwatches.Length; i++)
            {
                int index = i;
                Swatch s = MakeSwatch(712f + i * (size + 6f), 238f);
                s.Clicked = button =>
                {
                    // A left click on an empty recent slot does nothing, and other buttons are
                    // ignored.
                    if (button == PointerEventData.InputButton.Left && index < Brush.BrushState.Recent.Count)
                    {
                        Brush.BrushState.SetColor(Brush.BrushState.Recent[index]);
                    }
                };
                RecentSwatches[index] = s;
            }
        }

        /// <summary>
        /// Left-click saves the current colour into an empty slot and picks up
        /// the colour of a filled one. Holding shift saves over a filled slot,
        /// and right-click clears it.
        /// </summary>
        private static void OnPaletteClick(int index, PointerEventData.InputButton button)
        {
            // Buttons other than left and right, such as middle, do nothing.
            if (button == PointerEventData.InputButton.Right)
            {
                Brush.BrushState.SetPaletteSlot(index, null);
                return;
            }

            if (button == PointerEventData.InputButton.Left)
            {
                Color32? existing = Brush.BrushState.Palette[index];

                // With shift held, a filled slot is overwritten. An empty slot is filled whether
                // or not shift is held.
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) || existing == null)
                {
                    Brush.BrushState.SetPaletteSlot(index, Brush.BrushState.Color);
                }
                else
                {
                    Brush.BrushState.SetColor(existing.Value);
                }
            }
        }

        private static Swatch MakeSwatch(float x, float y)
        {
            // The swatch starts with the empty-slot colour, and Refresh colours it afterwards.
            Image image = Image(_root, "Swatch", x, y, 30f, 30f, EmptySlot, _white);
            Outline outline = image.gameObject.AddComponent<Outline>();
            Swatch.Style(outline);

            Swatch swatch = image.gameObject.AddComponent<Swatch>();
            swatch.Image = image;
            swatch.Outline = outline;
            return swatch;
        }

        // ---------------------------------------------------------------------
        // Primitives
        // ---------------------------------------------------------------------

        /// <summary>
        /// The top-left corner pivot and anchors every child uses, so offsets
        /// measure down and right from the parent's top left corner.
        /// </summary>
        private static RectTransform Box(Transform parent, string name, float x, float y, float width, float height)
        {
            GameObject go = new(name, typeof(RectTransform));
            RectTransform rect = go.GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            // y is given as a distance down from the top, so it is negated for the top-left
            // anchor.
            rect.anchoredPosition = new Vector2(x, -y);
            rect.sizeDelta = new Vector2(width, height);
            return rect;
        }

        private static RawImage Raw(Transform parent, string name, float x, float y, float width, float height, Texture texture)
        {
            RawImage raw = Box(parent, name, x, y, width, height).gameObject.AddComponent<RawImage>();
            raw.texture = texture;
            return raw;
        }

        private static Image Image(Transform parent, string name, float x, float y, float width, float height, Color color, Sprite sprite)
        {
            Image image = Box(parent, name, x, y, width, height).gameObject.AddComponent<Image>();
            image.sprite = sprite;
            image.color = color;
            return image;
        }

        /// <summary>
        /// Localised text styled through GUIManager, left aligned and centred
        /// vertically in its box.
        /// </summary>
        private static Text Label(Transform parent, string token, float x, float y, float width, float height, Color color, int size = 18)
        {
            Text text = Box(parent, "Label", x, y, width, height).gameObject.AddComponent<Text>();
            GUIManager.Instance.ApplyTextStyle(text, GUIManager.Instance.AveriaSerifBold, color, size, true);

            text.alignment = TextAnchor.MiddleLeft;
            text.horizontalOverflow = HorizontalWrapMode.Wrap;
            text.verticalOverflow = VerticalWrapMode.Overflow;
            text.raycastTarget = false;
            text.text = Localization.instance.Localize(token);
            return text;
        }

        /// <summary>
        /// An input field from GUIManager, placed by its top left corner like
        /// everything else here, with its text centred and slightly inset.
        /// </summary>
        private static InputField Field(Transform parent, float x, float y, float width, float height, InputField.ContentType type, int limit)
        {
            GameObject go = GUIManager.Instance.CreateInputField(parent, new Vector2(0f, 1f), new Vector2(0f, 1f), Vector2.zero, type, "", 16, width, height);
            RectTransform rect = (RectTransform)go.transform;
            // After creation, the pivot, size and position are set again so the field is placed by
            // its top-left corner like the other widgets.
            rect.pivot = new Vector2(0f, 1f);
            rect.sizeDelta = new Vector2(width, height);
            rect.anchoredPosition = new Vector2(x, -y);

            InputField field = go.GetComponent<InputField>();
            field.characterLimit = limit;

            // The text and the placeholder are stretched over the field with an inset of 6 at the
            // sides and 1 at the top and bottom. A missing placeholder is skipped.
            foreach (Graphic g in new Graphic[] { field.textComponent, field.placeholder })
            {
                if (g == null)
                {
                    continue;
                }

                RectTransform gr = g.rectTransform;
                gr.anchorMin = Vector2.zero;
                gr.anchorMax = Vector2.one;
                gr.offsetMin = new Vector2(6f, 1f);
                gr.offsetMax = new Vector2(-6f, -1f);

                if (g is Text text)
                {
                    text.alignment = TextAnchor.MiddleCenter;
                    text.verticalOverflow = VerticalWrapMode.Overflow;
                }
            }

            // Registering the field lets AnyFieldFocused block game input while it is being typed
            // in.
            Fields.Add(field);
            return field;
        }

        /// <summary>
        /// A white ring with a dark halo, so the selector stays visible
        /// wherever it lands.
        /// </summary>
        private static Sprite MakeRing()
        {
            Texture2D texture = new(32, 32, TextureFormat.RGBA32, false);
            // 15.5 is the midpoint of the 32 pixel positions, so distances are symmetric around
            // the ring's centre.
            Vector2 centre = new(15.5f, 15.5f);

            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    float d = Vector2.Distance(new Vector2(x, y), centre);

                    // The band is fully white at distances 9 to 13 and fades out by 8 and 14. Core
                    // covers 7 to 15 and fades out by 6 and 16. For example, d = 14 gives glow 0
                    // and core 1, which makes a black pixel at alpha 0.8 and forms the halo.
                    float glow = Mathf.Clamp01(3f - Mathf.Abs(d - 11f));
                    float core = Mathf.Clamp01(5f - Mathf.Abs(d - 11f));

                    Color c = Color.Lerp(Color.black, Color.white, glow);
                    c.a = Mathf.Max(glow, core * 0.8f);
                    texture.SetPixel(x, y, c);
                }
            }

            texture.Apply();
            return Sprite.Create(texture, new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// One row's widgets together with its range and callbacks. ColorAt gives the gradient
        /// colour at t from 0 to 1, and Refresh reads Get, Max and ColorAt on every update.
        /// </summary>
        private sealed class SliderRow
        {
            public RawImage Track;
            public Texture2D Gradient;
            public RectTransform Handle;
            public InputField Field;
            public int Max;
            public Func<int> Get;
            public Action<int> Set;
            public Func<float, Color> ColorAt;
        }
    }
}
