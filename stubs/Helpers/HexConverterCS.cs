// Stand-in for the HexConverterCS helper (hex colour text to Color), for running the game outside Unity.
using System.Globalization;
using UnityEngine;

public class HexConverterCS
{
	// "ff8000" gives (1, 0.5, 0, 1).
	public Color HexToRGB(string hex)
	{
		return new Color(Channel(hex, 0), Channel(hex, 2), Channel(hex, 4), 1f);
	}

	static float Channel(string hex, int at)
	{
		return int.Parse(hex.Substring(at, 2), NumberStyles.HexNumber) / 255f;
	}
}
