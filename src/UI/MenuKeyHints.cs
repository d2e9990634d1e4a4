namespace PaintBrush.UI;

using System.Collections.Generic;
using HarmonyLib;
using PaintBrush.Brush;
using PaintBrush.Palettes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The key hints along the bottom of the build menu, rebuilt for the Paint Brush menu - both which hint is
/// shown and what it says.
///
/// The vanilla hints that make no sense here are hidden, and rows cloned off the vanilla search hint are
/// added in the keyboard block, each shown only for what the pointer is over: a colour that can be used,
/// a palette slot that can be saved to, one that already has a colour, or the editor's own source swatch.
/// </summary>
internal static class MenuKeyHints
{
    /// <summary>
    /// One row of the block. Several rows may say the same thing, one for every way of doing it.
    /// </summary>
    private sealed class Hint
    {
        public Hint(string label, string[] keys, System.Func<Target, bool> shown)
        {
            Label = label;
            Keys = keys;
            Shown = shown;
        }

        /// <summary>
        /// What the row says the keys are for, as a localised label.
        /// </summary>
        public string Label { get; }

        /// <summary>
        /// The keys to press, as localisable key names. More than one is shown with "+" between them.
        /// </summary>
        public string[] Keys { get; }

        /// <summary>
        /// Which state of the menu this row is for.
        /// </summary>
        public System.Func<Target, bool> Shown { get; }

        /// <summary>
        /// The row's GameObject in the block, set when the block is built.
        /// </summary>
        public GameObject Item { get; set; }
    }

    /// <summary>
    /// What is under the pointer, as far as the hints are concerned.
    /// </summary>
    private enum Target
    {
        None,
        /// <summary>A saved swatch that has a colour.</summary>
        FilledSlot,
        /// <summary>A saved swatch that doesn't, which can still be saved to.</summary>
        EmptySlot,
        /// <summary>A saved swatch in a palette the user can't save to.</summary>
        LockedSlot,
        /// <summary>One of the colour grid's swatches.</summary>
        Colour,
        /// <summary>The editor's own source swatch.</summary>
        Source,
    }

    /// <summary>
    /// Rows appear in the block in this order. The label can repeat: plain attack saves to an empty
    /// slot, and Left Shift plus attack saves over a filled one.
    /// </summary>
    private static readonly Hint[] Hints = new Hint[]
    {
        new Hint("$paintbrush_hint_use_colour", new string[] { Attack }, (Target t) =>
            t == Target.FilledSlot || t == Target.LockedSlot || t == Target.Colour),
        new Hint("$paintbrush_hint_save_colour", new string[] { Attack }, (Target t) => t == Target.EmptySlot),
        new Hint("$paintbrush_hint_save_colour", new string[] { "Left Shift", Attack }, (Target t) => t == Target.FilledSlot),
        new Hint("$paintbrush_hint_empty_slot", new string[] { RightClick }, (Target t) => t == Target.FilledSlot),
        new Hint("$paintbrush_hint_move_colour", new string[] { "$paintbrush_key_drag" }, (Target t) => t == Target.FilledSlot),
        new Hint("$paintbrush_hint_remove_colour", new string[] { "$paintbrush_key_drag_off" }, (Target t) => t == Target.FilledSlot),
        new Hint("$paintbrush_hint_save_to_palette", new string[] { "$paintbrush_key_drag" }, (Target t) => t == Target.Colour || t == Target.Source),
    };

    /// <summary>
    /// The vanilla hints which make no sense in the Paint Brush menu (paint can't be searched for or favourited).
    /// </summary>
    private static readonly string[] HiddenVanilla = new string[]
    {
        "Favorite",
        "Search",
    };

    /// <summary>
    /// KeyHints keeps the build menu's hint block in a private field; null when that field isn't there.
    /// </summary>
    private static readonly AccessTools.FieldRef<KeyHints, GameObject> BuildUiHints =
        AccessTools.Field(typeof(KeyHints), "m_buildUIHints") != null
            ? AccessTools.FieldRefAccess<KeyHints, GameObject>("m_buildUIHints")
            : null;

    /// <summary>
    /// The vanilla hidden hints, so they can be shown again when the menu closes.
    /// </summary>
    private static readonly List<GameObject> Hidden = new();

    /// <summary>
    /// The key hint shown for a right click.
    /// </summary>
    private const string RightClick = "$KEY_BuildMenu";
    private const string Attack = "$KEY_Attack";

    private const float FontSize = 18f;

    /// <summary>
    /// The block the rows were built in; checked for having been destroyed so it can be built again.
    /// </summary>
    private static Transform _keyboard;
    private static bool _createFailed;
    private static bool _active;

    /// <summary>
    /// Shows the rows appropriate to what the pointer is over while the Paint Brush menu is shown, and
    /// restores the vanilla hints when it isn't.
    /// </summary>
    internal static void AfterUpdateHints(KeyHints keyHints)
    {
        // Unity's == reports a destroyed block as null while the reference is still held. Forget
        // the block and its state so that a new block gets rows built. The hidden vanilla rows
        // died with it.
        if (!ReferenceEquals(_keyboard, null) && _keyboard == null)
        {
            _keyboard = null;
            _createFailed = false;
            _active = false;
            Hidden.Clear();
        }

        GameObject hints = BuildUiHints?.Invoke(keyHints);
        // Only the keyboard block is rebuilt. With a gamepad, or with the menu closed, the vanilla
        // rows come back.
        if (!PaintPanel.Visible || hints == null || !hints.activeInHierarchy || ZInput.IsGamepadActive())
        {
            SetActive(false);
            return;
        }

        // A failed layout check is never retried, so the warning is logged once.
        if (_keyboard == null && (_createFailed || !Create(hints)))
        {
            return;
        }

        SetActive(true);
        Target target = CurrentTarget();
        foreach (Hint hint in Hints)
        {
            bool shown = hint.Shown(target);
            // Avoids calling SetActive on every update.
            if (hint.Item.activeSelf != shown)
            {
                hint.Item.SetActive(shown);
            }
        }
    }

    private static Target CurrentTarget()
    {
        Swatch swatch = Swatch.Hovered;
        if (swatch == null)
        {
            return Target.None;
        }

        if (swatch.PaletteIndex >= 0)
        {
            // A null palette entry means the slot is empty.
            bool filled = BrushState.Palette[swatch.PaletteIndex] != null;
            // In a palette that can't be saved to, a filled slot can still be used. An empty one
            // offers nothing.
            return !PaletteLibrary.Active.Editable ? (filled ? Target.LockedSlot : Target.None) : (filled ? Target.FilledSlot : Target.EmptySlot);
        }

        // Outside a palette, a swatch with no colour to drag offers nothing. One without a Clicked
        // handler is the editor's source swatch.
        return swatch.DragColor?.Invoke() == null
            ? Target.None
            : swatch.Clicked == null ? Target.Source : Target.Colour;
    }

    /// <summary>
    /// Hides the vanilla hints that don't apply when the menu is shown, and brings them back (hiding the
    /// menu's own rows) when it no longer is.
    /// </summary>
    private static void SetActive(bool active)
    {
        // With no block built, there is nothing to hide or restore.
        if (active == _active || _keyboard == null)
        {
            return;
        }

        _active = active;
        if(active)
        {    
            Hidden.Clear();
            foreach (string name in HiddenVanilla)
            {
                Transform vanilla = _keyboard.Find(name);
                // Only rows visible now are hidden and recorded, so closing never shows a row the
                // vanilla code had hidden itself.
                if (vanilla != null && vanilla.gameObject.activeSelf)
                {
                    vanilla.gameObject.SetActive(false);
                    Hidden.Add(vanilla.gameObject);
                }
            }
        }
        else
        {
            foreach(GameObject vanilla in Hidden)
            {
                // Skips rows destroyed in the meantime.
                if(vanilla != null)
                {
                    vanilla.SetActive(true);                    
                }
            }                

            Hidden.Clear();
            foreach(Hint hint in Hints)
            {
                if (hint.Item != null)
                {
                    hint.Item.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Builds one row per hint by cloning the vanilla search hint, emptied, and filling it with a copy of its
    /// text and one copy of its key image per key.
    /// </summary>
    private static bool Create(GameObject hints)
    {
        Transform keyboard = hints.transform.Find("Keyboard");
        Transform search = keyboard != null ? keyboard.Find("Search") : null;
        Transform close = keyboard != null ? keyboard.Find("Close") : null;
        Transform searchText = search != null ? search.Find("Text") : null;
        Transform keyImage = search != null ? search.Find("key_bkg") : null;
        if(close == null || searchText == null || keyImage == null)
        {
            _createFailed = true;
            Jotunn.Logger.LogWarning("Build menu key hints layout not as expected, not changing them for the brush menu.");
            return false;
        }

        foreach(Hint hint in Hints)
        {
            GameObject item = Object.Instantiate(search.gameObject, keyboard, false);
            item.name = "PaintBrush_MenuHint";
            // Backwards, because DestroyImmediate removes a child at once and shifts the indices
            // after it.
            for(int i = item.transform.childCount - 1; i >= 0; i--) // clear the cloned hint's own children
            {
                Object.DestroyImmediate(item.transform.GetChild(i).gameObject);
            }
            AddText(searchText, item.transform, Localization.instance.Localize(hint.Label));// Title text

            for (int k = 0; k < hint.Keys.Length; k++)
            {
                if (k > 0) AddText(searchText, item.transform, "+"); // instruction/key separator

                GameObject key = Object.Instantiate(keyImage.gameObject, item.transform, false);
                key.SetActive(true);
                key.GetComponentInChildren<TextMeshProUGUI>().text = Localization.instance.Localize(hint.Keys[k]);
            }            
            // Each row takes Close's index and pushes Close down one place, so the rows end up in
            // Hints order just above Close.
            item.transform.SetSiblingIndex(close.GetSiblingIndex());
            item.SetActive(false); // which one is needed is worked out in AfterUpdateHints, where what is under the pointer is known
            hint.Item = item;
        }

        _keyboard = keyboard;
        _active = false; // so the next AfterUpdateHints hides the vanilla rows
        return true;
    }

    /// <summary>
    /// Another label in the same style as the search hint's own text.
    /// </summary>
    internal static TextMeshProUGUI AddText(Transform template, Transform parent, string text)
    {
        GameObject copy = Object.Instantiate(template.gameObject, parent, false);
        copy.SetActive(true);
        LayoutElement layout = copy.GetComponent<LayoutElement>();
        if(layout != null)
        {
            // Removed so the copy is sized by its own text rather than by the search label's
            // layout settings.
            Object.DestroyImmediate(layout);
        }
        TextMeshProUGUI textUi = copy.GetComponent<TextMeshProUGUI>();
        // A fixed size keeps every row's text the same height.
        textUi.enableAutoSizing = false;
        textUi.fontSize = FontSize;
        textUi.textWrappingMode = TextWrappingModes.NoWrap;
        textUi.text = text;
        return textUi;
    }
}
