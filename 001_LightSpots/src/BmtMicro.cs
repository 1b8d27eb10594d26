/*
 * Downloads a JSON list of airports when TowerSteamManager.NOSTEAM is true, and otherwise disables
 * itself in Awake. Entries already present in the Menu_Airport right-hand blocks are dropped, and
 * each remaining entry's image is downloaded. Update polls these downloads every frame. Once an
 * image arrives, it clones the hidden advert template into the menu and AddItems adds a matching
 * dropdown option. OpenLink opens the web link of whichever advert is visible.
 */
using UnityEngine;
using System.Collections.Generic;

public class BmtMicro : MonoBehaviour {


	/// <summary>
	/// Set in Awake and shared statically to show whether adverts are active.
	/// </summary>
	public static bool ON=false;

	public GameObject skeleton_advert;

	private class Item {
		public GameObject skeleton;
		public Downloader.Pipe p_img;

		public string longtxt, shorttxt;
		public string link;
		public string release;
		public Sprite img;
		public UnityEngine.UI.Text txt_long;
		public UnityEngine.UI.Text txt_release_date;
		public UnityEngine.UI.Image uiimg;
	}

	private Downloader.Pipe p_json=null;
	
	private List<Item> items;

	void Awake () {
		// Leaving items null here makes Update and AddItems return at once.
		if (!TowerSteamManager.NOSTEAM) {
			ON=false;
			enabled=false;
			return;
		}
		ON=true;
		items = new List<Item> ();
	}

	void Start () {
		if (ON) {
			p_json=Downloader.instance.Download ("http://vendor.example/Tower3D/getinfo.php","ad.txt",true);
			// The template stays hidden and serves only as the source for clones.
			skeleton_advert.SetActive(false);
		}
	}

	void Update () {
		if (items==null)
			return;
		if (p_json != null && p_json.ready) {
			// The list is parsed only if the download finished without error and returned at least
			// five characters.
			if (p_json.error==null && p_json.outputText!=null && p_json.outputText.Length>=5) {
			var menu=GetComponent<Menu_Airport>();
			Debug.Log(p_json.outputText);
			var json=MiniJSON.Json.Deserialize(p_json.outputText) as Dictionary<string,object>;
			if (json==null) return;
			var succ=json["success"].ToString();
			if (succ.Equals("True")) {
				var datas=json["data"] as List<object>;
				for (int q=0;q<datas.Count;q++) {
					var item = new Item ();
					var data=datas[q] as Dictionary<string,object>;
					object v;
					item.longtxt = data.TryGetValue("name", out v) ? v as string : null;
					item.shorttxt = data.TryGetValue("short_name", out v) ? v as string : null;
					// The first four characters of short_name serve as the airport code, so
					// shorter or missing names are dropped.
					if (item.longtxt==null || item.shorttxt==null || item.longtxt.Length<4 || item.shorttxt.Length<4) continue;
					var onlycode = item.shorttxt.Substring(0,4);
					var listed = false;
					for (int w = 0; w < menu.right_blocks.Count; w++) {
						// Worked example: short_name "ABCD Field" gives code "ABCD", and the entry
						// is skipped if any block name starts with "ABCD". Every block name needs
						// at least four characters here.
						if (menu.right_blocks[w].name.Substring(0,4)==onlycode) listed=true;
					}
					if (!listed) {
					item.link = data["url"] as string;
					item.release = data["release_date"] as string;
					var img=data["image"] as string;
					img=WWW.UnEscapeURL(img);
					// Entries whose image is not an absolute http or https URL are dropped.
					if (!IsWebLink(img)) continue;
					item.p_img=Downloader.instance.Download(img,"img"+data["image"].GetHashCode()+".png",false); // this isn't turnable to .jpg
					items.Add(item);
					}
				}
			}
			}
			// Clearing the pipe stops the list from being parsed again, so later frames only poll
			// the image downloads.
			p_json=null;
		}
		for (int q=0;q<items.Count;q++) {
			var q_item=items[q];
			// Builds the UI once per item. Clearing p_img below keeps later frames from repeating
			// this.
			if (q_item.p_img != null && q_item.p_img.ready && q_item.p_img.outputSprite!=null) {
				q_item.skeleton=Instantiate(skeleton_advert) as GameObject;
				q_item.skeleton.SetActive(true);
				// Naming the clone with the four-letter code lets later duplicate checks against
				// right_blocks names match it.
				q_item.skeleton.name=q_item.shorttxt.Substring(0,4);
				q_item.skeleton.transform.parent = skeleton_advert.transform.parent;
				// The clone takes the template's sibling index, which pushes the template after
				// it.
				q_item.skeleton.transform.SetSiblingIndex(skeleton_advert.transform.GetSiblingIndex());
				q_item.skeleton.transform.position = skeleton_advert.transform.position;
				q_item.skeleton.transform.localScale = skeleton_advert.transform.localScale;
				q_item.skeleton.GetComponent<RectTransform>().sizeDelta = skeleton_advert.GetComponent<RectTransform>().sizeDelta;
				// The template must have children named "runway selection", "information" and
				// "img", or these lookups fail.
				q_item.txt_release_date = q_item.skeleton.transform.FindChild("runway selection").GetComponent<UnityEngine.UI.Text>();
				q_item.txt_long = q_item.skeleton.transform.FindChild("information").GetComponent<UnityEngine.UI.Text>();
				q_item.uiimg = q_item.skeleton.transform.FindChild("img").GetComponent<UnityEngine.UI.Image>();
				
				q_item.txt_long.text=q_item.longtxt;
				q_item.img=q_item.p_img.outputSprite;
				
				q_item.uiimg.sprite=q_item.img;
				q_item.txt_release_date.text="Release date: "+q_item.release;
				q_item.p_img=null;
				AddItems();
			}
		}
	
	}

	/// <summary>
	/// Adds each item that has an image and is not yet in right_blocks. Its skeleton and a dropdown
	/// option are added together, and the newest option is selected, which keeps the two lists in
	/// step.
	/// </summary>
	public void AddItems() {
		if (items==null) return;
		var menu=GetComponent<Menu_Airport>();
		for (int q=0;q<items.Count;q++) {
			Item item=items[q];
			if (item.img!=null && !menu.right_blocks.Contains(item.skeleton)) {
				var menu_=GetComponent<Menu_Airport>();
				UnityEngine.UI.Dropdown.OptionData option=null;
				option = new UnityEngine.UI.Dropdown.OptionData();
				option.text = item.shorttxt;
				menu.right_blocks.Add(item.skeleton);
				menu_.dd_airport.options.Add(option);
				menu_.dd_airport.value = menu_.dd_airport.options.Count-1;
			}
		}
	}

	/// <summary>
	/// Acts only on the first item whose release-date text is active in the hierarchy. It returns
	/// after that item even when its link is not a web link.
	/// </summary>
	public void OpenLink() {
		for (int q=0;q<items.Count;q++) {
			if (items[q].txt_release_date!=null && items[q].txt_release_date.gameObject.activeInHierarchy) {
				var link=WWW.UnEscapeURL(items[q].link);
				if (IsWebLink(link)) Application.OpenURL(link);
				return;
			}
		}
	}

	/// <summary>
	/// Returns true only for an absolute http or https URL; a null or unparsable string gives
	/// false.
	/// </summary>
	private static bool IsWebLink(string url) {
		System.Uri uri;
		if (url==null || !System.Uri.TryCreate(url, System.UriKind.Absolute, out uri)) return false;
		return uri.Scheme==System.Uri.UriSchemeHttp || uri.Scheme==System.Uri.UriSchemeHttps;
	}

	
}
