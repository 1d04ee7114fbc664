// Stand-in for Unity's WWWForm (UnityEngine), for running the game outside Unity.
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// Only url-encoded text fields exist here; Unity's WWWForm also takes binary data and then
	/// sends multipart form data.
	/// </summary>
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		// Url-encoded fields, name=value joined by '&'.
		public byte[] data
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> f in fields)
					sb.Append(sb.Length > 0 ? "&" : "").Append(WWW.EscapeURL(f.Key)).Append('=').Append(WWW.EscapeURL(f.Value));
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}

		public Hashtable headers { get { Hashtable h = new Hashtable(); h["Content-Type"] = "application/x-www-form-urlencoded"; return h; } }

		internal Dictionary<string, string> HeaderDict()
		{
			Dictionary<string, string> d = new Dictionary<string, string>();
			foreach (DictionaryEntry e in headers) d[(string)e.Key] = (string)e.Value;
			return d;
		}
	}
}
