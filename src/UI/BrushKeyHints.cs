namespace PaintBrush.UI;

using PaintBrush.Brush;
using PaintBrush.History;
using UnityEngine;

/// <summary>
/// The key hints shown in place mode while a brush tool is picked: what the attack and remove keys do with
/// the brush, the modifiers that widen a click's reach (see <see cref="BrushTools.ReachOf" />), and undo and
/// redo while there is something to undo or redo.
///
/// The rows are cloned off a vanilla row of the place-mode hint block, the same way as the build menu's rows
/// in <see cref="MenuKeyHints" />, and the vanilla rows are left as they are.
/// </summary>
internal static class BrushKeyHints
{
    /// <summary>
    /// One row of the block: a localisable label, the keys to press, and when it is shown.
    /// </summary>
    private sealed class Hint
    {
        public Hint(string label, System.Func<string[]> keys, System.Func<bool> shown)
        {
            Label = label;
            Keys = keys;
            Shown = shown;
        }

        public string Label { get; }

        /// <summary>
        /// Read when the row is built, so the undo and redo rows show the bound keys.
        /// </summary>
        public System.Func<string[]> Keys { get; }

        public System.Func<bool> Shown { get; }

        public GameObject Item { get; set; }
    }

    private const string Attack = "$KEY_Attack";
    private const string Remove = "$KEY_Remove";

    /// <summary>
    /// Rows appear in the block in this order. Alt, Ctrl and Shift widen both painting and clearing.
    /// </summary>
    private static readonly Hint[] Hints = new Hint[]
    {
        new Hint("$paintbrush_hint_paint", () => new[] { Attack }, () => true),
        new Hint("$paintbrush_hint_clear", () => new[] { Remove }, () => true),
        new Hint("$paintbrush_hint_copy_colour", () => new[] { "Left Shift", Remove }, () => true),
        new Hint("$paintbrush_hint_connected", () => new[] { "Left Alt" }, () => true),
        new Hint("$paintbrush_hint_type", () => new[] { "Left Alt", "Left Ctrl" }, () => true),
        new Hint("$paintbrush_hint_type_in_build", () => new[] { "Left Alt", "Left Ctrl", "Left Shift" }, () => true),
        new Hint("$paintbrush_hint_undo", () => PaintHistory.UndoKey.HintKeys(), () => PaintHistory.CanUndo),
        new Hint("$paintbrush_hint_redo", () => PaintHistory.RedoKey.HintKeys(), () => PaintHistory.CanRedo),
    };

    /// <summary>
    /// The block the rows were built in; checked for having been destroyed so it can be built again.
    /// </summary>
    private static Transform _keyboard;
    private static bool _createFailed;

    /// <summary>
    /// Shows the brush's rows while the place-mode hints are up with a brush tool picked, and hides them
    /// otherwise.
    /// </summary>
    internal static void AfterUpdateHints(KeyHints keyHints)
    {
        // A destroyed block reads as null while the reference is still held; its rows died with it.
        if (!ReferenceEquals(_keyboard, null) && _keyboard == null)
        {
            _keyboard = null;
            _createFailed = false;
        }

        GameObject hints = keyHints.m_buildHints;
        // Only the keyboard block gets rows, so nothing is shown with a gamepad.
        bool brush = hints != null && hints.activeInHierarchy && !ZInput.IsGamepadActive()
                     && BrushTools.Selected(Player.m_localPlayer) != BrushTool.None;

        // The rows are built the first time they are needed, and a failed layout check is never retried.
        if (_keyboard == null && (!brush || _createFailed || !Create(hints)))
        {
            return;
        }

        foreach (Hint hint in Hints)
        {
            bool shown = brush && hint.Shown();
            if (hint.Item.activeSelf != shown)
            {
                hint.Item.SetActive(shown);
            }
        }
    }

    /// <summary>
    /// Builds one row per hint from the first vanilla row with a text and a key image, emptied, and filled
    /// with a copy of its text and one copy of its key image per key.
    /// </summary>
    private static bool Create(GameObject hints)
    {
        Transform keyboard = hints.transform.Find("Keyboard");
        Transform template = null;
        for (int i = 0; keyboard != null && template == null && i < keyboard.childCount; i++)
        {
            Transform row = keyboard.GetChild(i);
            if (row.Find("Text") != null && row.Find("key_bkg") != null)
            {
                template = row;
            }
        }

        if (template == null)
        {
            _createFailed = true;
            Jotunn.Logger.LogWarning("Build key hints layout not as expected, not adding the brush's hints.");
            return false;
        }

        Transform text = template.Find("Text");
        Transform keyImage = template.Find("key_bkg");
        foreach (Hint hint in Hints)
        {
            GameObject item = Object.Instantiate(template.gameObject, keyboard, false);
            item.name = "PaintBrush_BrushHint";
            // Backwards, because DestroyImmediate removes a child at once and shifts the indices after it.
            for (int i = item.transform.childCount - 1; i >= 0; i--)
            {
                Object.DestroyImmediate(item.transform.GetChild(i).gameObject);
            }
            MenuKeyHints.AddText(text, item.transform, Localization.instance.Localize(hint.Label));

            string[] keys = hint.Keys();
            for (int k = 0; k < keys.Length; k++)
            {
                if (k > 0) MenuKeyHints.AddText(text, item.transform, "+");

                GameObject key = Object.Instantiate(keyImage.gameObject, item.transform, false);
                key.SetActive(true);
                key.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = Localization.instance.Localize(keys[k]);
            }
            item.SetActive(false);
            hint.Item = item;
        }

        _keyboard = keyboard;
        return true;
    }
}
