// Stand-in for the SimpleJSON library (lenient JSON parser and writer), for running the game outside Unity.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	public class JSONNode
	{
		// A key or index that is not there reads as a node equal to null; writing through it creates it.
		public virtual JSONNode this[string key] { get { return new JSONLazyCreator(this, key); } set { } }
		/// <summary>
		/// Both base indexers return a lazy node here, so reading a key or index of a plain value
		/// gives a node that equals null. In SimpleJSON, the base indexers return null itself, so a
		/// chained read such as node["a"]["b"] on a plain value throws there but not here. Writing
		/// through such a node changes nothing, because the base setters are empty.
		/// </summary>
		public virtual JSONNode this[int index] { get { return new JSONLazyCreator(this, null); } set { } }
		public virtual string Value { get { return ""; } set { } }
		public virtual int Count { get { return 0; } }

		public int AsInt
		{
			get { int v; return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0; }
			set { Value = value.ToString(CultureInfo.InvariantCulture); }
		}
		public float AsFloat
		{
			get { float v; return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f; }
		}
		public double AsDouble
		{
			get { double v; return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0.0; }
		}
		public bool AsBool
		{
			get { bool v; return bool.TryParse(Value, out v) ? v : !string.IsNullOrEmpty(Value); }
		}

		public override string ToString() { return ""; }

		public static implicit operator JSONNode(string s) { return new JSONData(s); }
		public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }
		public static bool operator ==(JSONNode a, object b)
		{
			if (b == null && a is JSONLazyCreator) return true;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(JSONNode a, object b) { return !(a == b); }
		public override bool Equals(object obj) { return this == obj; }
		public override int GetHashCode() { return base.GetHashCode(); }

		// Takes JSON as the game writes it too: unquoted keys and values, single quotes, a missing ']'.
		public static JSONNode Parse(string text)
		{
			int i = 0;
			SkipSpace(text, ref i);
			if (i >= text.Length || (text[i] != '{' && text[i] != '[')) return null;
			return ParseValue(text, ref i);
		}

		static void SkipSpace(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

		static JSONNode ParseValue(string s, ref int i)
		{
			SkipSpace(s, ref i);
			if (i < s.Length && s[i] == '{')
			{
				JSONClass obj = new JSONClass();
				i++;
				while (true)
				{
					SkipSpace(s, ref i);
					if (i >= s.Length) return obj;
					if (s[i] == '}') { i++; return obj; }
					if (s[i] == ',') { i++; continue; }
					string key = ParseString(s, ref i, ":}");
					SkipSpace(s, ref i);
					if (i < s.Length && s[i] == ':') i++;
					obj[key] = ParseValue(s, ref i);
				}
			}
			if (i < s.Length && s[i] == '[')
			{
				JSONArray arr = new JSONArray();
				i++;
				while (true)
				{
					SkipSpace(s, ref i);
					if (i >= s.Length || s[i] == '}') return arr;
					if (s[i] == ']') { i++; return arr; }
					if (s[i] == ',') { i++; continue; }
					arr.Add(ParseValue(s, ref i));
				}
			}
			return new JSONData(ParseString(s, ref i, ",}]"));
		}

		static string ParseString(string s, ref int i, string stops)
		{
			StringBuilder sb = new StringBuilder();
			if (i < s.Length && (s[i] == '"' || s[i] == '\''))
			{
				char quote = s[i++];
				while (i < s.Length && s[i] != quote)
				{
					char c = s[i++];
					if (c == '\\' && i < s.Length)
					{
						c = s[i++];
						switch (c)
						{
							case 'n': c = '\n'; break;
							case 'r': c = '\r'; break;
							case 't': c = '\t'; break;
							case 'b': c = '\b'; break;
							case 'f': c = '\f'; break;
							case 'u': c = (char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber); i += 4; break;
						}
					}
					sb.Append(c);
				}
				i++;
				return sb.ToString();
			}
			while (i < s.Length && stops.IndexOf(s[i]) < 0) sb.Append(s[i++]);
			return sb.ToString().Trim();
		}

		internal static string Quote(string v)
		{
			StringBuilder sb = new StringBuilder("\"");
			foreach (char c in v ?? "")
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
						break;
				}
			}
			return sb.Append('"').ToString();
		}
	}

	internal class JSONData : JSONNode
	{
		string value;
		public JSONData(string v) { value = v; }
		public override string Value { get { return value; } set { this.value = value; } }
		public override string ToString() { return Quote(value); }
	}

	internal class JSONArray : JSONNode
	{
		List<JSONNode> list = new List<JSONNode>();
		public override JSONNode this[int index]
		{
			get { return index >= 0 && index < list.Count ? list[index] : new JSONLazyCreator(this, null); }
			set { if (index >= 0 && index < list.Count) list[index] = value; else list.Add(value); }
		}
		public override JSONNode this[string key] { get { return new JSONLazyCreator(this, null); } set { list.Add(value); } }
		public override int Count { get { return list.Count; } }
		internal void Add(JSONNode node) { list.Add(node); }
		public override string ToString()
		{
			List<string> items = new List<string>();
			foreach (JSONNode n in list) items.Add(n.ToString());
			return "[" + string.Join(",", items) + "]";
		}
	}

	public class JSONClass : JSONNode
	{
		Dictionary<string, JSONNode> dict = new Dictionary<string, JSONNode>();
		public override JSONNode this[string key]
		{
			get { JSONNode n; return dict.TryGetValue(key, out n) ? n : new JSONLazyCreator(this, key); }
			set { dict[key] = value; }
		}
		public override JSONNode this[int index]
		{
			get
			{
				int k = 0;
				foreach (JSONNode n in dict.Values) if (k++ == index) return n;
				// An index past the end gives a lazy node that still compares equal to null.
				// SimpleJSON's JSONClass returns null itself, so code that reads further from it
				// throws there but goes on here.
				return new JSONLazyCreator(this, null);
			}
			set
			{
				int k = 0;
				foreach (string key in new List<string>(dict.Keys)) if (k++ == index) { dict[key] = value; return; }
			}
		}
		public override int Count { get { return dict.Count; } }
		public override string ToString()
		{
			List<string> items = new List<string>();
			foreach (KeyValuePair<string, JSONNode> kv in dict) items.Add(Quote(kv.Key) + ":" + kv.Value.ToString());
			return "{" + string.Join(",", items) + "}";
		}
	}

	// What a missing key or index returns: equal to null, reads as empty, and a write creates it in its parent.
	internal class JSONLazyCreator : JSONNode
	{
		JSONNode parent;
		string key;
		public JSONLazyCreator(JSONNode parent, string key) { this.parent = parent; this.key = key; }
		void Set(JSONNode node)
		{
			if (key == null) parent[parent.Count] = node; else parent[key] = node;
		}
		public override JSONNode this[string k] { get { return new JSONLazyCreator(this, k); } set { JSONClass c = new JSONClass(); c[k] = value; Set(c); } }
		public override JSONNode this[int i] { get { return new JSONLazyCreator(this, null); } set { JSONArray a = new JSONArray(); a.Add(value); Set(a); } }
		public override string Value { get { return ""; } set { Set(new JSONData(value)); } }
	}

	public static class JSON
	{
		public static JSONNode Parse(string text) { return JSONNode.Parse(text); }
	}
}
