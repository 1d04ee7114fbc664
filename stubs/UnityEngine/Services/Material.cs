// Stand-in for Unity's Material, Texture and Sprite (UnityEngine), for running the game outside Unity: values kept, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		int queue = -1;

		Material() { }
		public Material(Material source)
		{
			queue = source.queue; name = source.name;
			foreach (KeyValuePair<string, object> p in source.props) props[p.Key] = p.Value;
		}

		// -1 (unset) reads as the shader's queue, Geometry (2000).
		public int renderQueue { get { return queue >= 0 ? queue : 2000; } set { queue = value; } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetColor(string prop, Color c) { props[prop] = c; }
		public Color GetColor(string prop) { object o; return props.TryGetValue(prop, out o) && o is Color c ? c : new Color(0f, 0f, 0f, 0f); }
		void SetTexture(string prop, Texture t) { props[prop] = t; }
		Texture GetTexture(string prop) { object o; return props.TryGetValue(prop, out o) ? o as Texture : null; }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public sealed class Sprite : Object
	{
		Texture2D tex;

		// A placeholder sprite shows a blank texture of its own.
		public Texture2D texture { get { return tex ?? (tex = new Texture2D(2, 2) { name = name }); } internal set { tex = value; } }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture }; }
	}
}
