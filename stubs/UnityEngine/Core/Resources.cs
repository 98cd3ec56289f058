// Stand-in for Unity's UnityEngine.Resources and TextAsset (engine host; not rebuilt): loads files from the
// Resources folder next to the program (text, images, fonts, ScriptableObjects as JSON) or assets the host registered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset() : this(string.Empty)
        {
        }

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF'); }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public sealed class Resources
    {
        private static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly string[] s_ImageExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".tga", ".gif", ".psd" };
        private static readonly string[] s_FontExtensions = { ".ttf", ".otf" };

        private Resources()
        {
        }

        internal static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        internal static void Register(string path, Object asset)
        {
            s_Registered[path] = asset;
        }

        internal static void ResetState()
        {
            s_Registered.Clear();
            s_Cache.Clear();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (s_Registered.TryGetValue(path, out Object registered))
            {
                return registered != null && systemTypeInstance.IsInstanceOfType(registered) ? registered : null;
            }
            string key = path + "|" + systemTypeInstance.FullName;
            if (s_Cache.TryGetValue(key, out Object cached) && cached != null)
            {
                return cached;
            }
            Object loaded = LoadFile(path, systemTypeInstance);
            if (loaded != null)
            {
                s_Cache[key] = loaded;
            }
            return loaded;
        }

        private static Object LoadFile(string path, Type type)
        {
            string full = Path.Combine(Root, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full);
            string name = Path.GetFileName(full);
            if (!Directory.Exists(dir))
            {
                return null;
            }
            var files = new List<string>(Directory.GetFiles(dir, name + ".*"));
            if (File.Exists(full))
            {
                files.Add(full);
            }
            files.RemoveAll(f => f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase) || Path.GetFileNameWithoutExtension(f) != name && f != full);
            files.Sort(StringComparer.Ordinal);
            foreach (string file in files)
            {
                Object asset = Make(file, name, type);
                if (asset != null && type.IsInstanceOfType(asset))
                {
                    return asset;
                }
            }
            return null;
        }

        private static Object Make(string file, string name, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            Object asset;
            if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject))
            {
                asset = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
            }
            else if (Array.IndexOf(s_FontExtensions, ext) >= 0 && type.IsAssignableFrom(typeof(Font)))
            {
                asset = new Font(name);
            }
            else if (Array.IndexOf(s_ImageExtensions, ext) >= 0 && !typeof(TextAsset).IsAssignableFrom(type))
            {
                var texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(file));
                texture.name = name;
                if (typeof(Sprite).IsAssignableFrom(type))
                {
                    asset = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                }
                else
                {
                    asset = texture;
                }
            }
            else
            {
                asset = new TextAsset(File.ReadAllBytes(file));
            }
            asset.name = name;
            return asset;
        }

        /// <summary>
        /// This stub unloads nothing: it returns an operation that is already done. Unity instead
        /// frees unreferenced assets asynchronously, and the operation finishes only after that
        /// work.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.SetDone();
            return op;
        }
    }
}
