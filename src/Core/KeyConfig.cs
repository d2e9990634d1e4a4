using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace PaintBrush.Core;

/// <summary>
///     How much of Shift, Ctrl or Alt goes with a key: either side of the pair counts, and 'None' means the
///     key on its own, which gives way to a binding of the same key whose modifier is held
///     (see <see cref="KeyBinding.Accepts" />).
/// </summary>
internal enum KeyModifier
{
    None,
    Shift,
    Ctrl,
    Alt
}

internal sealed class KeyBinding
{
    /// <summary>
    /// Every binding created, so a binding without a modifier can yield to others on the same key.
    /// </summary>
    private static readonly List<KeyBinding> All = [];
    private readonly ConfigEntry<KeyModifier> _modifier;

    private KeyBinding(ConfigEntry<KeyCode> key, ConfigEntry<KeyModifier> modifier)
    {
        KeyEntry = key;
        _modifier = modifier;
    }

    internal ConfigEntry<KeyCode> KeyEntry { get; }
    internal KeyCode Key => KeyEntry.Value;
    internal KeyModifier Modifier => _modifier.Value;

    internal static KeyBinding Bind(ConfigFile config, string section, string name, KeyCode key, KeyModifier modifier,
        string description)
    {
        // For example, "Undo" gets its modifier under "Undo Modifier".
        string modifierName = name + " Modifier";
        // A shortcut written by an old config (one entry holding "Ctrl+Z") becomes the separate
        // modifier entry, read before anything writes that new entry with the old default.
        MoveOldShortcut(config, new ConfigDefinition(section, name), new ConfigDefinition(section, modifierName));

        // Binding picks up the orphaned values that MoveOldShortcut rewrote.
        var binding = new KeyBinding(
            config.Bind(section, name, key, description),
            config.Bind(section, modifierName, modifier,
                $"Held with the {name} key: Shift, Ctrl or Alt (either side), or None for the key on its own."));
        All.Add(binding);
        return binding;
    }

    /// <summary>
    /// KeyCode.None turns the binding off.
    /// </summary>
    internal bool IsDown() => Key != KeyCode.None && UnityInput.Current.GetKeyDown(Key) && Accepts();
    internal bool IsHeld() => Key != KeyCode.None && UnityInput.Current.GetKey(Key) && Accepts();

    /// <summary>
    ///     The modifier has to be held. A binding without a modifier gives way to another binding
    ///     of the same key whose modifier is held.
    /// </summary>
    internal bool Accepts()
    {
        // Other modifiers are not checked, so Ctrl+Z still fires with Shift also held.
        if (!ModifierHeld(Modifier)) return false;
        if (Modifier != KeyModifier.None) return true;

        // Z on its own loses to a Ctrl+Z binding while Ctrl is held, and fires when Ctrl is not
        // held.
        return All.All(other => other == this || other.Modifier == KeyModifier.None || other.Key != Key
                                                 || !ModifierHeld(other.Modifier));
    }

    /// <summary>
    ///     Whether any binding that uses a modifier was pressed this frame.
    /// </summary>
    internal static bool AnyComboDown() => All.Any(b => b.Modifier != KeyModifier.None && b.IsDown());

    /// <summary>
    ///     The keys as drawn on a hint, with the left key standing for a modifier.
    ///     The names come from <see cref="KeyName" />.
    /// </summary>
    internal string[] HintKeys()
    {
        string key = KeyName(Key);
        // The hint always shows the left modifier key, though either side works.
        return Modifier switch
        {
            KeyModifier.Shift => ["Left Shift", key],
            KeyModifier.Ctrl => ["Left Ctrl", key],
            KeyModifier.Alt => ["Left Alt", key],
            _ => [key]
        };
    }

    public override string ToString()
    {
        string key = KeyName(Key);
        return Modifier == KeyModifier.None ? key : Modifier + " + " + key;
    }

    // Readable names for the modifier and mouse keys.
    private static string KeyName(KeyCode key)
    {
        return key switch
        {
            KeyCode.LeftControl => "Left Ctrl",
            KeyCode.RightControl => "Right Ctrl",
            KeyCode.LeftShift => "Left Shift",
            KeyCode.RightShift => "Right Shift",
            KeyCode.LeftAlt => "Left Alt",
            KeyCode.RightAlt => "Right Alt",
            KeyCode.Mouse0 => "Mouse 1",
            KeyCode.Mouse1 => "Mouse 2",
            KeyCode.Mouse2 => "Mouse 3",
            _ => key.ToString()
        };
    }

    private static bool ModifierHeld(KeyModifier modifier)
    {
        // None needs nothing held.
        return modifier switch
        {
            KeyModifier.Shift => UnityInput.Current.GetKey(KeyCode.LeftShift) ||
                                 UnityInput.Current.GetKey(KeyCode.RightShift),
            KeyModifier.Ctrl => UnityInput.Current.GetKey(KeyCode.LeftControl) ||
                                UnityInput.Current.GetKey(KeyCode.RightControl),
            KeyModifier.Alt => UnityInput.Current.GetKey(KeyCode.LeftAlt) ||
                               UnityInput.Current.GetKey(KeyCode.RightAlt),
            _ => true
        };
    }

    private static void MoveOldShortcut(ConfigFile config, ConfigDefinition keyDefinition,
        ConfigDefinition modifierDefinition)
    {
        // OrphanedEntries is read by reflection and holds values from the file that have no bound
        // entry yet. It returns early when the property is absent, the entry is missing, or the
        // value already parses as a KeyCode.
        if (AccessTools.Property(typeof(ConfigFile), "OrphanedEntries")
                ?.GetValue(config) is not Dictionary<ConfigDefinition, string> orphans ||
            !orphans.TryGetValue(keyDefinition, out string written) || Enum.TryParse(written, out KeyCode _)) return;

        var old = KeyboardShortcut.Deserialize(written);
        // Written back as a plain key name so the KeyCode entry can parse it.
        orphans[keyDefinition] = old.MainKey.ToString();
        KeyModifier modifier = KeyModifier.None;
        // With several modifiers the last recognised one wins, and unknown keys are ignored.
        foreach (KeyCode key in old.Modifiers)
            modifier = key switch
            {
                KeyCode.LeftShift or KeyCode.RightShift => KeyModifier.Shift,
                KeyCode.LeftControl or KeyCode.RightControl => KeyModifier.Ctrl,
                KeyCode.LeftAlt or KeyCode.RightAlt => KeyModifier.Alt,
                _ => modifier
            };

        // An existing modifier value in the file is kept.
        if (!orphans.ContainsKey(modifierDefinition)) orphans[modifierDefinition] = modifier.ToString();
    }
}

/// <summary>
///     Whether Alt, Shift or Ctrl is held, and whether the game's menus or text fields take the keys.
/// </summary>
internal static class Keys
{
    public static bool Alt => Input.GetKey(KeyCode.LeftAlt) ||
                              Input.GetKey(KeyCode.RightAlt);

    public static bool Shift => Input.GetKey(KeyCode.LeftShift) ||
                                Input.GetKey(KeyCode.RightShift);

    public static bool Ctrl => Input.GetKey(KeyCode.LeftControl) ||
                               Input.GetKey(KeyCode.RightControl);

    /// <summary>
    ///     Whether a menu, the inventory, chat, the console, a text input, the large map or a focused text field
    ///     takes the keys.
    /// </summary>
    public static bool Blocked()
    {
        // Only the large map blocks, not the small minimap.
        return Menu.IsVisible() || InventoryGui.IsVisible()
                                || (Chat.instance != null && Chat.instance.HasFocus()) || Console.IsVisible() ||
                                TextInput.IsVisible() || (Minimap.instance != null && Minimap.instance.m_mode == Minimap.MapMode.Large) || TypingInField();
    }

    /// <summary>
    ///     Whether the selected UI object is a focused text field.
    /// </summary>
    private static bool TypingInField()
    {
        UnityEngine.GameObject? focused = UnityEngine.EventSystems.EventSystem.current != null
            ? UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject
            : null;
        if (focused == null) return false;

        // Both uGUI and TextMeshPro fields count, and only while focused, so a selected but
        // unfocused field does not block.
        if (focused.GetComponent<UnityEngine.UI.InputField>() is { isFocused: true }) return true;
        return focused.GetComponent<TMPro.TMP_InputField>() is { isFocused: true };
    }
}
