// Stand-in for the Facebook SDK for Unity (6.x: FB, FBResult, Facebook namespace), with its own user and friends, no network.
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook;
using SimpleJSON;

namespace Facebook
{
	public delegate void FacebookDelegate(FBResult result);
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isGameShown);
	public enum HttpMethod { GET, POST, DELETE }
}

public class FBResult
{
	public FBResult(string text, string error = null) { Text = text; Error = error; }
	public string Text { get; private set; }
	public string Error { get; private set; }
}

// Answers come on the next frame, as the SDK's do. Login signs in the stand-in's user; the Graph,
// invitations and posts answer from its friend list.
public static class FB
{
	internal class Person { public string id, name, gender, email; }

	internal static readonly Person me = new Person { id = "100000000000000", name = "Camille Martin", gender = "female", email = "camille.martin@mail.example" };
	internal static readonly List<Person> friends = new List<Person>
	{
		new Person { id = "100000000000001", name = "Lucas Bernard", gender = "male" },
		new Person { id = "100000000000002", name = "Emma Petit", gender = "female" },
		new Person { id = "100000000000003", name = "Hugo Durand", gender = "male" },
	};
	internal static readonly List<string> posts = new List<string>();
	static int requests;

	/// <summary>
	/// The ID is fixed here, where the SDK gives the one set in the game's Facebook settings.
	/// </summary>
	public static string AppId { get { return "100000000000999"; } }
	public static bool IsInitialized { get; private set; }
	public static bool IsLoggedIn { get; private set; }
	public static string UserId { get { return IsLoggedIn ? me.id : ""; } }

	/// <summary>
	/// The onHideUnity and authResponse arguments are ignored here, unlike the SDK, which calls
	/// onHideUnity when its own dialogs cover or uncover the game.
	/// </summary>
	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		FacebookAnswers.Later(() =>
		{
			IsInitialized = true;
			// The SDK keeps on the device the session of a user who logged in before.
			IsLoggedIn = System.IO.File.Exists(Session);
			if (onInitComplete != null) onInitComplete();
		});
	}

	/// <summary>
	/// The body is empty here; the SDK reports the app's activation to Facebook for its install and
	/// usage counts.
	/// </summary>
	public static void ActivateApp()
	{
	}

	/// <summary>
	/// The scope is ignored and login always succeeds with no dialog, where the SDK shows a dialog
	/// that the player may cancel.
	/// </summary>
	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		FacebookAnswers.Later(() =>
		{
			IsLoggedIn = true;
			System.IO.File.WriteAllText(Session, me.id);
			if (callback != null) callback(new FBResult("{\"is_logged_in\":true,\"user_id\":\"" + me.id + "\",\"access_token\":\"stand-in-token\"}"));
		});
	}

	public static void Logout()
	{
		IsLoggedIn = false;
		System.IO.File.Delete(Session);
	}

	static string Session { get { return System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "facebook-session"); } }

	// Answers /v2.1/<me|id>?fields=... (id, name, gender, email, picture..., friends or friends{fields},
	// whose default fields are id and name, as the Graph API's) and /v2.1/fql?q=...limit+N.
	public static void API(string query, HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
	{
		if (!IsLoggedIn) { NotLoggedIn(callback); return; }
		string path = query.Trim('/');
		if (path.StartsWith("v2.1/")) path = path.Substring(5);
		string[] parts = path.Split(new[] { '?' }, 2);
		if (parts[0] == "fql")
		{
			int limit = int.Parse(parts[1].Substring(parts[1].LastIndexOf('+') + 1));
			JSONNode data = JSON.Parse("{\"data\":[]}");
			foreach (Person f in friends.Take(limit)) data["data"][data["data"].Count] = JSON.Parse("{\"uid\":\"" + f.id + "\"}");
			Answer(callback, data.ToString());
			return;
		}
		Person who = parts[0] == "me" || parts[0] == me.id ? me : friends.FirstOrDefault(f => f.id == parts[0]);
		if (who == null)
		{
			Answer(callback, "{\"error\":{\"message\":\"Unsupported get request.\",\"type\":\"GraphMethodException\",\"code\":100}}", "400 Bad Request");
			return;
		}
		string fields = parts.Length > 1 && parts[1].StartsWith("fields=") ? parts[1].Substring(7) : "id,name";
		JSONNode answer = User(who, fields);
		answer["id"] = who.id;
		Answer(callback, answer.ToString());
	}

	static JSONNode User(Person p, string fields)
	{
		JSONNode node = JSON.Parse("{}");
		foreach (string field in Fields(fields))
		{
			if (field == "name") node["name"] = p.name;
			else if (field == "gender") node["gender"] = p.gender;
			else if (field == "email" && p.email != null) node["email"] = p.email;
			else if (field.StartsWith("picture")) node["picture"]["data"]["url"] = "https://graph.facebook.example/" + p.id + "/picture?width=128&height=128";
			else if ((field == "friends" || field.StartsWith("friends{")) && p == me)
			{
				node["friends"]["data"] = JSON.Parse("[]");
				string inner = field == "friends" ? "id,name" : field.Substring(8, field.Length - 9);
				foreach (Person f in friends) node["friends"]["data"][node["friends"]["data"].Count] = User(f, inner);
			}
			else if (field == "id") node["id"] = p.id;
		}
		return node;
	}

	// The top-level fields of a fields list: commas inside braces belong to a nested field.
	static IEnumerable<string> Fields(string fields)
	{
		int depth = 0, start = 0;
		for (int i = 0; i <= fields.Length; i++)
		{
			if (i == fields.Length || (fields[i] == ',' && depth == 0)) { yield return fields.Substring(start, i - start); start = i + 1; }
			else if (fields[i] == '{') depth++;
			else if (fields[i] == '}') depth--;
		}
	}

	// The invitation goes to the friends named in `to`, or else to the first maxRecipients friends.
	public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
	{
		if (!IsLoggedIn) { NotLoggedIn(callback); return; }
		// No request dialog shows, and filters, excludeIds, data and title are ignored, whereas
		// the SDK lets the player choose the recipients and send or cancel.
		IEnumerable<string> invited = to ?? friends.Select(f => f.id).Take(maxRecipients ?? friends.Count);
		JSONNode answer = JSON.Parse("{\"to\":[]}");
		answer["request"] = (++requests + 500000000000000L).ToString();
		foreach (string id in invited) answer["to"][answer["to"].Count] = id;
		Answer(callback, answer.ToString());
	}

	/// <summary>
	/// The post is only kept in posts, with no dialog, where the SDK opens the feed dialog for the
	/// player to share or cancel.
	/// </summary>
	public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "", string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "", Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
	{
		if (!IsLoggedIn) { NotLoggedIn(callback); return; }
		posts.Add(linkName + " | " + linkCaption + " | " + link);
		Answer(callback, "{\"id\":\"" + me.id + "_" + posts.Count + "\"}");
	}

	static void NotLoggedIn(FacebookDelegate callback)
	{
		Answer(callback, "{\"error\":{\"message\":\"An active access token must be used to query information about the current user.\",\"type\":\"OAuthException\",\"code\":2500}}", "400 Bad Request");
	}

	static void Answer(FacebookDelegate callback, string text, string error = null)
	{
		if (callback != null) FacebookAnswers.Later(() => callback(new FBResult(text, error)));
	}

	internal static void Reset()
	{
		IsInitialized = IsLoggedIn = false;
		posts.Clear();
		requests = 0;
	}
}

// The SDK's own object: it hands the answers to the game on the next frame.
internal class FacebookAnswers : UnityEngine.MonoBehaviour
{
	static FacebookAnswers instance;
	readonly List<Action> queue = new List<Action>();

	internal static void Later(Action answer)
	{
		if (instance == null)
		{
			UnityEngine.GameObject go = new UnityEngine.GameObject("UnityFacebookSDKPlugin");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<FacebookAnswers>();
		}
		instance.queue.Add(answer);
	}

	void Update()
	{
		Action[] now = queue.ToArray();
		queue.Clear();
		foreach (Action answer in now) answer();
	}
}
