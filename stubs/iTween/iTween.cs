// Stand-in for iTween (the tweening library), for running the game outside Unity.
using System;
using System.Collections;
using UnityEngine;

// Each tween is an iTween component on its target: it waits "delay", then runs over "time" (default 1 s)
// frame by frame and removes itself at the end, sending "oncomplete" (with "oncompleteparams") to
// "oncompletetarget" or its own object. As in iTween, a tween that starts replaces the ones of the same
// method running on its object (ValueTo excepted).
public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeOutExpo }

	Hashtable args;
	string method;
	float delay, time, elapsed;
	bool started;
	EaseType ease;
	Action begin;
	Action<float, float> apply; // (eased fraction, raw fraction)

	public static Hashtable Hash(params object[] args)
	{
		Hashtable h = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
		return h;
	}

	static float Get(Hashtable args, string key, float fallback)
	{
		return args.Contains(key) ? Convert.ToSingle(args[key]) : fallback;
	}

	static void Launch(string method, GameObject target, Hashtable args, Action begin, Action<float, float> apply)
	{
		iTween t = target.AddComponent<iTween>();
		t.method = method;
		t.args = args;
		t.delay = Get(args, "delay", 0f);
		t.time = Get(args, "time", 1f);
		t.ease = args.Contains("easetype") ? (EaseType)args["easetype"] : EaseType.easeOutExpo;
		t.begin = begin;
		t.apply = apply;
	}

	// Sends "onupdate" each frame with the current value: an int when from and to are ints, else a float.
	public static void ValueTo(GameObject target, Hashtable args)
	{
		bool ints = args["from"] is int && args["to"] is int;
		float from = Convert.ToSingle(args["from"]), to = Convert.ToSingle(args["to"]);
		string onupdate = args["onupdate"] as string;
		Launch("ValueTo", target, args, null, (e, p) =>
		{
			float v = from + (to - from) * e;
			if (onupdate != null)
				target.SendMessage(onupdate, ints ? (object)Mathf.RoundToInt(v) : v, SendMessageOptions.DontRequireReceiver);
		});
	}

	// Shakes the local rotation by up to x/y/z degrees, dying down over the time, then puts it back.
	public static void ShakeRotation(GameObject target, Hashtable args)
	{
		Vector3 amount = new Vector3(Get(args, "x", 0f), Get(args, "y", 0f), Get(args, "z", 0f));
		Vector3 start = Vector3.zero;
		Launch("ShakeRotation", target, args, () => start = target.transform.localEulerAngles, (e, p) =>
		{
			float k = 1f - p;
			target.transform.localEulerAngles = p >= 1f ? start : start + new Vector3(
				UnityEngine.Random.Range(-amount.x, amount.x) * k,
				UnityEngine.Random.Range(-amount.y, amount.y) * k,
				UnityEngine.Random.Range(-amount.z, amount.z) * k);
		});
	}

	// Brings the volume of "audiosource" to "volume".
	public static void AudioTo(GameObject target, Hashtable args)
	{
		AudioSource source = (AudioSource)args["audiosource"];
		float from = 0f;
		Launch("AudioTo", target, args, () => from = source.volume, (e, p) =>
		{
			source.volume = from + (Get(args, "volume", from) - from) * e;
		});
	}

	// Brings the alpha of the materials of the target and its children to alpha.
	public static void FadeTo(GameObject target, float alpha, float time)
	{
		Renderer[] renderers = null;
		float[] from = null;
		Launch("FadeTo", target, Hash("time", time), () =>
		{
			renderers = target.GetComponentsInChildren<Renderer>();
			from = new float[renderers.Length];
			for (int i = 0; i < renderers.Length; i++) from[i] = renderers[i].material.color.a;
		}, (e, p) =>
		{
			for (int i = 0; i < renderers.Length; i++)
			{
				Color c = renderers[i].material.color;
				c.a = from[i] + (alpha - from[i]) * e;
				renderers[i].material.color = c;
			}
		});
	}

	// iTween warms itself up on the object; there is nothing to prepare here.
	public static void Init(GameObject target)
	{
	}

	void Update()
	{
		if (delay > 0f)
		{
			delay -= Time.deltaTime;
			return;
		}
		if (!started)
		{
			started = true;
			foreach (iTween other in GetComponents<iTween>())
				if (other != this && other.started && other.method == method && method != "ValueTo") { other.enabled = false; Destroy(other); }
			if (begin != null) begin();
		}
		elapsed += Time.deltaTime;
		float p = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
		float e = p >= 1f ? 1f : ease == EaseType.linear ? p : 1f - Mathf.Pow(2f, -10f * p);
		apply(e, p);
		if (p < 1f) return;
		GameObject to = args["oncompletetarget"] as GameObject ?? gameObject;
		Destroy(this);
		string oncomplete = args["oncomplete"] as string;
		if (oncomplete == null) return;
		if (args.Contains("oncompleteparams"))
			to.SendMessage(oncomplete, args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
		else
			to.SendMessage(oncomplete, SendMessageOptions.DontRequireReceiver);
	}
}
