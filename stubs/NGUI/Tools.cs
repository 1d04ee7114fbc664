// Stand-in for NGUI's helpers (NGUITools, NGUIMath), for running the game outside Unity.
using UnityEngine;

public static class NGUITools
{
	static AudioListener mListener;

	// A copy of the prefab under the parent, at its origin, as NGUI adds children (the copy keeps Unity's "(Clone)" name).
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// As NGUI: activating an object whose children are all inactive activates them too.
	public static void SetActive(GameObject go, bool state)
	{
		if (go == null) return;
		if (state) Activate(go.transform);
		else go.SetActive(false);
	}

	static void Activate(Transform t)
	{
		t.gameObject.SetActive(true);
		for (int i = 0; i < t.childCount; i++) if (t.GetChild(i).gameObject.activeSelf) return;
		for (int i = 0; i < t.childCount; i++) Activate(t.GetChild(i));
	}

	public static AudioSource PlaySound(AudioClip clip) { return PlaySound(clip, 1f); }

	// Plays the clip once through an audio source beside the active listener (one is added to the main camera when there is none).
	public static AudioSource PlaySound(AudioClip clip, float volume)
	{
		if (clip == null || volume <= 0.01f) return null;
		if (mListener == null || !mListener.gameObject.activeInHierarchy)
		{
			mListener = null;
			foreach (AudioListener l in Object.FindObjectsOfType<AudioListener>())
				if (l.enabled && l.gameObject.activeInHierarchy) { mListener = l; break; }
			if (mListener == null)
			{
				Camera cam = Camera.main;
				if (cam == null) cam = Object.FindObjectOfType<Camera>();
				if (cam != null) mListener = cam.gameObject.AddComponent<AudioListener>();
			}
		}
		if (mListener == null || !mListener.enabled) return null;
		AudioSource source = mListener.GetComponent<AudioSource>();
		if (source == null) source = mListener.gameObject.AddComponent<AudioSource>();
		source.PlayOneShot(clip, volume);
		return source;
	}

	// The corners of an orthographic camera's view, halfway between its clip planes: bottom-left, top-left, top-right, bottom-right.
	public static Vector3[] GetWorldCorners(Camera cam)
	{
		float depth = Mathf.Lerp(cam.nearClipPlane, cam.farClipPlane, 0.5f);
		float os = cam.orthographicSize;
		Rect r = cam.rect;
		float aspect = Screen.width / (float)Mathf.Max(1, Screen.height) * (r.height > 0f ? r.width / r.height : 1f);
		Transform t = cam.transform;
		return new Vector3[] {
			t.TransformPoint(new Vector3(-os * aspect, -os, depth)), t.TransformPoint(new Vector3(-os * aspect, os, depth)),
			t.TransformPoint(new Vector3(os * aspect, os, depth)), t.TransformPoint(new Vector3(os * aspect, -os, depth)) };
	}

	// A screen point (pixels) to the world, through the view of an orthographic camera.
	internal static Vector3 ScreenToWorld(Camera cam, Vector3 p)
	{
		Vector3[] c = GetWorldCorners(cam);
		float fx = p.x / Mathf.Max(1, Screen.width), fy = p.y / Mathf.Max(1, Screen.height);
		return c[0] + (c[3] - c[0]) * fx + (c[1] - c[0]) * fy;
	}
}

public static class NGUIMath
{
	// Bounds of the active widgets under trans, in world space.
	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
	{
		bool any = false;
		Bounds b = new Bounds(trans.position, Vector3.zero);
		foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			foreach (Vector3 c in w.worldCorners)
			{
				if (!any) { b = new Bounds(c, Vector3.zero); any = true; }
				else b.Encapsulate(c);
			}
		}
		return b;
	}

	// Bounds of the active widgets under content, in the local space of relativeTo.
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		bool any = false;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			foreach (Vector3 c in w.worldCorners)
			{
				Vector3 p = relativeTo.InverseTransformPoint(c);
				if (!any) { b = new Bounds(p, Vector3.zero); any = true; }
				else b.Encapsulate(p);
			}
		}
		return b;
	}

	// The factor a spring of this strength closes in deltaTime (NGUI steps it per millisecond).
	public static float SpringLerp(float strength, float deltaTime)
	{
		int ms = Mathf.RoundToInt(Mathf.Min(deltaTime, 1f) * 1000f);
		return 1f - Mathf.Pow(1f - Mathf.Clamp01(0.001f * strength), ms);
	}

	public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		return Vector3.Lerp(from, to, SpringLerp(strength, deltaTime));
	}

	// The offset that brings the rectangle [minRect, maxRect] inside [minArea, maxArea] (or the area inside it when larger).
	public static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
	{
		Vector2 offset = Vector2.zero;
		float cx = maxRect.x - minRect.x, cy = maxRect.y - minRect.y, ax = maxArea.x - minArea.x, ay = maxArea.y - minArea.y;
		if (cx > ax) { float d = cx - ax; minArea.x -= d; maxArea.x += d; }
		if (cy > ay) { float d = cy - ay; minArea.y -= d; maxArea.y += d; }
		if (minRect.x < minArea.x) offset.x += minArea.x - minRect.x;
		if (maxRect.x > maxArea.x) offset.x -= maxRect.x - maxArea.x;
		if (minRect.y < minArea.y) offset.y += minArea.y - minRect.y;
		if (maxRect.y > maxArea.y) offset.y -= maxRect.y - maxArea.y;
		return offset;
	}
}
