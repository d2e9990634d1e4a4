/*
 * Builds and drives a palette selector bar. The arrows cycle palettes, the name opens a scrollable
 * list of all palettes, the padlock toggles locking, and the dots button opens an action menu.
 * Create builds every control and both popups into static fields that the other methods share, and
 * Refresh returns early until Create has run. Refresh repaints from PaletteLibrary.Active, and
 * Update closes popups on clicks elsewhere. The menu rows are rebuilt each time the menu opens,
 * and the list rows each time it opens or refreshes. Edits go through PaletteEdit so locks are
 * honoured.
 */
using System;
using System.Collections.Generic;
using PaintBrush.Palettes;
using UnityEngine;
using UnityEngine.UI;

namespace PaintBrush.UI
{
    internal static class PresetBar
    {
        private const float RowHeight = 26f;
        private const float ListRowHeight = 24f;
        /// <summary>
        /// The list shows eight rows before scrolling, so its height is 2 × Padding + 8 × 24 = 200.
        /// </summary>
        private const int ListVisibleRows = 8;
        private const float MenuWidth = 168f;
        private const float Padding = 4f;
        // The name shares a line with four icon arrows and can outgrow it - shrink to fit, don't clip
        private const int NameSize = 16;
        private const int NameMinSize = 10;
        // Gold for what matters - the name, the active palette - iron for things you press
        private readonly static Color IconColor = new Color(0.85f, 0.78f, 0.65f);
        private readonly static Color IconHover = new Color(1f, 0.72f, 0.36f);
        private readonly static Color Gold = new Color(1f, 0.72f, 0.36f);
        private readonly static Color RowNormal = new Color(1f, 1f, 1f, 0f);
        private readonly static Color RowHover = new Color(1f, 0.72f, 0.36f, 0.3f);
        private readonly static Color PopupBack = new Color(0.1f, 0.075f, 0.055f, 0.97f);
        /// <summary>
        /// Menu actions in display order, refilled by Create. OpenMenu filters them through each
        /// Shown predicate every time it opens.
        /// </summary>
        private readonly static List<Entry> Entries = new List<Entry>();
        private static Text _name;
        private static Color _labelColor;
        private static HoverButton _previous;
        private static HoverButton _next;
        private static HoverButton _lock;
        private static Image _lockImage;
        private static Sprite _closedLock;
        private static Sprite _openLock;
        private static RectTransform _nameButton;
        // Both popups are separate from the buttons they serve - opening one closes the other
        private static RectTransform _more;
        private static RectTransform _menu;
        private static RectTransform _list;
        private static RectTransform _listContent;
        private static ScrollRect _listScroll;
        /// <summary>
        /// This is the delete row's label, kept so its text can switch to the confirm prompt in
        /// place. _confirmingDelete is set by the first Delete click and cleared whenever the menu
        /// closes or reopens.
        /// </summary>
        private static Text _deleteText;
        private static bool _confirmingDelete;
        public static bool MenuOpen => IsOpen(_menu);
        public static bool ListOpen => IsOpen(_list);
        // The menu sits outside the main panel's rectangle, so the panel's own enter/exit check must let the cursor at it
        public static bool PopupHovered => MenuOpen && Contains(_menu) || ListOpen && Contains(_list);
        /// <summary>
        /// Entries are cleared first, so a second call does not duplicate them. Rename is offered
        /// only for non-built-in palettes and delete only when PaletteLibrary.CanDelete is true.
        /// Delete keeps the menu open so the confirm click can land on the same row.
        /// </summary>
        public static void Create(RectTransform root, float x, float y, float width, float height, Color labelColor)
        {
            _labelColor = labelColor;
            Entries.Clear();
            Entries.Add(new Entry("$paintbrush_menu_new", New));
            Entries.Add(new Entry("$paintbrush_menu_rename", () => PaletteEdit.Run(() => AskName(PaletteLibrary.Active)), () => !PaletteLibrary.Active.IsBuiltIn));
            Entries.Add(new Entry("$paintbrush_menu_duplicate", () => PaletteLibrary.Add(PaletteLibrary.Active.CopyAs(Localize("$paintbrush_palette_copy_name", PaletteLibrary.Active.Name)))));
            Entries.Add(new Entry("$paintbrush_menu_copy_code", CopyCode));
            Entries.Add(new Entry("$paintbrush_menu_paste_code", PasteCode));
            Entries.Add(new Entry("$paintbrush_menu_delete", Delete, () => PaletteLibrary.CanDelete, keepOpen: true));
            _closedLock = UiParts.MakePadlock(false);
            _openLock = UiParts.MakePadlock(true);
            // Icons are squares with side height, laid out from (x, y). With width 300 and height
            // 20, next sits at x+238, lock at x+257 and more at x+280.
            _previous = Icon(root, "Previous", x, y, height, UiParts.MakeArrow(false), () => PaletteLibrary.Cycle(-1));
            _next = Icon(root, "Next", x + width - 3f * height - 2f, y, height, UiParts.MakeArrow(true), () => PaletteLibrary.Cycle(+1));
            _lock = Icon(root, "Lock", x + width - 2f * height - 3f, y, height, _closedLock, PaletteEdit.ToggleLock);
            _lockImage = (Image)_lock.Target;
            _more = Icon(root, "More", x + width - height, y, height, UiParts.MakeDots(), ToggleMenu).GetComponent<RectTransform>();
            // The palette's own button fills the middle, between the arrows - clicking its name opens the list
            float nameX = x + 16f;
            // nameWidth = width − 4·height − 2. With width 300 and height 20 that is 218, so the
            // button ends at x+234, just short of next at x+238.
            float nameWidth = width - 4f * height - 2f;
            Image button = UiParts.Image(root, "Name", nameX, y - 2f, nameWidth, height + 4f, RowNormal, UiParts.White);
            _nameButton = button.rectTransform;
            HoverButton hover = button.gameObject.AddComponent<HoverButton>();
            hover.Target = button;
            hover.Normal = RowNormal;
            hover.Hover = RowHover;
            hover.Clicked = ToggleList;
            // The label leaves the last 24 pixels of the button for the down arrow drawn at
            // nameWidth − 16.
            _name = UiParts.Label(button.transform, "", 4f, 0f, nameWidth - ListRowHeight, height + 4f, labelColor, NameSize);
            _name.alignment = TextAnchor.MiddleCenter;
            _name.horizontalOverflow = HorizontalWrapMode.Overflow;
            // The arrow ignores raycasts, so clicks on it reach the name button underneath.
            UiParts.Image(button.transform, "Arrow", nameWidth - 16f, 4f, 12f, 12f, IconColor, UiParts.MakeArrowDown()).raycastTarget = false;
            // Both hang under the button that opens them - the menu off its right, the list off its left
            _menu = Popup(root, "PaletteMenu", x + width - MenuWidth, y + height + 2f, MenuWidth);
            CreateList(root, nameX, y + height + 2f, nameWidth);
        }
        public static void Refresh()
        {
            // There is nothing to update until Create has built the controls.
            if (_name == null)
                return;
            Palette palette = PaletteLibrary.Active;
            // Built-in names are wrapped in the localized built-in pattern, while user palettes
            // show their name as stored.
            _name.text = palette.IsBuiltIn ? Localize("$paintbrush_palette_builtin_name", palette.Name) : palette.Name;
            FitName();
            // One palette has nothing to cycle to
            bool more = PaletteLibrary.Palettes.Count > 1;
            _previous.Interactable = more;
            _next.Interactable = more;
            // Closed while locked, to show there is something to unlock
            _lockImage.sprite = palette.Locked || palette.IsBuiltIn ? _closedLock : _openLock;
            // Gold marks only a user lock. Built-ins show the closed sprite but keep the plain
            // icon colour.
            _lock.SetNormal(palette.Locked ? Gold : IconColor);
            // An open list is rebuilt so the gold highlight follows the new active palette.
            if (ListOpen)
                FillList();
        }
        public static void Update()
        {
            // Only a frame with a left or right mouse-down and a popup open needs checking.
            if (!(Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) || (!MenuOpen && !ListOpen))
                return;
            // Clicks on a popup's opener are left to the opener's own toggle, so the same click is
            // not handled twice.
            if (MenuOpen && !Contains(_menu) && !Contains(_more))
                CloseMenu();
            if (ListOpen && !Contains(_list) && !Contains(_nameButton))
                _list.gameObject.SetActive(false);
        }
        public static void Close()
        {
            CloseMenu();
            if (_list != null)
                _list.gameObject.SetActive(false);
        }
        private static void FitName()
        {
            // Always from the largest size, so a rename back to a short name brings the size back
            float width = _name.rectTransform.rect.width;
            _name.fontSize = NameSize;
            // Steps down one point at a time until the text fits or reaches 10, so there are at
            // most six steps from 16.
            while (_name.fontSize > NameMinSize && _name.preferredWidth > width)
                _name.fontSize--;
        }
        private static void CloseMenu()
        {
            if (_menu != null)
                _menu.gameObject.SetActive(false);
            // Closing always drops a half-finished delete confirmation.
            _confirmingDelete = false;
        }
        private static void ToggleMenu()
        {
            if (MenuOpen)
            {
                CloseMenu();
                return;
            }
            // Close hides the list as well, so opening the menu never leaves the list showing.
            Close();
            OpenMenu();
        }
        private static void ToggleList()
        {
            if (ListOpen)
            {
                _list.gameObject.SetActive(false);
                return;
            }
            Close();
            FillList();
            _list.gameObject.SetActive(true);
            // Moving it to last sibling draws it above the rest of the bar.
            _list.SetAsLastSibling();
            // Scroll to the active palette, so switching never hides where it is
            int index = IndexOfActive();
            // over is how far the content overflows the list, measured in rows, and (index − 4) /
            // over places the active row about mid-view. Example: 20 rows give 480 of content
            // against a list of 200, so over ≈ 11.7, and index 10 gives 1 − 6/11.7 ≈ 0.49. Indexes
            // below 4 clamp to the top (1), and when nothing overflows the list stays at the top.
            float over = (_listContent.sizeDelta.y - _list.sizeDelta.y) / ListRowHeight;
            _listScroll.verticalNormalizedPosition = over <= 0f ? 1f : 1f - Mathf.Clamp01((index - ListVisibleRows / 2) / over);
        }
        private static void OpenMenu()
        {
            // Rows are destroyed and rebuilt on every opening, so the Shown predicates and the
            // delete label start fresh.
            Clear(_menu);
            _confirmingDelete = false;
            _deleteText = null;
            float top = Padding;
            foreach (Entry entry in Entries)
                if (entry.Shown == null || entry.Shown())
                {
                    Text text = Row(_menu, top, MenuWidth, RowHeight, entry.Token, IconColor, () =>
                    {
                        entry.Action();
                        if (!entry.KeepOpen)
                            CloseMenu();
                    });
                    // The delete row is found by its token so Delete can rewrite its label.
                    if (entry.Token == "$paintbrush_menu_delete")
                        _deleteText = text;
                    top += RowHeight;
                }
            // Height is the shown rows plus Padding at the top and bottom, so five rows give 4 +
            // 130 + 4 = 138.
            _menu.sizeDelta = new Vector2(MenuWidth, top + Padding);
            _menu.gameObject.SetActive(true);
            _menu.SetAsLastSibling();
        }
        private static void CreateList(RectTransform root, float x, float y, float width)
        {
            _list = Popup(root, "PaletteList", x, y, width);
            _list.sizeDelta = new Vector2(width, 2f * Padding + ListRowHeight * ListVisibleRows);
            // The viewport is eight rows tall and offset by Padding, and RectMask2D clips rows
            // scrolled outside it.
            RectTransform viewport = UiParts.Box(_list, "Viewport", 0f, Padding, width, ListVisibleRows * ListRowHeight);
            viewport.gameObject.AddComponent<RectMask2D>();
            // Content starts at zero height, and FillList sets it to the total height of its rows.
            _listContent = UiParts.Box(viewport, "Content", 0f, 0f, width, 0f);
            _listScroll = _list.gameObject.AddComponent<ScrollRect>();
            _listScroll.viewport = viewport;
            _listScroll.content = _listContent;
            _listScroll.horizontal = false;
            // Clamped stops at both ends without elastic overshoot. Scroll sensitivity is set to
            // one row height.
            _listScroll.movementType = ScrollRect.MovementType.Clamped;
            _listScroll.scrollSensitivity = ListRowHeight;
            _listScroll.inertia = false;
        }
        private static void FillList()
        {
            Clear(_listContent);
            float width = _list.sizeDelta.x;
            float top = 0f;
            bool headed = false;
            IReadOnlyList<Palette> all = PaletteLibrary.Palettes;
            for (int i = 0; i < all.Count; i++)
            {
                Palette palette = all[i];
                if (palette.IsBuiltIn && !headed)
                {
                    // A heading above the first built-in
                    headed = true;
                    UiParts.Label(_listContent, "$paintbrush_palette_builtin", 12f, top, width - ListRowHeight, ListRowHeight, _labelColor, 13).fontStyle = FontStyle.Italic;
                    top += ListRowHeight;
                }
                // Each row gets its own copy of i, because the for loop's variable is shared by
                // every closure made in the loop and would read as all.Count by the time a row is
                // clicked.
                int index = i;
                Text text = Row(_listContent, top, width, ListRowHeight, "", palette == PaletteLibrary.Active ? Gold : IconColor, () =>
                {
                    PaletteLibrary.Select(index);
                    _list.gameObject.SetActive(false);
                });
                // The name is assigned directly rather than passed as Row's token, so it is never
                // run through localization.
                text.text = palette.Name;
                top += ListRowHeight;
            }
            _listContent.sizeDelta = new Vector2(width, top);
        }
        /// <summary>
        /// Returns the active palette's display row, counting the heading row, in the same units
        /// ToggleList scrolls by. Example: with user palettes A and B followed by built-in C, and C
        /// active, A is row 0, B is row 1, the heading lifts the count to 3, and C returns 3,
        /// matching FillList's layout. Returns 0 if the active palette is not found.
        /// </summary>
        private static int IndexOfActive()
        {
            IReadOnlyList<Palette> all = PaletteLibrary.Palettes;
            int row = 0;
            for (int i = 0; i < all.Count; i++)
            {
                // The "(built-in)" heading takes a row of its own, ahead of the first built-in
                if (all[i].IsBuiltIn && (i == 0 || !all[i - 1].IsBuiltIn))
                    row++;
                if (all[i] == PaletteLibrary.Active)
                    return row;
                row++;
            }
            return 0;
        }
        private static void New()
        {
            // The palette is added under a placeholder name before the text box is asked for a
            // name.
            Palette palette = PaletteLibrary.Add(new Palette(Localize("$paintbrush_palette_new_name"), null));
            AskName(palette);
        }
        // Naming through the game's own text box - it already has all the keyboard and gamepad handling
        private static bool AskName(Palette palette)
        {
            // Returns false without opening anything when the game has no text box or the palette
            // is not Editable. The bool lets this method serve as PaletteEdit.Run's edit.
            if (TextInput.instance == null || !palette.Editable)
                return false;
            TextInput.instance.RequestText(new NameReceiver(palette.Name, name => PaletteLibrary.Rename(palette, name)), "$paintbrush_palette_name", 24);
            return true;
        }
        private static void CopyCode()
        {
            // The active palette's code replaces whatever is on the system clipboard.
            GUIUtility.systemCopyBuffer = PaletteCode.Encode(PaletteLibrary.Active);
            Message(Localize("$paintbrush_msg_code_copied", PaletteLibrary.Active.Name));
        }
        private static void PasteCode()
        {
            // If the clipboard does not decode, nothing is added and the invalid-code message is
            // shown. On success, the message names the palette that Add returns.
            if (PaletteCode.TryDecode(GUIUtility.systemCopyBuffer, out Palette pasted))
            {
                pasted = PaletteLibrary.Add(pasted);
                Message(Localize("$paintbrush_msg_code_pasted", pasted.Name));
            }
            else
                Message(Localize("$paintbrush_msg_code_invalid"));
        }
        private static void Delete()
        {
            // Delete is an edit too - a locked palette asks to be unlocked first
            if (PaletteLibrary.Active.Locked)
            {
                // The menu closes and unlock is asked with no follow-up action, so after unlocking
                // the user picks Delete again.
                CloseMenu();
                PaletteEdit.AskUnlock(PaletteLibrary.Active, null);
                return;
            }
            if (!_confirmingDelete)
            {
                // One click, two steps - "Sure?" in place, over a finger that may twitch
                _confirmingDelete = true;
                if (_deleteText != null)
                    _deleteText.text = Localize("$paintbrush_menu_delete_confirm");
                return;
            }
            // The name is read first because the message is shown after the palette has been
            // deleted.
            string name = PaletteLibrary.Active.Name;
            PaletteLibrary.Delete();
            CloseMenu();
            Message(Localize("$paintbrush_msg_palette_deleted", name));
        }
        private static RectTransform Popup(RectTransform root, string name, float x, float y, float width)
        {
            // The popup starts 10 high and hidden, and OpenMenu and CreateList set its real
            // height.
            RectTransform popup = UiParts.Box(root, name, x, y, width, 10f);
            Image image = popup.gameObject.AddComponent<Image>();
            image.sprite = UiParts.White;
            image.color = PopupBack;
            Outline outline = image.gameObject.AddComponent<Outline>();
            outline.effectColor = new Color(1f, 0.72f, 0.36f, 0.6f);
            outline.effectDistance = new Vector2(1f, -1f);
            popup.gameObject.SetActive(false);
            return popup;
        }
        private static Text Row(RectTransform parent, float y, float width, float height, string token, Color textColor, Action clicked)
        {
            // The row is inset by Padding on both sides. Its label is localized from the token and
            // overflows sideways instead of wrapping.
            Image image = UiParts.Image(parent, "Row", Padding, y, width - 2f * Padding, height, RowNormal, UiParts.White);
            Text text = UiParts.Label(image.transform, token, 2f * Padding, 0f, width - 2f * Padding - 12f, height, textColor, 15);
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            HoverButton button = image.gameObject.AddComponent<HoverButton>();
            button.Target = image;
            button.Normal = RowNormal;
            button.Hover = RowHover;
            button.Clicked = clicked;
            return text;
        }
        private static void Clear(Transform parent)
        {
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                GameObject child = parent.GetChild(i).gameObject;
                // Destroy only takes effect at the end of the frame, so children are hidden first
                // to keep old rows from showing beside the new ones in that frame.
                child.SetActive(false);
                UnityEngine.Object.Destroy(child);
            }
        }
        private static HoverButton Icon(RectTransform root, string name, float x, float y, float size, Sprite sprite, Action clicked)
        {
            Image image = UiParts.Image(root, name, x, y, size, size, IconColor, sprite);
            image.preserveAspect = true;
            HoverButton button = image.gameObject.AddComponent<HoverButton>();
            button.Target = image;
            button.Normal = IconColor;
            button.Hover = IconHover;
            button.Clicked = clicked;
            return button;
        }
        private static bool IsOpen(RectTransform popup) => popup != null && popup.gameObject.activeSelf;
        private static bool Contains(RectTransform rect)
        {
            // An inactive rectangle never counts as containing the cursor.
            if (rect == null || !rect.gameObject.activeInHierarchy)
                return false;
            Canvas canvas = rect.GetComponentInParent<Canvas>();
            // A screen-space overlay canvas needs a null camera for the hit test. Other canvases
            // use the root canvas's world camera.
            Camera camera = canvas == null || canvas.rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.rootCanvas.worldCamera;
            return RectTransformUtility.RectangleContainsScreenPoint(rect, Input.mousePosition, camera);
        }
        private static string Localize(string token, params string[] words) => Localization.instance.Localize(token, words);
        private static void Message(string text)
        {
            if (Player.m_localPlayer != null)
                Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, text);
        }
        // One row of the dropdown - its label, what it does, when it is offered, and whether it should survive being used
        private sealed class Entry
        {
            public Entry(string token, Action action, Func<bool> shown = null, bool keepOpen = false)
            {
                Token = token;
                Action = action;
                Shown = shown;
                KeepOpen = keepOpen;
            }
            public string Token { get; }
            public Action Action { get; }
            public Func<bool> Shown { get; }
            public bool KeepOpen { get; }
        }
        /// <summary>
        /// Hands the current name to the game's text box as its starting text and forwards whatever
        /// is entered to the rename callback. The stored text is never updated.
        /// </summary>
        private sealed class NameReceiver : TextReceiver
        {
            private string _text;
            private Action<string> _onEntered;
            public NameReceiver(string initial, Action<string> onEntered)
            {
                _text = initial;
                _onEntered = onEntered;
            }
            public string GetText() => _text;
            public void SetText(string text) => _onEntered(text);
        }
    }
}
