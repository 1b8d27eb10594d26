// Stand-in for UnityEngine.TextAsset: a text file from the Resources folder.
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        public TextAsset() : this("") { }

        public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }

        internal TextAsset(byte[] bytes) { m_bytes = bytes; }

        public string text
        {
            get { return new StreamReader(new MemoryStream(m_bytes), Encoding.UTF8, true).ReadToEnd(); }
        }

        /// <summary>
        /// Returns the stored array itself, not a fresh copy as Unity does on each call.
        /// </summary>
        public byte[] bytes { get { return m_bytes; } }

        public override string ToString() { return text; }
    }
}
