// Stand-in for UnityEngine.WWW: loads a file:// or http(s) URL in the background; a coroutine yielding it waits until isDone.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWW
    {
        volatile bool m_done;
        byte[] m_bytes = new byte[0];
        string m_error;
        Texture2D m_texture;
        readonly string m_url;

        public bool isDone { get { return m_done; } }
        public string error { get { return m_error; } }
        public byte[] bytes { get { return m_bytes; } }

        public string text
        {
            get { return new StreamReader(new MemoryStream(m_bytes), Encoding.UTF8, true).ReadToEnd(); }
        }

        // The image in the bytes (blank, at its size), or Unity's 8x8 placeholder when they hold no PNG or JPEG.
        public Texture2D texture
        {
            get
            {
                if (m_texture == null)
                {
                    m_texture = new Texture2D(2, 2);
                    m_texture.LoadImage(m_bytes);
                }
                return m_texture;
            }
        }

        public WWW(string url)
        {
            m_url = url;
            ThreadPool.QueueUserWorkItem(_ => Load());
        }

        void Load()
        {
            try
            {
                using (var client = new WebClient())
                    m_bytes = client.DownloadData(m_url);
            }
            catch (WebException e)
            {
                var response = e.Response as HttpWebResponse;
                m_error = response != null ? (int)response.StatusCode + " " + response.StatusDescription : e.Message;
            }
            catch (Exception e)
            {
                m_error = e.Message;
            }
            m_done = true;
        }

        public static string UnEscapeURL(string s)
        {
            return WebUtility.UrlDecode(s);
        }
    }
}
