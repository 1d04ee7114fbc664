/*
 * Tests the game's web requests against a local HTTP server: profile picture downloads, the
 * database version check, the internet check and requests to unmapped hosts. Each test starts a
 * Server that returns one fixed body, and maps a host name to it with Host.MapHost. The test then
 * drives the game's coroutines with Host.Run or Host.RunUntil and checks the results, the server's
 * hit count and the stored prefs or database rows. Dispose unsubscribes the static events and
 * closes the server.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

public class WwwTests : GameTest
{
	// A 3x2 RGB PNG.
	static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAIAAAASFvFNAAAAFklEQVR4nGNkZJLjYmAAIiYGEQYIAgAEvwB1bq1O8QAAAABJRU5ErkJggg==");

	// A web server on 127.0.0.1 for one test, answering every request with one body.
	sealed class Server : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		public readonly string Url;
		public int Hits;

		public Server(byte[] body)
		{
			// Binding port 0 makes the OS pick a free port, which becomes the URL. The probe is
			// stopped before the HttpListener starts, so the HttpListener can take that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			listener.Prefixes.Add(Url);
			listener.Start();
			// The listener runs on a background thread, so it never keeps the test process alive.
			// Closing the listener makes GetContext throw, which ends the loop through the return.
			new Thread(() =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext ctx;
					try { ctx = listener.GetContext(); } catch (Exception) { return; }
					// Hits is written on this thread and read by the test thread, so it is
					// incremented atomically.
					Interlocked.Increment(ref Hits);
					ctx.Response.OutputStream.Write(body, 0, body.Length);
					ctx.Response.Close();
				}
			}) { IsBackground = true }.Start();
		}

		public void Dispose() { listener.Close(); }
	}

	/// <summary>
	/// Each is null until CoroutineHelper raises its success or failure event for a URL.
	/// </summary>
	string ok, failed;
	UITexture picture;
	Server server;

	// The picture server mapped, the game's API and helper up, and their events listened to.
	void SetUp()
	{
		server = new Server(Png);
		Host.MapHost("pictures.example", server.Url);
		SQ_API_Instance api = new GameObject("API").AddComponent<SQ_API_Instance>();
		api.Infos = api.gameObject.AddComponent<SQ_API_Infos>();
		api.Infos.User_hash = "player1";
		new GameObject("Helper").AddComponent<CoroutineHelper>();
		picture = new GameObject("Picture").AddComponent<UITexture>();
		CoroutineHelper.OnGetTextureSucces += Succeeded;
		CoroutineHelper.OnGetTextureFail += Failed;
	}
	void Succeeded(string url, Texture2D tex) { ok = url; }
	void Failed(string url) { failed = url; }

	/// <summary>
	/// The texture events are static, so they must be unsubscribed here. Otherwise this instance's
	/// handlers would stay attached and be called during later tests.
	/// </summary>
	public override void Dispose()
	{
		CoroutineHelper.OnGetTextureSucces -= Succeeded;
		CoroutineHelper.OnGetTextureFail -= Failed;
		server?.Dispose();
		base.Dispose();
	}

	[Fact]
	public void AProfilePictureIsDownloadedOnceThenTakenFromThePlayersPrefs()
	{
		SetUp();
		CoroutineHelper.SetPicture("http://pictures.example/p/1.png", picture);
		Assert.True(Host.RunUntil(() => ok != null, 5f));
		Assert.Equal(3, picture.mainTexture.width);
		Assert.Equal(2, picture.mainTexture.height);
		// The prefix of this key matches the User_hash set in SetUp.
		Assert.Equal("http://pictures.example/p/1.png", PlayerPrefs.GetString("player1_url"));

		// Clearing ok shows that the second success comes from this call. It is asserted without
		// running any frames, so it is raised synchronously. A Hits count of 1 proves that no
		// second download happened.
		ok = null;
		UITexture second = new GameObject("Second").AddComponent<UITexture>();
		CoroutineHelper.SetPicture("http://pictures.example/p/1.png", second);
		Assert.Equal("http://pictures.example/p/1.png", ok);
		Assert.Equal(3, second.mainTexture.width);
		Assert.Equal(1, server.Hits);
	}

	static void Parametre(string key, string value)
	{
		DatabaseHandler.database.ExecuteNonQuery("DELETE FROM Parametres WHERE key = '" + key + "'");
		DatabaseHandler.database.InsertValues("Parametres", new System.Collections.Generic.List<SQLiteAPIData> { new SQLiteAPIData("key", key), new SQLiteAPIData("value", value) });
	}

	// The database version check, while the progression upload runs beside it, on a device whose
	// locale writes decimals with a comma.
	[Fact]
	public void TheDatabaseVersionCheckTakesItsOwnReplyInACommaLocale()
	{
		server = new Server(System.Text.Encoding.UTF8.GetBytes("2.5"));
		Host.MapHost("version.example", server.Url);
		StartDatabase();
		Parametre("globalURLApi", "http://version.example/");
		Parametre("appID", "1");
		Parametre("versionDatabase", "1.5");
		DatabaseHandler.database.UpdateTable("Players", new System.Collections.Generic.List<SQLiteAPIData> { new SQLiteAPIData("playerEmail", "player@mail.example") }, "1");
		DatabaseHandler.database.InsertValues("Levels", new System.Collections.Generic.List<SQLiteAPIData> { new SQLiteAPIData("levelID", 1), new SQLiteAPIData("numLevel", 1), new SQLiteAPIData("unlocked", "true") });
		GameStatus.haveInternetConnection = true;
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		// Under fr-FR the decimal separator is a comma, so the reply "2.5" must be stored as text.
		// The culture is restored in finally so that later tests run in the original culture.
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
		try
		{
			MonoBehaviour runner = new GameObject("Runner").AddComponent<CoroutineHelper>();
			// Both coroutines run on the same runner in the same frames, so the version check has
			// to take its own reply.
			runner.StartCoroutine(DatabaseHandler.CheckDatabaseVersion(DatabaseHandler.database));
			runner.StartCoroutine(DatabaseHandler.UploadProgressionInfo());
			Host.Run(2f);
		}
		finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
		Assert.Equal("2.5", DatabaseHandler.database.SelectItemFromTable("Parametres", "value", "key = 'versionDatabase'")[0]["value"].AsString);
	}

	// The start's internet check answered by a captive portal's page: the check ends, no server URL is kept.
	[Fact]
	public void AnInternetCheckAnsweredByAPortalsPageEndsAndKeepsNoServerUrl()
	{
		server = new Server(System.Text.Encoding.UTF8.GetBytes("<html>Wi-Fi</html>"));
		Host.MapHost("portal.example", server.Url);
		StartDatabase();
		Parametre("internetCheckUrl", "http://portal.example/check");
		GameStatus.internetChecked = false;
		new GameObject("Checker").AddComponent<InternetChecker>();
		Assert.True(Host.RunUntil(() => GameStatus.internetChecked, 5f));
		// A single hit means the check ran once. No globalURLApi row means nothing from the
		// portal's page was stored as a server URL.
		Assert.Equal(1, server.Hits);
		Assert.Equal(0, DatabaseHandler.database.CountLinesFromTable("Parametres", "key", "key = 'globalURLApi'"));
	}

	[Fact]
	public void ARequestToAnUnmappedHostFailsAsOfflineAndIsNeverSent()
	{
		SetUp();
		CoroutineHelper.SetPicture("http://elsewhere.example/p/1.png", picture);
		Assert.True(Host.RunUntil(() => failed != null, 5f));
		Assert.Null(ok);
		// No hits and no player1_pic key show that the request never reached the server and saved
		// nothing.
		Assert.Equal(0, server.Hits);
		Assert.False(PlayerPrefs.HasKey("player1_pic"));
	}
}
