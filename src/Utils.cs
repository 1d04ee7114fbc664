using UnityEngine;

public static class Utils {

	/// <summary>
	/// Seconds since 1970-01-01 UTC, as text (stored as the install's appID).
	/// </summary>
	public static string GetTimeStamp() {
		return System.DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
	}

	/// <summary>
	/// Returns v with its three components set to x, y and z.
	/// </summary>
	public static Vector3 affectVector3(float x, float y, float z, Vector3 v) {
		v.x = x;
		v.y = y;
		v.z = z;
		return v;
	}
}
