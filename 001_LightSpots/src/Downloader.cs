/*
 * Loads text or images over WWW and returns a Pipe at once for the caller to poll. Download reads
 * from and writes to a cache in Application.temporaryCachePath under file_name, and skips the
 * network on a cache hit unless forced. DownloadAdvert always fetches and never writes to the
 * cache. Both run as coroutines on the instance set in Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO;

public class Downloader : MonoBehaviour {
	/// <summary>
	/// ready is set after every output or error field, so callers should wait for it before
	/// reading.
	/// </summary>
	public class Pipe
	{
		public string outputText;
		public bool ready;
		public string error;
		public Sprite outputSprite;
		public Texture2D outputTexture;
	}
	public static string Cache_path;
	public static Downloader instance;
	static Dictionary<string, int> ag;
	
	// Use this for initialization
	void Awake () {
			instance = this;
			Cache_path = Application.temporaryCachePath;
	}
	public IEnumerator coDownload(Pipe p, string url, string file_name, bool forceDownload = false)
	{ 		
		string f_path= Cache_path + "/" + file_name;

		if (!forceDownload && File.Exists(f_path))
		{
			FileInfo fi = new FileInfo(f_path);
			// On a cache hit the decoder depends on the file extension. Any other extension leaves
			// every output null, yet ready is still set.
			switch(fi.Extension)
			{
				case ".txt":
				p.outputText = File.ReadAllText(f_path);
				break;
				case ".png":
				// LoadImage resizes this 1x1 texture to the image's real dimensions.
				Texture2D l_tex = new Texture2D(1,1,TextureFormat.ARGB32,false,true);
				l_tex.LoadImage(File.ReadAllBytes(f_path));
				p.outputTexture = l_tex;
				p.outputSprite = Sprite.Create(l_tex, new Rect(0, 0, l_tex.width, l_tex.height), Vector2.one * 0.5f);
				break;
				case ".jpg":
				Texture2D l_tex2 = new Texture2D(1,1,TextureFormat.RGB24,false,true);
				l_tex2.LoadImage(File.ReadAllBytes(f_path));
				p.outputTexture = l_tex2;
				p.outputSprite = Sprite.Create(l_tex2, new Rect(0, 0, l_tex2.width, l_tex2.height), Vector2.one * 0.5f);
				break;
			}
			// A cache hit still waits 0.1 s before ready is set.
			yield return new WaitForSeconds(0.1f);
		} else
		{ 	 WWW www = new WWW(url);
			yield return www;
		
			if (www.error == null)
			{
					// image; each read of www.texture makes a new texture, so it is read once
				Texture2D tex = www.texture;
				// A texture 8 pixels wide is not treated as an image, so the response falls
				// through to the text branch.
				if (tex != null && tex.width != 8 )
				{
					// The raw bytes are cached under file_name, so that name's extension decides
					// how the file is decoded on the next cache hit.
					SaveTextureToFile(www.bytes, file_name);
					p.outputSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f);
					p.outputTexture = tex;
				}
				else if(www.text!=null) 
				{
					File.WriteAllText(f_path,www.text);
					p.outputText = www.text;
				}
			} else
				p.error = www.error;
		}
		p.ready = true;
	}
	public IEnumerator coDownloadAdvert(Pipe p, string url)
	{
		WWW www = new WWW(url);
		yield return www;
		if (www.error == null)
		{
			// image; each read of www.texture makes a new texture, so it is read once
			Texture2D tex = www.texture;
			if (tex != null && tex.width != 8 )
			{
				p.outputSprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f);
				p.outputTexture = tex;
			}
			else if(www.text!=null) 
			{
				p.outputText = www.text;
			}
		} else
			p.error = www.error;
		p.ready = true;
	}
	/// <summary>
	/// The Pipe fills in later, once the coroutine finishes.
	/// </summary>
	public Pipe DownloadAdvert(string url)
	{Pipe p = new Pipe ();
		StartCoroutine (coDownloadAdvert (p,url));
		return p;
	}
	public Pipe Download(string url, string file_name, bool force = false)
	{ Pipe p = new Pipe ();
		StartCoroutine (coDownload (p,url,file_name,force));
		return p;
	}

	public void SaveTextureToFile(byte[] texture, string fileName)
	{
		string f_path = Cache_path + "/" + fileName;
		 File.WriteAllBytes(f_path, texture);
	}
	public byte[] LoadTextureToFile(string fileName)
	{
		string f_path = Cache_path + "/" + fileName;
		return File.ReadAllBytes(f_path);
	}
}
