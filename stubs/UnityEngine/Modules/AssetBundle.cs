// Stand-in for UnityEngine.AssetBundle: a bundle is read as a plain zip archive of text assets (TextAsset) and images (blank Texture2D or Sprite); prefabs and other assets cannot be carried and load as null.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly string[] s_textExtensions = { ".txt", ".xml", ".json", ".csv", ".bytes", ".html", ".htm", ".yaml", ".fnt" };
        static readonly string[] s_imageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".bmp", ".psd", ".gif", ".tif", ".tiff", ".exr", ".hdr" };

        // Entry paths and their bytes, and the assets already made from them.
        readonly Dictionary<string, byte[]> m_entries = new Dictionary<string, byte[]>();
        readonly Dictionary<string, Object> m_assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            var bundle = new AssetBundle();
            try
            {
                ReadZip(File.ReadAllBytes(path), bundle.m_entries);
            }
            catch (Exception)
            {
                Debug.LogError("Unable to read header from archive file: " + path);
                return null;
            }
            bundle.name = Path.GetFileName(path);
            return bundle;
        }

        public string[] GetAllAssetNames()
        {
            var names = new List<string>();
            foreach (var path in m_entries.Keys)
                names.Add(path.ToLowerInvariant());
            return names.ToArray();
        }

        public Object LoadAsset(string name)
        {
            return LoadAsset<Object>(name);
        }

        // By full path or by file name, with or without its extension, in any case.
        public T LoadAsset<T>(string name) where T : Object
        {
            name = name.ToLowerInvariant();
            foreach (var path in m_entries.Keys)
            {
                string file = Path.GetFileName(path).ToLowerInvariant();
                if (path.ToLowerInvariant() == name || file == name || Path.GetFileNameWithoutExtension(file) == name)
                {
                    var asset = Asset<T>(path);
                    if (asset != null)
                        return asset;
                }
            }
            return null;
        }

        public Object[] LoadAllAssets()
        {
            return LoadAllAssets<Object>();
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            var all = new List<T>();
            foreach (var path in m_entries.Keys)
            {
                var asset = Asset<T>(path);
                if (asset != null)
                    all.Add(asset);
            }
            return all.ToArray();
        }

        /// <summary>
        /// The argument is ignored in this stub: assets already handed out are never destroyed,
        /// whereas Unity destroys them when it is true. Both here and in Unity, nothing more can be
        /// loaded afterwards, since the entries are cleared.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            m_entries.Clear();
            m_assets.Clear();
        }

        T Asset<T>(string path) where T : Object
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            bool image = Array.IndexOf(s_imageExtensions, ext) >= 0;
            if (typeof(T) == typeof(Sprite) && image)
            {
                var tex = Asset<Texture2D>(path);
                return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) as T;
            }
            Object asset;
            if (!m_assets.TryGetValue(path, out asset))
            {
                string assetName = Path.GetFileNameWithoutExtension(path);
                if (Array.IndexOf(s_textExtensions, ext) >= 0)
                {
                    asset = new TextAsset(new StreamReader(new MemoryStream(m_entries[path]), Encoding.UTF8, true).ReadToEnd());
                }
                else if (image)
                {
                    var tex = new Texture2D(2, 2);
                    tex.LoadImage(m_entries[path]);
                    asset = tex;
                }
                if (asset != null)
                    asset.name = assetName;
                m_assets[path] = asset;
            }
            return asset as T;
        }

        // The zip's central directory: each file's name, method (stored or deflated), size and data.
        static void ReadZip(byte[] zip, Dictionary<string, byte[]> entries)
        {
            int end = zip.Length - 22;
            while (BitConverter.ToUInt32(zip, end) != 0x06054b50)
                end--;
            int count = BitConverter.ToUInt16(zip, end + 10);
            int at = BitConverter.ToInt32(zip, end + 16);
            for (int i = 0; i < count; i++)
            {
                if (BitConverter.ToUInt32(zip, at) != 0x02014b50)
                    throw new InvalidDataException();
                int method = BitConverter.ToUInt16(zip, at + 10);
                int packed = BitConverter.ToInt32(zip, at + 20);
                int size = BitConverter.ToInt32(zip, at + 24);
                int nameLength = BitConverter.ToUInt16(zip, at + 28);
                int local = BitConverter.ToInt32(zip, at + 42);
                string name = Encoding.UTF8.GetString(zip, at + 46, nameLength);
                at += 46 + nameLength + BitConverter.ToUInt16(zip, at + 30) + BitConverter.ToUInt16(zip, at + 32);
                if (name.EndsWith("/"))
                    continue;
                int data = local + 30 + BitConverter.ToUInt16(zip, local + 26) + BitConverter.ToUInt16(zip, local + 28);
                var bytes = new byte[size];
                if (method == 0)
                    Array.Copy(zip, data, bytes, 0, size);
                else
                    using (var inflate = new DeflateStream(new MemoryStream(zip, data, packed), CompressionMode.Decompress))
                    {
                        int read = 0, n;
                        while (read < size && (n = inflate.Read(bytes, read, size - read)) > 0)
                            read += n;
                    }
                entries[name] = bytes;
            }
        }
    }
}
