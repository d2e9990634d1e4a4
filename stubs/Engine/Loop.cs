// Stand-in for the Unity engine's player loop, Time, Input and KeyCode: plain working replacement, not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop, since no engine runs: the host calls Frame() once per simulated frame.
    /// </summary>
    public static class StubEngine
    {
        public static void Frame()
        {
            Time.frameCount++;
            Time.time += Time.deltaTime;
            Run("Update", true);
            Run("LateUpdate", false);
            Input.EndFrame();
        }

        private static void Run(string method, bool start)
        {
            foreach (GameObject go in GameObject.Live.ToArray())
                foreach (Component c in go.components.ToArray())
                {
                    if (!(c is MonoBehaviour b) || b._destroyed || !b._awoken || !b.enabled || !go.activeInHierarchy) continue;
                    if (start && !b._started) { b._started = true; b.Call("Start"); }
                    if (!b._destroyed && b.enabled && go.activeInHierarchy) b.Call(method);
                }
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime => time;
        /// <summary>Fixed, since frames have no real length; settable by the host.</summary>
        public static float deltaTime { get; set; } = 1f / 60f;
    }

    /// <summary>
    /// Device state the host sets: SetKey, SetMouseButton and the settable mousePosition. The
    /// "Down"/"Up" queries are true only in the frame the state changed (until StubEngine.Frame ends).
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Pressed = new HashSet<KeyCode>(), Released = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down == Held.Contains(key)) return;
            if (down) { Held.Add(key); Pressed.Add(key); }
            else { Held.Remove(key); Released.Add(key); }
        }
        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        internal static void EndFrame() { Pressed.Clear(); Released.Clear(); }

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);
        public static bool GetKeyUp(KeyCode key) => Released.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>No axes are simulated: always 0.</summary>
        public static float GetAxis(string axisName) => 0f;
        public static bool anyKey => Held.Count > 0;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32, Delete = 127,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
