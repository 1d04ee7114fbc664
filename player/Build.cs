// Helpers that put together, in code, what a scene or prefab file holds: objects, components,
// tweens, popups and buttons wired to the method a tap calls.
using UnityEngine;

static class B
{
	// A scene root. Objects made while a scene loads wake (Awake, OnEnable) once the whole scene is
	// built, in the order they were made, as when Unity loads a scene file.
	public static GameObject Root(string name, string tag = null)
	{
		GameObject go = new GameObject(name);
		if (tag != null) go.tag = tag;
		return go;
	}

	public static GameObject Go(this GameObject parent, string name, bool active = true)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		if (!active) go.SetActive(false);
		return go;
	}

	public static T Add<T>(this GameObject go) where T : Component { return go.AddComponent<T>(); }

	public static UILabel Label(this GameObject parent, string name, string text = "", bool active = true)
	{
		UILabel l = parent.Go(name, active).Add<UILabel>();
		l.text = text;
		return l;
	}

	public static UISprite Sprite(this GameObject parent, string name, bool active = true) { return parent.Go(name, active).Add<UISprite>(); }

	// A tween that waits to be played (NGUI plays an enabled tween on its own).
	public static T Tween<T>(this GameObject go, int group, float duration = 0.5f) where T : UITweener
	{
		T t = go.AddComponent<T>();
		t.tweenGroup = group;
		t.duration = duration;
		t.enabled = false;
		return t;
	}

	public static TweenPosition Move(this GameObject go, int group, Vector3 from, Vector3 to, float duration = 0.5f)
	{
		TweenPosition t = go.Tween<TweenPosition>(group, duration);
		t.from = from;
		t.to = to;
		return t;
	}

	public static TweenAlpha Fade(this GameObject go, int group, float from, float to, float duration = 0.5f)
	{
		TweenAlpha t = go.Tween<TweenAlpha>(group, duration);
		t.from = from;
		t.to = to;
		return t;
	}

	// The calls a tap makes: each target method by name, with its parameters.
	public static UIButton Tap(this GameObject go, params EventDelegate[] calls)
	{
		if (go.GetComponent<Collider>() == null) go.Add<BoxCollider>();
		UIButton b = go.GetComponent<UIButton>() ?? go.Add<UIButton>();
		b.onClick.AddRange(calls);
		return b;
	}

	public static GameObject Button(this GameObject parent, string name, params EventDelegate[] calls)
	{
		GameObject go = parent.Go(name);
		go.Add<UISprite>();
		go.Tap(calls);
		return go;
	}

	public static EventDelegate Call(MonoBehaviour target, string method, params EventDelegate.Parameter[] args)
	{
		EventDelegate d = new EventDelegate(target, method);
		if (args.Length > 0) d.parameters = args;
		return d;
	}

	public static EventDelegate.Parameter Arg(Object obj, string field = null) { return new EventDelegate.Parameter(obj, field); }

	// A sliding popup as MicroPopupHandler drives it: group 1 slides it in, group 0 out; its panels
	// are its children (hidden until popped) beside a "PanelFond" backdrop.
	public static MicroPopupHandler Popup(this GameObject parent, string name)
	{
		GameObject go = parent.Go(name);
		Vector3 off = new Vector3(0f, 1000f, 0f);
		go.transform.localPosition = off;
		go.Move(1, off, Vector3.zero);
		go.Move(0, Vector3.zero, off);
		MicroPopupHandler h = go.Add<MicroPopupHandler>();
		go.Sprite("PanelFond");
		return h;
	}

	public static GameObject Panel(this MicroPopupHandler popup, string name) { return popup.gameObject.Go(name, false); }

	// A cross closing the popup that holds the panel.
	public static GameObject Close(this GameObject panel, MicroPopupHandler popup, params EventDelegate[] more)
	{
		GameObject x = panel.Button("X", Call(popup, "ClosePopup"));
		x.GetComponent<UIButton>().onClick.AddRange(more);
		return x;
	}
}
