// Does Unity's part for the game: starts the server stand-in (unless GAME_SERVER names one), maps
// the game's hosts to it, loads the first scene, runs the loop paced to the wall clock and reads
// commands on standard input: screen, tap <path>, drag <path> <dx> <dy>, pinch <pixels>, wait <seconds>, quit.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
	public static int Main(string[] args)
	{
		Server.GameServer server = null;
		string url = Environment.GetEnvironmentVariable("GAME_SERVER");
		if (string.IsNullOrEmpty(url))
		{
			server = new Server.GameServer(null, System.IO.Path.Combine(Application.persistentDataPath, "server-state.json"));
			server.Start();
			url = server.Url;
			Debug.Log("Server stand-in at " + url);
		}
		foreach (string host in Server.GameServer.Hosts) Host.MapHost(host, url);
		Scenes.Register();
		Host.RealTime = true;
		Application.LoadLevel(Scenes.Start);

		BlockingCollection<string> commands = new BlockingCollection<string>();
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null) commands.Add(line);
			commands.CompleteAdding();
		}) { IsBackground = true };
		reader.Start();

		while (!commands.IsCompleted)
		{
			Host.Frame();
			string command;
			while (commands.TryTake(out command))
				if (!Command(command.Trim())) { commands.CompleteAdding(); break; }
		}
		if (server != null) server.Stop();
		return 0;
	}

	// Runs one command; false on quit.
	static bool Command(string line)
	{
		int space = line.IndexOf(' ');
		string verb = space < 0 ? line : line.Substring(0, space);
		string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
		switch (verb)
		{
			case "": break;
			case "quit": return false;
			case "screen":
				foreach (string l in Screen()) Console.Out.WriteLine(l);
				break;
			case "wait":
				float seconds;
				if (float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds)) Host.Run(seconds);
				else Console.Out.WriteLine("wait: seconds expected");
				break;
			case "tap":
				GameObject go = Find(arg);
				if (go == null) Console.Out.WriteLine("tap: no active object at " + arg);
				else if (!Tap(go)) Console.Out.WriteLine("tap: no enabled UI camera reaches " + arg + ", or it is transparent, or a higher one's collider covers it");
				break;
			case "drag":
				string[] words = arg.Split(' ');
				float dx, dy;
				if (words.Length < 3 || !Number(words[words.Length - 2], out dx) || !Number(words[words.Length - 1], out dy)) Console.Out.WriteLine("drag: <path> <dx> <dy> expected");
				else
				{
					string path = string.Join(" ", words, 0, words.Length - 2);
					GameObject dragged = Find(path);
					if (dragged == null) Console.Out.WriteLine("drag: no active object at " + path);
					else if (!Drag(dragged, new Vector2(dx, dy))) Console.Out.WriteLine("drag: no enabled UI camera reaches " + path);
				}
				break;
			case "pinch":
				float pixels;
				if (Number(arg, out pixels)) Pinch(pixels);
				else Console.Out.WriteLine("pinch: pixels expected");
				break;
			default:
				Console.Out.WriteLine("unknown command: " + verb + " (screen, tap <path>, drag <path> <dx> <dy>, pinch <pixels>, wait <seconds>, quit)");
				break;
		}
		Console.Out.Flush();
		return true;
	}

	// A tap as NGUI delivers one: press, release, click; none when no enabled UI camera reaches it.
	public static bool Tap(GameObject go)
	{
		if (!Reached(go)) return false;
		UICamera.Notify(go, "OnPress", true);
		UICamera.Notify(go, "OnPress", false);
		UICamera.Notify(go, "OnClick", null);
		return true;
	}

	// A drag as NGUI delivers one: press, the move in ten steps a frame apart, release; no click.
	public static bool Drag(GameObject go, Vector2 delta)
	{
		if (!Reached(go)) return false;
		UICamera.Notify(go, "OnPress", true);
		for (int i = 0; i < 10; i++)
		{
			UICamera.Notify(go, "OnDrag", delta * 0.1f);
			Host.Frame();
		}
		UICamera.Notify(go, "OnPress", false);
		return true;
	}

	// Two fingers on the screen's middle moving apart by that many pixels (together when negative)
	// in ten steps a frame apart, then lifted.
	public static void Pinch(float pixels)
	{
		Vector2 middle = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f), half = new Vector2(50f + Mathf.Abs(pixels) / 2f, 0f);
		Host.Touches(TouchPhase.Began, middle - half, middle + half);
		Host.Frame();
		for (int i = 0; i < 10; i++)
		{
			half.x += pixels / 20f;
			Host.Touches(TouchPhase.Moved, middle - half, middle + half);
			Host.Frame();
		}
		Host.Touches(TouchPhase.Ended, middle - half, middle + half);
		Host.Frame();
		Host.Touches(TouchPhase.Ended);
	}

	static bool Number(string s, out float f) { return float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f); }

	// NGUI raycasts through every enabled UICamera of an active object into the layers its camera
	// renders; a UI root is one layer, rendered by the camera set up under that root. It skips what it
	// does not draw, and a higher camera's full-screen collider takes the taps meant for the cameras
	// under it.
	static bool Reached(GameObject go)
	{
		if (Scenes.Covered(go) || Hidden(go.transform)) return false;
		foreach (UICamera camera in Object.FindObjectsOfType<UICamera>())
			if (camera.enabled && camera.transform.root == go.transform.root) return true;
		return false;
	}

	// Whether NGUI draws nothing of it: its widgets and panels leave it transparent (their alphas
	// multiplied, finalAlpha, under 0.001), or it is in a shop category's container that sits below
	// the screen, where the scene holds one until its slide brings it in (ShopTweenHandler never
	// slides a locked booster's).
	public static bool Hidden(Transform t)
	{
		List<Transform> below = new List<Transform>();
		foreach (ShopTweenHandler shop in Object.FindObjectsOfType<ShopTweenHandler>())
			foreach (CategoryTween c in shop.openers)
				foreach (GameObject box in c.tweenContainers)
					if (box.transform.localPosition == Scenes.BelowScreen) below.Add(box.transform);
		float alpha = 1f;
		for (; t != null; t = t.parent)
		{
			UIRect rect = t.GetComponent<UIRect>();
			if (rect != null) alpha *= rect.alpha;
			if (below.Contains(t)) return true;
		}
		return alpha < 0.001f;
	}

	// Every active (and enabled) label that NGUI draws, with its text, and every object a tap
	// reaches, in the order they were made; a popup that its MicroPopupHandler has closed (slid off
	// screen) shows nothing, one slid in by TogglePopUpAnimation (which leaves `opened` alone) shows.
	public static List<string> Screen()
	{
		List<string> lines = new List<string>();
		foreach (Transform t in Object.FindObjectsOfType<Transform>())
		{
			MicroPopupHandler popup = t.GetComponentInParent<MicroPopupHandler>();
			if (popup != null && !popup.opened && popup.transform.localPosition != Vector3.zero || Hidden(t)) continue;
			UILabel label = t.GetComponent<UILabel>();
			if (label != null && label.enabled) lines.Add("label " + Path(t) + " = " + label.text.Replace("\n", "\\n"));
			if (Tappable(t.gameObject)) lines.Add("tap   " + Path(t));
		}
		return lines;
	}

	public static GameObject Find(string path)
	{
		GameObject found = null;
		foreach (Transform t in Object.FindObjectsOfType<Transform>())
			if (Path(t) == path && (found == null || Tappable(t.gameObject) && !Tappable(found))) found = t.gameObject;
		return found;
	}

	public static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }

	// An object a UI camera reaches with an enabled collider or, without a collider, a script that
	// takes OnClick (UIButton, UIEventTrigger...).
	static bool Tappable(GameObject go)
	{
		if (!Reached(go)) return false;
		Collider collider = go.GetComponent<Collider>();
		if (collider != null) return collider.enabled;
		foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
			if (mb.GetType().GetMethod("OnClick", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null) return true;
		return false;
	}
}
