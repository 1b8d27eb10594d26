// Stand-in for UnityEngine.Resources: assets from the folder Application.dataPath/Resources (text files become
// TextAssets, images blank Texture2Ds, named after the file without its extension).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always reports a finished operation, with progress fixed at 1; a Unity AsyncOperation
        /// reports isDone false and a lower progress until its work completes.
        /// </summary>
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
    }

    public static class Resources
    {
        static readonly string[] s_imageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".bmp", ".gif", ".tif", ".tiff", ".exr", ".hdr" };

        // Loaded assets by file, so that loading twice gives the same object, as in Unity.
        static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

        static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }

        static Object LoadFile(string file)
        {
            Object asset;
            if (s_loaded.TryGetValue(file, out asset) && asset) return asset;
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext == ".meta") return null;
            if (Array.IndexOf(s_imageExtensions, ext) >= 0)
            {
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(file));
                asset = tex;
            }
            else asset = new TextAsset(File.ReadAllBytes(file));
            asset.name = Path.GetFileNameWithoutExtension(file);
            s_loaded[file] = asset;
            return asset;
        }

        static IEnumerable<Object> Candidates(string dir, string name, Type type)
        {
            if (!Directory.Exists(dir)) yield break;
            string[] files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                if (name != null && Path.GetFileNameWithoutExtension(file) != name) continue;
                Object asset = LoadFile(file);
                if (asset != null && type.IsInstanceOfType(asset)) yield return asset;
            }
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string full = Path.Combine(Root, path.Replace('\\', '/'));
            foreach (Object asset in Candidates(Path.GetDirectoryName(full), Path.GetFileName(full), systemTypeInstance))
                return asset;
            return null;
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> list = new List<Object>();
            string dir = Path.Combine(Root, path.Replace('\\', '/'));
            foreach (Object asset in Candidates(dir, null, systemTypeInstance)) list.Add(asset);
            if (Directory.Exists(dir))
            {
                string[] subdirs = Directory.GetDirectories(dir);
                Array.Sort(subdirs, StringComparer.Ordinal);
                foreach (string sub in subdirs)
                    list.AddRange(LoadAll(Path.Combine(path, Path.GetFileName(sub)), systemTypeInstance));
            }
            return list.ToArray();
        }

        /// <summary>
        /// Unloads nothing here and returns an operation that is already done, unlike Unity, which
        /// frees the assets no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }
}
