// Stand-in for the game's HUD and menus (Hud, BuildUi, KeyHints, Menu, InventoryGui, Terminal,
// Chat, Console, TextInput, Minimap, UnifiedPopup, MessageHud, GameCamera): plain working
// replacement, not the game. "Visible" means the named GameObject field is active.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public BuildUi m_buildUi;
    public GameObject m_pieceSelectionWindow;
    public GameObject m_radialMenu;

    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public static bool IsPieceSelectionVisible() =>
        instance != null && instance.m_pieceSelectionWindow != null && instance.m_pieceSelectionWindow.activeInHierarchy;

    public static bool InRadial() => instance != null && instance.m_radialMenu != null && instance.m_radialMenu.activeInHierarchy;

    /// <summary>Opens the build menu and lays it out for the current tool.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowPieceSelection()
    {
        if (m_pieceSelectionWindow != null)
            m_pieceSelectionWindow.SetActive(true);
        if (m_buildUi != null)
            m_buildUi.Refresh();
    }

    public void HidePieceSelection()
    {
        if (m_pieceSelectionWindow != null)
            m_pieceSelectionWindow.SetActive(false);
    }
}

/// <summary>The build menu: tabs (categories) and piece buttons of the local player's tool.</summary>
public class BuildUi : MonoBehaviour
{
    public RectTransform m_tabContainer;
    public RectTransform m_pieceView;
    public PieceTable m_currentBuildTool;
    /// <summary>Pieces laid out as buttons; repair pieces get none.</summary>
    public readonly List<Piece> m_pieceButtons = new List<Piece>();
    public readonly List<Piece.PieceCategory> m_tagButtons = new List<Piece.PieceCategory>();

    public void Update()
    {
        Player player = Player.m_localPlayer;
        PieceTable tool = player != null ? player.m_buildPieces : null;
        if (tool != m_currentBuildTool)
            Refresh();
        if (Hud.IsPieceSelectionVisible())
            NavigationUpdate();
    }

    public void Refresh()
    {
        Player player = Player.m_localPlayer;
        m_currentBuildTool = player != null ? player.m_buildPieces : null;
        UpdateTagButtons();
        UpdatePieceButtons();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePieceButtons()
    {
        m_pieceButtons.Clear();
        if (m_currentBuildTool == null)
            return;
        foreach (GameObject prefab in m_currentBuildTool.m_pieces)
        {
            Piece piece = prefab != null ? prefab.GetComponent<Piece>() : null;
            if (piece != null && !piece.m_repairPiece)
                m_pieceButtons.Add(piece);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateTagButtons()
    {
        m_tagButtons.Clear();
        if (m_currentBuildTool == null)
            return;
        foreach (GameObject prefab in m_currentBuildTool.m_pieces)
        {
            Piece piece = prefab != null ? prefab.GetComponent<Piece>() : null;
            if (piece != null && !m_tagButtons.Contains(piece.m_category))
                m_tagButtons.Add(piece.m_category);
        }
    }

    /// <summary>The menu's own input: the build-menu button closes it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void NavigationUpdate()
    {
        if (ZInput.GetButtonDown("BuildMenu") && Hud.instance != null)
            Hud.instance.HidePieceSelection();
    }
}

public class KeyHints : MonoBehaviour
{
    public static KeyHints instance;
    public GameObject m_buildHints;
    public GameObject m_buildUIHints;

    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public void Update() => UpdateHints();

    /// <summary>Build hints while placing, build-menu hints while the menu is open.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateHints()
    {
        Player player = Player.m_localPlayer;
        bool placing = player != null && player.InPlaceMode();
        bool menu = placing && Hud.IsPieceSelectionVisible();
        if (m_buildHints != null)
            m_buildHints.SetActive(placing && !menu);
        if (m_buildUIHints != null)
            m_buildUIHints.SetActive(menu);
    }
}

public class Menu : MonoBehaviour
{
    public static Menu instance;
    public GameObject m_root;

    public void Awake() => instance = this;
    public static bool IsVisible() => instance != null && instance.m_root != null && instance.m_root.activeInHierarchy;
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public GameObject m_inventoryRoot;

    public void Awake() => instance = this;
    public static bool IsVisible() => instance != null && instance.m_inventoryRoot != null && instance.m_inventoryRoot.activeInHierarchy;
}

public class Terminal : MonoBehaviour
{
    public GameObject m_chatWindow;
    /// <summary>The input field; active means it has the keyboard focus.</summary>
    public GameObject m_input;
}

public class Chat : Terminal
{
    public static Chat instance;

    public void Awake() => instance = this;

    public bool HasFocus() => m_chatWindow != null && m_chatWindow.activeInHierarchy && m_input != null && m_input.activeInHierarchy;
}

public class Console : Terminal
{
    public static Console instance;

    public void Awake() => instance = this;
    public static bool IsVisible() => instance != null && instance.m_chatWindow != null && instance.m_chatWindow.activeInHierarchy;
}

public interface TextReceiver
{
    string GetText();
    void SetText(string text);
}

/// <summary>The game's text box. The host answers with OnEnter(text) or OnCancel().</summary>
public class TextInput : MonoBehaviour
{
    public static TextInput instance;
    public GameObject m_panel;
    public string m_topic = "";
    public string m_text = "";
    public int m_charLimit;
    private TextReceiver m_queuedSign;

    public void Awake() => instance = this;
    public static bool IsVisible() => instance != null && instance.m_panel != null && instance.m_panel.activeInHierarchy;

    public void RequestText(TextReceiver sign, string topic, int charLimit)
    {
        m_queuedSign = sign;
        m_topic = Localization.instance.Localize(topic);
        m_charLimit = charLimit;
        m_text = sign.GetText() ?? "";
        if (m_panel != null)
            m_panel.SetActive(true);
    }

    public void OnEnter(string text)
    {
        TextReceiver sign = m_queuedSign;
        OnCancel();
        text = (text ?? "").Trim();
        if (m_charLimit > 0 && text.Length > m_charLimit)
            text = text.Substring(0, m_charLimit);
        sign?.SetText(text);
    }

    public void OnCancel()
    {
        m_queuedSign = null;
        if (m_panel != null)
            m_panel.SetActive(false);
    }
}

public class Minimap : MonoBehaviour
{
    public enum MapMode { None, Small, Large }

    public static Minimap instance;
    public MapMode m_mode = MapMode.Small;

    public void Awake() => instance = this;
}

public delegate void PopupButtonCallback();

public class PopupBase
{
    public string header;
    public string text;
}

/// <summary>A question; the host answers with yesCallback() or noCallback().</summary>
public class YesNoPopup : PopupBase
{
    public PopupButtonCallback yesCallback;
    public PopupButtonCallback noCallback;

    public YesNoPopup(string header, string text, PopupButtonCallback yesCallback, PopupButtonCallback noCallback,
        bool localizeHeader = true, bool localizeText = true)
    {
        this.header = localizeHeader ? Localization.instance.Localize(header) : header;
        this.text = localizeText ? Localization.instance.Localize(text) : text;
        this.yesCallback = yesCallback;
        this.noCallback = noCallback;
    }
}

public class UnifiedPopup : MonoBehaviour
{
    public static UnifiedPopup instance;
    public readonly Stack<PopupBase> m_popupStack = new Stack<PopupBase>();

    public void Awake() => instance = this;

    public static bool IsAvailable() => instance != null;
    public static bool IsVisible() => instance != null && instance.m_popupStack.Count > 0;

    public static void Push(PopupBase popup)
    {
        if (instance != null)
            instance.m_popupStack.Push(popup);
    }

    public static void Pop()
    {
        if (instance != null && instance.m_popupStack.Count > 0)
            instance.m_popupStack.Pop();
    }

    /// <summary>The popup on top, or null.</summary>
    public static PopupBase Current => IsVisible() ? instance.m_popupStack.Peek() : null;
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public bool m_freeFly;

    public void Awake() => instance = this;
    public static bool InFreeFly() => instance != null && instance.m_freeFly;
}
