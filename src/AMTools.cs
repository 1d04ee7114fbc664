using UnityEngine;
using System.Text;
using System.Globalization;
using System.Security.Cryptography;

/// <summary>
/// Small shared helpers: screen class, text kept safe for the local database, and request keys.
/// </summary>
public static class AMTools {

	/// <summary>
	/// HD above the 1024x768 layout the SD art is made for, judged on the short side.
	/// </summary>
	public static bool isHD {
		get { return Mathf.Min(Screen.width, Screen.height) > 768; }
	}

	/// <summary>
	/// Quotes become entities so the text can sit inside SQL and JSON string literals; '&' goes
	/// first so UnEscapeCharacters gives back exactly the original.
	/// </summary>
	public static string EscapeCharacters(this string text) {
		if (text == null) return null;
		return text.Replace("&", "&amp;").Replace("'", "&#39;").Replace("\"", "&quot;");
	}

	public static string UnEscapeCharacters(string text) {
		if (text == null) return null;
		return text.Replace("&quot;", "\"").Replace("&#39;", "'").Replace("&amp;", "&");
	}

	/// <summary>
	/// "Élève" gives "Eleve": accents are split off and dropped.
	/// </summary>
	public static string RemoveDiacritics(string text) {
		StringBuilder sb = new StringBuilder();
		foreach (char c in text.Normalize(NormalizationForm.FormD)) {
			if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
				sb.Append(c);
		}
		return sb.ToString().Normalize(NormalizationForm.FormC);
	}

	/// <summary>
	/// MD5 of the strings joined in order, as lower-case hex (the "ckey" sent with requests and
	/// the stored passwords).
	/// </summary>
	public static string HashStringArray(string[] values) {
		byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(string.Concat(values)));
		StringBuilder sb = new StringBuilder();
		foreach (byte b in hash) sb.Append(b.ToString("x2"));
		return sb.ToString();
	}
}
