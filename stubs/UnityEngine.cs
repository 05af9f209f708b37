// Stand-in for the Unity engine (UnityEngine): a plain replacement that runs these scripts the way
// Unity would: object model, message order, frame loop, coroutines, time, 2D physics, legacy input,
// Resources and JsonUtility. Only the members the game calls, plus the Engine class that the start
// (example/) drives in Unity's place. It is not Unity and renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Serializable]
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public static Vector2 up => new Vector2(0, 1);
        public static Vector2 down => new Vector2(0, -1);
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public Vector2 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static bool operator ==(Vector2 a, Vector2 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public override bool Equals(object other) => other is Vector2 v && this == v;
        public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode();
        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    [Serializable]
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 right => new Vector3(1, 0, 0);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    [Serializable]
    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity => new Quaternion { w = 1 };
    }

    [Serializable]
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color yellow => new Color(1, 0.92f, 0.016f);
        public static Color blue => new Color(0, 0, 1);
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Abs(float f) => Math.Abs(f);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with a fixed 0, so every run draws the same sequence; Unity seeds its generator
        /// from an arbitrary value at startup, so runs differ.
        /// </summary>
        static System.Random random = new System.Random(0);
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
        /// <summary>
        /// The result never reaches max here, because NextDouble stays below 1; Unity's float Range
        /// can return max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Application.Report(message?.ToString(), LogType.Log);
        public static void LogWarning(object message) => Application.Report(message?.ToString(), LogType.Warning);
        public static void LogError(object message) => Application.Report(message?.ToString(), LogType.Error);
        public static void LogException(Exception exception) => Application.Report(exception.ToString(), LogType.Exception);
        /// <summary>
        /// Draws nothing here; in Unity the ray appears in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        /// <summary>
        /// Only raises quitting and returns, so the program keeps running; a Unity player shuts
        /// down after this call.
        /// </summary>
        public static void Quit() => quitting?.Invoke();

        /// <summary>
        /// Listeners always get an empty stack trace here; Unity passes the trace of the log call.
        /// </summary>
        internal static void Report(string message, LogType type) => logMessageReceived?.Invoke(message, "", type);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
    }

    /// <summary>
    /// Only four keys exist, and their numbers differ from Unity's KeyCode values, so a cast to or
    /// from int does not match.
    /// </summary>
    public enum KeyCode { None, Space, A, P }

    public static class Input
    {
        internal static HashSet<string> keysDown = new HashSet<string>();
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key.ToString().ToLowerInvariant());
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute { public SpaceAttribute(float height = 8) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName, menuName;
        public int order;
    }

    /// <summary>Destroyed objects compare equal to null, as Unity's == does.</summary>
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// Gives the bare name; Unity's ToString adds the type in parentheses.
        /// </summary>
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Engine.Instantiate(original, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Instantiate(original, parent, null);
        /// <summary>
        /// The rotation argument is ignored in this overload and the next; Unity applies it to the
        /// clone.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Engine.Instantiate(original, null, position);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Engine.Instantiate(original, parent, position);

        /// <summary>A GameObject (the only kind the game destroys) goes at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            // A component or any other non-GameObject is ignored here; Unity's Destroy also
            // removes a single component from its GameObject.
            if (obj is GameObject gameObject) Engine.destroyQueue.Add(gameObject);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject ?? (target as Component)?.gameObject;
            // Moves the whole hierarchy of the target's root; Unity applies DontDestroyOnLoad only
            // to root objects and, given a child, warns and moves nothing.
            Engine.MoveToScene(gameObject.transform.root.gameObject, SceneManager.dontDestroyOnLoad);
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake or OnEnable is sent to the new instance here; Unity sends both when it creates
        /// a ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene scene;
        internal bool isAsset;
        public bool activeSelf { get; private set; } = true;
        /// <summary>
        /// Any string is accepted; Unity throws when a tag is assigned that the project does not
        /// define.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;

        public GameObject(string name = "GameObject", params Type[] componentTypes)
        {
            this.name = name;
            // RectTransform is the only entry in componentTypes that has any effect, and no other
            // listed type is added; Unity's constructor adds each listed component.
            var transform = componentTypes.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.go = this;
            components.Add(transform);
            scene = Engine.loadingScene ?? SceneManager.activeScene;
            scene?.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            if (wasActive != activeInHierarchy) Engine.OnActivationChanged(this, value);
        }

        public T AddComponent<T>() where T : Component => (T)Engine.AddComponent(this, typeof(T));
        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => Engine.Tree(this).Where(o => o == this || o.activeInHierarchy).SelectMany(o => o.components).Where(c => !c.destroyed).OfType<T>().ToArray();
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public override string name { get => go.name; set => go.name = value; }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }

            return default;
        }
    }

    /// <summary>Position is the parent's position plus the local position; rotation is kept, not applied.</summary>
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion rotation = Quaternion.identity;

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public Transform root => parentTransform == null ? this : parentTransform.root;

        public Vector3 position
        {
            // A parent's scale and rotation are not applied. For a parent at (2,0,0) scaled by 2,
            // a local position of (1,0,0) gives (3,0,0) here but (4,0,0) in Unity.
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 scale = parentTransform == null ? Vector3.one : parentTransform.lossyScale;
                return new Vector3(scale.x * localScale.x, scale.y * localScale.y, scale.z * localScale.z);
            }
        }

        public void SetParent(Transform newParent)
        {
            Vector3 worldPosition = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            position = worldPosition;
            if (newParent != null && !go.isAsset) Engine.MoveToScene(go, newParent.root.gameObject.scene);
        }

        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place here; in Unity, SetSiblingIndex on a root reorders the
            // scene's root objects.
            if (parentTransform == null) return;
            parentTransform.children.Remove(this);
            parentTransform.children.Insert(Math.Min(index, parentTransform.children.Count), this);
        }

    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            // Here x and y are simply the local position; in Unity anchoredPosition is the pivot's
            // offset from the anchor reference point, so it matches localPosition only for some
            // anchor and pivot settings.
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool awoken, started, enableSent;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (awoken && go.activeInHierarchy) Engine.SetEnabledState(this, value);
            }
        }

        public bool isActiveAndEnabled => isEnabled && go.activeInHierarchy;
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal float resumeTime;
        internal int resumeFrame;
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs to the first yield at once, as Unity does.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(coroutine);
            // On an inactive GameObject, Advance just marks the coroutine done, and it is still
            // returned as if it had started; Unity refuses to start it and logs an error.
            Engine.Advance(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null) coroutine.done = true;
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.tag == "MainCamera");
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Only sets the flag, and nothing clears it except Stop; in Unity a non-looping system
        /// stops playing on its own once its duration ends and its particles die.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public static class Resources
    {
        /// <summary>Loads from the Resources folder beside the build; the extension is not part of the path.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null) return null;
            string text = File.ReadAllText(file);
            // Every type except VideoClip is read as a TextAsset, so asking for a Sprite or
            // another kind returns null from the cast below even when a file matches; Unity would
            // return the imported asset.
            Object asset = typeof(T) == typeof(Video.VideoClip)
                ? new Video.VideoClip { length = double.Parse(text.Trim(), System.Globalization.CultureInfo.InvariantCulture) }
                : new TextAsset { text = text };
            asset.name = Path.GetFileName(path);
            return asset as T;
        }
    }

    public static class JsonUtility
    {
        static readonly System.Text.Json.JsonSerializerOptions options = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// System.Text.Json with IncludeFields reads public fields and public properties, but not
        /// private fields marked SerializeField; Unity's JsonUtility reads public and
        /// SerializeField fields and ignores properties.
        /// </summary>
        public static T FromJson<T>(string json) => System.Text.Json.JsonSerializer.Deserialize<T>(json, options);

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            object read = System.Text.Json.JsonSerializer.Deserialize(json, objectToOverwrite.GetType(), options);
            // Each public field is copied from a freshly deserialized object, so a field absent
            // from the JSON falls back to that object's initial value; Unity's FromJsonOverwrite
            // leaves such fields unchanged.
            foreach (FieldInfo field in objectToOverwrite.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                field.SetValue(objectToOverwrite, field.GetValue(read));
            }
        }
    }

    /// <summary>
    /// Does Unity's part: loads scenes, sends the messages in Unity's order and runs frames. The
    /// start (example/) calls Frame; nothing in the game calls this class.
    /// </summary>
    public static class Engine
    {
        internal static Scene loadingScene;
        internal static bool building;
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly HashSet<GameObject> destroyQueue = new HashSet<GameObject>();
        internal static int frame;
        static float fixedTimeBank;
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Every live GameObject, scene by scene, in creation order.</summary>
        public static IEnumerable<GameObject> Objects() => SceneManager.scenes.SelectMany(s => s.objects).Where(o => !o.destroyed).ToList();

        public static IEnumerable<T> Live<T>() => Objects().SelectMany(o => o.components).Where(c => !c.destroyed).OfType<T>().ToList();

        internal static IEnumerable<GameObject> Tree(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.children.ToList())
            {
                foreach (var gameObject in Tree(child.gameObject)) yield return gameObject;
            }
        }

        internal static void MoveToScene(GameObject root, Scene scene)
        {
            foreach (var gameObject in Tree(root).Where(o => o.scene != scene))
            {
                gameObject.scene?.objects.Remove(gameObject);
                gameObject.scene = scene;
                scene?.objects.Add(gameObject);
            }
        }

        /// <summary>Turns a built object into an asset (a prefab): out of every scene, never updated.</summary>
        public static GameObject MakePrefab(GameObject root)
        {
            foreach (var gameObject in Tree(root))
            {
                gameObject.scene?.objects.Remove(gameObject);
                gameObject.scene = null;
                gameObject.isAsset = true;
            }

            return root;
        }

        /// <summary>Runs one frame of frameTime real seconds.</summary>
        public static void Frame(float frameTime)
        {
            Time.unscaledDeltaTime = frameTime;
            Time.unscaledTime += frameTime;
            float scaled = frameTime * Time.timeScale;
            Time.deltaTime = scaled;
            Time.time += scaled;

            foreach (var behaviour in Live<MonoBehaviour>())
            {
                if (!behaviour.destroyed && behaviour.awoken && !behaviour.started && behaviour.isActiveAndEnabled)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }

            fixedTimeBank += scaled;
            for (int steps = 0; fixedTimeBank >= Time.fixedDeltaTime && steps < 50; steps++)
            {
                float step = Time.fixedDeltaTime;
                fixedTimeBank -= step;
                Time.deltaTime = step;
                SendAll("FixedUpdate");
                Physics2D.Simulate(step);
            }

            Time.deltaTime = scaled;
            SendAll("Update");

            foreach (var coroutine in coroutines.ToList())
            {
                if (!coroutine.done && coroutine.resumeFrame <= frame && Time.time >= coroutine.resumeTime) Advance(coroutine);
            }

            coroutines.RemoveAll(c => c.done);
            DG.Tweening.DOTween.Update();
            SendAll("LateUpdate");
            DestroyQueued();
            Input.keysDown.Clear();
            frame++;
        }

        /// <summary>Destroys every object at once, persistent ones too, and resets time: a fresh start.</summary>
        public static void Reset()
        {
            foreach (var gameObject in Objects()) destroyQueue.Add(gameObject);
            DestroyQueued();
            SceneManager.scenes.RemoveAll(s => s != SceneManager.dontDestroyOnLoad);
            SceneManager.dontDestroyOnLoad.objects.Clear();
            coroutines.Clear();
            DG.Tweening.DOTween.tweens.Clear();
            InputSystem.InputSystem.RemoveAll();
            Physics2D.contacts.Clear();
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            fixedTimeBank = 0;
        }

        internal static void Advance(Coroutine coroutine)
        {
            if (coroutine.owner.destroyed || !coroutine.owner.gameObject.activeInHierarchy)
            {
                coroutine.done = true;
                return;
            }

            try
            {
                if (!coroutine.routine.MoveNext())
                {
                    coroutine.done = true;
                    return;
                }
            }
            catch (Exception exception)
            {
                coroutine.done = true;
                Debug.LogException(exception);
                return;
            }

            coroutine.resumeFrame = frame + 1;
            // Only WaitForSeconds delays past the next frame; any other yielded value, including a
            // nested IEnumerator or a Coroutine, resumes one frame later, whereas Unity waits
            // until a yielded coroutine finishes.
            coroutine.resumeTime = coroutine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }

        static void SendAll(string message)
        {
            foreach (var behaviour in Live<MonoBehaviour>())
            {
                if (!behaviour.destroyed && behaviour.started && behaviour.isActiveAndEnabled) Send(behaviour, message);
            }
        }

        internal static void Send(Behaviour behaviour, string message, params object[] args)
        {
            var key = (behaviour.GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type type = behaviour.GetType(); method == null && type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
                {
                    method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                }

                messages[key] = method;
            }

            if (method == null) return;
            try
            {
                method.Invoke(behaviour, args);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException);
            }
        }

        internal static void SendToObject(GameObject gameObject, string message, params object[] args)
        {
            foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                if (!behaviour.destroyed && behaviour.isActiveAndEnabled) Send(behaviour, message, args);
            }
        }

        internal static Component AddComponent(GameObject gameObject, Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.go = gameObject;
            FillSerializedDefaults(component);
            gameObject.components.Add(component);
            if (component is Behaviour behaviour && !building && !gameObject.isAsset && gameObject.activeInHierarchy) Wake(behaviour);
            return component;
        }

        static void Wake(Behaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }

            if (behaviour.enabled && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy) SetEnabledState(behaviour, true);
        }

        internal static void SetEnabledState(Behaviour behaviour, bool state)
        {
            if (behaviour.enableSent == state) return;
            behaviour.enableSent = state;
            Send(behaviour, state ? "OnEnable" : "OnDisable");
        }

        /// <summary>Awake and OnEnable, object by object, for what became active (or was just loaded).</summary>
        internal static void WakeTree(IEnumerable<GameObject> objects)
        {
            foreach (var gameObject in objects.ToList())
            {
                if (gameObject.destroyed || !gameObject.activeInHierarchy) continue;
                foreach (var behaviour in gameObject.components.OfType<Behaviour>().ToList()) Wake(behaviour);
            }
        }

        internal static void OnActivationChanged(GameObject root, bool active)
        {
            if (building || root.isAsset) return;
            var tree = Tree(root).ToList();
            if (active)
            {
                WakeTree(tree);
                return;
            }

            SendDisable(tree);
            coroutines.Where(c => tree.Contains(c.owner.gameObject)).ToList().ForEach(c => c.done = true);
        }

        /// <summary>OnDisable for every awoken behaviour that is still enabled in the tree.</summary>
        static void SendDisable(List<GameObject> tree)
        {
            foreach (var gameObject in tree)
            {
                foreach (var behaviour in gameObject.components.OfType<Behaviour>().ToList())
                {
                    if (behaviour.awoken) SetEnabledState(behaviour, false);
                }
            }
        }

        static void DestroyQueued()
        {
            while (destroyQueue.Count > 0)
            {
                var roots = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (var root in roots)
                {
                    if (root.destroyed) continue;
                    var tree = Tree(root).ToList();
                    SendDisable(tree);

                    foreach (var gameObject in tree)
                    {
                        foreach (var behaviour in gameObject.components.OfType<Behaviour>().ToList())
                        {
                            if (behaviour.awoken) Send(behaviour, "OnDestroy");
                        }
                    }

                    root.transform.parentTransform?.children.Remove(root.transform);
                    foreach (var gameObject in tree)
                    {
                        gameObject.destroyed = true;
                        gameObject.components.ForEach(c => c.destroyed = true);
                        gameObject.scene?.objects.Remove(gameObject);
                    }
                }
            }
        }

        internal static T Instantiate<T>(T original, Transform parent, Vector3? position) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            bool wasBuilding = building;
            building = true;
            GameObject clone = CloneTree(source, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component component && !(component is Transform)) CopySerializedFields(component, (Component)pair.Value, map);
            }

            building = wasBuilding;
            if (parent != null) clone.transform.SetParent(parent);
            if (position.HasValue) clone.transform.position = position.Value;
            else clone.transform.localPosition = source.transform.localPosition;
            if (!building) WakeTree(Tree(clone));
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            // Every cloned object keeps its source's name; Unity's Instantiate adds "(Clone)" to
            // the root's name.
            var clone = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            {
                tag = source.tag,
                layer = source.layer,
            };
            if (!source.activeSelf) clone.SetActive(false);
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localScale = source.transform.localScale;
            clone.transform.rotation = source.transform.rotation;
            foreach (var component in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(component.GetType());
                copy.go = clone;
                clone.components.Add(copy);
                map[component] = copy;
            }

            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, map).transform.SetParent(clone.transform);
            }

            return clone;
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (; type != null && type != typeof(MonoBehaviour) && type != typeof(Component) && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsDefined(typeof(NonSerializedAttribute)) && !field.IsInitOnly && IsSerializable(field.FieldType)) yield return field;
                }
            }
        }

        static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || typeof(UnityEventBase).IsAssignableFrom(type)) return true;
            if (type.IsArray) return IsSerializable(type.GetElementType());
            if (type.IsGenericType) return type.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(type.GetGenericArguments()[0]);
            return type.IsDefined(typeof(SerializableAttribute), false) && type.Namespace != "System" && !typeof(Delegate).IsAssignableFrom(type);
        }

        /// <summary>Null strings, lists, arrays, events and serializable classes become empty values, as Unity's serializer leaves them.</summary>
        static void FillSerializedDefaults(object target)
        {
            foreach (var field in SerializedFields(target.GetType()))
            {
                Type type = field.FieldType;
                if (field.GetValue(target) != null || type.IsValueType || typeof(Object).IsAssignableFrom(type)) continue;
                field.SetValue(target, type == typeof(string) ? "" : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type));
            }
        }

        static void CopySerializedFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (var field in SerializedFields(source.GetType()))
            {
                field.SetValue(target, CopyValue(field.GetValue(source), map));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object reference:
                    return map.TryGetValue(reference, out Object mapped) ? mapped : reference;
                case UnityEventBase unityEvent:
                    // A UnityEvent becomes a new, empty event, so persistent listeners on the
                    // original are lost; Unity's Instantiate copies them along with the other
                    // serialized data.
                    return Activator.CreateInstance(unityEvent.GetType());
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list:
                    var listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list) listCopy.Add(CopyValue(item, map));
                    return listCopy;
                case string _:
                    return value;
            }

            if (value.GetType().IsValueType) return value;
            object copy = Activator.CreateInstance(value.GetType());
            CopySerializedFields(value, copy, map);
            return copy;
        }
    }
}
