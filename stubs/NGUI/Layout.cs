// Stand-in for NGUI's layout and scrolling (UIGrid, UITable, UIScrollView, UIDraggableCamera, UIDragCamera, SpringPanel, SpringPosition, UIAnchor, UIStretch, UIProgressBar, UISlider, UI2DSpriteAnimation), for running the game outside Unity.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow = false;

	protected void Start() { Reposition(); }

	protected void Update()
	{
		if (repositionNow) { repositionNow = false; Reposition(); }
	}

	// Lays the (active) children out in one horizontal line of cells from the left.
	public void Reposition()
	{
		int x = 0;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeSelf) continue;
			t.localPosition = new Vector3(cellWidth * x++, 0f, t.localPosition.z);
		}
	}
}

public class UITable : MonoBehaviour
{
	public int columns = 0;
	public Vector2 padding = Vector2.zero;
	public bool repositionNow = false;

	protected void Start() { Reposition(); }

	protected void Update()
	{
		if (repositionNow) { repositionNow = false; Reposition(); }
	}

	// Puts each child's widgets in a cell as large as its column's widest and its row's tallest, plus padding, from the top-left.
	public void Reposition()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform t = transform.GetChild(i);
			if (t.gameObject.activeSelf) list.Add(t);
		}
		int cols = columns > 0 ? columns : Mathf.Max(1, list.Count);
		int rows = (list.Count + cols - 1) / cols;
		Bounds[] b = new Bounds[list.Count];
		float[] colW = new float[cols], rowH = new float[rows];
		for (int i = 0; i < list.Count; i++)
		{
			b[i] = NGUIMath.CalculateRelativeWidgetBounds(list[i], list[i]);
			colW[i % cols] = Mathf.Max(colW[i % cols], b[i].size.x);
			rowH[i / cols] = Mathf.Max(rowH[i / cols], b[i].size.y);
		}
		float yOff = 0f;
		for (int r = 0; r < rows; r++)
		{
			float xOff = 0f;
			for (int c = 0; c < cols && r * cols + c < list.Count; c++)
			{
				int i = r * cols + c;
				Vector3 p = list[i].localPosition;
				p.x = xOff + padding.x - b[i].min.x;
				p.y = -yOff - padding.y - b[i].max.y;
				list[i].localPosition = p;
				xOff += colW[c] + padding.x * 2f;
			}
			yOff += rowH[r] + padding.y * 2f;
		}
	}
}

public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Custom }

	public Movement movement = Movement.Horizontal;
	public Vector2 customMovement = new Vector2(1f, 0f);

	bool canMoveX { get { return movement == Movement.Horizontal || customMovement.x != 0f; } }
	bool canMoveY { get { return movement == Movement.Custom && customMovement.y != 0f; } }

	// Brings the content's top-left back to the clipped area's top-left.
	public void ResetPosition()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (panel == null || !gameObject.activeInHierarchy) return;
		Vector4 cr = panel.baseClipRegion;
		if (cr.z <= 0f || cr.w <= 0f) return;
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
		Vector2 co = panel.clipOffset;
		Vector3 d = Vector3.zero;
		if (canMoveX) d.x = cr.x + co.x - cr.z * 0.5f + panel.clipSoftness.x - b.min.x;
		if (canMoveY) d.y = cr.y + co.y + cr.w * 0.5f - panel.clipSoftness.y - b.max.y;
		transform.localPosition += d;
		panel.clipOffset = new Vector2(co.x - d.x, co.y - d.y);
	}
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}

// Centering follows drags, which nothing here produces; the game only reads its transform.
public class UICenterOnChild : MonoBehaviour
{
}

public class UIDragObject : MonoBehaviour
{
	public enum DragEffect { Momentum, MomentumAndSpring }
}

public class UIDraggableCamera : MonoBehaviour
{
	public Transform rootForBounds;
	public Vector2 scale = Vector2.one;
	public UIDragObject.DragEffect dragEffect = UIDragObject.DragEffect.MomentumAndSpring;

	// The maker's addition: whether a touch is holding the camera.
	public bool isPressed;
	Vector2 mMomentum = Vector2.zero;

	public Vector2 currentMomentum { get { return mMomentum; } set { mMomentum = value; } }

	// How far the camera must move for its view to hold the bounds of rootForBounds (public in the maker's version).
	public Vector3 CalculateConstrainOffset()
	{
		Camera cam = GetComponent<Camera>();
		if (rootForBounds == null || rootForBounds.childCount == 0 || cam == null) return Vector3.zero;
		Bounds b = NGUIMath.CalculateAbsoluteWidgetBounds(rootForBounds);
		Vector3[] c = NGUITools.GetWorldCorners(cam);
		return NGUIMath.ConstrainRect(b.min, b.max, c[0], c[2]);
	}

	// As NGUI: the camera moves against the drag (screen pixels), in its root's units.
	public void Drag(Vector2 delta)
	{
		UIRoot root = GetComponentInParent<UIRoot>();
		if (root != null) delta *= (float)root.activeHeight / Screen.height;
		transform.localPosition += new Vector3(-delta.x * scale.x, -delta.y * scale.y, 0f);
	}

	public void Press(bool isPressed)
	{
		this.isPressed = isPressed;
		if (isPressed) mMomentum = Vector2.zero;
		else if (dragEffect == UIDragObject.DragEffect.MomentumAndSpring)
		{
			Vector3 offset = CalculateConstrainOffset();
			if (offset.sqrMagnitude > 0f)
			{
				SpringPosition sp = SpringPosition.Begin(gameObject, transform.position - offset, 13f);
				sp.worldSpace = true;
			}
		}
	}
}

public class UIDragCamera : MonoBehaviour
{
	public UIDraggableCamera draggableCamera;

	protected void OnPress(bool isPressed)
	{
		if (enabled && gameObject.activeInHierarchy && draggableCamera != null) draggableCamera.Press(isPressed);
	}

	protected void OnDrag(Vector2 delta)
	{
		if (enabled && gameObject.activeInHierarchy && draggableCamera != null) draggableCamera.Drag(delta);
	}
}

public class SpringPanel : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	protected void Update()
	{
		Vector3 before = transform.localPosition;
		Vector3 after = NGUIMath.SpringLerp(before, target, strength, Time.deltaTime);
		bool done = (after - target).sqrMagnitude < 0.01f;
		if (done) { after = target; enabled = false; }
		transform.localPosition = after;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
		{
			Vector2 co = panel.clipOffset;
			panel.clipOffset = new Vector2(co.x - (after.x - before.x), co.y - (after.y - before.y));
		}
	}

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}
}

public class SpringPosition : MonoBehaviour
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public bool worldSpace = false;
	float mThreshold = 0f;

	protected void OnEnable() { mThreshold = 0f; }

	protected void Update()
	{
		Vector3 pos = worldSpace ? transform.position : transform.localPosition;
		if (mThreshold == 0f) mThreshold = (target - pos).sqrMagnitude * 0.001f;
		pos = NGUIMath.SpringLerp(pos, target, strength, Time.deltaTime);
		bool done = mThreshold >= (target - pos).sqrMagnitude;
		if (done) pos = target;
		if (worldSpace) transform.position = pos; else transform.localPosition = pos;
		if (done) enabled = false;
	}

	public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPosition sp = go.GetComponent<SpringPosition>();
		if (sp == null) sp = go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		if (!sp.enabled) { sp.mThreshold = 0f; sp.enabled = true; }
		return sp;
	}
}

public class UIAnchor : MonoBehaviour
{
	public GameObject container;
	public bool runOnlyOnce = true;
	public Vector2 relativeOffset = Vector2.zero;
	public Vector2 pixelOffset = Vector2.zero;

	// Places the object on the centre of its container widget, or of the screen seen by its camera, plus the offsets.
	protected void Update()
	{
		UIWidget w = container != null ? container.GetComponent<UIWidget>() : null;
		Transform space = null;
		Camera cam = null;
		Vector3 min, max;
		if (w != null)
		{
			space = container.transform.parent;
			Vector3[] c = w.worldCorners;
			min = space != null ? space.InverseTransformPoint(c[0]) : c[0];
			max = space != null ? space.InverseTransformPoint(c[2]) : c[2];
		}
		else
		{
			cam = GetComponentInParent<Camera>();
			if (cam == null) cam = Camera.main;
			if (cam == null) return;
			min = Vector3.zero;
			max = new Vector3(Screen.width, Screen.height, 0f);
		}
		Vector3 v = new Vector3(Mathf.Lerp(min.x, max.x, 0.5f), Mathf.Lerp(min.y, max.y, 0.5f), 0f);
		v.x = Mathf.Round(v.x + pixelOffset.x + relativeOffset.x * (max.x - min.x));
		v.y = Mathf.Round(v.y + pixelOffset.y + relativeOffset.y * (max.y - min.y));
		if (w != null) { if (space != null) v = space.TransformPoint(v); }
		else v = NGUITools.ScreenToWorld(cam, v);
		v.z = transform.position.z;
		transform.position = v;
		if (runOnlyOnce) enabled = false;
	}
}

// No style is set anywhere, so a stretch leaves the widget's size alone (NGUI's default, None).
public class UIStretch : MonoBehaviour
{
	public GameObject container;
	public Vector2 borderPadding = Vector2.zero;
}

public class UIProgressBar : MonoBehaviour
{
	public delegate void OnDragFinished();

	public OnDragFinished onDragFinished;
	[SerializeField] protected float mValue = 1f;
	// Nothing sets a foreground or background widget, so the alpha is only kept.
	public float alpha = 1f;

	public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
}

public class UISlider : UIProgressBar
{
	// The end of a touch on the slider ends its drag.
	protected void OnPress(bool isPressed)
	{
		if (!isPressed && onDragFinished != null) onDragFinished();
	}
}

public class UI2DSpriteAnimation : MonoBehaviour
{
	public int framesPerSecond = 30;
	public Sprite[] frames;
	// Public in the maker's version: the code reads and writes the current frame.
	public int mIndex = 0;
	float mUpdate = 0f;

	protected void Start() { UpdateSprite(); }

	// Steps a frame every 1/|framesPerSecond| seconds, backwards when framesPerSecond is negative.
	protected void Update()
	{
		if (frames == null || frames.Length < 2 || mUpdate >= Time.time) return;
		mUpdate = Time.time;
		int next = framesPerSecond > 0 ? mIndex + 1 : mIndex - 1;
		mIndex = ((next % frames.Length) + frames.Length) % frames.Length;
		UpdateSprite();
	}

	void UpdateSprite()
	{
		if (frames == null || frames.Length == 0) return;
		if (framesPerSecond != 0) mUpdate = Time.time + Mathf.Abs(1f / framesPerSecond);
		UI2DSprite s = GetComponent<UI2DSprite>();
		if (s != null) s.sprite2D = frames[Mathf.Clamp(mIndex, 0, frames.Length - 1)];
	}
}
