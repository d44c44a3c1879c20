// Stand-in for UnityEngine's input, time, screen, application, player prefs, resources and debug services.
// The host sets the input state between frames; key and button down/up come from the change since the last frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A subset whose numeric values differ from Unity's KeyCode, where Escape is 27 and A is 97.
    /// Casts to int or stored key numbers do not match Unity's.
    /// </summary>
    public enum KeyCode { None, Escape, Tab, Alpha1, Alpha2, A, C, D, E, I, P, Q, R, S, T, U, W, X, Y, Z, LeftShift, RightShift, LeftControl, LeftAlt }

    public static class Input
    {
        private static HashSet<KeyCode> _keys = new HashSet<KeyCode>(), _previousKeys = new HashSet<KeyCode>();
        private static bool[] _buttons = new bool[3], _previousButtons = new bool[3];
        private static float _mouseX, _mouseY;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKey(KeyCode key) => _keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _keys.Contains(key) && !_previousKeys.Contains(key);
        public static bool GetMouseButton(int button) => _buttons[button];
        public static bool GetMouseButtonDown(int button) => _buttons[button] && !_previousButtons[button];
        public static bool GetMouseButtonUp(int button) => !_buttons[button] && _previousButtons[button];

        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return _mouseX;
                case "Mouse Y": return _mouseY;
                default: throw new ArgumentException($"Input axis {axisName} is not set up");
            }
        }

        // Host side: the state the next frames see.
        public static void SetKey(KeyCode key, bool down) { if (down) _keys.Add(key); else _keys.Remove(key); }
        public static void SetMouseButton(int button, bool down) => _buttons[button] = down;
        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetMouseMovement(float x, float y) { _mouseX = x; _mouseY = y; }

        internal static void EndFrame()
        {
            _previousKeys = new HashSet<KeyCode>(_keys);
            _previousButtons = (bool[])_buttons.Clone();
        }

        internal static void Reset()
        {
            _keys.Clear();
            _previousKeys.Clear();
            _buttons = new bool[3];
            _previousButtons = new bool[3];
            _mouseX = _mouseY = 0;
            mousePosition = Vector3.zero;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        private static readonly Resolution[] Available =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 },
        };

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// A fixed list. Unity reports the modes the display supports.
        /// </summary>
        public static Resolution[] resolutions => (Resolution[])Available.Clone();

        public static void SetResolution(int w, int h, bool full)
        {
            // Applied at once. Unity applies a resolution change when the current frame ends.
            width = w;
            height = h;
            fullScreen = full;
        }

        internal static void Reset() => SetResolution(1920, 1080, true);
    }

    public static class Application
    {
        /// <summary>The product version, set by the host as the build would.</summary>
        public static string version { get; set; } = "1.0.0";
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    /// <summary>Kept in a file; the host points it at a path (tests use their own).</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;
        private static string _path = System.IO.Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");

        public static string Path { get => _path; set { _path = value; _values = null; } }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, string>();
                if (File.Exists(_path))
                    foreach (var line in File.ReadAllLines(_path))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) _values[line.Substring(0, tab)] = Uri.UnescapeDataString(line.Substring(tab + 1));
                    }
                return _values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);
        public static void SetFloat(string key, float value) => Values[key] = value.ToString("R", CultureInfo.InvariantCulture);
        public static void SetString(string key, string value) => Values[key] = value;

        public static void Save() => File.WriteAllLines(_path, Values.Select(p => p.Key + "\t" + Uri.EscapeDataString(p.Value)));

        /// <summary>Drops what is not saved, as a restart of the program does.</summary>
        internal static void Reload() => _values = null;
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public class Sprite : Object { }

    /// <summary>Reads Resources/ in the output folder.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string root = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
            // Text assets are looked up under these four endings only. Unity also accepts others
            // such as .xml and .yaml.
            string[] endings = typeof(T) == typeof(Sprite) ? new[] { ".png", ".jpg" } : new[] { ".txt", ".csv", ".json", ".bytes" };
            foreach (var ending in endings)
            {
                string file = System.IO.Path.Combine(root, path + ending);
                if (!File.Exists(file)) continue;
                // A loaded Sprite is an empty object carrying only its name; no image is read.
                Object asset = typeof(T) == typeof(Sprite) ? new Sprite() : new TextAsset(File.ReadAllText(file));
                asset.name = System.IO.Path.GetFileNameWithoutExtension(file);
                return asset as T;
            }
            return null;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Draws nothing. Unity shows the line in the Scene view, and in the Game view when gizmos
        /// are on.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }
}
