// Stand-in for Unity's Mathf, Random and LayerMask (UnityEngine), for running the game outside Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public static readonly float Epsilon = float.Epsilon;

		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int v) { return Math.Abs(v); }
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		// Unity rounds half to even, as Math.Round does.
		public static float Round(float f) { return (float)Math.Round(f); }
		public static float Ceil(float f) { return (float)Math.Ceiling(f); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }

		public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
		public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
		public static float Clamp01(float v) { return v < 0f ? 0f : v > 1f ? 1f : v; }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
		public static bool Approximately(float a, float b) { return Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f); }

		public static float SmoothDamp(float cur, float target, ref float vel, float smoothTime) { return SmoothDamp(cur, target, ref vel, smoothTime, Infinity, Time.deltaTime); }
		// A critically damped spring (the usual game-programming approximation), as Unity's.
		public static float SmoothDamp(float cur, float target, ref float vel, float smoothTime, float maxSpeed, float deltaTime)
		{
			smoothTime = Max(0.0001f, smoothTime);
			float omega = 2f / smoothTime, x = omega * deltaTime;
			float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
			float change = cur - target, orig = target, maxChange = maxSpeed * smoothTime;
			change = Clamp(change, -maxChange, maxChange);
			target = cur - change;
			float temp = (vel + omega * change) * deltaTime;
			vel = (vel - omega * temp) * exp;
			float res = target + (change + temp) * exp;
			if (orig - cur > 0f == res > orig) { res = orig; vel = (res - orig) / deltaTime; }
			return res;
		}
	}

	public static class Random
	{
		static readonly System.Random rng = new System.Random();

		// float bounds: both inclusive; int bounds: the upper one excluded.
		public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
		public static int Range(int min, int max) { return max > min ? rng.Next(min, max) : max < min ? rng.Next(max + 1, min + 1) : min; }
	}

	public struct LayerMask
	{
		// Unity's built-in layers; the project's own layers take the free user slots (8-31) as they are named.
		static readonly Dictionary<string, int> layers = new Dictionary<string, int> { { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 } };

		/// <summary>
		/// Unity's NameToLayer returns -1 for any name not set up as a layer. This stub instead
		/// gives an unknown, non-empty name the next free user layer and keeps it. The first such
		/// name gets 8 + 5 - 5 = 8, the next gets 9, and so on up to 31, given when the table holds
		/// 28 entries. Once it holds 29, further unknown names get -1.
		/// </summary>
		public static int NameToLayer(string name)
		{
			int l;
			if (layers.TryGetValue(name, out l)) return l;
			if (string.IsNullOrEmpty(name) || layers.Count >= 29) return -1;
			return layers[name] = 8 + layers.Count - 5;
		}
	}
}
