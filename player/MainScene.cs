// The main scene, loaded by GeneralLoading: the 2D root (menus, level, results), the map, the HUD,
// the popups, the shop and the pack window.
using System.Collections.Generic;
using UnityEngine;
using static B;

public static partial class Scenes
{
	// Where a shop category's container waits until it slides in.
	public static readonly Vector3 BelowScreen = new Vector3(0f, -800f, 0f);

	/// <summary>
	/// Builds every root of the main scene one after another, and the order matters. Later steps
	/// reach objects that earlier ones made: the HUD buttons look up the LoginHandler on the popup
	/// root, popups look up FacebookActions on Managers, the game play looks up ShopHandler, and
	/// the garage looks up CarHandler on the map. Moving a builder above the one whose objects it
	/// reads makes these lookups return null.
	/// </summary>
	static void BuildMain()
	{
		// Managers holds the scene-wide helpers. It must come first, because BuildPopups finds
		// FacebookActions here with FindObjectOfType when it wires the unlocked car's share
		// button.
		GameObject managers = Root("Managers");
		managers.Add<CoroutineHelper>();
		managers.Add<FacebookActions>();
		managers.Add<StarsHandler>();
		// The sound list is set to an empty array, so the handler starts with zero entries instead
		// of no array at all.
		managers.Add<AudioDecorEffectHandler>().sounds = new GameObject[0];
		FuelBackgroundCalculator fuelCalc = managers.Add<FuelBackgroundCalculator>();
		// The fuel timer's label is a child of Managers itself and not part of the HUD.
		fuelCalc.timeLeftLabel = managers.Label("TimeLeft");
		managers.Add<InAppPurchaseHandler>();
		managers.Add<DLCManager>();
		GameObject music = Root("MusicLevel");
		music.Add<AudioSource>();
		music.Add<AudioControllerNonStatic>();

		GameObject init = Root("InitGame");
		// GameInit is made now, but its root, HUD and background are filled in near the end, once
		// BuildRoot2D and BuildHud have made them.
		GameInit gameInit = init.Add<GameInit>();

		GameObject seq = Root("PreGameSequence");
		// There are three sequences under one root, each made by Sequence with a single empty clip
		// slot. GameNavigation takes them below as its pregame, score and gameplay sequences.
		AudioSequence pregame = Sequence(seq, "Sequence");
		AudioSequence score = Sequence(seq, "Score");
		AudioSequence gameplay = Sequence(seq, "Gameplay");

		// The popup root is tagged UIPopup. BuildPopups puts PopupHandler and LoginHandler on this
		// very object, and BuildMain reads both back with GetComponent.
		GameObject popups = Root("UIPopup", "UIPopup");
		Popups p = BuildPopups(popups);

		GameObject hud = Root("HUD");
		// BuildHud returns the hider that the shop's tween handler and GameNavigation share. The
		// Top and ShopButtons objects it makes are found again below by their path under
		// Camera/Anchor, the path that Ui lays out.
		HideHUDHandler hider = BuildHud(hud);
		// The Facebook connection on the map, showing its state.
		GameObject fb = hud.transform.Find("Camera/Anchor/Top").gameObject.Button("Facebook", Call(popups.GetComponent<LoginHandler>(), "FacebookLogin"));
		// MajOnFBConnect is given the button's label and the three texts it chooses between: one
		// offline text and two online variants.
		MajOnFBConnect fbState = fb.Add<MajOnFBConnect>();
		fbState.label = fb.Label("Label");
		fbState.offline = "CONNEXION FACEBOOK";
		fbState.onlineF = "CONNECTÉE À FACEBOOK";
		fbState.onlineM = "CONNECTÉ À FACEBOOK";
		// The settings button passes the settings panel as the argument of TogglePopUpAnimation.
		// This is the same call the panel's own X button makes, so both open and close the one
		// popup.
		hud.transform.Find("Camera/Anchor/Top").gameObject.Button("Param", Call(p.param, "TogglePopUpAnimation", Arg(p.paramPanel))).Label("Label", "REGLAGES");

		GameObject shopRoot = Root("Shop");
		// The shop must be built before the 2D root, because BuildGamePlay finds the ShopHandler
		// with FindObjectOfType.
		ShopHandler shop = BuildShop(shopRoot, hider, p);
		// The fuel alert's direct buy: the smallest tank at once, from the origin PopupHandler sets.
		GameObject buy = popups.GetComponent<PopupHandler>().fuelBuyValidation.Button("Yes", Call(p.alert, "ClosePopup"));
		// The Yes button already closes the alert; this adds ValidateFuelBuy after it, and onClick
		// runs its calls in the order they were added. A ShopCategory is added to the button only
		// to hold originShop, and the call reads that field when tapped.
		buy.GetComponent<UIButton>().onClick.Add(Call(shop, "ValidateFuelBuy", Arg(buy.Add<ShopCategory>(), "originShop")));
		buy.Label("Label", "FAIRE LE PLEIN");
		// A wall's "not enough gold" stops the shop: its way to the bank and its cross give it back.
		ShopLink(p.noMoreCoin, "Bank", ShopCategory.Category.Banque, "BANQUE").Tap(Call(shop, "EnableInteraction"), Call(p.alert, "ClosePopup"));
		// Close adds ClosePopup first and then EnableInteraction. Either way out of the panel
		// therefore gives the shop back its interaction.
		p.noMoreCoin.Close(p.alert, Call(shop, "EnableInteraction"));
		// The shop buttons are each built by ShopButton with the Map origin and a white colour,
		// under the HUD's ShopButtons object that slides down when the HUD hides.
		GameObject buttons = hud.transform.Find("Camera/Anchor/ShopButtons").gameObject;
		ShopButton(buttons, "Bank", shop, ShopCategory.Category.Banque, "BANQUE");
		GameObject boost = ShopButton(buttons, "Boost", shop, ShopCategory.Category.Boost, "BONUS");
		// BonusAvailable gets the BoxCollider that ShopButton's Tap added, an On child that starts
		// active and an Off child that starts hidden.
		BonusAvailable bonus = boost.Add<BonusAvailable>();
		bonus.collider = boost.GetComponent<BoxCollider>();
		bonus.normalButton = boost.Go("On");
		bonus.offButton = boost.Go("Off", false);
		ShopButton(buttons, "Station", shop, ShopCategory.Category.Essence, "STATION");
		ShopButton(buttons, "Garage", shop, ShopCategory.Category.Garage, "GARAGE");

		GameObject plateau = Root("PlateauRoot");
		DecorMusicHandler decorMusic = BuildPlateau(plateau, p);
		// The drag camera is the UIDraggableCamera that BuildPlateau put on Anchor/Camera.
		// GetComponentInChildren finds it because that object is active.
		shop.dragCamera = plateau.GetComponentInChildren<UIDraggableCamera>();

		// The garage's slots sit in the shop; their handler wakes after the player's car.
		CarGarageHandler garage = Root("GarageHandler").Add<CarGarageHandler>();
		// The path matches BuildShop: the Categories object holds one child per category, named by
		// its enum name. The garage comes after the map because Garage looks up the CarHandler
		// that BuildPlateau made.
		garage.carGarages = Garage(shopRoot.transform.Find("Camera/Anchor/Categories/Garage").gameObject);

		GameObject root2D = Root("UI Root (2D)");
		// BuildRoot2D uses the popups' anchor and the alert. Its tutorials use the tuto popup, so
		// it needs the Popups record filled by BuildPopups.
		GameNavigation nav = BuildRoot2D(root2D, p);
		nav.HUD = hud;
		nav.HUDHider = hider;
		nav.plateauUI = plateau;
		nav.pregameSequence = pregame;
		nav.scoreSequence = score;
		// Only one gameplay sequence is listed, the one made above.
		nav.gameplaySequences = new List<AudioSequence> { gameplay };
		// The results' music starts once they have slid in.
		foreach (UITweener t in nav.statItem.GetComponents<UITweener>()) if (t.tweenGroup == 0) t.onFinished.Add(Call(score, "LaunchSequence"));
		nav.decorMusicHandler = decorMusic;

		// GameInit gets the 2D root, the HUD and, below, the level background object carrying its
		// group 1 fade-in.
		gameInit.root = root2D;
		gameInit.hud = hud;
		// The background is found by the path BuildRoot2D built: Camera/Anchor/BackGroundGame.
		GameObject background = root2D.transform.Find("Camera/Anchor/BackGroundGame").gameObject;
		gameInit.alphaBackGroundGameTween = background;

		GameObject dlc = Root("DLC");
		// The DLC window is a root of its own with its own camera and anchor, built last.
		BuildDlcWindow(dlc);
	}

	static AudioSequence Sequence(GameObject parent, string name)
	{
		// Each sequence has two sources: the main one on its own object and a second on a child
		// named Second.
		GameObject go = parent.Go(name);
		AudioSequence s = go.Add<AudioSequence>();
		// The clip list holds one empty entry, so its length is 1 and not 0.
		s.clips = new AudioClip[] { null };
		s.source = go.Add<AudioSource>();
		s.secondSource = go.Go("Second").Add<AudioSource>();
		return s;
	}

	// A 2D root as NGUI lays one out: the root, its camera and UI camera (each off where the game
	// turns it on without the other) and an anchor holding the panels.
	static GameObject Ui(GameObject root, bool cameraOn, bool inputOn = true)
	{
		// Ui adds UIRoot, then a Camera child with Camera and UICamera, and returns the Anchor
		// under it. The popups, HUD and DLC window pass true; the shop passes false for both; the
		// 2D root passes a camera that is off but input that is on.
		root.Add<UIRoot>();
		GameObject cam = root.Go("Camera");
		cam.Add<Camera>().enabled = cameraOn;
		cam.Add<UICamera>().enabled = inputOn;
		return cam.Go("Anchor");
	}

	// The popups of the main scene, on the object tagged UIPopup.
	class Popups
	{
		/// <summary>
		/// size1, alert, round, sizeOne, tuto and param are the popups other builders attach panels
		/// to. The fields below are panels and a label that BuildPlateau and BuildRoot2D hand on to
		/// their components.
		/// </summary>
		public MicroPopupHandler size1, alert, round, sizeOne, tuto, param;
		public GameObject anchor, paramPanel;
		public GameObject noMoreCoin, friendRequestAlready, roundPanel, unlockedCar, stepGiveGold, worldUnavailable;
		public UILabel roundLabel;
	}

	/// <summary>
	/// Fills the popup root with its popups and panels, setting PopupHandler's fields as it goes.
	/// It returns the record that BuildMain, BuildShop, BuildPlateau and BuildRoot2D use. Panels
	/// needing the shop, such as noMoreCoin's exits and the fuel Yes button, are finished in
	/// BuildMain.
	/// </summary>
	static Popups BuildPopups(GameObject root)
	{
		GameObject anchor = Ui(root, true);
		Popups p = new Popups();
		// PopupHandler must be on the root before LoginPanelIn runs, because that method fetches
		// it with GetComponent to wire the Play button.
		PopupHandler ph = root.Add<PopupHandler>();
		ph.rootPanel = anchor;
		ph.inputInterceptor = anchor.Go("InputInterceptor").Add<BoxCollider>();
		// The input interceptor starts disabled. The size-1 popup gets the same object as its own
		// interceptor just below.
		ph.inputInterceptor.enabled = false;

		// The size-1 popup: login nag and fuel alert.
		MicroPopupHandler size1 = p.size1 = ph.microPopupHandlerTaille1 = anchor.Popup("PopupTaille1");
		size1.inputInterceptor = ph.inputInterceptor.gameObject;
		ph.popupPreGameHandler = anchor.Add<PopupPreGameHandler>();
		// LoginPanelIn adds the LoginHandler to the popup root, the one BuildMain's Facebook
		// button calls.
		ph.panelLogin = LoginPanelIn(root, size1);

		GameObject fuel = ph.panelAlertFuel = size1.Panel("PanelAlertFuel");
		PopupAlertFuel paf = fuel.Add<PopupAlertFuel>();
		paf.popupHandler = ph;
		paf.standardText = fuel.Label("StandardText").gameObject;
		paf.timerText = fuel.Label("TimerText").gameObject;
		// The value list starts empty rather than unset.
		paf.values = new HUDMajValue[0];
		paf.inviteButton = fuel.Button("Invite", Call(paf, "ClickInvit"));
		paf.inviteButton.Label("Label", "INVITER DES AMIS");
		// The invite button also carries a FacebookInvitationController.
		paf.inviteButton.Add<FacebookInvitationController>();
		paf.purchaseButton = fuel.Button("Purchase", Call(ph, "HandleDirectBuyClick"));
		paf.purchaseButton.Label("Label", "FAIRE LE PLEIN");
		// A ShopLink to the fuel station; like every ShopLink, its origin is LowFuel.
		paf.stationButton = ShopLink(fuel, "Station", ShopCategory.Category.Essence, "STATION ESSENCE");
		paf.loadingIndicator = fuel.Go("Loading", false);
		GameObject x = ph.XFuelRoot = fuel.Button("XFuel");
		ph.XFuelText = x.Label("Text", "JOUER QUAND MEME").gameObject;
		ph.XFuelCross = x.Go("Cross");
		// The XFuel button has two handlers. UIButton's calls come from Button, which adds none
		// here, and the UIEventTrigger's click calls ShowAd on a LowFuelAd added to the same
		// object.
		x.Add<UIEventTrigger>().onClick.Add(Call(x.Add<LowFuelAd>(), "ShowAd")); // playing anyway shows an ad
		FuelFillByVideo video = ph.videoFuelFiller = fuel.Add<FuelFillByVideo>();
		video.popupHandler = size1;
		video.buttonVideo = fuel.Button("Video", Call(video, "AskVideo"));
		video.buttonVideo.Label("Label", "REGARDER UNE VIDEO");
		// The video filler and the fuel alert share one invite button object.
		video.buttonFB = paf.inviteButton;

		// The alert popup: money, steps and rewards.
		MicroPopupHandler alert = p.alert = ph.alertPopup = anchor.Popup("PopupAlert");
		ph.fuelBuyValidation = alert.Panel("FuelBuyValidation");
		ph.fuelBuyValidation.Label("Text", "ACHETER DU CARBURANT ?");
		// The Yes button of this panel is added later in BuildMain, because it calls the shop.
		ph.fuelBuyValidation.Close(alert);
		ph.goToBank = alert.Panel("GoToBank");
		ph.goToBank.Label("Text", "PAS ASSEZ D'OR");
		// Tapping the bank link closes the alert; the calls run in the order described in
		// ShopLink.
		ShopLink(ph.goToBank, "Bank", ShopCategory.Category.Banque, "BANQUE").Tap(Call(alert, "ClosePopup"));
		ph.goToBank.Close(alert);
		// No close or bank link is added here. BuildMain adds both, because they also call the
		// shop's EnableInteraction.
		p.noMoreCoin = alert.Panel("NoMoreCoin");
		p.noMoreCoin.Label("Text", "PAS ASSEZ D'OR");
		p.friendRequestAlready = alert.Panel("FriendRequestAlready");
		p.friendRequestAlready.Label("Text", "AMIS DEJA INVITES");
		// This is a bare UIButton with no collider and no calls, unlike the ones made by Button or
		// Tap.
		p.friendRequestAlready.Go("Button").Add<UIButton>();
		p.friendRequestAlready.Close(alert);
		p.stepGiveGold = alert.Panel("StepGiveGold");
		p.stepGiveGold.Label("Text", "VOUS GAGNEZ");
		p.stepGiveGold.Go("StickerTextBot").Label("GoldValue");
		p.stepGiveGold.Close(alert);
		paf.tryFBAgainPopUpHandler = alert;
		paf.tryFBAgainPopUp = alert.Panel("TryFBAgain");
		paf.tryFBAgainPopUp.Label("Text", "CES AMIS ONT DEJA ETE INVITES");
		// A child named Data carries the invitation type, FUEL_GAIN, next to the retry button.
		paf.tryFBAgainPopUp.Go("Data").Add<FacebookInvitData>().invitationType = FacebookActions.INVITATION_TYPE.FUEL_GAIN;
		// Button adds the collider and UIButton but no calls here.
		paf.tryFBAgainButton = paf.tryFBAgainPopUp.Button("Button").GetComponent<UIButton>();
		paf.tryFBAgainButton.gameObject.Label("Label", "INVITER D'AUTRES AMIS");
		paf.tryFBAgainPopUp.Close(alert);
		paf.popupAlert = alert;
		paf.continueFacebookPanel = alert.Panel("ContinueFacebook");
		paf.continueFacebookPanel.Label("Text", "LE PLEIN EST FAIT !");
		// The Play button closes the alert first, then calls GoPlay.
		paf.continueFacebookPanel.Button("Play", Call(alert, "ClosePopup"), Call(ph, "GoPlay")).Label("Label", "JOUER");
		p.worldUnavailable = alert.Panel("WorldUnavailable");
		p.worldUnavailable.Label("Text", "MONDE BIENTOT DISPONIBLE");
		p.worldUnavailable.Close(alert);
		PopupWorldUnavailable pwu = anchor.Add<PopupWorldUnavailable>();
		pwu.popupAlert = alert;
		// PopupWorldUnavailable gets the alert and the panel it shows, and sits on the anchor.
		pwu.popupWorldUnavailable = p.worldUnavailable;

		MicroPopupHandler round = p.round = anchor.Popup("PopupRound");
		// The round panel and its label are handed to PartialLevelBuilder in BuildPlateau.
		p.roundPanel = round.Panel("Round");
		p.roundLabel = p.roundPanel.Label("Text");
		p.roundPanel.Close(round);
		MicroPopupHandler sizeOne = p.sizeOne = anchor.Popup("PopupSizeOne");
		p.unlockedCar = sizeOne.Panel("UnlockedCar");
		p.unlockedCar.Label("Text", "NOUVELLE VOITURE !");
		// FindObjectOfType finds the FacebookActions added to Managers, which BuildMain made
		// before this runs.
		p.unlockedCar.Button("Share", Call(Object.FindObjectOfType<FacebookActions>(), "FBPublish")).Label("Label", "PARTAGER");
		p.unlockedCar.Close(sizeOne);

		MicroPopupHandler wait = ph.waitPopupHandler = anchor.Popup("PopupWait");
		ph.waitPopup = wait.Panel("Wait");
		// The wait panel gets no close button.
		ph.waitPopup.Label("Text", "CONNEXION EN COURS");

		// Settings: music and sound effects, each a slider that a tap flips (SliderButton knows
		// which by the name two levels up); the popup slides in and out by TogglePopUpAnimation.
		MicroPopupHandler param = p.param = anchor.Popup("PopupParam");
		GameObject settings = p.paramPanel = param.Panel("Param");
		// Each tuple is an object name and its label text. Every setting gets the same
		// Toggle/Slider structure, two levels under the setting's object.
		foreach (var s in new[] { ("Musique", "MUSIQUE"), ("EffetSonore", "EFFETS SONORES") })
		{
			GameObject setting = settings.Go(s.Item1);
			setting.Label("Label", s.Item2);
			GameObject toggle = setting.Go("Toggle");
			SliderButton sb = toggle.Add<SliderButton>();
			sb.slider = toggle.Go("Slider").Add<UISlider>();
			// The tap sits on the slider's object, so it is that collider that calls ClickToggle.
			sb.slider.gameObject.Tap(Call(sb, "ClickToggle"));
		}
		// The X passes the settings panel to TogglePopUpAnimation instead of calling ClosePopup,
		// matching the HUD's settings button.
		settings.Button("X", Call(param, "TogglePopUpAnimation", Arg(settings)));

		// The request to rate the game, every 21 levels.
		ReviewAsker review = anchor.Add<ReviewAsker>();
		review.popupHandler = alert;
		review.panelReview = alert.Panel("Review");
		review.panelReview.Label("Text", "VOUS AIMEZ LE JEU ? DONNEZ-LUI UNE NOTE !");
		GameObject rate = review.panelReview.Button("Rate", Call(alert, "ClosePopup"));
		// Rate first closes the alert (added by Button), then calls GoToMyURL on a WebRedirector
		// on the same object.
		rate.GetComponent<UIButton>().onClick.Add(Call(rate.Add<WebRedirector>(), "GoToMyURL"));
		rate.Label("Label", "NOTER");
		review.panelReview.Close(alert);

		// Tutorials, shown over the level and over the map.
		p.tuto = anchor.Popup("PopupTuto");
		// The anchor is kept so that BuildRoot2D and BuildStats can put reward and tutorial
		// components beside the popups.
		p.anchor = anchor;

		// The end-of-level reward, paid at once or after a video.
		AfterGameRewardHandler reward = anchor.Add<AfterGameRewardHandler>();
		// The reward handler shows its panel in the round popup.
		reward.popupRoundHandler = round;
		GameObject ask = reward.popUpAskingForVideo = round.Panel("AskingForVideo");
		reward.labelWinning = ask.Label("Winning");
		GameObject yes = ask.Button("Yes", Call(reward, "AnswerYes"));
		// The Yes button's pusher has three sprite states; only Pushed starts hidden.
		ButtonPusher pusher = reward.buttonPusherAskingForVideo = yes.Add<ButtonPusher>();
		pusher.buttonUnpushed = yes.Sprite("Unpushed").gameObject;
		pusher.buttonPushed = yes.Sprite("Pushed", false).gameObject;
		pusher.buttonUnpushedLighted = yes.Sprite("Lighted").gameObject;
		pusher.label = yes.Label("Label", "REGARDER UNE VIDEO");
		// No calls AnswerNo; unlike Yes, it has no pusher.
		ask.Button("No", Call(reward, "AnswerNo")).Label("Label", "NON MERCI");

		// Daily reward.
		DailyRewardHandler daily = anchor.Add<DailyRewardHandler>();
		daily.microPopup = alert;
		daily.panelPopupReward = alert.Panel("DailyReward");
		// The daily amount label shows the value between a "+" prefix and an " OR" suffix. It is
		// set only once, since everyFrames is left false.
		daily.labelToUpdate = Value(daily.panelPopupReward, "Amount", HUDMajValue.HUDPART.dailyReward, "+", " OR");
		daily.panelPopupReward.Close(alert);
		// The record goes back to BuildMain and on to the later builders.
		return p;
	}

	// A popup's way to a shop category: EventBinder wires the category and the popup's close.
	static GameObject ShopLink(GameObject panel, string name, ShopCategory.Category category, string label)
	{
		// Builds a link whose tap target is set by EventBinder and ShopCategory, not by calls
		// given here. Callers append their own calls with Tap afterwards.
		GameObject go = panel.Go(name);
		go.Tap(); // the button's own calls come before the category opens
		go.Add<UIEventTrigger>();
		ShopCategory sc = go.Add<ShopCategory>();
		sc.category = category;
		// Every ShopLink has the LowFuel origin, including the bank links on the "not enough gold"
		// panels.
		sc.originShop = ShopHandler.OriginShop.LowFuel;
		go.Add<EventBinder>();
		go.Label("Label", label);
		return go;
	}

	// The login nag, in a popup of the main scene, with the main scene's LoginHandler.
	static GameObject LoginPanelIn(GameObject root, MicroPopupHandler popup)
	{
		// LoginHandler goes on the popup root, beside PopupHandler.
		LoginHandler login = root.Add<LoginHandler>();
		GameObject panel = login.panelLogin = popup.Panel("PanelLogin");
		panel.Label("Text", "CONNECTEZ-VOUS POUR SAUVEGARDER VOTRE PROGRESSION");
		// facebook and facebookButton are the same object. Its call passes the popup as an
		// argument.
		login.facebookButton = login.facebook = panel.Button("Facebook", Call(login, "FacebookLoginPOPUP", Arg(popup)));
		login.facebookButton.Label("Label", "CONNEXION FACEBOOK");
		// Play closes the popup, then calls GoPlay on the PopupHandler that BuildPopups added
		// before calling this.
		login.playButton = panel.Button("Play", Call(popup, "ClosePopup"), Call(root.GetComponent<PopupHandler>(), "GoPlay"));
		login.playButton.Label("Label", "JOUER");
		login.loginIndicator = panel.Go("LoginIndicator", false);
		// The settings and roll-back popups point to the same popup and the same login panel.
		login.paramPopupHandler = login.popUpFBRollBackHandler = popup;
		login.popUpParam = login.popUpFBRollBack = panel;
		return panel;
	}

	/// <summary>
	/// Puts a label and an HUDMajValue on a new child. executeOnlyOnce is the opposite of
	/// everyFrames: the default updates once, and passing true keeps it updating. The HUD counters
	/// pass true.
	/// </summary>
	static HUDMajValue Value(GameObject parent, string name, HUDMajValue.HUDPART part, string prefix = "", string sufix = "", bool everyFrames = false)
	{
		GameObject go = parent.Go(name);
		go.Add<UILabel>();
		HUDMajValue v = go.Add<HUDMajValue>();
		v.part = part;
		v.prefix = prefix;
		v.sufix = sufix;
		// The pack size is given as string.Empty rather than left null.
		v.packSize = string.Empty;
		v.executeOnlyOnce = !everyFrames;
		return v;
	}

	// The HUD over the map: fuel, gold, stars, the fuel timer and the shop buttons.
	static HideHUDHandler BuildHud(GameObject root)
	{
		// Both the camera and input are on for the HUD.
		GameObject anchor = Ui(root, true);
		HideHUDHandler hider = root.Add<HideHUDHandler>();
		GameObject top = anchor.Go("Top");
		// The fuel value gets an "L" suffix; the other counters have none.
		Value(top, "Fuel", HUDMajValue.HUDPART.fuel, "", "L", true);
		Value(top, "FuelTimer", HUDMajValue.HUDPART.fuelTimer, "", "", true);
		Value(top, "Gold", HUDMajValue.HUDPART.gold, "", "", true);
		Value(top, "Stars", HUDMajValue.HUDPART.stars, "", "", true);
		GameObject shopButtons = anchor.Go("ShopButtons");
		// Both hide tweens are group 0 and start at the rest position. Top moves 300 up and the
		// shop buttons 300 down.
		hider.tweens = new[] { top.Move(0, Vector3.zero, new Vector3(0f, 300f, 0f)) };
		hider.tweensHUDShop = new[] { shopButtons.Move(0, Vector3.zero, new Vector3(0f, -300f, 0f)) };
		return hider;
	}

	// Buttons that open a shop category, as ShopCategory describes it.
	static GameObject ShopButton(GameObject parent, string name, ShopHandler shop, ShopCategory.Category category, string label)
	{
		// The ShopCategory on the button holds the values that the tap passes to OpenCategory.
		GameObject go = parent.Go(name);
		ShopCategory sc = go.Add<ShopCategory>();
		sc.category = category;
		sc.originShop = ShopHandler.OriginShop.Map;
		sc.color = Color.white;
		// Each Arg names a field of sc, so the value passed is the field's value at the time of
		// the tap.
		go.Tap(Call(shop, "OpenCategory", Arg(sc, "category"), Arg(sc, "originShop"), Arg(sc, "color")));
		go.Label("Label", label);
		return go;
	}

	/// <summary>
	/// Builds the shop's panels, categories, packs and popups under a root whose camera and input
	/// start off. It returns the handler that BuildMain wires to the HUD buttons and popups.
	/// </summary>
	static ShopHandler BuildShop(GameObject root, HideHUDHandler hider, Popups p)
	{
		GameObject anchor = Ui(root, false, false);
		GameObject shopGo = anchor.Go("ShopHandler");
		ShopHandler shop = shopGo.Add<ShopHandler>();
		shopGo.Add<FuelShopHandler>();
		shop.shopTweenHandler = shopGo.Add<ShopTweenHandler>();
		shop.shopTweenHandler.HUDHandler = hider;
		// The background colour tween is group 0 and starts disabled, as every tween from Tween
		// does.
		shop.backgroundTexture = anchor.Go("Background").Add<UITexture>().gameObject.Tween<TweenColor>(0);
		shop.EventInterceptor = anchor.Go("EventInterceptor").Add<BoxCollider>();
		// The event interceptor starts disabled.
		shop.EventInterceptor.enabled = false;
		shop.Opaque = anchor.Go("Opaque");
		shop.Opaque.Add<UITexture>();
		// The opaque layer fades from 0 to 0.6 in group 0.
		shop.Opaque.Fade(0, 0f, 0.6f);
		// The bank amount label shows gold with no prefix or suffix and is set only once.
		shop.bankAmount = Value(anchor, "BankAmount", HUDMajValue.HUDPART.gold);

		shop.shopTweenHandler.openers = new List<CategoryTween>();
		shop.shopTweenHandler.closers = new List<CategoryTween>();
		GameObject cats = anchor.Go("Categories");
		GameObject back = anchor.Go("Back");
		// The back button opens the Carte category with the Map origin, the way back to the map.
		ShopButton(back, "Map", shop, ShopCategory.Category.Carte, "RETOUR");
		List<GameObject> catList = new List<GameObject>();
		// A category's container waits below the screen, slides in (group 1) and out (group 0), then
		// goes inactive.
		void Slide(ShopCategory.Category c, GameObject container)
		{
			// Starts at BelowScreen, 800 units down, so the container is out of view until group 1
			// plays.
			container.transform.localPosition = BelowScreen;
			container.Move(1, BelowScreen, Vector3.zero);
			// After the slide out, DisableObject receives the container itself.
			container.Move(0, Vector3.zero, BelowScreen).onFinished.Add(Call(shop.shopTweenHandler, "DisableObject", Arg(container)));
			// Each call adds one opener and one closer entry for the category. Boost calls it
			// twice, once for Freeze and once for Slow, so it gets two of each.
			shop.shopTweenHandler.openers.Add(new CategoryTween { category = c, tweenContainers = new List<GameObject> { container }, tweenGroup = 1 });
			shop.shopTweenHandler.closers.Add(new CategoryTween { category = c, tweenContainers = new List<GameObject> { container }, tweenGroup = 0 });
		}
		// This order sets the catList indices used below: Banque 0, Boost 1, Essence 2, Garage 3.
		// The bank packs go under index 0, the fuel tanks under 2 and the boosters under 1.
		foreach (ShopCategory.Category c in new[] { ShopCategory.Category.Banque, ShopCategory.Category.Boost, ShopCategory.Category.Essence, ShopCategory.Category.Garage })
		{
			// The boosters' category stays; its containers are Freeze and Slow (below), the only
			// tweens ShopTweenHandler plays for it.
			GameObject cat = cats.Go(c.ToString(), c == ShopCategory.Category.Boost);
			// Every category is listed in shop.categories, Boost included.
			catList.Add(cat);
			// Boost's own object gets no slide and no title.
			if (c == ShopCategory.Category.Boost) continue;
			Slide(c, cat);
			// The title is the enum name in upper case; Banque, for example, shows "BANQUE".
			cat.Label("Title", c.ToString().ToUpper());
		}
		// The array keeps the loop's order.
		shop.categories = catList.ToArray();
		// Packs of the bank and of the station, named as HUDMajValue reads them; the price, amount
		// and description labels sit where it looks for the pack's name.
		string[] packs = { "SmallPack", "MediumPack", "MegaPack" };
		shop.listGoldItems = new List<GoldAmount>();
		// The loop runs for i = 0, 1 and 2 and builds one bank pack and one fuel tank each time.
		for (int i = 0; i < packs.Length; i++)
		{
			GameObject gold = catList[0].Go(packs[i]);
			GoldAmount amount = gold.Add<GoldAmount>();
			shop.listGoldItems.Add(amount);
			// The tap passes the GoldAmount's itemGold field, read at the time of the tap.
			gold.Tap(Call(shop, "BuyGold", Arg(amount, "itemGold")));
			GameObject sticker = gold.Go("Sticker");
			// The price label has a " €" suffix; amount and description have none.
			Value(sticker.Go("Price"), "Label", HUDMajValue.HUDPART.goldPackValue, "", " €");
			Value(sticker.Go("Amount"), "Label", HUDMajValue.HUDPART.goldPackAmount);
			Value(gold.Go("Description"), "Label", HUDMajValue.HUDPART.goldPackDescription);

			GameObject tank = catList[2].Go(packs[i]);
			FuelShopProperty size = tank.Add<FuelShopProperty>();
			// The index is cast to the enum, so pack 0 gets enum value 0, pack 1 value 1 and pack
			// 2 value 2.
			size.fuelShopQuantity = (FuelShopProperty.FuelShopQuantity)i;
			tank.Tap(Call(shop, "BuyFuel", Arg(size, "fuelShopQuantity")));
			GameObject tankSticker = tank.Go("Sticker");
			// The tank's price label sits one level deeper, under Price/Value, and ends in " OR".
			Value(tankSticker.Go("Price").Go("Value"), "Label", HUDMajValue.HUDPART.fuelPackValue, "", " OR");
			Value(tankSticker.Go("Amount"), "Label", HUDMajValue.HUDPART.fuelPackSimpleAmount);
			Value(tankSticker.Go("Description"), "Label", HUDMajValue.HUDPART.fuelPackDescription);
		}
		// Boosters: the first offer of freeze and of slow, its quantity read by BonusQuantifieur.
		foreach (var b in new[] { ("Freeze", "BuyFreeze", BonusHandler.bonusType.freeze, HUDMajValue.HUDPART.freezePackValue, HUDMajValue.HUDPART.freezePackDescription),
			("Slow", "BuySlow", BonusHandler.bonusType.slow, HUDMajValue.HUDPART.slowPackValue, HUDMajValue.HUDPART.slowPackDescription) })
		{
			// Each booster container starts hidden below Boost and slides as part of the Boost
			// category.
			GameObject boost = catList[1].Go(b.Item1, false);
			Slide(ShopCategory.Category.Boost, boost);
			HUDMajValue price = Value(boost, "Price", b.Item4, "", " OR");
			// The BonusQuantifieur sits on the price label's object and is told which bonus it
			// counts.
			BonusQuantifieur q = price.gameObject.Add<BonusQuantifieur>();
			q.bonus = b.Item3;
			// Tapping calls BuyFreeze or BuySlow with the quantifier's quantity field.
			boost.Tap(Call(shop, b.Item2, Arg(q, "quantity")));
			Value(boost, "Description", b.Item5);
		}

		MicroPopupHandler alert = anchor.Popup("PopupShop");
		// Both alert fields point to the same popup, and panelAlertPopup to its object.
		shop.alertPopUpHandler = shop.alertPopUpHandler2 = alert;
		shop.panelAlertPopup = alert.gameObject;
		foreach (string name in new[] { "ReturnToBonus", "ReturnToFuel", "BonusConfirmation", "FuelConfirmation", "NoMoreCoin", "NoInternet", "NoFBNoGold", "NoAd", "ContinueWithFacebook" })
		{
			GameObject panel = alert.Panel(name);
			panel.Label("Text", name);
			panel.Close(alert);
			// Each name is set through reflection into ShopHandler's public field "panel" + name;
			// NoMoreCoin, for example, goes into panelNoMoreCoin. A name with no such public field
			// makes GetField return null and the call throw.
			typeof(ShopHandler).GetField("panel" + name).SetValue(shop, panel);
		}
		// A ShopCategory on the confirmation panel holds the Shop origin passed to
		// ValidateFuelBuy.
		ShopCategory origin = shop.panelFuelConfirmation.Add<ShopCategory>();
		origin.originShop = ShopHandler.OriginShop.Shop;
		// The buy is validated first and the alert closed after, in the order the calls are given.
		shop.panelFuelConfirmation.Button("Yes", Call(shop, "ValidateFuelBuy", Arg(origin, "originShop")), Call(alert, "ClosePopup")).Label("Label", "ACHETER");
		shop.panelBonusConfirmation.Button("Yes", Call(shop, "ValidateBonusBuy"), Call(alert, "ClosePopup")).Label("Label", "ACHETER");
		// A second popup for purchases in progress, with its own backdrop.
		shop.syntheAchat = anchor.Popup("PopupSyntheAchat");
		shop.achatProcessing = shop.syntheAchat.Panel("Processing");
		shop.achatProcessing.Label("Text", "TRAITEMENT EN COURS");
		shop.syntheAchat.transform.Find("PanelFond").gameObject.Fade(0, 0f, 1f); // found by GetComponentInChildren while the panel is hidden
		TutoPallier tuto = shop.tutoPallier = shopGo.Add<TutoPallier>();
		tuto.popup = alert;
		// The tier tutorial panel sits in the shop's alert popup.
		tuto.panel = alert.Panel("TutoPallier");

		return shop;
	}

	// The map: its camera, the panel that keeps the camera on the car, the worlds' root and the
	// player's and friends' cars.
	static DecorMusicHandler BuildPlateau(GameObject plateau, Popups p)
	{
		// The map's root is a UIRoot whose Anchor holds the camera and panels, with no Ui helper.
		plateau.Add<UIRoot>();
		GameObject anchor = plateau.Go("Anchor");
		GameObject cam = anchor.Go("Camera");
		Camera camera = cam.Add<Camera>();
		// The map camera starts disabled, while its UICamera, zoom and drag stay on.
		camera.enabled = false;
		cam.Add<UICamera>();
		cam.Add<ZoomManager>();
		UIDraggableCamera drag = cam.Add<UIDraggableCamera>();
		GameObject panel = anchor.Go("PlateauPanel");
		panel.Add<UIPanel>();
		DraggablePanelAdjust adjust = panel.Add<DraggablePanelAdjust>();
		// The panel adjuster follows the draggable camera.
		adjust.scrollView = drag;
		GameObject dragable = panel.Go("DragablePanel");
		dragable.Add<UIPanel>();
		// The worlds' root, found again by name for CarHandler.levels.
		dragable.Go("AnchorPaysages");
		dragable.Go("DraggableBackground").Add<UIWidget>();

		GameObject car = dragable.Go("Car");
		car.Add<UIWidget>();
		// The car's move tween lasts 2 s and its turn 0.5 s, both in group 0.
		car.Tween<TweenPosition>(0, 2f);
		car.Tween<TweenRotation>(0, 0.5f);
		CarHandler ch = car.Add<CarHandler>();
		ch.levels = dragable.transform.Find("AnchorPaysages");
		ch.panelAdjust = adjust;
		ch.carGFX = car.Go("CarGFX");
		// The car is given as both the sprite and the panel to follow.
		adjust.spriteCar = adjust.panelCar = car;

		FriendCarMapHandler friends = dragable.Add<FriendCarMapHandler>();
		friends.minimalOffset = 40f;
		friends.maxCarPerLevel = 3;
		// The array has three slots, equal to maxCarPerLevel; each slot gets a hidden object with
		// its own car graphic.
		friends.friendCars = new FriendCarMap[3];
		for (int i = 0; i < friends.friendCars.Length; i++)
		{
			GameObject f = dragable.Go("FriendCar" + i, false);
			f.Add<UIWidget>();
			FriendCarMap fc = friends.friendCars[i] = f.Add<FriendCarMap>();
			fc.carGFX = f.Go("CarGFX");
		}

		PartialLevelBuilder plb = plateau.Add<PartialLevelBuilder>();
		// PartialLevelBuilder gets the popups and panels from the Popups record, so BuildPopups
		// must have run.
		plb.alertPopupHandler = p.alert;
		plb.noMoreCoinPanel = p.noMoreCoin;
		plb.panelFriendRequestAlready = p.friendRequestAlready;
		plb.roundPopupHandler = p.round;
		plb.sizeOnePopup = p.sizeOne;
		plb.roundPanel = p.roundPanel;
		plb.roundPanelLabel = p.roundLabel;
		plb.unlockedCar = p.unlockedCar;
		plb.stepGiveGoldPanel = p.stepGiveGold;
		// The camera to shake is the map camera made above.
		plb.cameraShaked = camera;
		plb.basicTextureBackgroundPath = "Textures/";
		plb.gamePlayBackground = anchor.Go("GamePlayBackground").Add<UITexture>();
		GameObject bg = cam.Go("Background");
		bg.Add<MeshFilter>();
		plb.cameraBackground = bg.Add<MeshRenderer>();
		// The material is loaded from Resources by path; Resources.Load returns null if nothing is
		// found.
		plb.cameraBackground.sharedMaterial = Resources.Load<Material>("Materials/CameraBackground");
		// The DLC audio source sits on the map's root.
		plb.DLCSource = plateau.Add<AudioSource>();

		// One music per world, faded in when its world is shown.
		DecorMusicHandler music = plateau.Add<DecorMusicHandler>();
		music.anchorTransform = anchor.transform;
		List<DecorSound> sounds = new List<DecorSound>();
		// One child per name of GameStatus.DECORS, named "Music" plus that name, each with its own
		// source and fade-out manager.
		foreach (string decor in System.Enum.GetNames(typeof(GameStatus.DECORS)))
		{
			GameObject m = plateau.Go("Music" + decor);
			AudioSource src = m.Add<AudioSource>();
			m.Add<FadeOutManager>();
			sounds.Add(new DecorSound { sourceMusic = src, decorName = decor });
		}
		// The handler gets the list in enum order.
		music.decors = sounds.ToArray();
		return music;
	}

	// The pack (DLC) window and its entries.
	static void BuildDlcWindow(GameObject root)
	{
		// The pack window has its own camera and input, both on.
		GameObject anchor = Ui(root, true);
		DLCWindow w = root.Add<DLCWindow>();
		// The entry prefab is loaded from Resources for the window's grid.
		w.dlcEntryPrefab = Resources.Load<GameObject>("Prefabs/DLCEntry");
		GameObject button = anchor.Go("WindowButton");
		button.Tap(Call(w, "ToggleWindow"));
		w.windowButtonLabel = button.Label("Label", "+ DE QUIZZ");
		// The background fades from 0 to 0.6 in group 0.
		w.backgroundAlphaTweener = anchor.Go("Background").Add<UITexture>().gameObject.Fade(0, 0f, 0.6f);
		GameObject window = w.window = anchor.Go("Window", false);
		// The window starts hidden, and its group 0 mover brings it from 800 below to the rest
		// position.
		w.windowMover = window.Move(0, new Vector3(0f, -800f, 0f), Vector3.zero);
		w.scrollView = window.Add<UIScrollView>();
		w.DLCGrid = window.Go("Grid").Add<UIGrid>();
		// An empty list of tweens.
		w.trucsADegager = new TweenPosition[0];
		GameObject restore = window.Button("Restore", Call(w, "RestoreDLCS"));
		restore.Label("Label", "RESTAURER MES ACHATS");
		// A popup for when no pack is available, with a try-again button and a hidden loading
		// indicator.
		MicroPopupHandler empty = w.popupDLCEmptyHandler = anchor.Popup("PopupDLCEmpty");
		w.popupReGetBundle = empty.Panel("ReGetBundle");
		w.popupReGetBundle.Label("Text", "AUCUN PACK DISPONIBLE");
		w.buttonTryAgain = w.popupReGetBundle.Button("TryAgain", Call(w, "ReGetBundle"));
		w.buttonTryAgain.Label("Label", "REESSAYER");
		w.indicatorLoading = w.popupReGetBundle.Go("Loading", false);
		w.popupReGetBundle.Close(empty);
		// A purchase-in-progress popup separate from the shop's one.
		w.syntheAchat = anchor.Popup("PopupSyntheAchat");
		w.panelSyntheAchat = w.syntheAchat.Panel("SyntheAchat");
		w.panelSyntheAchat.Label("Text", "ACHAT EN COURS");
	}

	// An entry of the pack window: title, description and the button that buys, downloads or opens
	// the pack (DLCEntry takes the tap itself).
	static GameObject DlcEntry()
	{
		// Built as a root, not under a parent.
		GameObject e = Root("DLCEntry");
		e.Add<BoxCollider>();
		DLCEntry entry = e.Add<DLCEntry>();
		entry.DLCLabelObject = e.Label("Title");
		entry.DLCDescriptionObject = e.Label("Description");
		GameObject b = e.Go("Button");
		// The pusher's unpushed, pushed and reflection sprites are the same ones DLCEntry holds;
		// only Pushed starts hidden.
		ButtonPusher pusher = entry.buttonPusher = b.Add<ButtonPusher>();
		entry.normalButton = b.Sprite("Unpushed");
		pusher.buttonUnpushed = entry.normalButton.gameObject;
		entry.pushedButton = b.Sprite("Pushed", false);
		pusher.buttonPushed = entry.pushedButton.gameObject;
		entry.buttonReflet = pusher.reflet = b.Sprite("Reflet");
		// Each of the three button sprites gets a 0.2 s width tween in group 0.
		foreach (UIWidget wdg in new UIWidget[] { entry.normalButton, entry.pushedButton, entry.buttonReflet }) wdg.gameObject.Tween<TweenWidth>(0, 0.2f);
		entry.DLCActionLabelObject = pusher.label = b.Label("Label");
		// The action label fades from 1 to 0 in 0.2 s.
		entry.DLCActionLabelObject.gameObject.Fade(0, 1f, 0f, 0.2f);
		e.Go("Progress").Add<UIProgressBar>();
		// The only collider listed is the root's BoxCollider.
		entry.colliders = new Collider[] { e.GetComponent<BoxCollider>() };
		return e;
	}

	/// <summary>
	/// The widget starts invisible, and its group 0 tween fades it up to 0.7 when played.
	/// </summary>
	static SemiBackground Semi(GameObject parent, string name)
	{
		GameObject go = parent.Go(name);
		go.Add<UITexture>().alpha = 0f;
		go.Fade(0, 0f, 0.7f);
		return go.Add<SemiBackground>();
	}

	// The 2D root: the pre-level menu, the level, the countdown and the results, driven by
	// GameNavigation.
	static GameNavigation BuildRoot2D(GameObject root, Popups p)
	{
		// The 2D root's camera starts off but its input is on.
		GameObject anchor = Ui(root, false);
		GameNavigation nav = root.Add<GameNavigation>();
		nav.rebourSound = root.Add<AudioSource>();
		// The alert set here is read by BuildStats when it builds the best-score reward.
		nav.alertPopup = p.alert;

		// The level's background, faded in when a level starts.
		GameObject backGame = anchor.Go("BackGroundGame");
		// Alpha starts at 0, so the background stays hidden until the group 1 fade plays.
		backGame.Add<UITexture>().alpha = 0f;
		backGame.Fade(1, 0f, 1f);

		GameObject back = nav.backPanel = anchor.Go("BackPanel");
		back.Add<UITexture>().alpha = 0f;
		back.Fade(1, 0f, 1f);
		// The back panel fades in with group 1 and out with group 0.
		back.Fade(0, 1f, 0f);

		GameObject menu = nav.menuItem = anchor.Go("MenuPanel");
		Vector3 off = new Vector3(0f, 800f, 0f);
		// The menu starts 800 above. Group 3 brings it in, and groups 0, 1 and 4 each send it back
		// up.
		menu.transform.localPosition = off;
		menu.Move(3, off, Vector3.zero);
		menu.Move(0, Vector3.zero, off);
		menu.Move(1, Vector3.zero, off);
		menu.Move(4, Vector3.zero, off);
		GameObject fond = menu.Go("Fond");
		fond.Add<UITexture>();
		nav.TopNonFirstTime = fond.Go("Top");
		nav.TopFirstTime = fond.Go("TopFirstTime", false);
		nav.TopFirstTime.Label("Text", "BIENVENUE !");
		// The MinTime component sits on the label made in the same line.
		nav.TopFirstTime.Go("MinTime").Add<UILabel>().gameObject.Add<MinTime>();

		// The level about to be played: its targets and the buttons to play or go back.
		ScoreNeededDisplayer needed = menu.Add<ScoreNeededDisplayer>();
		// The displayer gets labels for the level number, the three-star target and the reward,
		// plus the score band sprite.
		needed.levelNum = menu.Label("LevelNum");
		needed.label3stars = menu.Label("ThreeStars");
		needed.levelReward = menu.Label("LevelReward");
		needed.bandeScore = menu.Go("BandeScore").Add<UISprite>();
		// Play calls GoRebour; Back calls LeaveGameBeforeBeginning.
		menu.Button("Play", Call(nav, "GoRebour")).Label("Label", "JOUER");
		menu.Button("Back", Call(nav, "LeaveGameBeforeBeginning")).Label("Label", "RETOUR");
		QuestionMarkHandler qm = nav.tutoLevelTypes = menu.Go("LevelType").Add<QuestionMarkHandler>();
		// The question mark box starts at alpha 0 and fades up with its group 0 tween.
		qm.gameObject.Add<UISprite>().alpha = 0f;
		qm.TA = qm.gameObject.Fade(0, 0f, 1f);
		qm.ruban = qm.gameObject.Sprite("Ruban");
		qm.labelChallenge = qm.gameObject.Label("Challenge", "CHALLENGE", false).gameObject;
		qm.labelVitesse = qm.gameObject.Label("Vitesse", "VITESSE", false).gameObject;
		qm.labelZero = qm.gameObject.Label("Zero", "ZERO FAUTE", false).gameObject;
		qm.labelEndurance = qm.gameObject.Label("Endurance", "ENDURANCE", false).gameObject;
		// Tapping the box calls Disapear, while the separate QuestionMark button calls
		// DisplayExplanation.
		qm.gameObject.Tap(Call(qm, "Disapear"));
		nav.buttonQuestionMark = menu.Button("QuestionMark", Call(qm, "DisplayExplanation"));
		nav.pregameCarsHandler = Rivals(menu, "PregameCars");

		// The countdown digits, the chrono and the coin that flips on a wrong answer.
		nav.chiffres = new GameObject[4];
		// Four countdown digits, each at alpha 0.
		for (int i = 0; i < 4; i++) (nav.chiffres[i] = anchor.Go("Chiffre" + i)).Add<UITexture>().alpha = 0f;
		GameObject chronoGo = anchor.Go("Chrono");
		ChronoScript chrono = nav.chrono = chronoGo.Add<ChronoScript>();
		// The chrono runs with a time scale of 1. Its normal and strong labels both start at
		// "00:00".
		chrono.scaleTime = 1f;
		chrono.chronoLabel = chronoGo.Label("Label", "00:00");
		chrono.chronoStrong = chronoGo.Label("Strong", "00:00").gameObject;
		GameObject coin = nav.flipCoinGO = anchor.Go("FlipCoin");
		// The coin fades in group 0 and turns in 0.15 s.
		coin.Fade(0, 0f, 1f);
		coin.Tween<TweenRotation>(0, 0.15f);
		DoubleSideText flip = coin.Add<DoubleSideText>();
		flip.backText = coin.Go("Back").Add<TextMesh>();

		// Both builders read nav.chrono, nav.alertPopup and nav.flipCoinGO, which are set above,
		// so this order is required.
		nav.statItem = BuildStats(anchor, nav, p);
		nav.gameItems = BuildGamePlay(anchor, nav, p);

		// Tutorials shown over the level.
		MicroPopupHandler tuto = nav.panelTuto = p.tuto;
		// Both semi backgrounds sit on the 2D anchor and fade to 0.7.
		nav.semiBackgroundTutoBonus = Semi(anchor, "SemiBackgroundBonus");
		nav.semiBackgroundRival = Semi(anchor, "SemiBackgroundRival");
		nav.panelTutoLvl2 = tuto.Panel("TutoLvl2");
		nav.panelTutoLvl2.Label("Text", "BRAVO ! PASSEZ AU NIVEAU SUIVANT");
		nav.panelTutoLvl2.Close(tuto);
		nav.panelTutoRival = tuto.Panel("TutoRival");
		nav.panelTutoRival.Label("Text", "BATTEZ VOTRE RIVAL !");
		// The rival tutorial's close also hides its semi background.
		nav.panelTutoRival.Close(tuto, Call(nav.semiBackgroundRival, "Disapear"));
		nav.panelTutoPerturbateur = tuto.Panel("TutoPerturbateur");
		// This panel gets no close button.
		nav.panelTutoPerturbateur.Label("Text", "ATTENTION AUX PERTURBATEURS !");
		nav.panelTutoBonus1 = tuto.Panel("TutoBonus1");
		nav.textTutoSlow = nav.panelTutoBonus1.Label("Text");
		// Closing resumes the chrono after ClosePopup, then hides the bonus semi background.
		nav.panelTutoBonus1.Close(tuto, Call(chrono, "ResumeChrono"), Call(nav.semiBackgroundTutoBonus, "Disapear"));
		nav.panelTutoBonus2 = tuto.Panel("TutoBonus2");
		nav.textTutoMainFreeze = nav.panelTutoBonus2.Label("Title");
		nav.textTutoFreeze = nav.panelTutoBonus2.Label("Text");
		// Same closing calls as the first bonus tutorial.
		nav.panelTutoBonus2.Close(tuto, Call(chrono, "ResumeChrono"), Call(nav.semiBackgroundTutoBonus, "Disapear"));
		nav.slowTarget = anchor.Go("SlowTarget").transform;
		nav.freezeTarget = anchor.Go("FreezeTarget").transform;
		// The fuel tutorial is a panel of the alert popup, not of the tuto popup.
		GameObject fuelTuto = nav.panelTutoFuelLoose = p.alert.Panel("TutoFuelLoose");
		fuelTuto.Label("Text", "CHAQUE ERREUR VOUS COUTE DU CARBURANT");
		TutoFuelLoose tfl = fuelTuto.Add<TutoFuelLoose>();
		tfl.tweenAlphaFuel = fuelTuto.Add<UITexture>().gameObject.Fade(0, 0f, 1f);
		// This semi background sits on the popup anchor, unlike the two made above.
		tfl.semiBackgroundFuelLoose = Semi(p.anchor, "SemiBackgroundFuel");
		// Closing also calls CloseTuto on the component that holds the fade and the semi
		// background.
		fuelTuto.Close(p.alert, Call(tfl, "CloseTuto"));

		// The rewards sit beside their popups, which stay active while they run; the 2D root and
		// the results go inactive a second after the map comes back.
		BarrageReward reward = nav.rewardNbStarReached = p.anchor.Add<BarrageReward>();
		// The stars reward shows its panel in the round popup.
		reward.microPopupReward = p.round;
		reward.panelReward = p.round.Panel("StarsReward");
		reward.panelReward.Label("Text", "OBJECTIF D'ETOILES ATTEINT !");
		// The gyros move 10 up in group 0.
		reward.Gyros = reward.panelReward.Go("Gyros").Move(0, Vector3.zero, new Vector3(0f, 10f, 0f));

		GameObject loadingDecor = anchor.Go("LoadingBetweenDecor");
		loadingDecor.Add<UITexture>().alpha = 0f;
		// The loading layer between worlds starts at alpha 0 and fades in with group 0.
		nav.loadingBetweenDecorChange = loadingDecor.Fade(0, 0f, 1f);
		return nav;
	}

	// The friends' and rival's cars racing on the level's times; the last car is the player's.
	static FriendCarHandler Rivals(GameObject parent, string name)
	{
		GameObject go = parent.Go(name);
		FriendCarHandler h = go.Add<FriendCarHandler>();
		// Cars are limited to a local x of 600.
		h.maxLocalX = 600f;
		GameObject cars = go.Go("Cars");
		h.carsNode = cars.transform;
		h.startingTransform = go.Go("Start").transform;
		// Four cars go under Cars and the rival under the root itself, so carsNode holds only the
		// four.
		for (int i = 0; i < 4; i++) RivalCar(cars, "Car" + i);
		h.rivalScript = RivalCar(go, "Rival");
		h.rival = h.rivalScript.transform;
		// The UIPanel on the root is used as the constraint panel.
		h.constraintPanel = go.Add<UIPanel>();
		return h;
	}

	// A car of the race: its time and background, then the car itself.
	static FriendCar RivalCar(GameObject parent, string name)
	{
		GameObject go = parent.Go(name);
		// Each car moves with a 1 s tween in group 0.
		go.Tween<TweenPosition>(0, 1f);
		GameObject info = go.Go("Info");
		info.Label("Time");
		info.Sprite("Bg");
		GameObject car = go.Go("Car");
		car.Add<UISprite>();
		CarShape(car);
		return go.Add<FriendCar>();
	}

	// The results: stars, time, and the choice of what comes next.
	static GameObject BuildStats(GameObject anchor, GameNavigation nav, Popups p)
	{
		// The results start hidden. Groups 0 and 1 bring them up from 800 below, and group 2 sends
		// them down.
		GameObject stats = anchor.Go("Stats", false);
		Vector3 off = new Vector3(0f, -800f, 0f);
		stats.Move(0, off, Vector3.zero);
		stats.Move(1, off, Vector3.zero);
		stats.Move(2, Vector3.zero, off);
		StatsHandler sh = stats.Add<StatsHandler>();
		sh.stars = new GameObject[3];
		// Three star sprites, indices 0 to 2.
		for (int i = 0; i < 3; i++) sh.stars[i] = stats.Sprite("Star" + i).gameObject;
		UILabel time = stats.Label("Time", "00:00");
		sh.scoreAnimation = time.gameObject.Add<ScoreAnimation>();
		sh.scoreAnimation.label = time;
		// The score animation writes to the time label and reads the level chrono.
		sh.scoreAnimation.chronoScr = nav.chrono;
		// The best-score reward sits on the popup anchor and shows in the alert.
		NewBestScoreReward best = sh.newBestScoreReward = p.anchor.Add<NewBestScoreReward>();
		best.microPopupReward = nav.alertPopup;
		best.panelReward = nav.alertPopup.Panel("NewBestScore");
		best.panelReward.Label("Text", "NOUVEAU RECORD !");
		// Each gyro gets a group 0 rotation tween with the default 0.5 s.
		best.leftGyro = best.panelReward.Go("LeftGyro").Tween<TweenRotation>(0);
		best.rightGyro = best.panelReward.Go("RightGyro").Tween<TweenRotation>(0);
		// The failure summary of a lost level: one of its three panels.
		SyntheEchecHandler synthe = sh.syntheEchec = stats.Go("SyntheEchec", false).Add<SyntheEchecHandler>();
		// The failure summary starts hidden, and each of its three panels is a label.
		synthe.normalSynthe = synthe.gameObject.Label("Normal", "ECHEC ! ESSAYEZ LES BONUS").gameObject;
		synthe.zeroFauteSynthe = synthe.gameObject.Label("ZeroFaute", "ECHEC ! ZERO FAUTE PERMISE").gameObject;
		synthe.noBonusSynthe = synthe.gameObject.Label("NoBonus", "ECHEC ! RETENTEZ VOTRE CHANCE").gameObject;
		nav.statCarsHandler = Rivals(stats, "StatCars");
		// Each tuple is the object name, the action it stands for and its label.
		foreach (var choice in new[] { ("Replay", BufferStatAction.NEXT_ACTION.replay, "REJOUER"), ("Next", BufferStatAction.NEXT_ACTION.next, "SUIVANT"), ("Menu", BufferStatAction.NEXT_ACTION.menu, "CARTE") })
		{
			GameObject b = stats.Go(choice.Item1);
			BufferStatAction action = b.Add<BufferStatAction>();
			action.action = choice.Item2;
			// The Arg with no field passes the BufferStatAction object itself to Choose.
			b.Tap(Call(sh, "Choose", Arg(action)));
			b.Label("Label", choice.Item3);
		}
		return stats;
	}

	// The level being played: the questions sliding in, the two answers to tap, the chrono and the
	// bonuses.
	static GameObject[] BuildGamePlay(GameObject anchor, GameNavigation nav, Popups p)
	{
		// The answers wake before the level that reads them.
		GameObject answers = anchor.Go("Answers", false);
		// The answers start at alpha 0, inactive, and fade in with group 0.
		answers.Add<UITexture>().alpha = 0f;
		answers.Fade(0, 0f, 1f);
		GameObject game = anchor.Go("GamePlay", false);
		game.Add<UITexture>().alpha = 0f;
		game.Fade(0, 0f, 1f);
		// GamePlay, AnswerHandler, Freezer, Cooler and BonusHandler all share the GamePlay object.
		GamePlay gp = game.Add<GamePlay>();
		game.Add<AnswerHandler>();
		Freezer freezer = game.Add<Freezer>();
		Cooler cooler = game.Add<Cooler>();
		BonusHandler bonus = game.Add<BonusHandler>();
		// The boosters, each with the stock left, hidden until the level that unlocks it.
		GameObject freeze = game.Button("Freeze", Call(bonus, "Freeze_NonStatic"));
		// The freeze count updates every frame.
		Value(freeze, "Count", HUDMajValue.HUDPART.freeze, "", "", true);
		freeze.Add<HideBonusIfNotUnlock>().bonus = BonusHandler.bonusType.freeze;
		GameObject slow = game.Button("Slow", Call(bonus, "Cool_NonStatic"));
		Value(slow, "Count", HUDMajValue.HUDPART.slow, "", "", true);
		slow.Add<HideBonusIfNotUnlock>().bonus = BonusHandler.bonusType.slow;
		// Freezer and Cooler use the level chrono.
		freezer.chrono = cooler.chrono = nav.chrono;
		freezer.sourceFreeze = game.Go("FreezeSound").Add<AudioSource>();
		// One source is shared by the in-game loop, the freezer's music and the cooler's gameplay
		// source.
		gp.inGameMusicLoop = freezer.sourceMusic = cooler.gameplaySourceAudio = game.Go("Music").Add<AudioSource>();
		freezer.secondMusicSource = cooler.gameplaySecondSource = game.Go("SecondMusic").Add<AudioSource>();
		gp.goodAnswerSound = game.Go("GoodAnswer").Add<AudioSource>();
		// The bad answer sounds are a single empty slot.
		gp.badAnwserSound = new AudioClip[] { null };

		DevicesPanels dp = gp.devicesPanels = new DevicesPanels();
		// The question prefab is loaded from Resources and copied under Questions.
		dp.prefabQuestions = Resources.Load<GameObject>("Prefabs/Question");
		dp.parentQuestions = game.Go("Questions");
		dp.chrono = nav.chrono;
		dp.chronoLabel = nav.chrono.chronoLabel;
		dp.chronoLabelStrong = nav.chrono.chronoStrong.GetComponent<UILabel>();
		dp.goodTransform = game.Go("Good").transform;
		dp.wrongTransform = game.Go("Wrong").transform;
		// Two answers. Index i fills choix[i] and choixSprites[i].
		dp.choix = new UILabel[2];
		dp.choixSprites = new UITexture[2];
		for (int i = 0; i < 2; i++)
		{
			GameObject answer = answers.Go("Answer" + i);
			answer.Go("Circle").Add<UISprite>();
			UITexture sprite = dp.choixSprites[i] = answer.Go("Sprite").Add<UITexture>();
			sprite.gameObject.Add<FenreTorCore.TweenEndEventTool>();
			// The sprite's group 1 tween scales it to 1.2.
			sprite.gameObject.Tween<TweenScale>(1, 0.3f).to = new Vector3(1.2f, 1.2f, 1f);
			GameObject button = answer.Go("Button");
			// The button's group 0 tween shrinks it to 0.9 in 0.2 s.
			button.Tween<TweenScale>(0, 0.2f).to = new Vector3(0.9f, 0.9f, 1f);
			UILabel label = dp.choix[i] = button.Label("Label");
			label.gameObject.Add<HDFont>();
			label.gameObject.Add<AnswerButtonProperty>().answerID = 1 - i; // the first choice answers 1, as GamePlay restores them
			// Answer receives the label's own object, the one carrying AnswerButtonProperty.
			label.gameObject.Tap(Call(game.GetComponent<AnswerHandler>(), "Answer", Arg(label.gameObject)));
			// Tap added a BoxCollider because the label had none. Disabling it keeps the answer
			// from taking taps until the collider is turned back on.
			label.GetComponent<Collider>().enabled = false;
		}
		// GamePlay and DevicesPanels share the same array.
		gp.choix = dp.choix;
		dp.etoiles_on = new GameObject[3];
		for (int i = 0; i < 3; i++) dp.etoiles_on[i] = game.Sprite("Etoile" + i).gameObject;
		gp.questionStarPanel = game.Go("QuestionStars").transform;
		gp.progressBar = game.Go("ProgressBar").Add<CustomProgressBar>();
		// Red, green and yellow start hidden; only yellow gets a group 0 fade.
		gp.redbtn = game.Sprite("Red", false).transform;
		gp.greenbtn = game.Sprite("Green", false).transform;
		gp.yellowButton = game.Sprite("Yellow", false).gameObject;
		gp.yellowButton.Fade(0, 0f, 1f);
		gp.perturbateurFreezeObjectLeft = game.Go("FreezeLeft");
		// The left freeze disturber slides from x = -600 to -150; the right one mirrors it from
		// 600 to 150.
		gp.perturbateurFreezeObjectLeft.Move(0, new Vector3(-600f, 0f, 0f), new Vector3(-150f, 0f, 0f));
		gp.perturbateurFreezeObjectRight = game.Go("FreezeRight");
		gp.perturbateurFreezeObjectRight.Move(0, new Vector3(600f, 0f, 0f), new Vector3(150f, 0f, 0f));
		gp.decorTweenScale = game.Go("Decor").Tween<TweenScale>(0);
		gp.decorTweenScale.to = new Vector3(0.6f, 0.6f, 1f); // "small" shrinks the play area
		// The chrono's group 0 scale tween is left at its default values.
		gp.chronoTweenScale = nav.chrono.gameObject.Tween<TweenScale>(0);
		gp.perturbateurMiniGameTweenScale = new List<TweenScale> { gp.decorTweenScale };
		gp.perturbateurMiniGameTweenPosition = new List<TweenPosition>();
		// Both answer labels are listed as scalable.
		gp.perturbateurMiniLabelGameObjectScalable = new List<GameObject> { dp.choix[0].gameObject, dp.choix[1].gameObject };
		// The answers squash while the switch swaps them (group 0) and shrink for "shrink" (group 99).
		foreach (GameObject g in gp.perturbateurMiniLabelGameObjectScalable)
		{
			// The squash has no from or to set here; after it finishes, ResetToBeginning returns
			// it to the start.
			TweenScale squash = g.Tween<TweenScale>(0, 0.3f);
			squash.onFinished.Add(Call(squash, "ResetToBeginning")); // back to full size once swapped
			// Group 99 shrinks the answers to half size.
			g.Tween<TweenScale>(99, 0.3f).to = new Vector3(0.5f, 0.5f, 1f);
		}
		// The coin is the DoubleSideText built on FlipCoin in BuildRoot2D.
		gp.flipCoin = nav.flipCoinGO.GetComponent<DoubleSideText>();
		GameObject sticker = game.Go("Sticker3D");
		// The sticker turns in 0.15 s in group 0 and has a TextMesh on its back, like the coin.
		sticker.Tween<TweenRotation>(0, 0.15f);
		gp.sticker3D = sticker.Add<DoubleSideText>();
		gp.sticker3D.backText = sticker.Go("Back").Add<TextMesh>();
		// FindObjectOfType finds the ShopHandler that BuildShop made earlier in BuildMain.
		gp.shopHandler = Object.FindObjectOfType<ShopHandler>();
		gp.carCrashPopupHandler = p.alert;
		gp.carCrashPopup = p.alert.Panel("CarCrash");
		gp.carCrashPopup.Label("Text", "PANNE SECHE !");
		// Menu closes the alert, then calls GoMenu.
		gp.carCrashPopup.Button("Menu", Call(p.alert, "ClosePopup"), Call(nav, "GoMenu")).Label("Label", "CARTE");
		ComboReward combo = gp.comboReward = game.Add<ComboReward>();
		combo.microPopupReward = p.round;
		// The combo reward shows in the round popup.
		combo.panelReward = p.round.Panel("Combo");
		combo.panelReward.Label("Text", "COMBO !");
		// The ruler display time is 1.
		gp.timeDisplayReglette = 1f;
		// Quit calls PrematureEndLevel.
		game.Button("Quit", Call(gp, "PrematureEndLevel")).Label("Label", "ABANDONNER");
		// GameNavigation receives the answers first, then the game play.
		return new[] { answers, game };
	}

	// A question of the level, copied for each question asked.
	static GameObject Question()
	{
		// Built as its own root, like the pack entry.
		GameObject q = Root("Question");
		q.Add<UILabel>();
		q.Add<QuestionProperty>();
		// Position is in group 0. Rotation and scale are in group 1, so a reversal plays both
		// together.
		q.Tween<TweenPosition>(0, 0.4f);
		q.Tween<TweenRotation>(1, 0.4f);
		q.Tween<TweenScale>(1, 0.4f).to = new Vector3(-1f, 1f, 1f); // a reversed question shows mirrored
		return q;
	}

	// One slot per car, under the category it shows and hides with: tapping a car that is
	// unlocked and not chosen makes it the player's car.
	static CarGarage[] Garage(GameObject category)
	{
		// The grid and scroll view go under the category's object, so they show and hide with it.
		GameObject grid = category.Go("Grid");
		grid.Add<UIGrid>();
		UIScrollView scroll = grid.Add<UIScrollView>();
		List<CarGarage> slots = new List<CarGarage>();
		// One slot for each name in Cars, in that order.
		foreach (string car in Cars)
		{
			GameObject item = grid.Go(car);
			// Each item drags the grid's scroll view.
			item.Add<UIDragScrollView>().scrollView = scroll;
			CarGarage slot = item.Add<CarGarage>();
			GameObject button = item.Go("Button");
			UISprite sprite = slot.carSprite = button.Sprite("Sprite");
			// The sprite name is the car's name.
			sprite.spriteName = car;
			// The tap passes the sprite's spriteName, read when tapped. CarHandler is found
			// because the map was built before the garage.
			button.Tap(Call(Object.FindObjectOfType<CarHandler>(), "changeCarSprite", Arg(sprite, "spriteName")));
			slot.button = button.GetComponent<UISprite>();
			slot.labelButton = button.Label("Label");
			slot.DisabledCar = item.Go("Locked", false);
			slot.ChoosenCar = item.Go("Chosen", false);
			// Locked and Chosen start hidden, while Choose stays active as the slot's only enabled
			// object.
			slot.EnabledObjects = new[] { item.Go("Choose") };
			slots.Add(slot);
		}
		// The slots come back in the same order as Cars.
		return slots.ToArray();
	}
}
