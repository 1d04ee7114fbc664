// Stand-in for NGUI's widgets (UIRect, UIWidget, UILabel, UISprite, UITexture, UI2DSprite, UIPanel, UIRoot, UIAtlas, BetterList), for running the game outside Unity.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
	public int width { get { return mWidth; } set { mWidth = Mathf.Max(2, value); } }
	public int height { get { return mHeight; } set { mHeight = Mathf.Max(2, value); } }
	public int depth { get { return mDepth; } set { mDepth = value; } }

	// Corners of the rectangle around the pivot, in world space: bottom-left, top-left, top-right, bottom-right.
	public Vector3[] worldCorners
	{
		get
		{
			int p = (int)mPivot;
			float x0 = -(p % 3) * 0.5f * mWidth, y0 = -(1f - (p / 3) * 0.5f) * mHeight, x1 = x0 + mWidth, y1 = y0 + mHeight;
			Transform t = transform;
			return new Vector3[] { t.TransformPoint(new Vector3(x0, y0)), t.TransformPoint(new Vector3(x0, y1)),
				t.TransformPoint(new Vector3(x1, y1)), t.TransformPoint(new Vector3(x1, y0)) };
		}
	}

	public virtual void MakePixelPerfect()
	{
		Vector3 p = transform.localPosition;
		// Only the position is rounded: NGUI's UIWidget also rounds the x and y scale and sets the
		// z scale to 1, which this stub leaves alone.
		transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
	}

	// Nothing is drawn, so there is no geometry to rebuild.
	public void MarkAsChanged() { }
}

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }
	/// <summary>
	/// Only None: NGUI's shadow and outline effects cannot be chosen here.
	/// </summary>
	public enum Effect { None }

	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;
	public Overflow overflowMethod = Overflow.ShrinkContent;
	public Effect effectStyle = Effect.None;
	public Vector2 effectDistance = Vector2.one;

	public string text { get { return mText; } set { mText = value ?? ""; ProcessText(); } }
	public int fontSize { get { return mFontSize; } set { mFontSize = Mathf.Clamp(value, 0, 256); ProcessText(); } }

	// Sizes the label to its text where its overflow lets the text decide (a glyph taken as half the font size wide).
	public void ProcessText()
	{
		string[] lines = mText.Split('\n');
		// Under ShrinkContent and ClampContent nothing changes, where NGUI shrinks or cuts the
		// printed text to fit the size.
		if (overflowMethod == Overflow.ResizeFreely)
		{
			int longest = 0;
			foreach (string l in lines) longest = Mathf.Max(longest, l.Length);
			mWidth = Mathf.Max(2, Mathf.CeilToInt(longest * mFontSize * 0.5f));
			mHeight = Mathf.Max(2, lines.Length * mFontSize);
		}
		else if (overflowMethod == Overflow.ResizeHeight)
		{
			int perLine = Mathf.Max(1, Mathf.FloorToInt(mWidth / (mFontSize * 0.5f + 0.0001f)));
			int count = 0;
			foreach (string l in lines) count += Mathf.Max(1, Mathf.CeilToInt(l.Length / (float)perLine));
			mHeight = Mathf.Max(2, count * mFontSize);
		}
	}

	public override void MakePixelPerfect()
	{
		ProcessText();
		base.MakePixelPerfect();
	}
}

public abstract class UIBasicSprite : UIWidget
{
	/// <summary>
	/// Fewer kinds than NGUI's: no sliced, tiled or advanced sprites, and only horizontal filling,
	/// without vertical or radial fills.
	/// </summary>
	public enum Type { Simple, Filled }
	public enum FillDirection { Horizontal }

	public Type type = Type.Simple;
	public FillDirection fillDirection;
	[SerializeField] float mFillAmount = 1f;
	public bool invert = false;

	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }

	protected void SizeTo(int w, int h)
	{
		if (w > 0 && h > 0) { width = w; height = h; }
	}
}

public class UISprite : UIBasicSprite
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName = "";

	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }

	public override void MakePixelPerfect()
	{
		UISpriteData sd = mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
		if (sd != null) SizeTo(sd.width, sd.height);
		base.MakePixelPerfect();
	}
}

public class UITexture : UIBasicSprite
{
	[SerializeField] Texture mTexture;
	[SerializeField] Material mMat;

	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
	public Material material { get { return mMat; } set { mMat = value; } }

	public override void MakePixelPerfect()
	{
		if (mTexture != null) SizeTo(mTexture.width, mTexture.height);
		base.MakePixelPerfect();
	}
}

public class UI2DSprite : UIBasicSprite
{
	[SerializeField] Sprite mSprite;

	public Sprite sprite2D { get { return mSprite; } set { mSprite = value; } }
}

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] Vector4 mClipRange = Vector4.zero;
	[SerializeField] Vector2 mClipOffset = Vector2.zero;
	public int startingRenderQueue = 3000;
	public Vector2 clipSoftness = new Vector2(4f, 4f);

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }
	public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }

	// The older name of the clip region.
	public Vector4 clipRange { get { return mClipRange; } set { mClipRange = value; } }

	// Nothing is drawn: rebuilding the draw calls has no state to refresh.
	public void RebuildAllDrawCalls() { }
	/// <summary>
	/// Like RebuildAllDrawCalls these do nothing, where NGUI's make the panel rebuild its geometry.
	/// </summary>
	public void Refresh() { }
	public void SetDirty() { }
}

public class UIRoot : MonoBehaviour
{
	public enum Scaling { Flexible, Constrained }

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	public int activeHeight
	{
		// Constrained gives manualHeight as it stands, where NGUI's also weighs a manual width
		// against the screen's aspect; NGUI's mobile-only constrained style is missing too.
		get { return scalingStyle == Scaling.Flexible ? Mathf.Clamp(Screen.height, minimumHeight, maximumHeight) : manualHeight; }
	}

	// As NGUI: the root scales its children so that activeHeight units fill two world units.
	protected void Update()
	{
		float size = 2f / Mathf.Max(1, activeHeight);
		if (transform.localScale.x != size) transform.localScale = new Vector3(size, size, size);
	}
}

[System.Serializable]
public class UISpriteData
{
	public string name = "Sprite";
	public int width, height;
	public int borderLeft, borderRight, borderTop, borderBottom;
}

public class UIAtlas : MonoBehaviour
{
	public List<UISpriteData> spriteList = new List<UISpriteData>();
	[SerializeField] UIAtlas mReplacement;

	public UIAtlas replacement { get { return mReplacement; } set { mReplacement = value == this ? null : value; } }

	Dictionary<string, UISpriteData> mBlank;

	// An atlas without sprite data (a blank placeholder, as one loaded by path is) answers for any name.
	public UISpriteData GetSprite(string name)
	{
		if (mReplacement != null) return mReplacement.GetSprite(name);
		if (string.IsNullOrEmpty(name)) return null;
		foreach (UISpriteData s in spriteList) if (s.name == name) return s;
		if (spriteList.Count > 0) return null;
		if (mBlank == null) mBlank = new Dictionary<string, UISpriteData>();
		UISpriteData sd;
		if (!mBlank.TryGetValue(name, out sd)) { sd = new UISpriteData(); sd.name = name; mBlank[name] = sd; }
		return sd;
	}

	public BetterList<string> GetListOfSprites()
	{
		if (mReplacement != null) return mReplacement.GetListOfSprites();
		BetterList<string> list = new BetterList<string>();
		foreach (UISpriteData s in spriteList) list.Add(s.name);
		return list;
	}
}

public class BetterList<T>
{
	public T[] buffer = new T[0];
	public int size = 0;

	public T this[int i] { get { return buffer[i]; } }

	public void Add(T item)
	{
		if (size == buffer.Length) System.Array.Resize(ref buffer, size == 0 ? 32 : size * 2);
		buffer[size++] = item;
	}
}
