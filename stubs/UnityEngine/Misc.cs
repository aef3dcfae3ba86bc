// Stand-in for the Unity engine's small services: Time, Application, Screen, Input and touches,
// Debug (to standard output), SystemInfo, Random, Camera, Canvas and Renderer, and the bridge to
// the host's Java classes (AndroidJavaClass/AndroidJavaObject, resolved to C# classes by name).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        static double now;
        public static int frameCount { get; private set; }
        /// <summary>
        /// The frame time is fixed at one over targetFrameRate, or 1/30 when that is not set. Unity
        /// measures the real time between frames.
        /// </summary>
        public static float deltaTime { get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30); } }
        internal static double timeAsDouble { get { return now; } }
        internal static void Advance() { frameCount++; now += deltaTime; }
        internal static void Reset() { now = 0; frameCount = 0; }
    }

    public enum RuntimePlatform { Android, IPhonePlayer }

    public static class Application
    {
        public static bool runInBackground;
        public static int targetFrameRate = -1;
        public static string persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "arbook");
        /// <summary>
        /// The platform is always Android here.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        /// <summary>
        /// The URL is only logged; nothing is opened.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is fixed at 1080 by 1920 unless these fields are set.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
    }

    public enum TouchPhase { Began, Moved, Stationary }
    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }
    public enum KeyCode { Escape }

    public static class Input
    {
        static Touch[] touches = new Touch[0];
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> next = new HashSet<KeyCode>();
        public static int touchCount { get { return touches.Length; } }
        public static Touch GetTouch(int i) { return touches[i]; }
        public static Vector3 mousePosition { get { return touches.Length > 0 ? (Vector3)touches[0].position : Vector3.zero; } }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        /// <summary>Holds these touch points from the next frame on; a new finger begins, a moved one moves.</summary>
        public static void SetTouches(params Vector2[] points)
        {
            var old = touches;
            touches = points.Select((p, i) => new Touch
            {
                position = p,
                phase = i >= old.Length ? TouchPhase.Began : (Vector2.Distance(old[i].position, p) > 0 ? TouchPhase.Moved : TouchPhase.Stationary)
            }).ToArray();
        }
        public static void PressKey(KeyCode key) { next.Add(key); }
        internal static void BeginFrame() { down.Clear(); down.UnionWith(next); next.Clear(); }
        internal static void NextFrame()
        {
            down.Clear();
            for (int i = 0; i < touches.Length; i++) if (touches[i].phase != TouchPhase.Stationary) touches[i].phase = TouchPhase.Stationary;
        }
        internal static void Reset() { touches = new Touch[0]; down.Clear(); next.Clear(); }
    }

    public static class Debug
    {
        static readonly object gate = new object();
        static void Write(string prefix, object message) { lock (gate) Console.WriteLine(prefix + (message == null ? "Null" : message.ToString())); }
        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogException(Exception e) { Engine.LogException(e); }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                var hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();
        /// <summary>
        /// NextDouble is below 1, so the result never reaches max. Unity documents the float
        /// overload of Range as including max.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                var go = Engine.AllObjects().FirstOrDefault(g => g.tag == "MainCamera" && g.activeInHierarchy && g.GetComponent<Camera>() != null);
                return go == null ? null : go.GetComponent<Camera>();
            }
        }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    /// <summary>Draws nothing; its bounds are those of a unit quad at the object's scale.</summary>
    public class Renderer : Component
    {
        public Bounds bounds { get { var s = transform.lossyScale; return new Bounds { size = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) }; } }
    }

    public class AndroidJavaObject
    {
        internal object target;
        internal Type type;
        protected AndroidJavaObject() { }
        internal AndroidJavaObject(object target) { this.target = target; type = target.GetType(); }

        static object[] Unwrap(object[] args) { return args.Select(a => a is AndroidJavaObject ? ((AndroidJavaObject)a).target : a).ToArray(); }
        /// <summary>
        /// The method is chosen by name and argument count alone, first match wins, and arguments
        /// are passed as C# objects. Unity's bridge instead matches a Java method through JNI.
        /// </summary>
        object Invoke(object on, BindingFlags flags, string method, object[] args)
        {
            var m = type.GetMethods(flags | BindingFlags.Public).FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
            if (m == null) throw new Exception("java.lang.NoSuchMethodError: no method with name='" + method + "' in class " + type.FullName);
            try { return m.Invoke(on, Unwrap(args)); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }
        static T Convert<T>(object v)
        {
            if (v != null && typeof(T) == typeof(AndroidJavaObject) && !(v is AndroidJavaObject)) return (T)(object)new AndroidJavaObject(v);
            return (T)v;
        }
        public void Call(string method, params object[] args) { Invoke(target, BindingFlags.Instance, method, args); }
        public void CallStatic(string method, params object[] args) { Invoke(null, BindingFlags.Static, method, args); }
        public T CallStatic<T>(string method, params object[] args) { return Convert<T>(Invoke(null, BindingFlags.Static, method, args)); }
        public T GetStatic<T>(string field)
        {
            var f = type.GetField(field, BindingFlags.Static | BindingFlags.Public);
            object v = f != null ? f.GetValue(null) : type.GetProperty(field, BindingFlags.Static | BindingFlags.Public).GetValue(null);
            return Convert<T>(v);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(t => t != null);
            if (type == null) throw new Exception("java.lang.ClassNotFoundException: " + className);
        }
    }
}
