// Stand-in for the BepInEx mod loader's plug-in base, attributes, paths, input and threading helper:
// plain working replacement. Chainloader.Load(type) is a stub-only helper for the host to load a plug-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var version) ? version : new Version(0, 0);
        }

        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        /// <summary>
        /// The minimum version is dropped here and the attribute keeps only the GUID with a hard
        /// dependency, whereas the real BepInEx attribute stores the minimum version it is given.
        /// </summary>
        public BepInDependency(string DependencyGUID, string MinimumDependencyVersion) : this(DependencyGUID) { }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; internal set; }
        public override string ToString() => $"{Metadata?.Name} {Metadata?.Version}";
    }

    /// <summary>Folders of the loader. The host may point ConfigPath anywhere; it defaults to a temp folder.</summary>
    public static class Paths
    {
        /// <summary>
        /// These paths can be set by anyone and start under the temp folder, whereas in the real
        /// loader they are set once from the game's own folder and cannot be set from outside.
        /// </summary>
        public static string BepInExRootPath { get; set; } = Path.Combine(Path.GetTempPath(), "BepInEx-stub");
        public static string ConfigPath { get; set; } = Path.Combine(BepInExRootPath, "config");
        public static string PluginPath { get; set; } = Path.Combine(BepInExRootPath, "plugins");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>()
                           ?? throw new InvalidOperationException($"{GetType()} has no [BepInPlugin] attribute");
            if (!Bootstrap.Chainloader.PluginInfos.TryGetValue(metadata.GUID, out var info))
                info = new PluginInfo { Metadata = metadata, Location = GetType().Assembly.Location };
            info.Instance = this;
            Info = info;
            Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }

    /// <summary>Keyboard and mouse as the loader reads them, here straight from UnityEngine.Input.</summary>
    public interface IInputSystem
    {
        Vector3 mousePosition { get; }
        bool GetKey(KeyCode key);
        bool GetKeyDown(KeyCode key);
        bool GetKeyUp(KeyCode key);
        bool GetMouseButton(int button);
        bool GetMouseButtonDown(int button);
        bool GetMouseButtonUp(int button);
    }

    public static class UnityInput
    {
        /// <summary>
        /// Always the legacy UnityEngine.Input here, whereas real BepInEx picks between the legacy
        /// and the new Unity input system at startup.
        /// </summary>
        public static IInputSystem Current { get; } = new LegacyInput();

        private sealed class LegacyInput : IInputSystem
        {
            public Vector3 mousePosition => Input.mousePosition;
            public bool GetKey(KeyCode key) => Input.GetKey(key);
            public bool GetKeyDown(KeyCode key) => Input.GetKeyDown(key);
            public bool GetKeyUp(KeyCode key) => Input.GetKeyUp(key);
            public bool GetMouseButton(int button) => Input.GetMouseButton(button);
            public bool GetMouseButtonDown(int button) => Input.GetMouseButtonDown(button);
            public bool GetMouseButtonUp(int button) => Input.GetMouseButtonUp(button);
        }
    }

    /// <summary>Runs actions on the main thread at the next frame (see Update).</summary>
    public sealed class ThreadingHelper : MonoBehaviour
    {
        private static ThreadingHelper _instance;
        private readonly List<Action> _queue = new List<Action>();

        public static ThreadingHelper Instance
        {
            get
            {
                // Created on first use here, whereas the real loader creates its threading helper
                // itself when it starts.
                if (_instance == null) _instance = new GameObject("BepInEx_ThreadingHelper").AddComponent<ThreadingHelper>();
                return _instance;
            }
        }

        public void StartSyncInvoke(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            lock (_queue) _queue.Add(action);
        }

        /// <summary>Called by the frame loop; also callable by the host to run what is queued now.</summary>
        public void Update()
        {
            Action[] due;
            lock (_queue)
            {
                due = _queue.ToArray();
                _queue.Clear();
            }
            foreach (var action in due)
            {
                try { action(); }
                catch (Exception e) { BepInEx.Logging.Logger.Write(LogLevel.Error, "BepInEx", e); }
            }
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>
        /// Stub-only: loads a plug-in the way the loader does: registers its PluginInfo under the GUID of its
        /// [BepInPlugin], then adds it to a new GameObject (which runs Awake) and returns it.
        /// </summary>
        public static BaseUnityPlugin Load(Type pluginType)
        {
            var metadata = pluginType.GetCustomAttribute<BepInPlugin>()
                           ?? throw new ArgumentException($"{pluginType} has no [BepInPlugin] attribute");
            var info = new PluginInfo { Metadata = metadata, Location = pluginType.Assembly.Location };
            PluginInfos[metadata.GUID] = info;
            var host = new GameObject(metadata.Name);
            UnityEngine.Object.DontDestroyOnLoad(host);
            info.Instance = (BaseUnityPlugin)host.AddComponent(pluginType);
            return info.Instance;
        }
    }
}
