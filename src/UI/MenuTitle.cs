namespace PaintBrush.UI;

using BepInEx.Bootstrap;
using PaintBrush.Brush;
using TMPro;
using UnityEngine;

/// <summary>
/// Replaces vanilla build menu's search and sort row above colour when paint brush build piece is selected.
/// </summary>
internal static class MenuTitle
{
    private const string TitleName = "PaintBrush_MenuTitle";
    private static readonly Color TitleColor = new(1f, 0.72f, 0.36f);
    /// <summary>
    /// GUID of a plugin that also changes the search row.
    /// </summary>
    private const string BetterHoeGuid = "modauthor.betterhoe";

    private static TextMeshProUGUI _title;
    private static bool _changed;

    /// <summary>
    /// Syncs the title with the build tool currently selected - called at the end of
    /// BuildUi.UpdateTagButtons.
    /// </summary>
    internal static void AfterUpdateTagButtons(BuildUi buildUi)
    {
        RectTransform tabs = buildUi.m_tabContainer;
        if (tabs == null || tabs.parent == null)
        {
            return; // Build menu not set up yet.
        }

        bool brush = BrushPrefabs.IsBrushTable(buildUi.m_currentBuildTool);
        if (brush)
        {
            SetActive(tabs.parent.Find("InputHelp"), false); // The vanilla search and sort row, which the paint menu doesn't use
            SetActive(tabs.parent.Find("TabBorder"), true); // The horizontal line above the panels
            // Records that the row was hidden, so it is restored only once, on the first update
            // with another tool selected.
            _changed = true;

            // CreateTitle can return null. It is then tried again on the next update.
            if (_title == null)
            {
                _title = CreateTitle(tabs);
            }
        }
        else if (_changed)
        {
            _changed = false;
            if (!Chainloader.PluginInfos.ContainsKey(BetterHoeGuid)) // leave that row alone when Better Hoe is installed
            {
                SetActive(tabs.parent.Find("InputHelp"), true);
            }
        }

        // The title shows only while the brush table is selected.
        if (_title != null && _title.gameObject.activeSelf != brush)
        {
            _title.gameObject.SetActive(brush);
        }
    }

    /// <summary>
    /// Turns an item of the build menu's vanilla UI back off or on, skipping the ones which don't differ.
    /// </summary>
    private static void SetActive(Transform item, bool active)
    {
        if (item != null && item.gameObject.activeSelf != active)
        {
            item.gameObject.SetActive(active);
        }
    }

    private static TextMeshProUGUI CreateTitle(RectTransform tabs)
    {
        // true also finds tab text that is inactive.
        TextMeshProUGUI template = tabs.GetComponentInChildren<TextMeshProUGUI>(true);
        if (template == null)
        {
            return null; // No tab text to copy the style from yet; tried again on the next update.
        }

        GameObject go = new(TitleName, typeof(RectTransform));
        RectTransform rect = go.GetComponent<RectTransform>();
        // Same anchors, pivot, position and size as the tab row, so the title takes the tab row's
        // place.
        rect.SetParent(tabs.parent, false); // A sibling of the tab row, rather than in it.
        rect.anchorMin = tabs.anchorMin;
        rect.anchorMax = tabs.anchorMax;
        rect.pivot = tabs.pivot;
        rect.anchoredPosition = tabs.anchoredPosition;
        rect.sizeDelta = tabs.sizeDelta;
        // Inactive while the text component is added and given the template's font, so its setup
        // on enable runs with that font already set.
        go.SetActive(false);

        TextMeshProUGUI title = go.AddComponent<TextMeshProUGUI>();
        title.font = template.font;
        title.fontSharedMaterial = template.fontSharedMaterial;
        go.SetActive(true);

        // A quarter larger than the tab text: a 20-point tab gives a 25-point title.
        title.fontSize = template.fontSize * 1.25f;
        title.enableAutoSizing = false;
        title.color = TitleColor;
        title.alignment = TextAlignmentOptions.Center;
        title.textWrappingMode = TextWrappingModes.NoWrap;
        // Not a raycast target, so the pointer reaches what lies under the title.
        title.raycastTarget = false;
        title.text = Localization.instance.Localize("$paintbrush_menu_title");
        return title;
    }
}
