// Stand-in for the Jotunn mod framework's managers (Jotunn.Managers): plain working replacement.
// Events are raised by the host through the stub-only static Raise... methods.
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        public static event Action OnVanillaPrefabsAvailable;
        public static event Action OnPrefabsRegistered;

        private static GameObject _container;
        private readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

        /// <summary>An inactive holder, so clones made from prefabs don't wake up.</summary>
        internal static Transform Container
        {
            get
            {
                if (_container == null)
                {
                    _container = new GameObject("PrefabContainer");
                    _container.SetActive(false);
                    UnityEngine.Object.DontDestroyOnLoad(_container);
                }
                return _container.transform;
            }
        }

        /// <summary>Stub-only: raises OnVanillaPrefabsAvailable (the game's prefabs can now be cloned).</summary>
        public static void RaiseVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        /// <summary>Stub-only: adds the custom prefabs, pieces and items to ZNetScene.instance, then raises OnPrefabsRegistered.</summary>
        public static void RaisePrefabsRegistered()
        {
            if (ZNetScene.instance != null)
                foreach (var prefab in Instance._prefabs.Values)
                    if (prefab != null && prefab.GetComponent<PieceTable>() == null) ZNetScene.instance.AddPrefab(prefab);
            OnPrefabsRegistered?.Invoke();
        }

        /// <summary>Looks in the prefabs made here, then the game's ZNetScene and ObjectDB, then the Cache.</summary>
        public GameObject GetPrefab(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (_prefabs.TryGetValue(name, out var prefab) && prefab != null) return prefab;
            GameObject found = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;
            if (found == null && ObjectDB.instance != null) found = ObjectDB.instance.GetItemPrefab(name);
            return found != null ? found : Cache.GetPrefab<GameObject>(name);
        }

        public void AddPrefab(GameObject prefab) => _prefabs[prefab.name] = prefab;

        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            GameObject original = GetPrefab(baseName);
            if (original == null)
            {
                Logger.LogWarning($"Could not clone {baseName} into {name}: no such prefab.");
                return null;
            }
            return CreateClonedPrefab(name, original);
        }

        public GameObject CreateClonedPrefab(string name, GameObject baseObject)
        {
            GameObject clone = UnityEngine.Object.Instantiate(baseObject, Container);
            clone.name = name;
            AddPrefab(clone);
            return clone;
        }

        /// <summary>Assets the host hands over (the real one finds every loaded asset).</summary>
        public static class Cache
        {
            private static readonly Dictionary<string, UnityEngine.Object> Assets = new Dictionary<string, UnityEngine.Object>();

            /// <summary>Stub-only.</summary>
            public static void AddPrefab(UnityEngine.Object asset) => Assets[asset.name] = asset;

            /// <summary>
            /// Matches only the exact name of an asset handed to AddPrefab, and a later asset with
            /// the same name replaces the earlier one; any other name gives null.
            /// </summary>
            public static T GetPrefab<T>(string name) where T : UnityEngine.Object =>
                Assets.TryGetValue(name, out var asset) ? asset as T : null;
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();

        public static event Action OnPiecesRegistered;

        private readonly Dictionary<string, CustomPieceTable> _tables = new Dictionary<string, CustomPieceTable>();
        private readonly Dictionary<string, CustomPiece> _pieces = new Dictionary<string, CustomPiece>();

        /// <summary>Stub-only: puts every custom piece in its table again, then raises OnPiecesRegistered.</summary>
        public static void RaisePiecesRegistered()
        {
            foreach (var piece in Instance._pieces.Values) Instance.PutInTable(piece);
            OnPiecesRegistered?.Invoke();
        }

        public void AddPieceTable(CustomPieceTable table)
        {
            _tables[table.PieceTablePrefab.name] = table;
            PrefabManager.Instance.AddPrefab(table.PieceTablePrefab);
        }

        /// <summary>A custom table by name, or a PieceTable on a prefab of that name.</summary>
        public PieceTable GetPieceTable(string name)
        {
            if (name != null && _tables.TryGetValue(name, out var table)) return table.PieceTable;
            GameObject prefab = PrefabManager.Instance.GetPrefab(name);
            return prefab != null ? prefab.GetComponent<PieceTable>() : null;
        }

        public bool AddPiece(CustomPiece customPiece)
        {
            if (customPiece?.PiecePrefab == null) return false;
            _pieces[customPiece.PiecePrefab.name] = customPiece;
            PutInTable(customPiece);
            return true;
        }

        public CustomPiece GetPiece(string pieceName) =>
            _pieces.TryGetValue(pieceName, out var piece) ? piece : null;

        private void PutInTable(CustomPiece piece)
        {
            PieceTable table = GetPieceTable(piece.PieceTable);
            if (table == null) Logger.LogWarning($"Piece table {piece.PieceTable} for {piece.PiecePrefab.name} not found.");
            else if (!table.m_pieces.Contains(piece.PiecePrefab)) table.m_pieces.Add(piece.PiecePrefab);
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();

        public static event Action OnItemsRegistered;

        private readonly Dictionary<string, CustomItem> _items = new Dictionary<string, CustomItem>();

        /// <summary>Stub-only: adds the custom items to ObjectDB.instance.m_items, then raises OnItemsRegistered.</summary>
        public static void RaiseItemsRegistered()
        {
            ObjectDB db = ObjectDB.instance;
            foreach (var item in Instance._items.Values)
            {
                if (item.ItemConfig != null && item.ItemDrop != null && item.ItemDrop.m_itemData.m_shared.m_buildPieces == null)
                    item.ItemConfig.Apply(item.ItemDrop);
                if (db != null && !db.m_items.Contains(item.ItemPrefab)) db.m_items.Add(item.ItemPrefab);
            }
            OnItemsRegistered?.Invoke();
        }

        public bool AddItem(CustomItem customItem)
        {
            if (customItem?.ItemPrefab == null) return false;
            _items[customItem.ItemPrefab.name] = customItem;
            return true;
        }

        public CustomItem GetItem(string itemName) => _items.TryGetValue(itemName, out var item) ? item : null;
    }

    public class InputManager
    {
        public static InputManager Instance { get; } = new InputManager();

        private readonly Dictionary<string, ButtonConfig> _buttons = new Dictionary<string, ButtonConfig>();

        /// <summary>Registers the button as "Name!modGuid", the name ZInput is asked for.</summary>
        public void AddButton(string modGuid, ButtonConfig button) => _buttons[button.Name + "!" + modGuid] = button;

        /// <summary>
        /// Stub-only lookup for the game's ZInput: the key a registered button ("Name!modGuid") is bound to
        /// now, following its config entry.
        /// </summary>
        public bool TryGetButtonKey(string buttonName, out KeyCode key)
        {
            key = _buttons.TryGetValue(buttonName, out var button) ? button.CurrentKey : KeyCode.None;
            return button != null;
        }
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        /// <summary>The language looked up first; English is the fallback.</summary>
        public static string Language { get; set; } = "English";

        private readonly CustomLocalization _localization = new CustomLocalization();

        public CustomLocalization GetLocalization() => _localization;

        /// <summary>The added text for a token (with or without "$") in the current language or English.</summary>
        public bool TryTranslate(string token, out string translation) =>
            _localization.TryTranslate(Language, token, out translation) ||
            _localization.TryTranslate("English", token, out translation);
    }

    public class GUIManager
    {
        public static GUIManager Instance { get; } = new GUIManager();

        public static event Action OnCustomGUIAvailable;

        /// <summary>Stub-only: raises OnCustomGUIAvailable.</summary>
        public static void RaiseCustomGUIAvailable() => OnCustomGUIAvailable?.Invoke();

        /// <summary>Whether a mod asked for the game's input to be blocked (the game may read this).</summary>
        public static bool InputBlocked { get; private set; }

        public static void BlockInput(bool block) => InputBlocked = block;

        /// <summary>
        /// These are empty fonts that carry only the game font's name, unlike Jotunn, where they
        /// are the game's loaded font assets.
        /// </summary>
        public Font AveriaSerif { get; } = new Font { name = "AveriaSerifLibre-Regular" };
        public Font AveriaSerifBold { get; } = new Font { name = "AveriaSerifLibre-Bold" };

        public void ApplyTextStyle(Text text, Font font, Color color, int fontSize = 16, bool createOutline = true)
        {
            text.font = font;
            text.fontSize = fontSize;
            text.color = color;
            if (createOutline && text.GetComponent<Outline>() == null)
                text.gameObject.AddComponent<Outline>().effectColor = Color.black;
        }

        public GameObject CreateInputField(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            InputField.ContentType contentType = InputField.ContentType.Standard, string placeholderText = "",
            int fontSize = 16, float width = 0f, float height = 0f)
        {
            var field = new GameObject("InputField");
            var rect = field.AddComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.anchoredPosition = position;
            rect.sizeDelta = new Vector2(width, height);
            field.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
            var input = field.AddComponent<InputField>();
            input.placeholder = Label(field.transform, "Placeholder", placeholderText, fontSize, new Color(1f, 1f, 1f, 0.5f));
            input.textComponent = Label(field.transform, "Text", "", fontSize, Color.white);
            input.contentType = contentType;
            return field;
        }

        private Text Label(Transform parent, string name, string content, int fontSize, Color color)
        {
            var label = new GameObject(name).AddComponent<Text>();
            label.transform.SetParent(parent, false);
            ApplyTextStyle(label, AveriaSerifBold, color, fontSize, false);
            label.text = content;
            return label;
        }
    }
}
