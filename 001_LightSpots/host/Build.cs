using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UI = UnityEngine.UI;

/// <summary>
/// Builds a scene as the editor saved it: every root is made asleep, its components get their
/// inspector fields, and Wake then activates the roots in order so Awake, OnEnable and Start see
/// the fields set. Art, audio and models are blank placeholders.
/// </summary>
static class Build
{
	static readonly List<GameObject> roots = new List<GameObject>();
	static Transform prefabs;

	/// <summary>
	/// A scene root. It wakes with the others in Wake, unless it starts inactive.
	/// </summary>
	public static GameObject Root(string name, bool active = true)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		if (active)
			roots.Add(go);
		return go;
	}

	public static GameObject Child(Transform parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go;
	}

	/// <summary>
	/// A template the scripts instantiate. It sits under an inactive root, so it never wakes
	/// itself, while its copies (made at the scene root) are active and wake.
	/// </summary>
	public static GameObject Prefab(string name)
	{
		if (prefabs == null)
		{
			GameObject holder = new GameObject("Prefabs");
			holder.SetActive(false);
			prefabs = holder.transform;
		}
		return Child(prefabs, name);
	}

	/// <summary>
	/// A scene's network object: asleep, as Unity leaves a scene's NetworkIdentity objects, until the
	/// server spawns it (or, on a client, the server's spawn of the same scene id reaches it).
	/// </summary>
	public static GameObject NetworkObject(string name, int sceneId)
	{
		GameObject go = Root(name, false);
		go.AddComponent<UnityEngine.Networking.NetworkIdentity>().ForceSceneId(sceneId);
		return go;
	}

	/// <summary>
	/// Activates the scene's roots in the order they were made.
	/// </summary>
	public static void Wake()
	{
		List<GameObject> list = new List<GameObject>(roots);
		roots.Clear();
		prefabs = null;
		for (int i = 0; i < list.Count; i++)
			list[i].SetActive(true);
	}

	// ---- placeholders ----

	public static Material Mat(string name)
	{
		Material m = new Material(Shader.Find("Standard"));
		m.name = name;
		return m;
	}

	public static AudioClip Clip(string name)
	{
		return AudioClip.Create(name, 44100, 1, 44100, false);
	}

	public static UnityEngine.Sprite Sprite(string name)
	{
		UnityEngine.Sprite s = UnityEngine.Sprite.Create(new Texture2D(4, 4), new UnityEngine.Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
		s.name = name;
		return s;
	}

	/// <summary>
	/// A blank model part: a mesh renderer with its default material.
	/// </summary>
	public static GameObject Mesh(Transform parent, string name)
	{
		GameObject go = Child(parent, name);
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>();
		return go;
	}

	public static UnityEngine.TextMesh TextMesh(Transform parent, string name, string text = "")
	{
		UnityEngine.TextMesh t = Child(parent, name).AddComponent<UnityEngine.TextMesh>();
		t.text = text;
		return t;
	}

	public static SpriteRenderer SpriteR(Transform parent, string name)
	{
		return Child(parent, name).AddComponent<SpriteRenderer>();
	}

	// ---- UI controls, with the children the scripts look up ----

	public static GameObject Rect(Transform parent, string name)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent, false);
		go.layer = LayerMask.NameToLayer("UI");
		return go;
	}

	public static UI.Text Text(Transform parent, string name, string text = "")
	{
		UI.Text t = Rect(parent, name).AddComponent<UI.Text>();
		t.text = text;
		return t;
	}

	public static UI.Image Image(Transform parent, string name)
	{
		return Rect(parent, name).AddComponent<UI.Image>();
	}

	/// <summary>
	/// A panel: an Image with children.
	/// </summary>
	public static GameObject Panel(Transform parent, string name, bool active = true)
	{
		GameObject go = Image(parent, name).gameObject;
		go.SetActive(active);
		return go;
	}

	public static UI.Button Button(Transform parent, string name, string label, UnityAction click)
	{
		GameObject go = Rect(parent, name);
		go.AddComponent<UI.Image>();
		UI.Button b = go.AddComponent<UI.Button>();
		Text(go.transform, "Text", label);
		if (click != null)
			b.onClick.AddListener(click);
		return b;
	}

	/// <summary>
	/// Image on the toggle itself and its label as child 0, as CommandWin reads them.
	/// </summary>
	public static UI.Toggle Toggle(Transform parent, string name, string label, bool on = false)
	{
		GameObject go = Rect(parent, name);
		go.AddComponent<UI.Image>();
		Text(go.transform, "Label", label);
		UI.Toggle t = go.AddComponent<UI.Toggle>();
		t.isOn = on;
		return t;
	}

	/// <summary>
	/// Toggles that share a group: turning one on turns the others off.
	/// </summary>
	public static void Group(params UI.Toggle[] toggles)
	{
		for (int i = 0; i < toggles.Length; i++)
		{
			UI.Toggle me = toggles[i];
			me.onValueChanged.AddListener(on =>
			{
				if (!on)
					return;
				for (int j = 0; j < toggles.Length; j++)
					if (toggles[j] != me)
						toggles[j].isOn = false;
			});
		}
	}

	/// <summary>
	/// An EventTrigger entry: the pointer event and what it calls.
	/// </summary>
	public static void Trigger(EventTrigger trigger, EventTriggerType id, UnityAction call)
	{
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = id;
		entry.callback.AddListener(data => call());
		trigger.triggers.Add(entry);
	}

	public static UI.Dropdown Dropdown(Transform parent, string name, params string[] options)
	{
		GameObject go = Rect(parent, name);
		go.AddComponent<UI.Image>();
		UI.Text caption = Text(go.transform, "Label");
		Image(go.transform, "Arrow");
		Rect(go.transform, "Template").SetActive(false);
		UI.Dropdown d = go.AddComponent<UI.Dropdown>();
		d.captionText = caption;
		for (int i = 0; i < options.Length; i++)
			d.options.Add(new UI.Dropdown.OptionData(options[i]));
		d.RefreshShownValue();
		return d;
	}

	public static UI.Slider Slider(Transform parent, string name, float min, float max, bool whole)
	{
		GameObject go = Rect(parent, name);
		Image(go.transform, "Background");
		Image(Rect(go.transform, "Handle Slide Area").transform, "Handle");
		UI.Slider s = go.AddComponent<UI.Slider>();
		s.minValue = min;
		s.maxValue = max;
		s.wholeNumbers = whole;
		return s;
	}

	public static UI.InputField Input(Transform parent, string name)
	{
		GameObject go = Rect(parent, name);
		go.AddComponent<UI.Image>();
		Text(go.transform, "Placeholder");
		Text(go.transform, "Text");
		return go.AddComponent<UI.InputField>();
	}
}
