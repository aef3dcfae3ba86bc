// Stand-in for Unity's Resources folder and asset bundles. A prefab or bundle is a view text: one
// object a line, children indented two spaces, "Name: Component Component", a leading '-' for an
// object that starts inactive, '#' for a comment line. Pictures load as Texture2D, .mat as Material.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            Object o;
            if (cache.TryGetValue(path, out o)) return o;
            o = null;
            string file = Path.Combine(root, path);
            if (File.Exists(file + ".prefab")) o = View.Parse(File.ReadAllText(file + ".prefab"));
            else if (File.Exists(file + ".png") || File.Exists(file + ".jpg"))
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(File.ReadAllBytes(File.Exists(file + ".png") ? file + ".png" : file + ".jpg"));
                o = t;
            }
            else if (File.Exists(file + ".mat")) o = new Material();
            if (o != null) o.name = Path.GetFileName(path);
            cache[path] = o;
            return o;
        }
        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
        public static void UnloadUnusedAssets() { }
    }

    /// <summary>Turns a view text into a template hierarchy: an asset, outside any scene.</summary>
    public static class View
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        static Type Find(string name)
        {
            Type t;
            if (types.TryGetValue(name, out t)) return t;
            t = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                .Where(x => typeof(Component).IsAssignableFrom(x) && (x.Name == name || x.FullName == name))
                .OrderBy(x => x.FullName == name ? 0 : 1).FirstOrDefault();
            if (t == null) throw new Exception("view: no component type " + name);
            types[name] = t;
            return t;
        }

        public static GameObject Parse(string text)
        {
            GameObject root = null;
            var stack = new List<GameObject>();
            foreach (var raw in text.Replace("\r", "").Split('\n'))
            {
                if (raw.Trim().Length == 0 || raw.TrimStart().StartsWith("#")) continue;
                int depth = (raw.Length - raw.TrimStart(' ').Length) / 2;
                string line = raw.Trim();
                bool inactive = line.StartsWith("-");
                if (inactive) line = line.Substring(1).Trim();
                int colon = line.IndexOf(':');
                string name = colon < 0 ? line : line.Substring(0, colon).Trim();
                var go = new GameObject(name, true, true);
                go.activeSelfFlag = !inactive;
                if (colon >= 0)
                    foreach (var c in line.Substring(colon + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        var comp = (Component)Activator.CreateInstance(Find(c), true);
                        comp.gameObject = go;
                        go.components.Add(comp);
                    }
                if (depth == 0) { root = go; stack.Clear(); }
                else
                {
                    var parent = stack[depth - 1].transform;
                    go.transform.parentT = parent;
                    parent.children.Add(go.transform);
                }
                if (stack.Count > depth) stack.RemoveRange(depth, stack.Count - depth);
                stack.Add(go);
            }
            return root;
        }
    }

    public class AssetBundleRequest
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundle : Object
    {
        GameObject template;
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var template = View.Parse(System.Text.Encoding.UTF8.GetString(binary));
            return template == null ? null : new AssetBundle { template = template, name = template.name };
        }
        public AssetBundleRequest LoadAllAssetsAsync<T>() { return new AssetBundleRequest { asset = template }; }
        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
