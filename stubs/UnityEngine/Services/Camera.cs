// Stand-in for Unity's Camera (UnityEngine), for running the game outside Unity: it projects points, draws nothing.
using System;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public float orthographicSize = 5f, nearClipPlane = 0.3f, farClipPlane = 1000f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		public float aspect { get { Rect p = pixelRect; return p.height > 0f ? p.width / p.height : 1f; } }

		Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }

		// Enabled cameras of active objects; main is the first one tagged MainCamera.
		public static Camera[] allCameras
		{
			get { return Array.FindAll((Camera[])FindObjectsOfType(typeof(Camera)), c => c.enabled); }
		}
		public static Camera main { get { return Array.Find(allCameras, c => c.CompareTag("MainCamera")); } }

		// Screen pixels (z: distance in front of the camera), from the camera's position and rotation;
		// the game's cameras are all orthographic (NGUI's).
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float h = orthographicSize;
			Rect r = pixelRect;
			return new Vector3(r.x + (l.x / (h * aspect) + 1f) / 2f * r.width, r.y + (l.y / h + 1f) / 2f * r.height, l.z);
		}
	}
}
