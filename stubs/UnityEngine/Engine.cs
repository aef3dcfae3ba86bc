// Stand-in for the Unity engine's core loop: scenes and their root objects, messages sent by
// reflection (Awake, OnEnable, Start, Update, OnDisable, OnDestroy), coroutines, Instantiate,
// Destroy at the end of the frame, and queued scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    /// <summary>
    /// Yielding this resumes the coroutine on the next frame like a plain yield, since this stub
    /// runs no fixed-step loop; Unity resumes it after the next FixedUpdate.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done, endOfFrame;
        internal int resumeFrame;
        internal double resumeTime;
        internal CustomYieldInstruction custom;
        internal Coroutine waitFor;

        internal bool Ready(bool eofPhase)
        {
            if (eofPhase != endOfFrame) return false;
            if (eofPhase) return true;
            if (custom != null) return !custom.keepWaiting;
            if (waitFor != null) return waitFor.done;
            return Time.frameCount >= resumeFrame && Time.timeAsDouble + 1e-6 >= resumeTime;
        }

        internal void Step()
        {
            endOfFrame = false; custom = null; waitFor = null; resumeFrame = 0; resumeTime = 0;
            while (true)
            {
                if (owner.destroyed) { done = true; return; }
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Engine.LogException(e); done = true; return; }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) { done = true; return; }
                    continue;
                }
                var y = top.Current;
                if (y is CustomYieldInstruction) { custom = (CustomYieldInstruction)y; if (!custom.keepWaiting) { resumeFrame = Time.frameCount + 1; custom = null; } return; }
                if (y is IEnumerator) { stack.Push((IEnumerator)y); continue; }
                if (y is WaitForEndOfFrame) endOfFrame = true;
                else if (y is WaitForSeconds) resumeTime = Time.timeAsDouble + ((WaitForSeconds)y).seconds;
                else if (y is Coroutine) waitFor = (Coroutine)y;
                else resumeFrame = Time.frameCount + 1;
                return;
            }
        }
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static string activeScene = "";
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<Component> pendingStart = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<bool, string>> sceneOps = new List<KeyValuePair<bool, string>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        internal static readonly List<string> errors = new List<string>();
        internal static int sceneGeneration;

        internal static void Reset()
        {
            foreach (var r in roots.ToList()) DestroyNow(r);
            roots.Clear(); pendingStart.Clear(); coroutines.Clear(); pendingDestroy.Clear(); sceneOps.Clear(); errors.Clear();
            activeScene = ""; sceneGeneration++;
        }

        /// <summary>The app quits: the frame's work ends and the scene's objects are destroyed (OnDestroy runs).</summary>
        internal static void Quit()
        {
            // Unlike Unity, no OnApplicationQuit message is sent before the objects are destroyed.
            EndOfFrame();
            foreach (var r in roots.ToList()) DestroyNow(r);
        }

        internal static void LogException(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            lock (errors) errors.Add(e.ToString());
            Debug.LogError(e.ToString());
        }

        internal static void AddRoot(GameObject go)
        {
            if (go.sceneName == null) go.sceneName = activeScene;
            if (!roots.Contains(go)) roots.Add(go);
        }
        internal static void RemoveRoot(GameObject go) { roots.Remove(go); }

        internal static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (var c in go.transform.children.ToList())
                foreach (var g in Subtree(c.gameObject)) yield return g;
        }
        internal static List<GameObject> AllObjects() { return roots.ToList().SelectMany(Subtree).Where(g => !g.destroyed).ToList(); }

        internal static GameObject Find(string path)
        {
            if (path.Contains("/"))
            {
                var parts = path.TrimStart('/').Split('/');
                foreach (var root in roots.Where(r => r.name == parts[0] && r.activeInHierarchy))
                {
                    Transform t = root.transform;
                    for (int i = 1; i < parts.Length && t != null; i++)
                    {
                        // the player's commands may end a segment in [N]: the Nth (from 1) active child of that name
                        var m = System.Text.RegularExpressions.Regex.Match(parts[i], @"^(.*)\[(\d+)\]$");
                        string name = m.Success ? m.Groups[1].Value : parts[i];
                        t = t.children.Where(c => c.gameObject.name == name && c.gameObject.activeSelf && !c.destroyed)
                            .Skip(m.Success ? int.Parse(m.Groups[2].Value) - 1 : 0).FirstOrDefault();
                    }
                    if (t != null) return t.gameObject;
                }
                return null;
            }
            return AllObjects().FirstOrDefault(g => g.name == path && g.activeInHierarchy);
        }

        // ---- messages ----
        static MethodInfo Method(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo m;
            if (methods.TryGetValue(key, out m)) return m;
            for (var t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            methods[key] = m;
            return m;
        }
        internal static void Send(Component c, string message)
        {
            var m = Method(c.GetType(), message);
            if (m == null) return;
            try { m.Invoke(c, null); }
            catch (Exception e) { LogException(e); }
        }
        static bool Enabled(Component c) { var b = c as Behaviour; return b == null || b.enabled; }

        internal static void Activate(Component c)
        {
            if (!c.awoken) { c.awoken = true; Send(c, "Awake"); }
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (Enabled(c)) Send(c, "OnEnable");
            if (!c.started && !pendingStart.Contains(c)) pendingStart.Add(c);
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            foreach (var g in Affected(go).ToList())
                foreach (var c in g.components.ToList())
                {
                    if (c.destroyed) continue;
                    if (nowActive) { if (g.activeInHierarchy) Activate(c); }
                    else if (c.awoken && Enabled(c)) Send(c, "OnDisable");
                }
        }
        static IEnumerable<GameObject> Affected(GameObject go)
        {
            yield return go;
            foreach (var c in go.transform.children.ToList())
                if (c.gameObject.activeSelf)
                    foreach (var g in Affected(c.gameObject)) yield return g;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            co.Step();
            if (!co.done) coroutines.Add(co);
            return co;
        }
        static void RunCoroutines(bool eof)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done || co.owner.destroyed) { co.done = true; continue; }
                if (co.Ready(eof)) co.Step();
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- frame ----
        static void RunStarts()
        {
            while (true)
            {
                var batch = pendingStart.Where(c => !c.destroyed && c.gameObject.activeInHierarchy && Enabled(c)).ToList();
                pendingStart.RemoveAll(c => c.destroyed || batch.Contains(c));
                if (batch.Count == 0) return;
                foreach (var c in batch) { if (c.destroyed || c.started) continue; c.started = true; Send(c, "Start"); }
            }
        }

        internal static void Frame()
        {
            Time.Advance();
            Input.BeginFrame();
            RunStarts();
            // Update is the only per-frame message this stub sends; unlike Unity there is no
            // FixedUpdate or LateUpdate pass, so such methods on components never run.
            foreach (var g in AllObjects())
                foreach (var c in g.components.ToList())
                    if (c.started && !c.destroyed && Enabled(c) && g.activeInHierarchy) Send(c, "Update");
            RunCoroutines(false);
            RunStarts();
            RunCoroutines(true);
            EndOfFrame();
            Input.NextFrame();
        }

        internal static void EndOfFrame()
        {
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToList();
                pendingDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            var ops = sceneOps.ToList();
            sceneOps.Clear();
            foreach (var op in ops)
            {
                if (op.Key) LoadSceneNow(op.Value);
                else foreach (var r in roots.Where(r => r.sceneName == op.Value).ToList()) DestroyNow(r);
            }
        }

        // ---- destroy ----
        internal static void Destroy(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed || pendingDestroy.Contains(obj)) return;
            pendingDestroy.Add(obj);
        }
        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            var go = obj as GameObject;
            if (go != null)
            {
                var all = Subtree(go).ToList();
                if (go.activeInHierarchy) ActivationChanged(go, false);
                foreach (var g in all)
                    foreach (var c in g.components.ToList()) { if (c.awoken) Send(c, "OnDestroy"); c.destroyed = true; }
                foreach (var g in all) g.destroyed = true;
                if (go.transform.parentT != null) go.transform.parentT.children.Remove(go.transform);
                roots.Remove(go);
                return;
            }
            var comp = obj as Component;
            if (comp != null)
            {
                // A Transform is silently kept here, whereas Unity refuses to destroy a Transform
                // component and logs an error.
                if (comp is Transform) return;
                if (comp.awoken && comp.gameObject.activeInHierarchy && Enabled(comp)) Send(comp, "OnDisable");
                if (comp.awoken) Send(comp, "OnDestroy");
                comp.destroyed = true;
                comp.gameObject.components.Remove(comp);
                return;
            }
            obj.destroyed = true;
        }

        // ---- scenes ----
        internal static void QueueScene(bool load, string name) { sceneOps.Add(new KeyValuePair<bool, string>(load, name)); }
        static void LoadSceneNow(string name)
        {
            // The old scene is torn down before the name is looked up, so an unregistered name
            // leaves an empty scene under that name; Unity instead logs an error and keeps the
            // current scene loaded.
            foreach (var r in roots.ToList()) DestroyNow(r);
            roots.Clear();
            activeScene = name;
            sceneGeneration++;
            Action build;
            if (!builders.TryGetValue(name, out build)) { Debug.LogError("Scene '" + name + "' couldn't be loaded"); return; }
            try { build(); } catch (Exception e) { LogException(e); }
        }

        // ---- instantiate ----
        internal static GameObject Clone(GameObject src)
        {
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(src, null, map);
            clone.name = src.name + "(Clone)";
            foreach (var pair in map.ToList())
            {
                var from = pair.Key as Component;
                if (from == null || from is Transform) continue;
                CopyFields(from, (Component)pair.Value, map);
            }
            if (clone.activeInHierarchy) ActivationChanged(clone, true);
            return clone;
        }
        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name, src.transform is RectTransform, false);
            g.activeSelfFlag = src.activeSelfFlag;
            g.tag = src.tag;
            map[src] = g; map[src.transform] = g.transform;
            var t = g.transform;
            if (parent != null) { roots.Remove(g); t.parentT = parent; parent.children.Add(t); }
            t.localPosition = src.transform.localPosition; t.localRotation = src.transform.localRotation; t.localScale = src.transform.localScale;
            if (t is RectTransform) ((RectTransform)t).sizeDelta = ((RectTransform)src.transform).sizeDelta;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = g;
                g.components.Add(n);
                map[c] = n;
            }
            foreach (var child in src.transform.children) CloneTree(child.gameObject, t, map);
            return g;
        }
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != typeof(Component) && type != null; type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    var ft = f.FieldType;
                    // Only value types, strings and Object references are copied, whereas Unity's
                    // Instantiate also copies serialized arrays, lists and [Serializable] class
                    // fields; here those stay as the clone's constructor set them.
                    if (!(ft.IsValueType || ft == typeof(string) || typeof(Object).IsAssignableFrom(ft))) continue;
                    var v = f.GetValue(from);
                    Object mapped;
                    if (v is Object && map.TryGetValue((Object)v, out mapped)) v = mapped;
                    f.SetValue(to, v);
                }
        }
    }
}
