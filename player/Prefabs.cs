// The prefabs the game loads from Resources, and the ones its inspector fields hold, built in code.
using System.Collections.Generic;
using UnityEngine;
using static B;

public static partial class Scenes
{
	// Cars of the garage, keyed by their sprite name: the default one, the rival's and the
	// server's garage.
	public static readonly string[] Cars = { "VOITURE BASQUETTE", "VOITURE BONBON", "VOITURE FUSEE" };

	static void RegisterPrefabs()
	{
		Host.RegisterPrefab("Prefabs/HDTexturePool", () => Pool<HDTexturePool>("HDTexturePool", p => p.pool = new List<Texture2D>()));
		Host.RegisterPrefab("Prefabs/SDTexturePool", () => Pool<SDTexturePool>("SDTexturePool", p => p.pool = new List<Texture2D>()));
		Host.RegisterPrefab("Prefabs/LevelRootPrefab", LevelRoot);
		Host.RegisterPrefab("Prefabs/WallRootPrefab", WallRoot);
		Host.RegisterPrefab("Prefabs/DLCEntry", DlcEntry);
		Host.RegisterPrefab("Prefabs/Question", Question);
		Host.RegisterPrefab("Prefabs/LevelStar", () => Root("Star").Add<UISprite>().gameObject);
		foreach (string decor in System.Enum.GetNames(typeof(GameStatus.DECORS)))
		{
			string name = decor;
			Host.RegisterPrefab("Prefabs/Decors/" + name, () => Decor(name));
		}
		foreach (string car in Cars)
		{
			string name = car;
			Host.RegisterPrefab("Cars/" + name, () => Car(name));
		}
		// The world that a quiz pack's bundle holds (AssetBundle.Load finds it by this name).
		Host.RegisterPrefab(DLCManager.decorPrefabNameInBundle, () => Decor(DLCManager.decorPrefabNameInBundle));
	}

	static Sprite Blank(int width, int height) { return Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f)); }

	static GameObject Pool<T>(string name, System.Action<T> init) where T : Component
	{
		GameObject go = Root(name);
		init(go.Add<T>());
		return go;
	}

	// A world of the map: its background (dragging it drags the map), where PartialLevelBuilder
	// puts the levels, walls and grids, and the bands leading to the previous and next worlds (none
	// from a pack's world).
	static GameObject Decor(string name)
	{
		GameObject d = Root(name);
		GameObject background = d.Go("Background");
		background.Add<UITexture>();
		background.Add<BoxCollider>();
		background.Add<UIDragCamera>();
		d.Go("Walls");
		d.Go("Levels").Add<UIPanel>();
		UI2DSprite grid = d.Go("Grids").Go("Grid").Add<UI2DSprite>();
		grid.sprite2D = Blank(258, 90);
		int id = System.Enum.IsDefined(typeof(GameStatus.DECORS), name) ? (int)System.Enum.Parse(typeof(GameStatus.DECORS), name) : -1;
		GameObject next = d.Go("BandesNext");
		if (id >= 0) DecorButton(next, "Next", id + 1);
		GameObject prev = d.Go("BandesPrev");
		if (id > 0) DecorButton(prev, "Prev", id - 1);
		d.Go("Layers").Go("Item1");
		return d;
	}

	static void DecorButton(GameObject band, string name, int id)
	{
		if (id >= System.Enum.GetNames(typeof(GameStatus.DECORS)).Length) return;
		GameObject b = band.Go("Button").Go(name);
		b.Add<BoxCollider>();
		b.Add<UIEventTrigger>();
		DecorDataToLoad data = b.Add<DecorDataToLoad>();
		data.ID = id;
		data.decor = (DecorDataToLoad.LIST_DECORS)id;
		data.needToForceCarPos = name == "Next";
		b.Label("Label", name == "Next" ? "MONDE SUIVANT" : "MONDE PRECEDENT");
	}

	// A level of the map: its number, and the button that opens it.
	static GameObject LevelRoot()
	{
		GameObject root = Root("LevelRoot");
		root.Add<UIWidget>();
		UILabel num = root.Label("numLevel");
		GameObject x = root.Go("LevelX");
		x.Add<UISprite>();
		LevelHandler lh = x.Add<LevelHandler>();
		x.Tap(Call(lh, "LoadLevel"));
		lh.star = Resources.Load<GameObject>("Prefabs/LevelStar");
		lh.reflet = root.Go("Reflet");
		lh.refletSprite = lh.reflet.Add<UISprite>();
		lh.ring = root.Go("Ring");
		lh.stickerThemeTop = root.Sprite("StickerTop");
		lh.labelThemeTop = lh.stickerThemeTop.gameObject.Label("Label");
		lh.stickerThemeBot = root.Sprite("StickerBot");
		lh.labelThemeBot = lh.stickerThemeBot.gameObject.Label("Label");
		lh.labelLevel = num;
		lh.ruban = root.Sprite("Ruban");
		PushedHandler ph = lh.pushedHandler = x.Add<PushedHandler>();
		ph.blinkingSprites = new GameObject[0];
		ph.labelLevel = num.gameObject;
		ph.normalInnerShadow = x.Sprite("NormalInnerShadow");
		ph.normalInnerShadow.gameObject.Fade(0, 1f, 0f);
		ph.pushedInnerShadow = x.Sprite("PushedInnerShadow");
		ph.pushedInnerShadow.gameObject.Fade(0, 0f, 1f);
		GameObject shadow = root.Go("Shadow");
		shadow.Add<UITexture>();
		ph.shadowHandler = shadow.Add<ShadowHandler>();
		return root;
	}

	// A wall between two steps: opened with stars, gold or invites.
	static GameObject WallRoot()
	{
		GameObject root = Root("WallRoot");
		root.Add<UITexture>().width = 300;
		Wall w = root.Add<Wall>();
		GameObject door = root.Go("Door");
		door.Add<UITexture>();
		door.Move(0, Vector3.zero, new Vector3(0f, 400f, 0f), 1f);
		root.Go("Grid").Add<UI2DSprite>();
		root.Go("Rajout").Add<UITexture>();
		w.labelStarsNeeded = root.Label("StarsNeeded");
		w.labelStarsMissing = root.Label("StarsMissing");
		w.ArrowFelicitation = root.Go("Arrow");
		w.normalUnlock = root.Go("NormalUnlock");
		GameObject star = w.normalUnlock.Button("ButtonStar", Call(w, "ClickUnlockStar"));
		star.Label("Label", "OUVRIR");
		w.buttonStarUnlock = star.GetComponent<Collider>();
		w.DisabledButtonUnlockNormal = w.normalUnlock.Go("DisabledButtonStar");
		GameObject invit = w.normalUnlock.Button("ButtonInvit", Call(w, "ClickUnlockInvit"));
		invit.Label("Label", "INVITER DES AMIS");
		w.buttonInvitUnlock = invit.GetComponent<Collider>();
		w.DisabledButtonUnlockFacebook = w.normalUnlock.Go("DisabledButtonInvit");
		w.payableUnlock = root.Go("PayableUnlock");
		w.labelGoldPrice = w.payableUnlock.Button("ButtonGold", Call(w, "ClickUnlockGold")).Label("Price");
		return root;
	}

	// A car of the garage: its sprite, the driver's picture three levels down and the name beside
	// the picture's frame.
	static GameObject Car(string name)
	{
		GameObject car = Root(name);
		car.Add<UISprite>().spriteName = name;
		CarShape(car);
		return car;
	}

	static void CarShape(GameObject car)
	{
		GameObject body = car.Go("Body");
		GameObject picture = body.Go("Frame").Go("Picture");
		picture.Add<UITexture>();
		picture.Add<FacebookProfilePicture>();
		body.Label("Name");
	}
}
