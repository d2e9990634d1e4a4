/*
 * Builds a colour picker under the build menu's selection window the first time it is needed, then
 * on each Update either hides it or places it over the piece grid and refreshes it. Refresh
 * redraws only when the brush state's Version or the texture sampled from the aimed piece differs
 * from what was last shown. The _updating flag mutes the field listeners while Refresh writes
 * their text. Drags, sliders, fields and swatches write to BrushState, or through PaletteEdit to
 * PaletteLibrary. Hiding the grid and shrinking the bar keep the original values so they can be
 * put back when the brush is deselected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
using Color32 = UnityEngine.Color32;
using Outline = UnityEngine.UI.Outline;
using PaintTextures = PaintBrush.Painting.PaintTextures;
using PaletteLibrary = PaintBrush.Palettes.PaletteLibrary;
using RawImage = UnityEngine.UI.RawImage;

namespace PaintBrush.UI
{
    /// <summary>
    /// The colour picker shown next to the hammer's build list while the paint brush is selected.
    /// </summary>
    internal static class PaintPanel
    {
        private static readonly Color LabelColor = new Color(1f, 0.72f, 0.36f);
        private static readonly Color TextColor = new Color(0.85f, 0.78f, 0.65f);
        /// <summary>
        /// Fill for palette and recent slots with no colour, and the background of the auto-paint
        /// tile.
        /// </summary>
        private static readonly Color EmptySlot = new Color(0.12f, 0.09f, 0.07f, 0.9f);
        /// <summary>
        /// Used in place of a sampled texture for both previews and the strength gradient when
        /// nothing is aimed at.
        /// </summary>
        private static readonly Color Wood = new Color(0.45f, 0.32f, 0.2f);

        /// <summary>
        /// Null until Create succeeds; whether its GameObject is active is whether the panel is
        /// shown.
        /// </summary>
        private static RectTransform _root;
        /// <summary>
        /// Set once when the build menu layout is not found, after which Update never calls Create
        /// again.
        /// </summary>
        private static bool _failed;
        /// <summary>
        /// True while Refresh writes field text, so the listeners do not feed those values back
        /// into the brush.
        /// </summary>
        private static bool _updating;
        /// <summary>
        /// Last value passed to GUIManager.BlockInput, so the call is made only when the wanted
        /// state changes.
        /// </summary>
        private static bool _blocking;

        /// <summary>
        /// Redrawn by FillSquare whenever the hue changes; the hue strip texture below is filled
        /// once in CreatePicker.
        /// </summary>
        private static Texture2D _squareTexture;
        private static Texture2D _hueTexture;
        private static Sprite _ring;
        private static RectTransform _squareKnob;
        private static RectTransform _hueMarker;
        private static InputField _hex;
        private static Image _current;
        private static RawImage _vanilla;
        private static RawImage _painted;

        /// <summary>
        /// Ties one slider's track, gradient, handle and number field to a getter and setter on the
        /// brush. ColorAt maps a 0 to 1 track position to the colour drawn at that point of the
        /// gradient.
        /// </summary>
        private sealed class SliderRow
        {
            public RawImage Track;
            public Texture2D Gradient;
            public RectTransform Handle;
            public InputField Field;
            /// <summary>
            /// Top of the range, 255 for a channel and 100 for strength; the handle's x is Get /
            /// Max of the track width.
            /// </summary>
            public int Max;
            public Func<int> Get;
            public Action<int> Set;
            public Func<float, Color> ColorAt;
        }

        /// <summary>
        /// Filled by AddRow and emptied in Create, so a rebuilt panel does not keep rows from a
        /// destroyed one.
        /// </summary>
        private static readonly List<SliderRow> Rows = new List<SliderRow>();
        /// <summary>
        /// Every InputField made by Field, scanned by AnyFieldFocused to decide input blocking.
        /// </summary>
        private static readonly List<InputField> Fields = new List<InputField>();
        /// <summary>
        /// Sizes match the loops that fill them: 24 palette slots in an 8 by 3 grid, 9 shades in a
        /// row and 16 recent colours in two rows.
        /// </summary>
        private static readonly Swatch[] PaletteSwatches = new Swatch[24];
        private static readonly Swatch[] ShadeSwatches = new Swatch[9];
        private static readonly Swatch[] RecentSwatches = new Swatch[16];

        public static void Update(Player player)
        {
            // Unity's null check on Hud.instance lets this run while no HUD exists.
            BuildUi ui = Hud.instance != null ? Hud.instance.m_buildUi : null;
            bool brushSelected = player != null && ui != null &&
                                 Brush.BrushPrefabs.IsBrushTable(ui.m_currentBuildTool);

            // When the panel is not wanted the preset bar is closed and the window and input are
            // restored. The grid stays hidden if the brush is still selected and only the menu is
            // closed; otherwise passing null puts it back.
            if (!(brushSelected && Hud.IsPieceSelectionVisible()))
            {
                if (_root != null && _root.gameObject.activeSelf)
                {
                    _root.gameObject.SetActive(false);
                }

                PresetBar.Close();
                HideGrid(brushSelected ? ui.m_pieceView : null);
                ShrinkWindow(null, null);
                SetBlocking(false);
                return;
            }

            if (_root == null)
            {
                // After one failed Create the panel stays unavailable instead of searching the
                // layout again on every call.
                if (_failed || !Create(ui))
                {
                    return;
                }
            }

            if (!_root.gameObject.activeSelf)
            {
                _root.gameObject.SetActive(true);
                // Forces a full Refresh on reopening, as the brush may be on the same version it
                // was when the panel was hidden.
                _shownVersion = -1;
            }

            // Position goes first as it hides the grid and shrinks the window before the panel is
            // drawn; both do nothing when already applied to the same view.
            Position(ui);
            Refresh();
            PresetBar.Update();
            // Input stays blocked for as long as any of the panel's fields has focus.
            SetBlocking(AnyFieldFocused());
        }

        // True while the panel is on screen, so -/= move the brush rather than the camera zoom.
        public static bool Visible => _root != null && _root.gameObject.activeInHierarchy;

        // True while the pointer is over anything that can take a right click, the swatches itself
        // plus the preset bar and the rows it pops out. Right-clicking builds with the hammer.
        public static bool UsesRightClick => Visible && (Swatch.RightClickHovered ||
                                                         PresetBar.PopupHovered);

        // Swallow keyboard and mouse input while a field has focus, so typing a digit does not throw the
        // hammer or select a hotbar slot. The brush still paints, turns and cycles its shades.
        private static void SetBlocking(bool block)
        {
            if (block != _blocking)
            {
                _blocking = block;
                GUIManager.BlockInput(block);
            }
        }

        /// <summary>
        /// Skips destroyed or missing entries; returns false when the list is empty.
        /// </summary>
        private static bool AnyFieldFocused()
        {
            foreach (InputField field in Fields)
            {
                if (field != null && field.isFocused)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The area is a 298 by 110 box a few pixels larger than the palette grid, so a drag ending
        /// in the gaps still counts as inside.
        /// </summary>
        private static bool InPaletteArea(UnityEngine.EventSystems.PointerEventData eventData)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(_paletteArea, eventData.position,
                eventData.pressEventCamera);
        }

        // Dropping a palette slot on another swaps the two; any other swatch places its colour
        // in the slot.
        private static void OnPaletteDrop(int index, Swatch source)
        {
            if (source.PaletteIndex == index)
            {
                return;
            }

            if (source.PaletteIndex >= 0)
            {
                PaletteEdit.Run(() => PaletteLibrary.Swap(source.PaletteIndex, index));
                return;
            }

            Color32? color = source.DragColor?.Invoke();
            if (color.HasValue)
            {
                // Copied into a local so the lambda keeps the colour read at drop time.
                Color32 dropped = color.Value;
                PaletteEdit.Run(() => PaletteLibrary.Place(index, dropped));
            }
        }

        /// <summary>
        /// Right click empties the slot and any button other than left is ignored. A left click
        /// stores the brush colour when Shift is held or the slot is empty, and otherwise takes the
        /// slot's colour as the brush colour.
        /// </summary>
        private static void OnPaletteClick(int index, UnityEngine.EventSystems.PointerEventData.InputButton button)
        {
            if (button == UnityEngine.EventSystems.PointerEventData.InputButton.Right)
            {
                PaletteEdit.Run(() => PaletteLibrary.Clear(index));
                return;
            }

            if (button != UnityEngine.EventSystems.PointerEventData.InputButton.Left)
            {
                return;
            }

            Color32? slot = Brush.BrushState.Palette[index];
            if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftShift) ||
                UnityEngine.Input.GetKey(UnityEngine.KeyCode.RightShift) || !slot.HasValue)
            {
                PaletteEdit.Run(() => PaletteLibrary.Place(index, Brush.BrushState.Color));
            }
            else
            {
                Brush.BrushState.SetColor(slot.Value);
            }
        }

        /// <summary>
        /// The menu is up, so the piece grid underneath it is pointless clutter and its window is a
        /// bit short for this panel. Hide the grid and make the window tall enough that the panel
        /// sits behind the tab buttons, as far up as it will go. Only ever shrink, never grow back.
        /// </summary>
        public static void MenuOpened(BuildUi ui)
        {
            // Nothing happens when the tool is not the brush table, so the grid of other tools is
            // left alone.
            if (ui != null && Brush.BrushPrefabs.IsBrushTable(ui.m_currentBuildTool))
            {
                HideGrid(ui.m_pieceView);
                ShrinkWindow(ui, ui.m_pieceView);
            }
        }

        // Restore whatever grid was hidden before the new one, so ours never starts longer
        // than what it takes over.
        private static void HideGrid(RectTransform view)
        {
            // Calling again with the same view changes nothing, so Position can call this each
            // time.
            if (_hiddenView == view)
            {
                return;
            }

            if (_hiddenGroup != null)
            {
                _hiddenGroup.alpha = _hiddenAlpha;
                _hiddenGroup.interactable = _hiddenInteractable;
                _hiddenGroup.blocksRaycasts = _hiddenBlocksRaycasts;
                _hiddenGroup = null;
            }

            _hiddenView = view;
            if (view == null)
            {
                return;
            }

            CanvasGroup group = view.GetComponent<CanvasGroup>() ?? view.gameObject.AddComponent<CanvasGroup>();
            _hiddenGroup = group;
            _hiddenAlpha = group.alpha;
            _hiddenInteractable = group.interactable;
            _hiddenBlocksRaycasts = group.blocksRaycasts;
            group.alpha = 0f;
            group.interactable = false;
            group.blocksRaycasts = false;
        }

        /// <summary>
        /// Null when no view is hidden; passing null to HideGrid restores and leaves this null.
        /// </summary>
        private static RectTransform _hiddenView;
        private static CanvasGroup _hiddenGroup;
        private static float _hiddenAlpha;
        private static bool _hiddenInteractable;
        private static bool _hiddenBlocksRaycasts;
        /// <summary>
        /// The bar last shrunk, with its size just after shrinking and the height taken off.
        /// </summary>
        private static RectTransform _resizedWindow;
        private static Vector2 _shrunkSize;
        private static float _shrink;

        private static void ShrinkWindow(BuildUi ui, RectTransform view)
        {
            // The bar is only looked up when both a menu and a view are given, so
            // ShrinkWindow(null, null) just undoes a shrink.
            RectTransform bar = ui != null && view != null
                ? ui.transform.Find("bar") as RectTransform
                : null;

            // Undo a previous shrink, but only if nothing changed that window since: a permanent
            // shrink would leave otherwise-empty space under the character's own tabs.
            if (_resizedWindow != null)
            {
                // Someone else resized the window after the shrink, so it is forgotten without
                // adding the height back.
                if (_resizedWindow.sizeDelta != _shrunkSize)
                {
                    _resizedWindow = null;
                }
                else
                {
                    // Already shrunk and unchanged, so repeated calls do not take the height off
                    // twice.
                    if (_resizedWindow == bar)
                    {
                        return;
                    }

                    _resizedWindow.sizeDelta += new Vector2(0f, _shrink);
                    _resizedWindow = null;
                }
            }

            // A grid no taller than the panel's 316 leaves the bar as it is.
            if (bar == null || view.rect.height <= Height)
            {
                return;
            }

            // Example: a 500 tall grid gives a shrink of 184, taken off the bar's sizeDelta height
            // and added back on undo.
            _shrink = view.rect.height - Height;
            bar.sizeDelta -= new Vector2(0f, _shrink);
            _shrunkSize = bar.sizeDelta;
            _resizedWindow = bar;
        }

        private static void Position(BuildUi ui)
        {
            RectTransform view = ui.m_pieceView;
            if (view == null)
            {
                return;
            }

            HideGrid(view);
            ShrinkWindow(ui, view);

            // Assumes the panel's parent is a RectTransform, as the layout found in Create is.
            RectTransform parent = (RectTransform)_root.parent;
            Vector3[] corners = new Vector3[4];
            // Unity orders the corners bottom-left, top-left, top-right, bottom-right, so
            // corners[1] is the view's top-left corner.
            view.GetWorldCorners(corners);
            Vector3 topLeft = parent.InverseTransformPoint(corners[1]);
            // The point is written as an offset from the parent rect's top-left corner, so y is
            // zero or negative.
            _root.anchoredPosition = new Vector2(topLeft.x - parent.rect.xMin, topLeft.y - parent.rect.yMax);
        }

        /// <summary>
        /// -1 never matches a real version or hue, forcing the next Refresh to redraw everything
        /// and refill the square.
        /// </summary>
        private static int _shownVersion = -1;
        private static float _shownHue = -1f;
        private static Texture _shownSample;
        /// <summary>
        /// Average of the sampled texture, or Wood without one; the left end of the strength
        /// gradient.
        /// </summary>
        private static Color32 _sampleAverage;

        private static void Refresh()
        {
            Texture sample = null;
            bool quick = false;
            // The aimed piece comes from the brush's preview; no aimed piece leaves sample null.
            Piece aimed = Brush.PaintPreview.LastAimed;
            if (aimed != null)
            {
                Painting.PaintedPieces.SampleTexture(aimed, out sample, out quick);
            }

            // Nothing is redrawn while neither the brush state nor the aimed texture has changed.
            if (Brush.BrushState.Version == _shownVersion && sample == _shownSample)
            {
                return;
            }

            // Only re-average when the sampled texture changes.
            if (sample != _shownSample)
            {
                _shownSample = sample;
                // Averaging reads the texture, so it is only redone when the sampled texture
                // changes.
                _sampleAverage = sample != null ? PaintTextures.AverageColor(sample, quick) : (Color32) Wood;
            }

            _shownVersion = Brush.BrushState.Version;
            if (_autoPaintTick != null)
            {
                _autoPaintTick.enabled = Brush.BrushState.AutoPaint;
            }

            // Reset in finally so an exception in the redraw cannot leave the field listeners
            // muted.
            _updating = true;
            try
            {
                Color32 color = Brush.BrushState.Color;

                // Refilling the square sets 64 by 64 pixels, so it is only done on a hue change.
                if (!Mathf.Approximately(_shownHue, Brush.BrushState.Hue))
                {
                    _shownHue = Brush.BrushState.Hue;
                    FillSquare(_shownHue);
                }

                // Saturation runs along x and value up y. Example: saturation 0.5 and value 0.8
                // put the knob at (125, -50) in the 250 square.
                _squareKnob.anchoredPosition = new Vector2(Brush.BrushState.Saturation * SquareSize,
                    -(1f - Brush.BrushState.Value) * SquareSize);
                // Hue 0 marks the bottom of the strip at -250 and a hue near 1 the top, matching
                // the strip texture whose row 0 is hue 0.
                _hueMarker.anchoredPosition = new Vector2(_hueMarker.anchoredPosition.x,
                    -(1f - Brush.BrushState.Hue) * SquareSize);

                foreach (SliderRow row in Rows)
                {
                    // 64 samples at t = i / 63, so both ends of the range are drawn exactly.
                    for (int i = 0; i < GradientResolution; i++)
                    {
                        row.Gradient.SetPixel(i, 0, row.ColorAt(i / (GradientResolution - 1f)));
                    }

                    row.Gradient.Apply();
                    float width = row.Track.rectTransform.rect.width;
                    // Example: red 128 of 255 on a 200 wide track puts the handle at about 100.4.
                    row.Handle.anchoredPosition = new Vector2((float) row.Get() / row.Max * width,
                        row.Handle.anchoredPosition.y);
                    // A focused field keeps what the user is typing instead of being overwritten
                    // mid-edit.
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
                if (sample != null)
                {
                    _vanilla.texture = sample;
                    _vanilla.color = Color.white;
                    _painted.texture = PaintTextures.GetPreview(sample, quick, Brush.BrushState.Paint);
                    _painted.color = Color.white;
                }
                else
                {
                    _vanilla.texture = Texture2D.whiteTexture;
                    _vanilla.color = Wood;
                    _painted.texture = Texture2D.whiteTexture;
                    // Without a texture the after preview is Wood blended toward the brush colour
                    // by strength; 50 gives the halfway colour.
                    _painted.color = Color.Lerp(Wood, color, Brush.BrushState.Strength / 100f);
                }

                PresetBar.Refresh();

                for (int i = 0; i < PaletteSwatches.Length; i++)
                {
                    Color32? slot = Brush.BrushState.Palette[i];
                    PaletteSwatches[i].Image.color = slot ?? EmptySlot;
                    // A slot is marked selected when PaletteLibrary.Near, given 1, matches it to
                    // the brush colour.
                    PaletteSwatches[i].Selected = slot.HasValue && PaletteLibrary.Near(slot.Value, color, 1);
                }

                for (int i = 0; i < ShadeSwatches.Length; i++)
                {
                    ShadeSwatches[i].Image.color = Brush.BrushState.Shade(i);
                    ShadeSwatches[i].Selected = i == Brush.BrushState.ShadeIndex;
                }

                for (int i = 0; i < RecentSwatches.Length; i++)
                {
                    bool filled = i < Brush.BrushState.Recent.Count;
                    // Slots past the number of recent colours show as empty.
                    RecentSwatches[i].Image.color = filled ? (Color) Brush.BrushState.Recent[i] : EmptySlot;
                }
            }
            finally
            {
                _updating = false;
            }
        }

        /// <summary>
        /// Saturation grows with x and value with y, each from 0 to 1, so pixel (63, 63) is the
        /// pure hue and row 0 is black.
        /// </summary>
        private static void FillSquare(float hue)
        {
            for (int y = 0; y < SquareResolution; y++)
            {
                for (int x = 0; x < SquareResolution; x++)
                {
                    _squareTexture.SetPixel(x, y, Color.HSVToRGB(hue, x / (SquareResolution - 1f), y / (SquareResolution - 1f)));
                }
            }

            _squareTexture.Apply();
        }

        // ----- building -----

        private static bool Create(BuildUi ui)
        {
            // The panel is parented to this child of the build menu; without it nothing is built.
            Transform layout = ui.transform.Find("bar/SelectionWindow");
            if (layout == null)
            {
                _failed = true; // Don't retry (and re-log) every frame.
                Jotunn.Logger.LogWarning("Build menu layout not as expected, the paint brush colour picker is unavailable.");
                return false;
            }

            // Create can run again after _root was destroyed, so the old panel's textures, which
            // weren't destroyed with it, are released and its lists and shown values are reset.
            if (_squareTexture != null)
            {
                UnityEngine.Object.Destroy(_squareTexture);
                UnityEngine.Object.Destroy(_hueTexture);
            }

            foreach (SliderRow row in Rows)
            {
                UnityEngine.Object.Destroy(row.Gradient);
            }

            Rows.Clear();
            Fields.Clear();
            _shownVersion = -1;
            _shownHue = -1f;
            _shownSample = null;

            // The ring sprite is made once and reused by a rebuilt panel.
            if (_ring is null)
            {
                _ring = UiParts.MakeRing();
            }

            _root = UiParts.Box(layout, "PaintBrush_Panel", 0f, 0f, Width, Height);

            // Each builder adds its parts as children of _root, in this order.
            CreatePicker();
            CreateSliders();
            CreatePreview();
            CreateSwatches();
            CreateShades();
            CreateAutoPaint();
            DragGhost.Init(_root);

            return true;
        }

        /// <summary>
        /// Height is also the grid height ShrinkWindow compares against; SquareSize is used by the
        /// knob and marker positions in Refresh.
        /// </summary>
        private const float Width = 1004f;
        private const float Height = 316f;
        private const float SquareSize = 250f;

        /// <summary>
        /// Small textures stretched with bilinear filtering over their images.
        /// </summary>
        private const int SquareResolution = 64;
        private const int GradientResolution = 64;

        private static void CreatePicker()
        {
            _squareTexture = new Texture2D(SquareResolution, SquareResolution, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };

            RawImage square = UiParts.Raw(_root, "Square", 0f, 0f, SquareSize, SquareSize, _squareTexture);
            DragArea area = square.gameObject.AddComponent<DragArea>();
            // Dragging in the square keeps the hue and sets saturation from x and value from y;
            // the handlers here treat pos as 0 to 1 fractions.
            area.Changed = pos =>
                Brush.BrushState.SetHsv(Brush.BrushState.Hue, pos.x, pos.y);

            _squareKnob = UiParts.Image(square.transform, "Knob", 0f, 0f, 16f, 16f, Color.white, _ring).rectTransform;
            _squareKnob.pivot = new Vector2(0.5f, 0.5f);
            // The knob takes no raycasts, so pressing on it still reaches the square's drag area.
            _squareKnob.GetComponent<Image>().raycastTarget = false;

            _hueTexture = new Texture2D(1, 180, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            // 180 rows from hue 0 at the bottom to hue 1 at the top.
            for (int i = 0; i < _hueTexture.height; i++)
            {
                _hueTexture.SetPixel(0, i, Color.HSVToRGB(i / (float) (_hueTexture.height - 1), 1f, 1f));
            }

            _hueTexture.Apply();

            RawImage hue = UiParts.Raw(_root, "Hue", 262f, 0f, 22f, SquareSize, _hueTexture);
            DragArea hueArea = hue.gameObject.AddComponent<DragArea>();
            // Hue comes from y, capped at 0.999 while saturation and value are kept.
            hueArea.Changed = pos =>
                Brush.BrushState.SetHsv(Mathf.Min(pos.y, 0.999f), Brush.BrushState.Saturation,
                    Brush.BrushState.Value);

            // Spans the hue strip, on its pivot so a full hue can mark either end.
            Image marker = UiParts.Image(hue.transform, "Marker", -5f, 0f, 32f, 4f,
                Color.white, UiParts.White);
            marker.raycastTarget = false;
            marker.rectTransform.pivot = new Vector2(0f, 0.5f);
            Swatch.Style(marker.gameObject.AddComponent<Outline>());
            _hueMarker = marker.rectTransform;
        }

        private static void CreateSliders()
        {
            // Each channel gradient is the brush colour with only that channel swept from 0 to 1.
            AddRow("R", 0f, 255, () => Brush.BrushState.Color.r,
                v => SetChannel(0, v), t => WithChannel(0, t));
            AddRow("G", 44f, 255, () => Brush.BrushState.Color.g,
                v => SetChannel(1, v), t => WithChannel(1, t));
            AddRow("B", 88f, 255, () => Brush.BrushState.Color.b,
                v => SetChannel(2, v), t => WithChannel(2, t));
            // Strength runs 0 to 100, and its gradient blends from the aimed texture's average to
            // the brush colour.
            AddRow("$paintbrush_panel_strength", 132f, 100,
                () => Brush.BrushState.Strength, Brush.BrushState.SetStrength,
                t => Color.Lerp(_sampleAverage, Brush.BrushState.Color, t));

            UiParts.Label(_root, "$paintbrush_panel_hex", 318f, 184f, 78f, 32f, LabelColor, 18);

            // Up to 7 alphanumeric characters.
            _hex = Field(_root, 400f, 184f, 110f, 32f, InputField.ContentType.Alphanumeric, 7);
            _hex.onEndEdit.AddListener(text =>
            {
                // Only a parsed hex code changes the colour; anything else forces a Refresh, which
                // writes the current colour's hex back.
                if (!_updating && Brush.BrushState.TryParseHex(text, out Color32 color))
                {
                    Brush.BrushState.SetColor(color);
                }
                else
                {
                    _shownVersion = -1; // Put back whatever it went back to.
                }
            });

            _current = UiParts.Image(_root, "Current", 522f, 184f, 154f, 32f, Color.white, UiParts.White);
            Outline outline = _current.gameObject.AddComponent<Outline>();
            Swatch.Style(outline);
            // Gives the current colour box a drag source, so the brush colour can be dropped onto
            // a palette slot.
            Swatch current = _current.gameObject.AddComponent<Swatch>();
            current.Outline = outline;
            current.DragColor = () => Brush.BrushState.Color;

            UiParts.Label(_root, "$paintbrush_panel_hint", 318f, 224f, 358f, 40f, TextColor, 14);
        }

        // One slider per channel and for strength, each a labelled drag-handle track with an
        // editable number.
        private static void AddRow(string label, float y, int max, Func<int> get, Action<int> set,
            Func<float, Color> colorAt)
        {
            UiParts.Label(_root, label, 318f, y, 78f, 32f, LabelColor, 18);

            Texture2D gradient = new Texture2D(GradientResolution, 1, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            RawImage track = UiParts.Raw(_root, "Track", 400f, y + 5f, 200f, 22f, gradient);
            Swatch.Style(track.gameObject.AddComponent<Outline>());

            DragArea area = track.gameObject.AddComponent<DragArea>();
            // Example: dragging the strength track at 0.25 of its width sets 25.
            area.Changed = pos => set(Mathf.RoundToInt(pos.x * max));

            Image handle = UiParts.Image(track.transform, "Handle", 0f, 11f, 6f, 30f, Color.white, UiParts.White);
            handle.raycastTarget = false;
            handle.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            Swatch.Style(handle.gameObject.AddComponent<Outline>());

            InputField field = Field(_root, 612f, y, 64f, 32f, InputField.ContentType.IntegerNumber, 3);
            // Applies while typing: "300" on a channel is clamped to 255, and text that does not
            // parse as an integer, such as "" or "-", sets nothing.
            field.onValueChanged.AddListener(text =>
            {
                if (!_updating && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                {
                    set(Mathf.Clamp(value, 0, max));
                }
            });
            // Forcing a Refresh after editing rewrites the field with the value actually set.
            field.onEndEdit.AddListener(_ => _shownVersion = -1); // Revert a bad edit.

            Rows.Add(new SliderRow { Track = track, Gradient = gradient, Handle = handle.rectTransform,
                Field = field, Max = max, Get = get, Set = set, ColorAt = colorAt });
        }

        private static void SetChannel(int channel, int value)
        {
            Color32 color = Brush.BrushState.Color;
            // Clamped before the cast so an out of range value cannot wrap around a byte.
            byte v = (byte) Mathf.Clamp(value, 0, 255);
            if (channel == 0)
            {
                color.r = v;
            }
            else if (channel == 1)
            {
                color.g = v;
            }
            else
            {
                color.b = v;
            }

            Brush.BrushState.SetColor(color);
        }

        /// <summary>
        /// Color's indexer maps 0, 1 and 2 to r, g and b; the other channels stay at the brush
        /// colour so the track shows what moving this slider would give.
        /// </summary>
        private static Color WithChannel(int channel, float t)
        {
            Color color = Brush.BrushState.Color;
            color[channel] = t;
            return color;
        }

        /// <summary>
        /// Before and after images of the aimed piece, side by side at the top right; they take no
        /// raycasts.
        /// </summary>
        private static void CreatePreview()
        {
            _vanilla = UiParts.Raw(_root, "Vanilla", 712f, 0f, 140f, 64f,
                Texture2D.whiteTexture);
            _painted = UiParts.Raw(_root, "Painted", 862f, 0f, 140f,
                64f, Texture2D.whiteTexture);
            Swatch.Style(_vanilla.gameObject.AddComponent<Outline>());
            Swatch.Style(_painted.gameObject.AddComponent<Outline>());
            _vanilla.raycastTarget = false;
            _painted.raycastTarget = false;

            UiParts.Label(_root, "$paintbrush_panel_vanilla", 712f, 68f, 140f, 20f, TextColor, 14)
                .alignment = TextAnchor.MiddleCenter;
            UiParts.Label(_root, "$paintbrush_panel_painted", 862f, 68f,
                140f, 20f, TextColor, 14).alignment = TextAnchor.MiddleCenter;
        }

        private static RectTransform _paletteArea;

        private static void CreateSwatches()
        {
            // The preset bar sits just above the palette grid.
            PresetBar.Create(_root, 712f, 92f, 290f, 20f, LabelColor);

            _paletteArea = UiParts.Box(_root, "PaletteArea", 708f, 112f, 298f, 110f);
            for (int i = 0; i < 24; i++)
            {
                int index = i;
                // Eight columns at a 36 pitch; example: index 10 is column 2 of row 1, at (784,
                // 152).
                Swatch swatch = MakeSwatch(712f + i % 8 * 36f, 116f + i / 8 * 36f, 30f);
                swatch.PaletteIndex = index;
                swatch.UsesRightClick = true;
                swatch.Clicked = button => OnPaletteClick(index, button);
                // An empty slot returns null, so dragging it drops nothing.
                swatch.DragColor = () => Brush.BrushState.Palette[index];

                // A palette slot can be moved by dragging it onto another slot, and taken off the
                // palette by dragging it out of this area.
                swatch.Dropped = source => OnPaletteDrop(index, source);
                // The drag ghost switches to its removing look while the pointer is outside the
                // palette area.
                swatch.DragMoved = eventData => DragGhost.SetRemoving(!InPaletteArea(eventData));
                swatch.DragEnded = (eventData, taken) =>
                {
                    // A drag that no drop target took and that ended outside the area empties the
                    // slot.
                    if (!taken && !InPaletteArea(eventData))
                    {
                        PaletteEdit.Run(() => PaletteLibrary.Clear(index));
                    }
                };
                PaletteSwatches[i] = swatch;
            }

            UiParts.Label(_root, "$paintbrush_panel_recent", 712f, 226f, 290f, 20f, LabelColor, 16);
            for (int i = 0; i < RecentSwatches.Length; i++)
            {
                int index = i;
                // Same 8 column layout as the palette, two rows from y 250.
                Swatch swatch = MakeSwatch(712f + i % 8 * 36f, 250f + i / 8 * 36f, 30f);
                swatch.Clicked = button =>
                {
                    // Clicks on slots past the number of recent colours do nothing.
                    if (button == UnityEngine.EventSystems.PointerEventData.InputButton.Left &&
                        index < Brush.BrushState.Recent.Count)
                    {
                        Brush.BrushState.SetColor(Brush.BrushState.Recent[index]);
                    }
                };
                swatch.DragColor = () => index < Brush.BrushState.Recent.Count
                    ? (Color32?) Brush.BrushState.Recent[index]
                    : null;
                RecentSwatches[i] = swatch;
            }
        }

        private static void CreateShades()
        {
            UiParts.Label(_root, "$paintbrush_panel_shades", 318f, 272f, 78f, 32f, LabelColor, 18);

            for (int i = 0; i < ShadeSwatches.Length; i++)
            {
                int index = i;
                // Nine shades at a 31 pitch from x 400, just right of the label.
                Swatch swatch = MakeSwatch(400f + i * 31f, 274f, 28f);
                swatch.Clicked = button =>
                {
                    if (button == UnityEngine.EventSystems.PointerEventData.InputButton.Left)
                    {
                        // Shades are picked by index through BrushState.UseShade rather than by
                        // setting their colour.
                        Brush.BrushState.UseShade(index);
                    }
                };

                // Any shade can be dragged onto a palette slot to store it.
                swatch.DragColor = () => Brush.BrushState.Shade(index);
                ShadeSwatches[i] = swatch;
            }
        }

        /// <summary>
        /// Enabled or disabled by Refresh to follow BrushState.AutoPaint.
        /// </summary>
        private static Image _autoPaintTick;

        private static void CreateAutoPaint()
        {
            Image tile = UiParts.Image(_root, "AutoPaint", 0f, 272f,
                26f, 26f, EmptySlot, UiParts.White);
            Swatch.Style(tile.gameObject.AddComponent<Outline>());

            _autoPaintTick = UiParts.Image(tile.transform, "Tick", 6f, 6f, 14f, 14f, LabelColor, UiParts.White);
            _autoPaintTick.raycastTarget = false;

            // The label reacts as part of the button; clicking it toggles too.
            Text label = UiParts.Label(_root, "$paintbrush_panel_auto_paint", 36f, 269f,
                SquareSize, 32f, TextColor, 16);
            // Labels take no raycasts when made, so this is turned on for the text to take clicks.
            label.raycastTarget = true;

            // Both the tile and the label toggle auto paint; only the label changes colour on
            // hover.
            foreach (Graphic target in new Graphic[] { tile, label })
            {
                HoverButton reaction = target.gameObject.AddComponent<HoverButton>();
                reaction.Clicked = () => Brush.BrushState.SetAutoPaint(!Brush.BrushState.AutoPaint);
                if (target == label)
                {
                    reaction.Target = label;
                    reaction.Normal = TextColor;
                    reaction.Hover = Color.white;
                }
            }
        }

        private static Swatch MakeSwatch(float x, float y, float size = 30f)
        {
            // Starts with the empty slot colour until Refresh colours it.
            Image image = UiParts.Image(_root, "Swatch", x, y, size, size, EmptySlot, UiParts.White);
            Outline outline = image.gameObject.AddComponent<Outline>();
            Swatch.Style(outline);
            Swatch swatch = image.gameObject.AddComponent<Swatch>();
            swatch.Image = image;
            swatch.Outline = outline;
            return swatch;
        }

        // An input field made by Jotunn, anchored at the top left like the rest of the panel.
        private static InputField Field(Transform parent, float x, float y, float width, float height,
            InputField.ContentType type, int limit)
        {
            GameObject field = GUIManager.Instance.CreateInputField(parent, new Vector2(0f, 1f),
                new Vector2(0f, 1f), Vector2.zero, type, "", 16, width, height);
            RectTransform rect = (RectTransform) field.transform;
            rect.pivot = new Vector2(0f, 1f);
            rect.sizeDelta = new Vector2(width, height);
            rect.anchoredPosition = new Vector2(x, -y);

            InputField input = field.GetComponent<InputField>();
            input.characterLimit = limit;

            // Stretch the text and placeholder over the field, centred.
            foreach (Graphic text in new Graphic[] { input.textComponent, input.placeholder })
            {
                // Either part can be missing on a field, so the loop skips it.
                if (text == null)
                {
                    continue;
                }

                RectTransform inner = text.rectTransform;
                inner.anchorMin = Vector2.zero;
                inner.anchorMax = Vector2.one;
                // Six pixels of padding at each side and one at top and bottom.
                inner.offsetMin = new Vector2(6f, 1f);
                inner.offsetMax = new Vector2(-6f, -1f);
                if (text is Text label)
                {
                    label.alignment = TextAnchor.MiddleCenter;
                    label.verticalOverflow = VerticalWrapMode.Overflow;
                }
            }

            // Registered so focus on this field blocks game input.
            Fields.Add(input);
            return input;
        }
    }
}
