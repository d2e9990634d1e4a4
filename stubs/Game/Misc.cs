// Stand-in for the game's Localization, PrivateArea (wards), MaterialMan and ZInput: plain working
// replacement, not the game.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>Replaces $tokens through Jotunn's translations and fills {0}, {1}... with the (localized) words.</summary>
public class Localization
{
    private static Localization s_instance;
    private static readonly Regex s_token = new Regex(@"\$(\w+)");

    public static Localization instance => s_instance ??= new Localization();

    public string Localize(string text, params string[] words)
    {
        if (string.IsNullOrEmpty(text))
            return text ?? "";
        string result = s_token.Replace(text, match =>
            Jotunn.Managers.LocalizationManager.Instance.TryTranslate(match.Groups[1].Value, out string translated) && translated != null
                ? translated
                : match.Value);
        for (int i = 0; words != null && i < words.Length; i++)
            result = result.Replace("{" + i + "}", Localize(words[i]));
        return result;
    }
}

/// <summary>A ward: inside m_radius, building is refused unless m_permitted.</summary>
public class PrivateArea : MonoBehaviour
{
    public static readonly List<PrivateArea> m_allAreas = new List<PrivateArea>();
    public float m_radius = 32f;
    public bool m_enabled = true;
    public bool m_permitted;
    public bool m_flashed;

    public void Awake() => m_allAreas.Add(this);
    public void OnDestroy() => m_allAreas.Remove(this);

    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        foreach (PrivateArea area in m_allAreas)
        {
            if (area == null || !area.m_enabled || area.m_permitted)
                continue;
            if (Vector3.Distance(area.transform.position, point) <= area.m_radius + radius)
            {
                if (flash)
                    area.m_flashed = true;
                return false;
            }
        }
        return true;
    }
}

/// <summary>Shader values set per object; kept by object and property id.</summary>
public class MaterialMan
{
    public static MaterialMan instance { get; set; } = new MaterialMan();
    public readonly Dictionary<GameObject, Dictionary<int, object>> m_values = new Dictionary<GameObject, Dictionary<int, object>>();

    /// <summary>
    /// The value is only recorded per object and property id and never reaches a renderer, unlike
    /// the game's MaterialMan, which applies it to the object's renderers.
    /// </summary>
    public void SetValue<T>(GameObject go, int nameID, T value)
    {
        if (!m_values.TryGetValue(go, out Dictionary<int, object> values))
            m_values[go] = values = new Dictionary<int, object>();
        values[nameID] = value;
    }

    public void ResetValue(GameObject go, int nameID)
    {
        if (m_values.TryGetValue(go, out Dictionary<int, object> values) && values.Remove(nameID) && values.Count == 0)
            m_values.Remove(go);
    }

    public bool TryGetValue(GameObject go, int nameID, out object value)
    {
        value = null;
        return m_values.TryGetValue(go, out Dictionary<int, object> values) && values.TryGetValue(nameID, out value);
    }
}

/// <summary>Named buttons over the stub input: a key and/or a mouse button each.</summary>
public class ZInput
{
    public static ZInput instance { get; } = new ZInput();
    public static bool m_gamepadActive;

    private readonly Dictionary<string, (KeyCode key, int mouse)> m_buttons = new Dictionary<string, (KeyCode, int)>
    {
        { "Attack", (KeyCode.None, 0) },
        { "BuildMenu", (KeyCode.None, 1) },
        { "Remove", (KeyCode.None, 2) },
        { "Use", (KeyCode.E, -1) },
    };
    private readonly HashSet<string> m_reset = new HashSet<string>();

    public void AddButton(string name, KeyCode key, int mouseButton = -1) => m_buttons[name] = (key, mouseButton);

    public static bool IsGamepadActive() => m_gamepadActive;

    /// <summary>A button added here, else one a mod registered through Jotunn ("Name!modGuid").</summary>
    private static bool TryGet(string name, out (KeyCode key, int mouse) button)
    {
        if (instance.m_buttons.TryGetValue(name, out button))
            return true;
        bool found = Jotunn.Managers.InputManager.Instance.TryGetButtonKey(name, out KeyCode key);
        button = (key, -1);
        return found;
    }

    public static bool GetButton(string name) =>
        TryGet(name, out var b) &&
        ((b.key != KeyCode.None && Input.GetKey(b.key)) || (b.mouse >= 0 && Input.GetMouseButton(b.mouse)));

    /// <summary>Pressed this frame, unless reset since the press.</summary>
    public static bool GetButtonDown(string name)
    {
        if (!TryGet(name, out var b))
            return false;
        if (instance.m_reset.Contains(name))
        {
            if (!GetButton(name))
                instance.m_reset.Remove(name);
            return false;
        }
        return (b.key != KeyCode.None && Input.GetKeyDown(b.key)) || (b.mouse >= 0 && Input.GetMouseButtonDown(b.mouse));
    }

    /// <summary>The current press no longer counts, until the button is let go.</summary>
    public static void ResetButtonStatus(string name)
    {
        if (GetButton(name))
            instance.m_reset.Add(name);
    }
}
