// Stand-in for Unity's static services: Time, legacy Input, PlayerPrefs (in memory), Screen over a
// small list of modes, QualitySettings, Application, Debug (to the console) and Resources (prefabs
// the host holds by path).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static float _time;
        internal static float _fixedTime;
        internal static bool _inFixedStep;

        public static float fixedDeltaTime = 0.02f;

        public static int frameCount { get; internal set; }

        /// <summary>Inside FixedUpdate these read the fixed step, as in Unity.</summary>
        public static float deltaTime => _inFixedStep ? fixedDeltaTime : Engine.FrameDuration;

        public static float time => _inFixedStep ? _fixedTime : _time;

        internal static void Reset()
        {
            _time = 0f;
            _fixedTime = 0f;
            _inFixedStep = false;
            frameCount = 0;
        }
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only these keys exist, numbered 0 to 2 instead of Unity's values, so casting a key to or
        /// from an int gives other numbers.
        /// </summary>
        None,
        A,
        E
    }

    /// <summary>The host sets axes and keys, and presses buttons, which are down for the next frame only.</summary>
    public static class Input
    {
        private static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        private static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>();
        private static readonly Dictionary<string, int> _buttonFrames = new Dictionary<string, int>();

        /// <summary>
        /// Returns the set value at once, with none of Unity's sensitivity or gravity smoothing. A
        /// name never set gives 0 here, and false in GetButtonDown, where Unity reports an
        /// undefined input as an error.
        /// </summary>
        public static float GetAxis(string pName) => _axes.TryGetValue(pName, out float vValue) ? vValue : 0f;

        public static bool GetKey(KeyCode pKey) => _keys.Contains(pKey);

        public static bool GetButtonDown(string pName) => _buttonFrames.TryGetValue(pName, out int vFrame) && vFrame == Time.frameCount;

        public static void SetAxis(string pName, float pValue) => _axes[pName] = pValue;

        public static void SetKey(KeyCode pKey, bool pDown)
        {
            if (pDown) _keys.Add(pKey);
            else _keys.Remove(pKey);
        }

        public static void PressButton(string pName) => _buttonFrames[pName] = Time.frameCount + 1;

        internal static void Reset()
        {
            _axes.Clear();
            _keys.Clear();
            _buttonFrames.Clear();
        }
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static bool HasKey(string pKey) => _values.ContainsKey(pKey);

        public static float GetFloat(string pKey, float pDefault = 0f) => _values.TryGetValue(pKey, out object vValue) && vValue is float vFloat ? vFloat : pDefault;

        public static void SetFloat(string pKey, float pValue) => _values[pKey] = pValue;

        public static int GetInt(string pKey, int pDefault = 0) => _values.TryGetValue(pKey, out object vValue) && vValue is int vInt ? vInt : pDefault;

        public static void SetInt(string pKey, int pValue) => _values[pKey] = pValue;

        public static void Save() { }

        public static void DeleteAll() => _values.Clear();
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
    }

    public static class Screen
    {
        private static readonly Resolution[] _modes =
        {
            new Resolution { width = 800, height = 600, refreshRate = 30 },
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 144 }
        };

        public static bool fullScreen;

        public static Resolution currentResolution { get; private set; }

        public static Resolution[] resolutions => (Resolution[])_modes.Clone();

        public static void SetResolution(int pWidth, int pHeight, bool pFullScreen)
        {
            // Stores the requested size in windowed mode too, whereas Unity's currentResolution
            // then reports the desktop.
            currentResolution = new Resolution { width = pWidth, height = pHeight, refreshRate = currentResolution.refreshRate };
            fullScreen = pFullScreen;
        }

        internal static void Reset()
        {
            fullScreen = true;
            currentResolution = _modes[2];
        }

        static Screen() => Reset();
    }

    public static class QualitySettings
    {
        private static int _level;

        public static string[] names => new[] { "Low", "Medium", "High" };

        public static int GetQualityLevel() => _level;

        public static void SetQualityLevel(int pLevel) => _level = Mathf.Clamp(pLevel, 0, names.Length - 1);

        internal static void Reset() => _level = 2;

        static QualitySettings() => Reset();
    }

    public static class Application
    {
        /// <summary>Not Unity's: whether the game asked to quit.</summary>
        public static bool quitRequested { get; private set; }

        public static void Quit() => quitRequested = true;

        internal static void Reset() => quitRequested = false;
    }

    public static class Debug
    {
        /// <summary>Not Unity's: whether log lines are also written to the console.</summary>
        public static bool toConsole = true;

        public static void Log(object pMessage)
        {
            if (toConsole) Console.WriteLine(pMessage);
        }

        public static void DrawRay(Vector3 pStart, Vector3 pDirection, Color pColor) { }
    }

    /// <summary>The host holds prefabs here; held objects stay outside the scene and never run.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

        /// <summary>Not Unity's: takes pPrefab out of the scene, under pPath when given.</summary>
        public static GameObject Hold(GameObject pPrefab, string pPath = null)
        {
            pPrefab._isAsset = true;
            if (pPath != null) _prefabs[pPath] = pPrefab;
            return pPrefab;
        }

        public static T Load<T>(string pPath) where T : Object => _prefabs.TryGetValue(pPath, out GameObject vPrefab) ? vPrefab as T : null;

        internal static void Reset() => _prefabs.Clear();
    }
}
