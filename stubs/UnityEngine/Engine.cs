// Stand-in of Unity's engine services and components: logging, application, screen, input,
// 2D physics point tests, camera, renderers, sound, animator, textures and resources.
// Nothing is drawn or played: what would be seen or heard is printed through StandIn.Output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { StandIn.Print("[log] " + message); }
        public static void LogError(object message) { StandIn.Print("[error] " + message); }
        public static void LogException(Exception exception)
        {
            var at = exception.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
            StandIn.Print("[exception] " + exception.GetType().Name + ": " + exception.Message + (at != null ? " " + at : ""));
        }
    }

    public static class Application
    {
        public static void LoadLevel(string name) { StandIn.RequestScene(name); }
        public static void OpenURL(string url) { StandIn.Print("[url] " + url); }
        public static void Quit()
        {
            StandIn.Print("[quit]");
            PlayerPrefs.Save();
            StandIn.Quit();
        }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }

    public static class Screen
    {
        static ScreenOrientation orientation_ = ScreenOrientation.Portrait;
        public static int width = 720, height = 1280;
        public static ScreenOrientation orientation
        {
            get { return orientation_; }
            set { orientation_ = value; StandIn.Print("[screen] orientation " + value); }
        }
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, RightShift = 303, LeftShift = 304 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    /// <summary>What the host sets for the next frame; everything is cleared after that frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>();
        static bool mouseDown, mouseHeld, mouseUp;
        public static Vector3 mousePosition { get; private set; }
        public static Touch[] touches { get; private set; } = new Touch[0];
        public static int touchCount { get { return touches.Length; } }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKey(KeyCode key) { return held.Contains(key) || down.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        /// <summary>
        /// mouseHeld is never set, so the button counts as held only in the frame it goes down,
        /// unlike Unity, where it stays true while held; buttons other than 0 are always false.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && (mouseHeld || mouseDown); }
        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }

        /// <summary>The key goes down in the next frame, with the held keys (e.g. a shift) held.</summary>
        public static void PressKey(KeyCode key, params KeyCode[] holding)
        {
            down.Add(key);
            foreach (var k in holding) held.Add(k);
        }

        /// <summary>The left button goes down (down = true) or up at a screen point in the next frame.</summary>
        public static void Mouse(Vector3 position, bool goesDown)
        {
            mousePosition = position;
            if (goesDown) mouseDown = true; else mouseUp = true;
        }

        internal static void EndFrame() { Clear(); }

        internal static void Clear()
        {
            down.Clear(); held.Clear();
            mouseDown = mouseHeld = mouseUp = false;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        /// <summary>Every active box under the point (a zero direction and distance make a point test).</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = -5)
        {
            // Direction and distance are ignored and only box colliders are tested: a hit is any
            // box containing the origin, in the order the objects are found, whereas Unity casts
            // along the direction and sorts hits by distance.
            return Object.FindObjectsOfType<BoxCollider2D>()
                .Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Contains(origin))
                .Select(c => new RaycastHit2D { collider = c }).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = -5)
        {
            return RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();
        }
    }

    public class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset;

        internal bool Contains(Vector2 point)
        {
            float sx = 1, sy = 1;
            // Scale is the product of the ancestors' local scales and rotation is ignored, unlike
            // Unity, where rotated boxes are tested in their own frame.
            for (var t = transform; t != null; t = t.parent) { sx *= t.localScale.x; sy *= t.localScale.y; }
            var c = transform.position;
            return Math.Abs(point.x - (c.x + offset.x * sx)) <= Math.Abs(size.x * sx) / 2 && Math.Abs(point.y - (c.y + offset.y * sy)) <= Math.Abs(size.y * sy) / 2;
        }
    }

    public enum ForceMode2D { Force, Impulse }

    /// <summary>Physics is not simulated: forces are summed into the velocities and left there.</summary>
    public class Rigidbody2D : Component
    {
        /// <summary>
        /// Bodies start kinematic here; in Unity isKinematic defaults to false.
        /// </summary>
        public bool isKinematic = true;
        public float mass = 1f;
        public Vector2 velocity;
        public float angularVelocity;
        /// <summary>
        /// Both modes act as an instant change here: torque and force are divided by mass and added
        /// at once, whereas in Unity Force mode is spread over the physics step and torque is
        /// divided by rotational inertia.
        /// </summary>
        public void AddTorque(float torque, ForceMode2D mode) { angularVelocity += torque / mass; }
        public void AddForce(Vector2 force, ForceMode2D mode) { velocity = new Vector2(velocity.x + force.x / mass, velocity.y + force.y / mass); }
    }

    /// <summary>The camera maps screen points to world points 1:1; rendering leaves its target blank.</summary>
    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        public static Camera main
        {
            get { return GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
        }
        /// <summary>
        /// Returns the point unchanged, whereas Unity applies the camera's projection and
        /// transform.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
        public void Render() { targetTexture?.Clear(); }
    }

    public class Renderer : Behaviour
    {
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class ParticleSystem : Component
    {
        public int particleCount { get; private set; }
        public void Emit(int count) { particleCount += count; }
    }

    public class GUITexture : Behaviour
    {
        public Texture texture;
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool playOnAwake = true;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (clip == null) return;
            isPlaying = true;
            StandIn.Print("[sound] " + clip.name);
            StandIn.timers.Add((Time.time + clip.length, () => isPlaying = false));
        }

        public void Stop() { isPlaying = false; }
    }

    /// <summary>
    /// Records triggers and played states and prints them. A state may carry events, each calling a
    /// method on the Animator's GameObject a while after the state starts.
    /// </summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<int, List<(float time, string method)>> stateEvents = new Dictionary<int, List<(float, string)>>();
        public readonly List<string> history = new List<string>();
        public bool quiet;

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return (int)h;
            }
        }

        public void AddStateEvent(string stateName, float time, string method)
        {
            int hash = StringToHash(stateName);
            if (!stateEvents.ContainsKey(hash)) stateEvents[hash] = new List<(float, string)>();
            stateEvents[hash].Add((time, method));
        }

        public void SetTrigger(string name) { Record("trigger " + name); }
        public void Play(string stateName) { Play(StringToHash(stateName), stateName); }
        public void Play(int stateNameHash) { Play(stateNameHash, stateNameHash.ToString()); }

        void Play(int hash, string label)
        {
            Record("play " + label);
            if (stateEvents.TryGetValue(hash, out var events))
                foreach (var e in events)
                    StandIn.timers.Add((Time.time + e.time, () => { if (gameObject) gameObject.SendMessage(e.method); }));
        }

        void Record(string what)
        {
            history.Add(what);
            if (!quiet) StandIn.Print("[animator] " + gameObject.name + ": " + what);
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public enum TextureFormat { ARGB32, RGB24 }

    /// <summary>Pixels are kept in an image of the served image package, which decodes and encodes them.</summary>
    public class Texture2D : Texture
    {
        internal Image<Rgba32> image;

        public Texture2D(int width, int height) { image = new Image<Rgba32>(Math.Max(1, width), Math.Max(1, height)); }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

        public override int width { get { return image.Width; } }
        public override int height { get { return image.Height; } }

        public bool LoadImage(byte[] data)
        {
            try { image = Image.Load<Rgba32>(data); return true; }
            catch (Exception) { return false; }
        }

        public byte[] EncodeToPNG()
        {
            using var ms = new MemoryStream();
            image.SaveAsPng(ms);
            return ms.ToArray();
        }

        /// <summary>
        /// Does nothing here, since pixels are read straight from the image; in Unity it uploads
        /// changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>Copies pixels of the active render texture into this texture.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var from = RenderTexture.active?.image;
            // With no active render texture nothing is copied, whereas Unity reads from the
            // screen.
            if (from == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < from.Width && sy < from.Height && dx < image.Width && dy < image.Height) image[dx, dy] = from[sx, sy];
                }
        }

        internal static Texture2D Decode(byte[] data)
        {
            var t = new Texture2D(1, 1);
            return t.LoadImage(data) ? t : null;
        }
    }

    public class RenderTexture : Texture
    {
        internal Image<Rgba32> image;
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; Clear(); }
        internal void Clear() { image = new Image<Rgba32>(width, height, new Rgba32(0, 0, 0, 255)); }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture texture, Rect rect, Vector2 pivot)
        {
            // Rect and pivot are ignored, so the sprite always covers the whole texture, unlike
            // Unity.
            return new Sprite { texture = texture as Texture2D, name = texture?.name ?? "" };
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    /// <summary>Reads the Resources folder copied beside the binaries: .png images, .wav clips, text files.</summary>
    public static class Resources
    {
        public static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            // Only the extensions that Extensions lists for T are tried, in order, so a text asset
            // saved as .csv is not found here, though Unity would load it.
            var found = Find(typeof(T), Path.Combine(Folder, path));
            return found == null ? null : (T)Make(typeof(T), found);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Folder, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
                .Where(f => Extensions(typeof(T)).Contains(Path.GetExtension(f)))
                .Select(f => (T)Make(typeof(T), f)).ToArray();
        }

        static string[] Extensions(Type type)
        {
            if (type == typeof(AudioClip)) return new[] { ".wav" };
            if (type == typeof(Sprite) || typeof(Texture).IsAssignableFrom(type)) return new[] { ".png", ".jpg" };
            return new[] { ".txt", ".json", ".xml" };
        }

        static string Find(Type type, string pathWithoutExtension)
        {
            return Extensions(type).Select(e => pathWithoutExtension + e).FirstOrDefault(File.Exists);
        }

        static Object Make(Type type, string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            if (type == typeof(AudioClip))
            {
                var bytes = File.ReadAllBytes(file);
                float length = 0;
                if (bytes.Length > 44)
                {
                    int byteRate = BitConverter.ToInt32(bytes, 28);
                    if (byteRate > 0) length = (bytes.Length - 44) / (float)byteRate;
                }
                return new AudioClip { name = name, length = length };
            }
            if (type == typeof(Sprite) || typeof(Texture).IsAssignableFrom(type))
            {
                var texture = Texture2D.Decode(File.ReadAllBytes(file));
                if (texture == null) return null;
                texture.name = name;
                if (type == typeof(Sprite))
                    return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                return texture;
            }
            return new TextAsset { name = name, text = File.ReadAllText(file) };
        }
    }

    /// <summary>OnGUI buttons and labels. The host clicks a button by its label for the next frame.</summary>
    public static class GUI
    {
        static string click;
        static List<string> drawing = new List<string>();
        public static IReadOnlyList<string> LastFrame { get; private set; } = new List<string>();

        public static void Click(string label) { click = label; }

        public static bool Button(Rect position, string text)
        {
            drawing.Add("button " + text);
            if (click != text) return false;
            click = null;
            return true;
        }

        public static void Label(Rect position, string text) { drawing.Add("label " + text); }

        internal static void EndFrame()
        {
            if (drawing.Count > 0 || click != null) LastFrame = drawing;
            drawing = new List<string>();
            click = null;
        }

        internal static void Clear() { click = null; drawing.Clear(); LastFrame = new List<string>(); }
    }
}
