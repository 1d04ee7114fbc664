// The game's scenes and prefabs, built in code: the objects the game finds by name, path, tag or
// type, the components its fields point at, and the buttons wired to the methods a tap calls.
using System.Collections.Generic;
using UnityEngine;
using static B;

public static partial class Scenes
{
	public const string Start = "Start";
	public const string Main = "Main";

	public static void Register()
	{
		Host.RegisterScene(Start, BuildStart);
		Host.RegisterScene(Main, BuildMain);
		RegisterPrefabs();
	}

	// The API object with its seven components, as the first scene holds it.
	public static SQ_API_Instance Api()
	{
		GameObject api = Root("SQ_API");
		SQ_API_Instance inst = api.Add<SQ_API_Instance>();
		inst.USER = api.Add<SQ_API_USER>();
		inst.APP = api.Add<SQ_API_APP>();
		inst.GAME = api.Add<SQ_API_GAME>();
		inst.SHOP = api.Add<SQ_API_SHOP>();
		inst.EventManager = api.Add<SQ_API_EventManager>();
		inst.Infos = api.Add<SQ_API_Infos>();
		inst.Network = api.Add<SQ_API_Network>();
		return inst;
	}

	// The first scene: the API objects, the loading screen driven by GeneralLoading, the local
	// database, the connectivity check and the startup popups.
	static void BuildStart()
	{
		Api();

		// GeneralLoading outlives the loading screen under it, which the game destroys once the map
		// shows: later pack downloads still reach the database through it.
		GameObject loader = Root("Loading");
		GameObject root = loader.Go("UILoadingBDD");
		root.Add<UIRoot>();
		GeneralLoading gl = loader.Add<GeneralLoading>();
		gl.levelName = Main;
		gl.loadingMusic = loader.Add<AudioSource>();
		gl.levelPool = new List<GameObject>();
		gl.wallPool = new List<GameObject>();
		gl.mainDatabase = loader.Add<MainDatabase>();
		gl.mainDatabase.databaseName = "game.db";
		root.Add<InternetChecker>();
		root.Add<CBHandler>();

		GameObject cam = root.Go("Camera");
		cam.Add<Camera>();
		cam.Add<UICamera>();
		GameObject anchor = cam.Go("Anchor");
		GameObject fond = anchor.Go("PanelFondLoop");
		fond.Add<UITexture>().gameObject.Fade(0, 1f, 0f, 1f);
		cover = fond.Add<BoxCollider>();
		GameObject panelRoot = anchor.Go("PanelRoot");
		gl.panelRoot = panelRoot;
		panelRoot.Move(1, new Vector3(0f, 800f, 0f), Vector3.zero);
		panelRoot.Move(0, Vector3.zero, new Vector3(0f, 800f, 0f));
		panelRoot.Fade(99, 1f, 0f);
		GameObject logo = panelRoot.Go("Logo");
		logo.Add<UITexture>();
		gl.alphaLogo = logo.Fade(2, 1f, 0f, 1f);

		GameObject loading = panelRoot.Go("Loading");
		LoadLevelIndicator indicator = loading.Add<LoadLevelIndicator>();
		indicator.generalLoadingScript = gl;
		indicator.sun = loading.Go("Sun");
		indicator.progressBar = loading.Go("Needle").Add<RotationalLoadingIndicator>();
		gl.stickerLoading = loading.Sprite("StickerLoading");
		gl.stickerLoading.gameObject.Tween<TweenWidth>(0);
		gl.stickerLoading.gameObject.Label("Label").gameObject.Fade(0, 1f, 0f, 0.3f);

		// One popup holds the server alert and the Facebook failure panels.
		GameObject popups = Root("UIPopupLoading");
		UiCamera(popups);
		MicroPopupHandler popup = popups.Popup("Popup");
		gl.alertPopupHandler = gl.popUpHandler = popup;
		AlertHandler alert = popups.Add<AlertHandler>();
		alert.alertPopupHandler = popup;
		GameObject alertPanel = alert.alertPanel = gl.alertPanel = popup.Panel("Alert");
		alert.textLabel = gl.textAlert = alertPanel.Label("Text");
		GameObject link = alertPanel.Go("Link");
		WebRedirector web = link.Add<WebRedirector>();
		link.Tap(Call(web, "GoToMyURL"));
		alert.urlLabel = link.Label("Label", "PLUS D'INFOS");
		alert.cross = alertPanel.Close(popup, Call(gl, "TweenCapotIn"));
		GameObject fbFail = gl.fbFailPanel = popup.Panel("FBFail");
		fbFail.Label("Text", "FACEBOOK NE REPOND PAS");
		fbFail.Button("Retry", Call(popup, "ClosePopup"), Call(gl, "ReInitFB")).Label("Label", "REESSAYER");
		fbFail.Button("Skip", Call(popup, "ClosePopup"), Call(gl, "SkipInitFB")).Label("Label", "CONTINUER");

		// The login popup (tagged UIPopup): GeneralLoading hands over to its LoginHandler before
		// loading the main scene.
		GameObject loginRoot = Root("UIPopup", "UIPopup");
		UiCamera(loginRoot);
		gl.loginHandler = LoginPopup(loginRoot);
		overCover.Clear();
		overCover.Add(popups.transform);
		overCover.Add(loginRoot.transform);
	}

	// The loading screen's backdrop holds a full-screen collider; its camera renders over the main
	// scene's cameras, and the first scene's popups over it.
	static Collider cover;
	static readonly List<Transform> overCover = new List<Transform>();

	// Whether the backdrop, while it shows, takes a tap meant for that object, as NGUI gives a touch
	// to the highest camera's visible collider it hits.
	public static bool Covered(GameObject go)
	{
		Transform root = go.transform.root;
		return cover != null && cover.enabled && cover.gameObject.activeInHierarchy && !Program.Hidden(cover.transform)
			&& root != cover.transform.root && !overCover.Contains(root);
	}

	// The camera and UI camera that take the taps on a root's layer.
	static void UiCamera(GameObject root)
	{
		GameObject cam = root.Go("Camera");
		cam.Add<Camera>();
		cam.Add<UICamera>();
	}

	// A login popup with its LoginHandler, in both scenes.
	static LoginHandler LoginPopup(GameObject parent)
	{
		MicroPopupHandler popup = parent.Popup("PopupLogin");
		LoginHandler login = parent.Add<LoginHandler>();
		GameObject panel = login.panelLogin = popup.Panel("PanelLogin");
		panel.Label("Text", "CONNECTEZ-VOUS POUR SAUVEGARDER VOTRE PROGRESSION");
		login.facebookButton = login.facebook = panel.Button("Facebook", Call(login, "FacebookLoginPOPUP", Arg(popup)));
		login.facebookButton.Label("Label", "CONNEXION FACEBOOK");
		login.playButton = panel.Button("Play", Call(login, "ClosePopUp"));
		login.playButton.Label("Label", "PLUS TARD");
		login.loginIndicator = panel.Go("LoginIndicator", false);
		panel.Close(popup);
		return login;
	}
}
