// Stand-in for the engine's services: time, application and scene loading, touch input, screen and
// camera, saved preferences, resources, rendering and audio components, logging and web requests.
// Missing art and sound are blank placeholders named after the path asked for; what a player would
// see or hear is printed through EngineLoop.output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum KeyCode { None, Escape }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum RuntimePlatform { Android, IPhonePlayer }
    public enum FilterMode { Point, Bilinear }

    public static class Time
    {
        public static float timeScale = 1;
        public static float fixedDeltaTime = 0.02f;
        public static float time;
    }

    public static class Screen
    {
        public static int width = 640;
        public static int height = 1136;
    }

    public static class Debug
    {
        public static void Log(object message) { EngineLoop.output("log: " + message); }
    }

    public class AsyncOperation
    {
        public bool isDone;
    }

    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static int targetFrameRate;
        public static string loadedLevelName = string.Empty;
        public static string dataPath = AppContext.BaseDirectory;
        public static bool quitRequested;

        public static void LoadLevel(string name) { EngineLoop.RequestScene(name, null); }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            AsyncOperation op = new AsyncOperation();
            EngineLoop.RequestScene(name, op);
            return op;
        }

        public static void OpenURL(string url) { EngineLoop.output("open url: " + url); }

        /// <summary>
        /// Only raises quitRequested and prints, whereas Unity's Application.Quit ends the player.
        /// </summary>
        public static void Quit()
        {
            quitRequested = true;
            EngineLoop.output("quit");
        }
    }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    public static class Input
    {
        static readonly List<Touch> touches = new List<Touch>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static Vector3 mousePosition;

        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int i) { return touches[i]; }
        /// <summary>
        /// Mouse buttons are read from the first touch, and any button other than 0 is always
        /// false, unlike Unity, which reads the real mouse.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && touches.Count > 0 && touches[0].phase == TouchPhase.Began; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && touches.Count > 0 && touches[0].phase == TouchPhase.Ended; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        /// <summary>Host side: the one touch of the coming frame, in screen pixels.</summary>
        public static void SetTouch(TouchPhase phase, Vector2 position)
        {
            touches.Clear();
            Touch t = new Touch();
            t.phase = phase;
            t.position = position;
            touches.Add(t);
            mousePosition = position;
        }

        /// <summary>Host side: a key pressed in the coming frame.</summary>
        public static void PressKey(KeyCode key) { keysDown.Add(key); }

        internal static void EndFrame()
        {
            keysDown.Clear();
            if (touches.Count == 0) return;
            Touch t = touches[0];
            if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) touches.Clear();
            else { t.phase = TouchPhase.Stationary; touches[0] = t; }
        }

        internal static void Clear() { touches.Clear(); keysDown.Clear(); }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public RenderTexture targetTexture;

        public static Camera main
        {
            get
            {
                // The camera component's enabled flag is not checked here, while Unity's
                // Camera.main only returns an enabled camera.
                foreach (GameObject go in EngineLoop.objects)
                    if (go.tag == "MainCamera" && go.activeInHierarchy && go.GetComponent<Camera>() != null) return go.GetComponent<Camera>();
                return null;
            }
        }

        float PixelSize { get { return 2 * orthographicSize / Screen.height; } }

        /// <summary>
        /// Assumes an orthographic, unrotated camera, and the result keeps p.z, whereas Unity puts
        /// the point p.z units in front of the camera; with orthographicSize 5 and height 1136, one
        /// pixel is 10/1136 world units.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * PixelSize, c.y + (p.y - Screen.height / 2f) * PixelSize, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 c = transform.position;
            return new Vector3((w.x - c.x) / PixelSize + Screen.width / 2f, (w.y - c.y) / PixelSize + Screen.height / 2f, 0);
        }
    }

    /// <summary>Saved preferences, kept in a JSON file whose path is a setting.</summary>
    public static class PlayerPrefs
    {
        static string filePath = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.json";
        static Dictionary<string, JsonElement> values;

        public static string path
        {
            get { return filePath; }
            set { filePath = value; values = null; }
        }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(filePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(filePath)) : new Dictionary<string, JsonElement>();
                return values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static int GetInt(string key, int defaultValue = 0)
        {
            JsonElement v;
            return Values.TryGetValue(key, out v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;
        }
        public static string GetString(string key, string defaultValue = "")
        {
            JsonElement v;
            return Values.TryGetValue(key, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        }
        public static void SetInt(string key, int value) { Values[key] = JsonSerializer.SerializeToElement(value); }
        public static void SetString(string key, string value) { Values[key] = JsonSerializer.SerializeToElement(value); }
        public static void DeleteAll() { Values.Clear(); }
        /// <summary>
        /// The file is written only here, whereas Unity also saves preferences on its own when the
        /// application quits.
        /// </summary>
        public static void Save() { File.WriteAllText(filePath, JsonSerializer.Serialize(Values)); }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class Sprite : Object
    {
        public Bounds bounds;

        /// <summary>A blank placeholder of the given size in world units.</summary>
        public Sprite(string name, float width = 16, float height = 16)
        {
            this.name = name;
            bounds.size = new Vector3(width, height, 0);
        }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class Texture2D : Object { }

    public class RenderTexture : Object
    {
        public FilterMode filterMode;
        /// <summary>
        /// Width, height and depth are ignored here, where Unity allocates a texture of that size.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { }
    }

    /// <summary>Reads text assets from the Resources folder beside the build; art and sound are blank.</summary>
    public static class Resources
    {
        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) { return Load(path, null); }

        public static Object Load(string path, Type type)
        {
            if (type == null || type == typeof(TextAsset))
            {
                foreach (string ext in new string[] { ".xml", ".txt", "" })
                {
                    string file = Path.Combine(root, path + ext);
                    if (!File.Exists(file)) continue;
                    TextAsset asset = new TextAsset();
                    asset.name = path;
                    asset.text = File.ReadAllText(file);
                    return asset;
                }
                if (type != null) return null;
            }
            // Sprites and sounds are made from the path even when no file exists, where Unity's
            // Resources.Load returns null for a missing asset.
            if (type == typeof(Sprite)) return new Sprite(path);
            // The scripts' untyped loads are sounds.
            return new AudioClip(path);
        }

        public static void UnloadUnusedAssets() { }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture2D mainTexture;
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) { floats[name] = value; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingLayerID;
        public int sortingOrder;
        Material ownMaterial;
        public Material material
        {
            get { if (ownMaterial == null) ownMaterial = new Material(); return ownMaterial; }
            set { ownMaterial = value; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class TextMesh : Component
    {
        public string text = string.Empty;
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        public float time;
        public bool isPlaying;

        /// <summary>
        /// isPlaying stays true until Stop, while in Unity it turns false once a non-looping clip
        /// ends.
        /// </summary>
        public void Play()
        {
            isPlaying = true;
            EngineLoop.output("sound: " + (clip == null ? "none" : clip.name));
        }

        public void Stop() { isPlaying = false; }
    }

    /// <summary>A real HTTP request; the environment's proxy setting applies.</summary>
    public class WWW
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler() { Proxy = new CurrentProxy() }) { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task<byte[]> request;
        string failure;

        public WWW(string url)
        {
            request = Task.Run(async () =>
            {
                try
                {
                    HttpResponseMessage response = await client.GetAsync(url);
                    if (!response.IsSuccessStatusCode) failure = ((int)response.StatusCode).ToString() + " " + response.ReasonPhrase;
                    return await response.Content.ReadAsByteArrayAsync();
                }
                catch (Exception e) { failure = e.Message; return new byte[0]; }
            });
        }

        public bool isDone { get { return request.IsCompleted; } }
        public string error { get { return isDone ? failure : null; } }
        public byte[] bytes { get { return isDone ? request.Result : new byte[0]; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
        /// <summary>
        /// No image is decoded: the texture is blank and named only by its byte count, unlike
        /// Unity, which loads the downloaded image.
        /// </summary>
        public Texture2D texture { get { Texture2D t = new Texture2D(); t.name = "texture of " + bytes.Length + " bytes"; return t; } }

        /// <summary>The process's proxy as it is at each request: HttpClient.DefaultProxy, the environment's unless set.</summary>
        class CurrentProxy : System.Net.IWebProxy
        {
            public System.Net.ICredentials Credentials { get; set; }
            public Uri GetProxy(Uri destination) { return HttpClient.DefaultProxy.GetProxy(destination); }
            public bool IsBypassed(Uri host) { return HttpClient.DefaultProxy.IsBypassed(host); }
        }
    }
}
