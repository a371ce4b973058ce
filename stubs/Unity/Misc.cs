// A plain stand-in for part of the Unity engine (time, input, settings, renderers, audio, assets), not the engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Time
    {
        public static float time => (float)Engine.time;
        public static float unscaledTime => (float)Engine.unscaledTime;
        /// <summary>
        /// Every frame lasts the same 0.02 seconds scaled by timeScale, while Unity measures the
        /// real length of each frame.
        /// </summary>
        public static float deltaTime => Engine.FrameTime * timeScale;
        public static float fixedDeltaTime => Engine.FrameTime;
        public static float timeScale { get; set; } = 1;
    }

    public struct Touch
    {
        public Vector2 position { get; internal set; }
    }

    public static class Input
    {
        static bool down;
        static Vector2 point;

        public static int touchCount => down ? 1 : 0;
        public static Touch GetTouch(int index) => new Touch { position = point };
        public static bool GetMouseButton(int button) => button == 0 && down;

        // Host side: put the finger down at (or move it to) a screen point; lift it.
        public static void SetTouch(Vector2 screenPoint) { down = true; point = screenPoint; }
        public static void ReleaseTouch() => down = false;
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Takes the first enabled camera on an active object, while Unity returns the camera
        /// tagged MainCamera.
        /// </summary>
        public static Camera main => Engine.ActiveComponents().OfType<Camera>().FirstOrDefault(c => c.enabled);
        /// <summary>
        /// Returns the point unchanged, with no projection, while Unity maps screen pixels into
        /// world space through the camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, int> prefs;
        static string filePath;

        public static string FilePath
        {
            get => filePath ?? Path.Combine(Environment.CurrentDirectory, "PlayerPrefs.txt");
            set { filePath = value; prefs = null; }
        }

        // Lines of "<key> <value>", the key escaped.
        static Dictionary<string, int> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, int>();
                if (!File.Exists(FilePath)) return prefs;
                foreach (var parts in File.ReadAllLines(FilePath).Select(l => l.Split(' ')).Where(p => p.Length == 2))
                    prefs[Uri.UnescapeDataString(parts[0])] = int.Parse(parts[1], CultureInfo.InvariantCulture);
                return prefs;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetInt(string key, int value) => Prefs[key] = value;
        public static void DeleteAll() => prefs = new Dictionary<string, int>();

        public static void Save() => File.WriteAllLines(FilePath,
            Prefs.Select(kv => Uri.EscapeDataString(kv.Key) + " " + kv.Value.ToString(CultureInfo.InvariantCulture)));
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        public static SystemLanguage systemLanguage
        {
            get
            {
                // Only these ten languages are told apart and any other gives Unknown here, though
                // Unity reports it by its own enum value.
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "ko": return SystemLanguage.Korean;
                    case "en": return SystemLanguage.English;
                    case "ja": return SystemLanguage.Japanese;
                    case "zh": return SystemLanguage.Chinese;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "es": return SystemLanguage.Spanish;
                    case "pt": return SystemLanguage.Portuguese;
                    case "ru": return SystemLanguage.Russian;
                    case "it": return SystemLanguage.Italian;
                    default: return SystemLanguage.Unknown;
                }
            }
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 720;
        public static int height { get; private set; } = 1280;

        /// <summary>
        /// fullscreen and preferredRefreshRate are ignored.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public sealed class Texture2D : Object
    {
        public int width { get; }
        public int height { get; }

        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// Empty: no pixels are read, while Unity copies them from the active render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public sealed class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            // Only a TextAsset read from a .txt file under Resources loads; any other type gives
            // null, while Unity loads other asset kinds.
            if (typeof(T) != typeof(TextAsset) || !File.Exists(file)) return null;
            return (T)(Object)new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
        }
    }

    public static class Social
    {
        // The default platform's user never signs in; the Google Play Games stand-in replaces it.
        public static ISocialPlatform Active { get; set; } = new LocalPlatform();
        public static ILocalUser localUser => Active.localUser;

        sealed class LocalPlatform : ISocialPlatform, ILocalUser
        {
            public ILocalUser localUser => this;
            public bool authenticated => false;
            public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
        }
    }

    public sealed class Sprite : Object { }

    public sealed class AudioClip : Object { }

    public abstract class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class Animator : Behaviour
    {
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { }
    }

    public sealed class ParticleSystem : Component
    {
        internal MinMaxGradient startColor = Color.white;

        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public sealed class AudioSource : Behaviour
    {
        // Stand-in only: the name of every clip given to PlayOneShot, in order.
        public readonly List<string> playedOneShots = new List<string>();

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop is called, while in Unity a clip that isn't looping
        /// stops by itself at its end.
        /// </summary>
        public void Play() => isPlaying = clip;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1) { if (clip) playedOneShots.Add(clip.name); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}
