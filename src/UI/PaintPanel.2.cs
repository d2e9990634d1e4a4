/*
 * Builds a colour picker beside the build menu and keeps it in step with the shared brush state.
 * Update checks whether the picker applies. If not, it hides the panel and restores the menu. If
 * it does, it builds the panel once through Create and its helpers, places it above the lowered
 * piece grid, and calls Refresh. Every control writes into BrushState, and Refresh reads
 * BrushState back into all the controls, redrawing only when BrushState.Version or the sampled
 * texture changes. Setting _shownVersion to -1 forces the next redraw, and _updating stops field
 * listeners from treating Refresh's own writes as user input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Jotunn.Managers;
using PaintBrush.Brush;
using PaintBrush.Painting;
using PaintBrush.Palettes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PaintBrush.UI
{
    // Colour picker shown with the build menu while the brush table is
    // selected. It holds a saturation-value square, a hue strip, per-channel
    // sliders with numeric fields, the shades, the palette and recent colours,
    // and a preview of the vanilla texture beside how the piece under the
    // cursor would look painted.
    internal static class PaintPanel
    {
        /// <summary>
        /// Panel size handed to UiParts.Box when the root is built.
        /// </summary>
        private const float Width = 1004f;
        private const float Height = 316f;
        private const float Gap = 18f;

        // How far the piece grid is moved down to make room for the panel.
        private const float Shift = 334f;

        // How much taller the build menu's bar is made while the grid is shifted.
        private const float Grow = 48f;

        /// <summary>
        /// SquareSize is both the square's side and the hue strip's height, so the knob and marker
        /// offsets scale by it. The resolutions are texel counts for the square texture and each
        /// slider ramp.
        /// </summary>
        private const float SquareSize = 250f;
        private const int SquareResolution = 64;
        private const int GradientResolution = 64;

        /// <summary>
        /// _root stays null until Create succeeds. _failed latches after a failed Create, so the
        /// layout lookup and warning happen only once. _blocking mirrors the last value sent to
        /// GUIManager.BlockInput.
        /// </summary>
        private static RectTransform _root;
        private static bool _failed;
        private static bool _updating;
        private static bool _blocking;

        private static Texture2D _squareTexture;
        private static Texture2D _hueTexture;
        private static Sprite _ring;
        private static RectTransform _squareKnob;
        private static RectTransform _hueMarker;

        private static InputField _hex;
        private static Image _current;
        private static RectTransform _paletteArea;
        private static RawImage _vanilla;
        private static RawImage _painted;
        private static RectTransform _shiftedView;
        private static RectTransform _grownWindow;

        // Redrawing the whole square on every mouse-move would be wasteful;
        // only do it when the hue itself changes.
        private static float _shownHue = -1f;

        /// <summary>
        /// _sampleAverage is the average colour of _shownSample, or Wood when nothing is sampled;
        /// it is the left end of the strength ramp.
        /// </summary>
        private static Texture _shownSample;
        private static Color32 _sampleAverage;

        /// <summary>
        /// Each call either tears everything down or makes sure the panel exists and brings it up
        /// to date, so calling it repeatedly is expected.
        /// </summary>
        public static void Update(Player player)
        {
            BuildUi ui = Hud.instance != null ? Hud.instance.m_buildUi : null;
            // Short-circuit order matters: ui is null-checked before m_currentBuildTool is read.
            bool applicable = player != null
                && ui != null
                && Hud.IsPieceSelectionVisible()
                && BrushPrefabs.IsBrushTable(ui.m_currentBuildTool);

            if (!applicable)
            {
                if (_root != null && _root.gameObject.activeSelf)
                {
                    _root.gameObject.SetActive(false);
                }
                // ShiftGrid(null) and SetBlocking(false) return early when there is nothing to
                // undo, so repeating this teardown on every call while inactive costs little.
                PresetBar.Close();
                ShiftGrid(null); // menu closed, or another tool selected
                SetBlocking(false);
                return;
            }

            if (_root == null)
            {
                // With _failed set, Create is not tried again, and Update keeps returning here.
                if (_failed || !Create(ui))
                {
                    return;
                }
            }

            if (!_root.gameObject.activeSelf)
            {
                // Force a full refresh when the panel reappears.
                _root.gameObject.SetActive(true);
                _shownVersion = -1;
            }

            // Position runs before Refresh so the grid is lowered before drawing. Blocking is
            // decided last, from focus as it stands after this update.
            Position(ui);
            Refresh();
            PresetBar.Update();
            SetBlocking(AnyFieldFocused());
        }

        /// <summary>
        /// activeInHierarchy is false when a parent is inactive, so Visible is also false when the
        /// build menu itself is hidden. UsesRightClick lets other code give up the right button
        /// only while a right-click swatch or the preset popup is under the pointer.
        /// </summary>
        public static bool Visible { get { return _root != null && _root.gameObject.activeInHierarchy; } }
        public static bool UsesRightClick { get { return Visible && (Swatch.RightClickHovered || PresetBar.PopupHovered); } }

        // Game input is blocked only while one of the panel's fields has focus.
        private static void SetBlocking(bool block)
        {
            // BlockInput is called only on a change, so it sees alternating true and false calls
            // rather than one per frame.
            if (block != _blocking)
            {
                _blocking = block;
                GUIManager.BlockInput(block);
            }
        }

        private static bool AnyFieldFocused()
        {
            // Fields holds every InputField made by Field: the four slider fields and the hex
            // field.
            foreach (InputField field in Fields)
            {
                if (field != null && field.isFocused)
                {
                    return true;
                }
            }
            return false;
        }

        // Moves the piece grid down and grows the menu's bar for the panel,
        // restoring whatever was shifted before.
        private static void ShiftGrid(RectTransform view)
        {
            // Every offset applied here is undone by the exact opposite amount, so _shiftedView
            // and _grownWindow must always record what is currently moved. Passing the
            // already-shifted view is a no-op.
            if (_shiftedView == view)
            {
                return;
            }
            if (_shiftedView != null)
            {
                // Raises the previously shifted view back by 334 before anything else is moved.
                _shiftedView.offsetMax += new Vector2(0f, Shift);
            }

            if (_grownWindow != null)
            {
                _grownWindow.sizeDelta -= new Vector2(0f, Grow);
                // Shrinking by 48 and moving up by 24 reverses the grow step below.
                _grownWindow.anchoredPosition += new Vector2(0f, Grow * 0.5f);
                _grownWindow = null;
            }

            _shiftedView = view;
            if (view != null)
            {
                view.offsetMax -= new Vector2(0f, Shift);

                // The bar is looked up under the BuildUi ancestor. If it is missing, the grid
                // still moves, and _grownWindow stays null, so the restore step skips it.
                _grownWindow = view.GetComponentInParent<BuildUi>()?.transform.Find("bar") as RectTransform;
                if (_grownWindow != null)
                {
                    _grownWindow.sizeDelta += new Vector2(0f, Grow);
                    _grownWindow.anchoredPosition -= new Vector2(0f, Grow * 0.5f);
                }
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

            // The root was created under SelectionWindow, so its parent is that window.
            RectTransform rect = (RectTransform)_root.parent;

            // Unity fills world corners as bottom-left, top-left, top-right, bottom-right, so
            // index 1 is the top-left corner.
            Vector3[] viewCorners = new Vector3[4];
            view.GetWorldCorners(viewCorners);

            // The piece view's top-left corner in the container's space; the
            // panel sits in the room the shifted grid left above it.
            Vector3 local = rect.InverseTransformPoint(viewCorners[1]);
            // Subtracting xMin and yMax measures from the container's top-left corner. ShiftGrid
            // has already lowered the view, so adding Shift puts the panel where the grid's top
            // used to be. Shift equals Height plus Gap: 316 + 18 = 334.
            _root.anchoredPosition = new Vector2(local.x - rect.rect.xMin, local.y - rect.rect.yMax + Shift);
        }

        // Redraws only when the brush state or the sampled texture changed.
        private static void Refresh()
        {
            // The sample comes from the piece PaintPreview last aimed at; it stays null when there
            // is none.
            Texture sample = null;
            bool sampleColored = false;
            Piece aimed = PaintPreview.LastAimed;
            if (aimed != null)
            {
                PaintedPieces.SampleTexture(aimed, out sample, out sampleColored);
            }

            // The version is compared instead of the colour values, so any state change that moves
            // the version, and any -1 reset, triggers a full redraw.
            if (BrushState.Version == _shownVersion && sample == _shownSample)
            {
                return;
            }

            if (sample != _shownSample)
            {
                _shownSample = sample;
                // The average is recomputed only when the texture itself changes, since it is only
                // needed for the strength ramp.
                _sampleAverage = sample != null
                    ? PaintTextures.AverageColor(sample, sampleColored)
                    : (Color32)Wood;
            }
            _shownVersion = BrushState.Version;

            // try/finally guarantees _updating is cleared, so listeners are never left muted after
            // an exception.
            _updating = true;
            try
            {
                Color32 color = BrushState.Color;

                // Redraw the square itself, only when the hue actually moved.
                if (!Mathf.Approximately(_shownHue, BrushState.Hue))
                {
                    _shownHue = BrushState.Hue;
                    FillSquare(_shownHue);
                }

                // The knob is measured down from the top-left. Saturation 0.5 and value 0.25 give
                // (125, -187.5).
                _squareKnob.anchoredPosition = new Vector2(
                    BrushState.Saturation * SquareSize,
                    -(1f - BrushState.Value) * SquareSize);
                // The marker uses the same scale: hue 0 sits at -250 (bottom), matching row 0 of
                // the hue texture, and hue near 1 sits at the top.
                _hueMarker.anchoredPosition = new Vector2(
                    _hueMarker.anchoredPosition.x,
                    -(1f - BrushState.Hue) * SquareSize);

                foreach (SliderRow row in Rows)
                {
                    // A field that has focus is left alone, or typing into it
                    // would keep resetting it.
                    for (int i = 0; i < GradientResolution; i++)
                    {
                        row.Gradient.SetPixel(i, 0, row.ColorAt(i / (float)(GradientResolution - 1)));
                    }
                    row.Gradient.Apply();

                    float width = row.Track.rectTransform.rect.width;
                    // Strength 50 of 100 on a 200-wide track puts the handle at x 100.
                    row.Handle.anchoredPosition = new Vector2(row.Get() / (float)row.Max * width, row.Handle.anchoredPosition.y);

                    if (!row.Field.isFocused)
                    {
                        // Invariant culture keeps the digits identical whatever the system locale.
                        row.Field.text = row.Get().ToString(CultureInfo.InvariantCulture);
                    }
                }

                if (!_hex.isFocused)
                {
                    _hex.text = BrushState.ToHex(color);
                }
                _current.color = color;

                if (sample != null)
                {
                    _vanilla.texture = sample;
                    _vanilla.color = Color.white;

                    _painted.texture = PaintTextures.GetPreview(sample, sampleColored, BrushState.Paint);
                    _painted.color = Color.white;
                }
                else
                {
                    // No texture sampled: plain wood, and wood blended
                    // towards the brush colour by the strength.
                    _vanilla.texture = Texture2D.whiteTexture;
                    _vanilla.color = Wood;

                    _painted.texture = Texture2D.whiteTexture;
                    // Strength is a percent used as the blend factor: 25 moves the wood colour a
                    // quarter of the way toward the brush colour.
                    _painted.color = Color.Lerp(Wood, color, BrushState.Strength / 100f);
                }

                PresetBar.Refresh();

                for (int i = 0; i < PaletteSwatches.Length; i++)
                {
                    Color32? slot = BrushState.Palette[i];
                    // A null slot shows EmptySlot's dark colour.
                    PaletteSwatches[i].Image.color = slot ?? EmptySlot;

                    // The slot matching the brush colour shows as selected.
                    PaletteSwatches[i].Selected = slot != null && PaletteLibrary.Near(slot.Value, color, 1);
                }

                for (int i = 0; i < ShadeSwatches.Length; i++)
                {
                    ShadeSwatches[i].Image.color = BrushState.Shade(i);
                    ShadeSwatches[i].Selected = i == BrushState.ShadeIndex;
                }

                // Recent colours fill from the front; slots past Recent.Count show as empty.
                for (int i = 0; i < RecentSwatches.Length; i++)
                {
                    bool filled = i < BrushState.Recent.Count;
                    RecentSwatches[i].Image.color = filled ? (Color)BrushState.Recent[i] : EmptySlot;
                }
            }
            finally
            {
                _updating = false;
            }
        }

        // Saturation left-to-right, value bottom-to-top, for the current hue -
        // the same 2D gradient any colour picker's main square is.
        private static void FillSquare(float hue)
        {
            // Texture row 0 is the bottom, so value rises upward. Dividing by 63 makes the last
            // column and row exactly 1.
            for (int y = 0; y < SquareResolution; y++)
            {
                for (int x = 0; x < SquareResolution; x++)
                {
                    _squareTexture.SetPixel(x, y, Color.HSVToRGB(hue, x / (float)(SquareResolution - 1), y / (float)(SquareResolution - 1)));
                }
            }
            _squareTexture.Apply();
        }

        private static bool Create(BuildUi ui)
        {
            // The panel needs this exact child path. Without it the failure is logged once and
            // _failed blocks further attempts.
            Transform selectionWindow = ui.transform.Find("bar/SelectionWindow");
            if (selectionWindow == null)
            {
                _failed = true;
                Jotunn.Logger.LogWarning("Build menu layout not as expected, the paint brush colour picker is unavailable.");
                return false;
            }

            // Rows and Fields are cleared before rebuilding so they hold only this build's
            // controls. The cached hue, version and sample are reset so the first Refresh draws
            // everything.
            Rows.Clear();
            Fields.Clear();
            _shownVersion = -1;
            _shownHue = -1f;
            _shownSample = null;

            // The ring sprite is made once and reused by later builds.
            if (_ring == null)
            {
                _ring = UiParts.MakeRing();
            }

            _root = UiParts.Box(selectionWindow, "PaintBrush_Panel", 0f, 0f, Width, Height);

            // Every helper places its controls relative to _root, so the root must exist first.
            // DragGhost is initialised with the finished root.
            CreatePicker();
            CreateSliders();
            CreatePreview();
            CreateSwatches();
            CreateShades();
            DragGhost.Init(_root);
            return true;
        }

        // --- Picker -------------------------------------------------------

        private static void CreatePicker()
        {
            _squareTexture = new Texture2D(SquareResolution, SquareResolution, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };

            RawImage square = UiParts.Raw(_root, "Square", 0f, 0f, SquareSize, SquareSize, _squareTexture);
            // DragArea reports a normalised point. Dragging the square changes saturation and
            // value and keeps the current hue.
            square.gameObject.AddComponent<DragArea>().Changed = p =>
            {
                // x is saturation, y is value.
                BrushState.SetHsv(BrushState.Hue, p.x, p.y);
            };

            _squareKnob = UiParts.Image(square.transform, "Knob", 0f, 0f, 16f, 16f, Color.white, _ring).rectTransform;
            _squareKnob.pivot = new Vector2(0.5f, 0.5f);
            _squareKnob.GetComponent<Image>().raycastTarget = false;

            // A 1x180 strip whose rows run through hue y/179, from 0 at the bottom to 1 at the
            // top.
            _hueTexture = new Texture2D(1, 180, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            for (int y = 0; y < _hueTexture.height; y++)
            {
                _hueTexture.SetPixel(0, y, Color.HSVToRGB(y / (float)(_hueTexture.height - 1), 1f, 1f));
            }
            _hueTexture.Apply();

            RawImage hue = UiParts.Raw(_root, "Hue", SquareSize + 12f, 0f, 22f, SquareSize, _hueTexture);
            hue.gameObject.AddComponent<DragArea>().Changed = p =>
            {
                // HSV treats hue 0 and 1 alike as red. Capping keeps a drag at the very top at
                // 0.999 rather than 1.
                BrushState.SetHsv(Mathf.Min(p.y, 0.999f), BrushState.Saturation, BrushState.Value);
            };

            // At x -5 and 32 wide, the marker overhangs the 22-wide strip by 5 on each side.
            Image marker = UiParts.Image(hue.transform, "Marker", -5f, 0f, 32f, 4f, Color.white, UiParts.White);
            marker.raycastTarget = false;
            marker.rectTransform.pivot = new Vector2(0f, 0.5f);
            Swatch.Style(marker.gameObject.AddComponent<Outline>());
            _hueMarker = marker.rectTransform;
        }

        // --- Sliders ------------------------------------------------------

        // Each track redraws its own colour ramp on every refresh, so the
        // track itself previews what the slider would give.
        private static void CreateSliders()
        {
            // Channel indices 0, 1 and 2 mean r, g and b both in SetChannel and in Color's indexer
            // in WithChannel. Rows are 44 apart.
            AddRow("R", 0f, 255, () => BrushState.Color.r, v => SetChannel(0, v), t => WithChannel(0, t));
            AddRow("G", 44f, 255, () => BrushState.Color.g, v => SetChannel(1, v), t => WithChannel(1, t));
            AddRow("B", 88f, 255, () => BrushState.Color.b, v => SetChannel(2, v), t => WithChannel(2, t));

            // The strength ramp runs from the sampled texture's average colour to the brush
            // colour, previewing the blend.
            AddRow("$paintbrush_panel_strength", 132f, 100, () => BrushState.Strength, BrushState.SetStrength,
                t => Color.Lerp(_sampleAverage, BrushState.Color, t));

            UiParts.Label(_root, "$paintbrush_panel_hex", 318f, 184f, 78f, 32f, LabelColor, 18);
            _hex = Field(_root, 400f, 184f, 110f, 32f, InputField.ContentType.Alphanumeric, 7);
            // Hex text is applied only when editing ends, unlike the numeric fields, which apply
            // on every change.
            _hex.onEndEdit.AddListener(text =>
            {
                if (_updating || !BrushState.TryParseHex(text, out Color32 color))
                {
                    _shownVersion = -1; // a rejected entry rewrites the field from the state
                    return;
                }
                BrushState.SetColor(color);
            });

            _current = UiParts.Image(_root, "Current", 522f, 184f, 154f, 32f, Color.white, UiParts.White);
            Outline currentOutline = _current.gameObject.AddComponent<Outline>();
            Swatch.Style(currentOutline);

            // Lets the current colour be dragged as a swatch, for example onto a palette slot.
            Swatch current = _current.gameObject.AddComponent<Swatch>();
            current.Outline = currentOutline;
            current.DragColor = () => BrushState.Color;

            UiParts.Label(_root, "$paintbrush_panel_hint", 318f, 224f, 358f, 40f, TextColor, 14);
        }

        /// <summary>
        /// y is the row's top offset within the panel. Each row gets a label, a ramp track with a
        /// handle, and a numeric field.
        /// </summary>
        private static void AddRow(string label, float y, int max, Func<int> get, Action<int> set, Func<float, Color> colorAt)
        {
            UiParts.Label(_root, label, 318f, y, 78f, 32f, LabelColor, 18);

            Texture2D ramp = new Texture2D(GradientResolution, 1, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };

            RawImage track = UiParts.Raw(_root, "Track", 400f, y + 5f, 200f, 22f, ramp);
            Swatch.Style(track.gameObject.AddComponent<Outline>());

            // The drag x maps to the range and is rounded: 0.4 on a 255 range gives 102.
            track.gameObject.AddComponent<DragArea>().Changed = p => set(Mathf.RoundToInt(p.x * max));

            Image handle = UiParts.Image(track.transform, "Handle", 0f, 11f, 6f, 30f, Color.white, UiParts.White);
            handle.raycastTarget = false;
            handle.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            Swatch.Style(handle.gameObject.AddComponent<Outline>());

            InputField field = Field(_root, 612f, y, 64f, 32f, InputField.ContentType.IntegerNumber, 3);

            // Applied on each keystroke. Text that fails to parse, such as an empty field, is
            // ignored, and out-of-range values are clamped: "300" sets 255 and "-5" sets 0.
            field.onValueChanged.AddListener(text =>
            {
                if (_updating || !int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                {
                    return;
                }
                set(Mathf.Clamp(value, 0, max));
            });

            // Ending the edit forces a redraw, so a clamped entry such as 300 is rewritten as 255.
            field.onEndEdit.AddListener(_ => _shownVersion = -1);

            Rows.Add(new SliderRow
            {
                Track = track,
                Gradient = ramp,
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
            Color32 color = BrushState.Color;
            // Clamped before the byte cast, because the cast alone would wrap 300 to 44.
            byte b = (byte)Mathf.Clamp(value, 0, 255);
            switch (channel)
            {
                case 0: color.r = b; break;
                case 1: color.g = b; break;
                default: color.b = b; break;
            }
            BrushState.SetColor(color);
        }

        /// <summary>
        /// Converts to a float Color so the ramp position t, from 0 to 1, replaces one channel
        /// directly.
        /// </summary>
        private static Color WithChannel(int channel, float t)
        {
            Color color = BrushState.Color;
            color[channel] = t;
            return color;
        }

        // --- Preview ------------------------------------------------------

        private static void CreatePreview()
        {
            _vanilla = UiParts.Raw(_root, "Vanilla", 712f, 0f, 140f, 64f, Texture2D.whiteTexture);
            _painted = UiParts.Raw(_root, "Painted", 862f, 0f, 140f, 64f, Texture2D.whiteTexture);

            Swatch.Style(_vanilla.gameObject.AddComponent<Outline>());
            Swatch.Style(_painted.gameObject.AddComponent<Outline>());
            // The previews ignore raycasts, so pointer events pass through them.
            _vanilla.raycastTarget = false;
            _painted.raycastTarget = false;

            UiParts.Label(_root, "$paintbrush_panel_vanilla", 712f, 68f, 140f, 20f, TextColor, 14).alignment = TextAnchor.MiddleCenter;
            UiParts.Label(_root, "$paintbrush_panel_painted", 862f, 68f, 140f, 20f, TextColor, 14).alignment = TextAnchor.MiddleCenter;
        }

        // --- Swatch areas ---------------------------------------------------

        private static void CreateSwatches()
        {
            // Preset ribbon just under the preview pair, ahead of the palette.
            PresetBar.Create(_root, 712f, 92f, 290f, 20f, LabelColor);

            // The area is 4 px larger on each side than the 8-column, 3-row grid of swatches, and
            // it serves as the boundary for dragging swatches out. Slot 10, for example, is column
            // 2 of row 1, at (784, 152).
            _paletteArea = UiParts.Box(_root, "PaletteArea", 708f, 112f, 298f, 110f);
            for (int i = 0; i < PaletteSwatches.Length; i++)
            {
                // Copied each iteration so every lambda captures its own slot number.
                int index = i;
                Swatch swatch = MakeSwatch(712f + i % 8 * 36f, 116f + i / 8 * 36f);
                swatch.PaletteIndex = index;
                swatch.UsesRightClick = true;
                swatch.Clicked = button => OnPaletteClick(index, button);
                swatch.DragColor = () => BrushState.Palette[index];
                swatch.Dropped = source => OnPaletteDrop(index, source);
                // While dragging, the ghost shows removal when the pointer is outside the palette
                // area. Ending outside with no receiver clears the slot.
                swatch.DragMoved = eventData => DragGhost.SetRemoving(!InPaletteArea(eventData));
                swatch.DragEnded = (eventData, taken) =>
                {
                    if (!taken && !InPaletteArea(eventData))
                    {
                        PaletteEdit.Run(() => PaletteLibrary.Clear(index));
                    }
                };
                PaletteSwatches[i] = swatch;
            }

            UiParts.Label(_root, "$paintbrush_panel_recent", 712f, 226f, 290f, 20f, LabelColor, 16);

            // Two rows of eight under the palette.
            for (int i = 0; i < RecentSwatches.Length; i++)
            {
                int index = i;
                // Sixteen recent swatches in two rows of eight, starting at y 250.
                Swatch swatch = MakeSwatch(712f + i % 8 * 36f, SquareSize + i / 8 * 36f);
                swatch.Clicked = button =>
                {
                    if (button == PointerEventData.InputButton.Left && index < BrushState.Recent.Count)
                    {
                        BrushState.SetColor(BrushState.Recent[index]);
                    }
                };
                // An unfilled recent slot returns null, so there is nothing to drag.
                swatch.DragColor = () => index < BrushState.Recent.Count ? BrushState.Recent[index] : (Color32?)null;
                RecentSwatches[i] = swatch;
            }
        }

        private static void CreateShades()
        {
            UiParts.Label(_root, "$paintbrush_panel_shades", 318f, 272f, 78f, 32f, LabelColor, 18);

            for (int i = 0; i < ShadeSwatches.Length; i++)
            {
                int index = i;
                // Nine 28-px shades at a 31-px pitch, starting at x 400.
                Swatch swatch = MakeSwatch(400f + i * 31f, 274f, 28f);
                swatch.Clicked = button =>
                {
                    if (button == PointerEventData.InputButton.Left)
                    {
                        BrushState.UseShade(index);
                    }
                };
                swatch.DragColor = () => BrushState.Shade(index);
                ShadeSwatches[i] = swatch;
            }
        }

        // True only over the palette's own area.
        private static bool InPaletteArea(PointerEventData eventData)
        {
            // pressEventCamera is used for the screen-to-rect test, matching how the drag began.
            return RectTransformUtility.RectangleContainsScreenPoint(_paletteArea, eventData.position, eventData.pressEventCamera);
        }

        // A swatch dropped onto slot <index>: a palette swatch is swapped with
        // it, any other swatch's colour is placed in it.
        private static void OnPaletteDrop(int index, Swatch source)
        {
            // Sources with a negative PaletteIndex are treated as non-palette swatches.
            if (source.PaletteIndex == index)
            {
                return;
            }

            if (source.PaletteIndex >= 0)
            {
                PaletteEdit.Run(() => PaletteLibrary.Swap(source.PaletteIndex, index));
                return;
            }

            // Either a missing DragColor delegate or a null result, such as an empty recent slot,
            // leaves the palette unchanged.
            Color32? color = source.DragColor?.Invoke();
            if (color != null)
            {
                PaletteEdit.Run(() => PaletteLibrary.Place(index, color.Value));
            }
        }

        private static void OnPaletteClick(int index, PointerEventData.InputButton button)
        {
            // Right click clears the slot. Buttons other than left and right do nothing.
            if (button == PointerEventData.InputButton.Right)
            {
                PaletteEdit.Run(() => PaletteLibrary.Clear(index));
                return;
            }

            if (button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // Shift, or an empty slot, stores the brush colour in the slot
            // instead of picking what's in it.
            Color32? slot = BrushState.Palette[index];
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) || slot == null)
            {
                PaletteEdit.Run(() => PaletteLibrary.Place(index, BrushState.Color));
            }
            else
            {
                BrushState.SetColor(slot.Value);
            }
        }

        private static Swatch MakeSwatch(float x, float y, float size = 30f)
        {
            Image image = UiParts.Image(_root, "Swatch", x, y, size, size, EmptySlot, UiParts.White);

            Outline outline = image.gameObject.AddComponent<Outline>();
            Swatch.Style(outline);

            Swatch swatch = image.gameObject.AddComponent<Swatch>();
            swatch.Image = image;
            swatch.Outline = outline;
            return swatch;
        }

        // --- Colour fields ------------------------------------------------

        private static InputField Field(Transform parent, float x, float y, float width, float height, InputField.ContentType type, int limit)
        {
            // The field's default layout is overridden to a top-left pivot and anchor, so x and y
            // are offsets down and right like the other controls, hence -y.
            GameObject inputField = GUIManager.Instance.CreateInputField(parent, new Vector2(0f, 1f), new Vector2(0f, 1f), Vector2.zero, type, "", 16, width, height);
            RectTransform rect = (RectTransform)inputField.transform;
            rect.pivot = new Vector2(0f, 1f);
            rect.sizeDelta = new Vector2(width, height);
            rect.anchoredPosition = new Vector2(x, -y);

            InputField field = inputField.GetComponent<InputField>();
            field.characterLimit = limit;

            // The text and placeholder are stretched to fill the field with 6 px side and 1 px
            // vertical insets, and any missing graphic is skipped.
            foreach (Graphic text in new Graphic[] { field.textComponent, field.placeholder })
            {
                if (text == null)
                {
                    continue;
                }
                RectTransform rt = text.rectTransform;
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.one;
                rt.offsetMin = new Vector2(6f, 1f);
                rt.offsetMax = new Vector2(-6f, -1f);
                if (text is Text legacy)
                {
                    legacy.alignment = TextAnchor.MiddleCenter;
                    legacy.verticalOverflow = VerticalWrapMode.Overflow;
                }
            }

            Fields.Add(field);
            return field;
        }

        // --- Fields -------------------------------------------------------

        private static readonly Color LabelColor = new Color(1f, 0.72f, 0.36f);
        /// <summary>
        /// Wood stands in for the piece's look whenever no texture is sampled.
        /// </summary>
        private static readonly Color TextColor = new Color(0.85f, 0.78f, 0.65f);
        private static readonly Color EmptySlot = new Color(0.12f, 0.09f, 0.07f, 0.9f);
        private static readonly Color Wood = new Color(0.45f, 0.32f, 0.2f);

        private static readonly List<SliderRow> Rows = new List<SliderRow>();
        private static readonly List<InputField> Fields = new List<InputField>();
        /// <summary>
        /// These lengths set how many slots Refresh fills, so BrushState.Palette must accept
        /// indices 0 to 23 and Shade indices 0 to 8.
        /// </summary>
        private static readonly Swatch[] PaletteSwatches = new Swatch[24];
        private static readonly Swatch[] ShadeSwatches = new Swatch[9];
        private static readonly Swatch[] RecentSwatches = new Swatch[16];

        /// <summary>
        /// -1 never matches a real version. It is set on reappearance, on Create, on a rejected hex
        /// entry and at the end of any numeric edit.
        /// </summary>
        private static int _shownVersion = -1;

        /// <summary>
        /// Keeps one slider row's controls together with the delegates that read, write and colour
        /// it, so Refresh can handle every row the same way.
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
