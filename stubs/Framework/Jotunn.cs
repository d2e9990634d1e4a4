// Stand-in for the Jotunn mod framework's logger, configs, entities and utils: plain working replacement.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using BepInEx.Logging;
using Jotunn.Managers;
using Newtonsoft.Json;
using UnityEngine;

namespace Jotunn
{
    public static class Logger
    {
        private static readonly ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("Jotunn");

        public static void LogDebug(object data) => Log.LogDebug(data);
        public static void LogInfo(object data) => Log.LogInfo(data);
        public static void LogMessage(object data) => Log.LogMessage(data);
        public static void LogWarning(object data) => Log.LogWarning(data);
        public static void LogError(object data) => Log.LogError(data);
        public static void LogFatal(object data) => Log.LogFatal(data);
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, VersionCheckOnly, EveryoneMustHaveMod, ClientMustHaveMod, ServerMustHaveMod }
    public enum VersionStrictness { None, Major, Minor, Patch }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
            EnforceModOnClients = enforceModOnClients;
            EnforceSameVersion = enforceSameVersion;
        }

        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }
    }

    /// <summary>Loads a sprite from an image file. No image decoder stands here: the sprite is a blank texture.</summary>
    public static class AssetUtils
    {
        public static UnityEngine.Sprite LoadSpriteFromFile(string path)
        {
            if (!System.IO.File.Exists(path)) return null;
            var texture = new UnityEngine.Texture2D(1, 1) { name = System.IO.Path.GetFileNameWithoutExtension(path) };
            // The sprite is 1 by 1 pixel whatever the image file holds, unlike Jotunn, which makes
            // the sprite the size of the loaded image.
            return UnityEngine.Sprite.Create(texture, new UnityEngine.Rect(0, 0, 1, 1), new UnityEngine.Vector2(0.5f, 0.5f));
        }
    }
}

namespace Jotunn.Configs
{
    public class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>Name of the piece table the item builds from (a CustomPieceTable's name).</summary>
        public string PieceTable { get; set; }

        public void Apply(ItemDrop drop)
        {
            ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
            if (!string.IsNullOrEmpty(Name)) shared.m_name = Name;
            if (!string.IsNullOrEmpty(Description)) shared.m_description = Description;
            if (!string.IsNullOrEmpty(PieceTable))
                shared.m_buildPieces = PieceManager.Instance.GetPieceTable(PieceTable) ?? shared.m_buildPieces;
        }
    }

    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string PieceTable { get; set; }
        public Sprite Icon { get; set; }

        public void Apply(Piece piece)
        {
            if (!string.IsNullOrEmpty(Name)) piece.m_name = Name;
            if (!string.IsNullOrEmpty(Description)) piece.m_description = Description;
            if (Icon != null) piece.m_icon = Icon;
        }
    }

    public class PieceTableConfig
    {
        public bool CanRemovePieces { get; set; } = true;
    }

    public class ButtonConfig
    {
        public string Name { get; set; }
        public KeyCode Key { get; set; }
        /// <summary>When set, the button follows this entry's key, also after it is changed.</summary>
        public ConfigEntry<KeyCode> Config { get; set; }

        public KeyCode CurrentKey => Config != null ? Config.Value : Key;
    }
}

namespace Jotunn.Entities
{
    using Jotunn.Configs;

    public class CustomPieceTable
    {
        public CustomPieceTable(string name, PieceTableConfig config)
        {
            PieceTablePrefab = new GameObject(name);
            PieceTablePrefab.transform.SetParent(PrefabManager.Container, false);
            PieceTable = PieceTablePrefab.AddComponent<PieceTable>();
            PieceTable.m_canRemovePieces = (config ?? new PieceTableConfig()).CanRemovePieces;
        }

        public GameObject PieceTablePrefab { get; }
        public PieceTable PieceTable { get; }
    }

    public class CustomItem
    {
        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            ItemPrefab = PrefabManager.Instance.CreateClonedPrefab(name, basePrefabName);
            ItemDrop = ItemPrefab != null ? ItemPrefab.GetComponent<ItemDrop>() : null;
            ItemConfig = itemConfig;
            if (ItemDrop != null) itemConfig?.Apply(ItemDrop);
            else Logger.LogError($"CustomItem {name}: base prefab {basePrefabName} has no ItemDrop or was not found.");
        }

        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public ItemConfig ItemConfig { get; }
    }

    public class CustomPiece
    {
        public CustomPiece(string name, string baseName, PieceConfig pieceConfig)
        {
            PiecePrefab = PrefabManager.Instance.CreateClonedPrefab(name, baseName);
            Piece = PiecePrefab != null ? PiecePrefab.GetComponent<Piece>() : null;
            PieceTable = pieceConfig?.PieceTable;
            if (Piece != null) pieceConfig?.Apply(Piece);
            else Logger.LogError($"CustomPiece {name}: base prefab {baseName} has no Piece or was not found.");
        }

        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        /// <summary>Name of the table the piece goes in.</summary>
        public string PieceTable { get; set; }
    }

    /// <summary>Translations by language, then token (without "$").</summary>
    public class CustomLocalization
    {
        internal readonly Dictionary<string, Dictionary<string, string>> Map =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public void AddTranslation(string language, string token, string translation)
        {
            if (!Map.TryGetValue(language, out var words)) Map[language] = words = new Dictionary<string, string>();
            words[token.TrimStart('$')] = translation;
        }

        public void AddTranslation(string language, Dictionary<string, string> translations)
        {
            foreach (var pair in translations) AddTranslation(language, pair.Key, pair.Value);
        }

        /// <summary>Reads a JSON object of token to text.</summary>
        public void AddJsonFile(string language, string fileContent) =>
            AddTranslation(language, JsonConvert.DeserializeObject<Dictionary<string, string>>(fileContent)
                                     ?? new Dictionary<string, string>());

        public bool TryTranslate(string language, string token, out string translation)
        {
            translation = null;
            return Map.TryGetValue(language, out var words) && words.TryGetValue(token.TrimStart('$'), out translation);
        }
    }
}
