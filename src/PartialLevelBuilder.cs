/*
 * Builds the playable level map of one decor (a world), either from a prefab in Resources or from
 * a DLC asset bundle. Level, question, theme, perturbator and wall rows are read from the local
 * SQLite database into GameStatus lists, then laid out as level stickers, walls and grids along
 * the x axis. The public static entry points GenerateDecorAndLD and GenerateDLCAndLD start
 * coroutines on the single instance stored in Awake. Each coroutine clears the previous decor,
 * spawns the new one and builds the level list, then runs the layout coroutine, which ends in
 * GenerationFinished and the OnGenerationFinished event. Init must have set the decor root first.
 * State passes between steps through static fields and GameStatus.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using static SQ.API;



/// <summary>
/// Gère la génération du level design (LD)
/// </summary>
public class PartialLevelBuilder : MonoBehaviour
{	
	/// <summary>
	/// Scene references set in the inspector; CreateWallGO hands this popup and the panels below to
	/// every Wall it creates, so each wall shares the same UI objects.
	/// </summary>
	public MicroPopupHandler alertPopupHandler;
	public GameObject noMoreCoinPanel;
	public GameObject panelFriendRequestAlready;
	public MicroPopupHandler roundPopupHandler;
	public MicroPopupHandler sizeOnePopup;
	public GameObject roundPanel;
	public GameObject unlockedCar;
	public GameObject stepGiveGoldPanel;
	public UILabel roundPanelLabel;
	/// <summary>
	/// Given to each wall, and its UIDraggableCamera is wired to every UIDragCamera found in a
	/// newly spawned decor so dragging the decor scrolls this camera.
	/// </summary>
	public Camera cameraShaked;
	/// <summary>
	/// This UI texture and the camera background material always receive the same texture, from
	/// SetBasicBackground or SetDLCBackground.
	/// </summary>
	public UITexture gamePlayBackground;
	public MeshRenderer cameraBackground;
	/// <summary>
	/// Prefix for the default background; SetBasicBackground appends "HD" or "SD" and
	/// "/GAMEPLAY_BACKGROUND", so "Textures/" in HD gives "Textures/HD/GAMEPLAY_BACKGROUND".
	/// </summary>
	public string basicTextureBackgroundPath;
	
	
	/// <summary>
	/// Decor entre deux murs
	/// </summary>
	public static float offsetBetweenLevels = 258f;

	/// <summary>
	/// Decor du mur avec ses murs voisins
	/// </summary>
	public static float offsetOfAWall = 300f; // 300

	/// <summary>
	/// Décor between grid
	/// </summary>
	public static float gridOffset = .2f;

	/// <summary>
	/// Décor between grid and wall
	/// </summary>
	public static float gridInWallOffset = 150f;

	/// <summary>
	/// Signature of the end-of-generation callbacks; GenerationFinished passes the current decor
	/// name and ID.
	/// </summary>
	public delegate void OnGenerationFinishedDelegate(string decorName, int decorID);
	/// <summary>
	/// Container pour les delegate sur fin de génération
	/// </summary>
	public static event OnGenerationFinishedDelegate OnGenerationFinished;
	
	/// <summary>
	/// Instance du script
	/// </summary>
	private static PartialLevelBuilder instance;

	/// <summary>
	/// Level du mur
	/// </summary>
	private static GameObject prefabWall;

	/// <summary>
	/// Level de niveau
	/// </summary>
	private static GameObject prefabLevel;
	/// <summary>
	/// Liste des levels dans la base de donnée
	/// </summary>
	private static List<SQLiteAPIRow> levelsRows;
    /// <summary>
    /// Parent of the spawned decor, set by Init; CleanPrevDecor destroys all of its children before
    /// a new decor is added under it.
    /// </summary>
    private static GameObject decorRoot;
	/// <summary>
	/// False while a generation is running, set true once the layout is done, one frame before
	/// GenerationFinished is called.
	/// </summary>
	public static bool LDbuilded = false;


	/// <summary>
	/// Stores this component as the instance every static method uses to start coroutines and read
	/// inspector fields, so none of them can run before this object has awoken.
	/// </summary>
	void Awake()
	{
		instance = this;
	}

    /// <summary>
    /// Prefab of the current decor; in base decors its name selects the wall tint through
    /// GetMyDecorColor.
    /// </summary>
    private static GameObject currentDecorPrefab;

    /// <summary>
    /// Instance spawned under decorRoot; the layout looks up its BandesNext, BandesPrev and Layers
    /// children and the DraggableBackground beside its parent.
    /// </summary>
    public static GameObject currentDecorInstance;

    /// <summary>
    /// Name and ID of the decor being built, handed to OnGenerationFinished; a DLC decor always
    /// gets ID 0 and the prefab name in the bundle.
    /// </summary>
    public static string currentDecorName;
    public static int currentDecorID;
	/// <summary>
	/// Dernier niveau reach avant génération en terme de gameObject
	/// </summary>
	public static GameObject lastLevelGO;

    /// <summary>
    /// Reset to false at the start of CreateListLevelForUniverse and set true at its end; the
    /// generation coroutines wait on it before starting the layout.
    /// </summary>
    private static bool listLevelHasBeedCreated = false;

    /// <summary>
    /// First wall created in the current layout when it precedes the first registered level;
    /// cleared at the start of every layout and used to place BandesPrev's wall texture and to
    /// shift levels back by gridInWallOffset.
    /// </summary>
    public static GameObject firstWallOfDecor;
    /// <summary>
    /// Assigned each time CreateListLevelForUniverse appends a WallItem; decides whether the layout
    /// builds a closing wall after the last level and whether this decor counts as the last one.
    /// </summary>
    public static WallItem lastWallItemOfDecor;
	/// <summary>
	/// Wall component of the closing wall built after the last level of a base decor.
	/// </summary>
	public static Wall lastWallOfDecor;

	
	/// <summary>
	/// Set by RecalculateWallsID so that the offline path in GenerateDecorAndLD_CR renumbers the
	/// walls only once.
	/// </summary>
	private static bool hasAlreadyRecalculateWallsID = false;

	/// <summary>
	/// Edge bands of the decor; their local x positions bound the width of the draggable background
	/// and the Item1 layer stretched by CleanWorld.
	/// </summary>
	private static Transform bandeNext;
	private static Transform bandePrev;
	/// <summary>
	/// Width computed by the layout and reused by CleanWorld when it stretches the Item1 layer.
	/// </summary>
	private static float calculatedDraggableBackgroundWidth;
	/// <summary>
	/// Receives the sound clip loaded from a DLC bundle in GenerateDLC.
	/// </summary>
	public AudioSource DLCSource;
    static Dictionary<int, GameObject[]> bandesFBPictures = null;

	private static Color _lastDLCLoadedColor;

	/// <summary>
	/// Wall tint for DLC decors; a stored black is returned as red, and GenerateDLC stores black
	/// before reading the color file, so a bundle without one, or a file giving 0;0;0, tints walls
	/// red.
	/// </summary>
	private static Color lastDLCLoadedColor
	{
		get
		{
			if (_lastDLCLoadedColor != Color.black)
				return _lastDLCLoadedColor;
			return Color.red;
		}
		set { _lastDLCLoadedColor = value; }
	}

	/// <summary>
	/// Only fills the bandeNext cache from the current decor, which must already be spawned when
	/// the cache is empty.
	/// </summary>
	static void FillDictionaryBandeFBPictures()
	{
		if (bandeNext == null)
			bandeNext = currentDecorInstance.transform.FindChild("BandesNext");
		if (bandeNext != null)
		{
		}
	}

	/// <summary>
	/// Must be called before any generation, since CleanPrevDecor walks this root and every decor
	/// is added under it.
	/// </summary>
	public static void		Init(GameObject decorRoot)
	{
        PartialLevelBuilder.decorRoot = decorRoot;
	}
    
    /// <summary>
    /// Universe hash given to the last GenerateDLCAndLD call.
    /// </summary>
    static string hashOfLastTrueDLCLoaded;

	/// <summary>
	/// Bundle of the DLC decor currently shown; kept so the next GenerateDLCAndLD can unload it
	/// when a different bundle arrives.
	/// </summary>
	public static AssetBundle currentLoadedAssetBundle;

	/// <summary>
	/// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g. l'eau
	/// becomes l''eau; null is returned as null.
	/// </summary>
	static string EscapeSql(string value)
	{
		return value == null ? null : value.Replace("'", "''");
	}
	
	/// <summary>
	/// Génére le world du DLC sur lequel le joueur se trouve
	/// </summary>
	/// <param name="bundle">Bundle.</param>
	static void GenerateDLC(AssetBundle bundle)
    {
        // Loads the decor prefab, its sound and its color file from the bundle synchronously,
        // using the names held by DLCManager, then spawns the decor.
        Debug.Log("Generating DLC Decor ... " + DLCManager.decorPrefabNameInBundle);
		currentDecorPrefab = bundle.Load(DLCManager.decorPrefabNameInBundle, typeof(GameObject)) as GameObject;
		instance.DLCSource.clip = bundle.Load(DLCManager.decorSoundNameInBundle, typeof(AudioClip)) as AudioClip;

		TextAsset colorFile = bundle.Load(DLCManager.colorDescriptifNameInBundle, typeof(TextAsset)) as TextAsset;
		lastDLCLoadedColor = Color.black;
		if(colorFile != null)
		{
			// The color file holds "r;g;b" in 0–255, each divided by 255: "255;128;0" gives (1,
			// 0.502, 0); fewer than three fields throws when indexed.
			string[] rgb = colorFile.text.Split(';');
			lastDLCLoadedColor = new Color(float.Parse(rgb[0])/255, float.Parse(rgb[1])/255, float.Parse(rgb[2])/255 );
			Debug.Log(lastDLCLoadedColor.ToString());
		}
        // Added under decorRoot after CleanPrevDecor has destroyed the old decor, so
        // UnloadUnusedAssets can release what only the old decor used.
        currentDecorInstance = NGUITools.AddChild(decorRoot, currentDecorPrefab);
        Resources.UnloadUnusedAssets();
		currentDecorInstance.SetActive(true);

		// Points each drag handle in the new decor at the shaked camera so dragging scrolls the
		// map.
		UIDragCamera[] camTab = currentDecorInstance.GetComponentsInChildren<UIDragCamera>();
		UIDraggableCamera dragCam = instance.cameraShaked.GetComponent<UIDraggableCamera>();
		for(int i = 0; i < camTab.Length; i++)
		{
			camTab[i].draggableCamera = dragCam;
		}
    }

	/// <summary>
	/// Génére le world sur lequel le joueur se trouve
	/// </summary>
	/// <param name="name">Name.</param>
	static void GenerateDecor(string name)
	{
        // Returns at once; the prefab is loaded and spawned later by the coroutine.
        instance.StartCoroutine(instance.GenerateDecor_CR(name));
	}

    /// <summary>
    /// Loads "Prefabs/Decors/&lt;name&gt;" asynchronously and yields until the request is done,
    /// then spawns and wires the decor like GenerateDLC; GenerateDecorAndLD_CR waits on it through
    /// yield return StartCoroutine.
    /// </summary>
    IEnumerator GenerateDecor_CR(string name)
    {
        Debug.Log("Prefabs/Decors/" + name);
		ResourceRequest request = Resources.LoadAsync("Prefabs/Decors/" + name);
		yield return request;
		currentDecorPrefab = request.asset as GameObject;
        currentDecorInstance = NGUITools.AddChild(decorRoot, currentDecorPrefab);
        Resources.UnloadUnusedAssets();
        currentDecorInstance.SetActive(true);

		UIDragCamera[] camTab = currentDecorInstance.GetComponentsInChildren<UIDragCamera>();
		UIDraggableCamera dragCam = cameraShaked.GetComponent<UIDraggableCamera>();
		for(int i = 0; i < camTab.Length; i++)
		{
			camTab[i].draggableCamera = dragCam;
		}
    }

	/// <summary>
	/// Unloads the previously shown bundle with its loaded objects only when a different bundle is
	/// passed; passing the same bundle keeps it. Name, ID 0 and hash are published before the
	/// coroutine starts, so they are visible in the same frame.
	/// </summary>
	public static void GenerateDLCAndLD(AssetBundle bundle, string universeHash)
	{
		if(currentLoadedAssetBundle  != null && currentLoadedAssetBundle.Equals(bundle) == false)
		{
			currentLoadedAssetBundle.Unload(true);
		}
		currentLoadedAssetBundle = bundle;
		GameStatus.currentDecorLoadedName = PartialLevelBuilder.currentDecorName = DLCManager.decorPrefabNameInBundle;
		GameStatus.currentDecorLoadedID = PartialLevelBuilder.currentDecorID = 0;
        GameStatus.currentDLCHash = universeHash;
        hashOfLastTrueDLCLoaded = universeHash;
		
		instance.StartCoroutine(instance.GenerateDLCAndLD_CR(bundle, universeHash));
		
		
	} 
	
	/// <summary>
	/// Fades the music out, shows the car, hides friend cars when FB.IsLoggedIn, plays the loading
	/// transition and subscribes ForcedLoadingScreenEnd, which undoes the music fade and transition
	/// when generation finishes.
	/// </summary>
	IEnumerator GenerateDLCAndLD_CR(AssetBundle bundle, string universeHash)
	{
		FindObjectOfType<DecorMusicHandler>().FadeOut(0.0f);
		LDbuilded = false;
        GameStatus.carHandler.Reveal();
        if (FB.IsLoggedIn)
            FindObjectOfType<FriendCarMapHandler>().HideAll();
		GameStatus.gameNav.loadingBetweenDecorChange.PlayForward();
		OnGenerationFinished += ForcedLoadingScreenEnd;
		
		CleanPrevDecor();
		GenerateDLC(bundle);
		// Level rows are read with decor ID 0 and the universe hash as DLCHash, so a DLC holds a
		// single decor.
		CreateListLevelForUniverse(currentDecorID, universeHash);
		while (!listLevelHasBeedCreated)
			yield return null;
		
		// The layout runs as its own coroutine over later frames; the background below is set
		// right after it starts, without waiting for it.
		GenerateLDPartial(ref PartialLevelBuilder.currentDecorInstance, currentDecorID, universeHash);
        SetDLCBackground(bundle);
	}
	
	/// <summary>
	/// Base-decor entry point: the DLC hash is reset to the base hash and the car is shown only
	/// when this decor is the last one the player reached.
	/// </summary>
	public static void GenerateDecorAndLD(string name, int numDecor)
    {
		GameStatus.currentDecorLoadedName = name;
		GameStatus.currentDecorLoadedID = numDecor;
		GameStatus.currentDLCHash = GameStatus.baseDLCHash;
        if (name != GameStatus.lastDecorNameReached)
            GameStatus.carHandler.Hide();
        else
            GameStatus.carHandler.Reveal();
        if (FB.IsLoggedIn)
        {
            FindObjectOfType<FriendCarMapHandler>().RevealAll();
        }
		LDbuilded = false;
		instance.StartCoroutine(instance.GenerateDecorAndLD_CR(name, numDecor));
    }

    /// <summary>
    /// Order matters: clear the old decor, wait for the new prefab to load and spawn, renumber
    /// walls if offline, build the level list, then lay it out on the spawned decor.
    /// </summary>
    IEnumerator GenerateDecorAndLD_CR(string name, int numDecor)
    {
        currentDecorName = name;
        currentDecorID = numDecor;
		CleanPrevDecor();
		
		yield return StartCoroutine(GenerateDecor_CR(name));

        // Offline, the universe numbers of walls are rebuilt from their order once per session
        // before the walls are matched to levels.
        if (!Infos.internetReachable && !hasAlreadyRecalculateWallsID)
        {
            RecalculateWallsID();
        }

        CreateListLevelForUniverse(numDecor);
        while (!listLevelHasBeedCreated)
            yield return null;

        SetBasicBackground();
		GenerateLDPartial(ref currentDecorInstance, numDecor);
    }



	void SetBasicBackground()
	{
		// Loads the HD or SD default background and gives it to both the UI texture and the camera
		// background's shared material, so every renderer using that material changes too.
		Texture t = Resources.Load<Texture>(basicTextureBackgroundPath + (AMTools.isHD ? "HD" : "SD") + "/GAMEPLAY_BACKGROUND");
		Debug.LogError(basicTextureBackgroundPath + (AMTools.isHD ? "HD" : "SD") + "/GAMEPLAY_BACKGROUND");
        gamePlayBackground.mainTexture = t;
        cameraBackground.sharedMaterial.mainTexture = t;
		Debug.LogError(gamePlayBackground.mainTexture);
	}
    
    /// <summary>
    /// Picks the bundle background by prefix: "HD-" on HD, else "SD-LQ-" when system memory is
    /// below 1000 MB and "SD-HQ-" otherwise; when the bundle has no such texture the default
    /// background is used.
    /// </summary>
    void SetDLCBackground(AssetBundle bundle)
    {
		FindObjectOfType<DecorMusicHandler>().FadeOut(0.0f);
		string textureBackgroundName = string.Empty;
		if(AMTools.isHD)
		{
			textureBackgroundName = "HD-" + DLCManager.backgroundRootNameInBundle;
		}else{
			if (SystemInfo.systemMemorySize < 1000)
			{
				textureBackgroundName = "SD-LQ-" + DLCManager.backgroundRootNameInBundle;
			}else{
				textureBackgroundName = "SD-HQ-" + DLCManager.backgroundRootNameInBundle;
			}
		}
        gamePlayBackground.mainTexture = bundle.Load(textureBackgroundName, typeof(Texture)) as Texture;
        cameraBackground.sharedMaterial.mainTexture = gamePlayBackground.mainTexture;
		if(gamePlayBackground.mainTexture == null)
		{
			SetBasicBackground();
		}
    }

    /// <summary>
    /// One-shot handler: removes itself from the event first, so it runs for a single generation,
    /// then fades music in and plays the loading transition backwards.
    /// </summary>
    public void ForcedLoadingScreenEnd(string decorName, int decorID)
    {
        OnGenerationFinished -= ForcedLoadingScreenEnd;
        FindObjectOfType<DecorMusicHandler>().FadeIn(0.0f);
        GameStatus.gameNav.loadingBetweenDecorChange.PlayReverse();
    }

	/// <summary>
	/// DestroyImmediate removes the old decor in the same frame, before a new one is added under
	/// the root or its assets are unloaded.
	/// </summary>
	public static void CleanPrevDecor()
	{
		foreach (Transform child in decorRoot.transform)
		{
			GameObject.DestroyImmediate(child.gameObject);
		}
	}

    /// <summary>
    /// Removes both edge bands of the current decor; a missing band throws when its gameObject is
    /// read.
    /// </summary>
    public static void CleanDLCDecor()
    {
        GameObject.DestroyImmediate(currentDecorInstance.transform.FindChild("BandesPrev").gameObject);
        GameObject.DestroyImmediate(currentDecorInstance.transform.FindChild("BandesNext").gameObject);
    }

	/// <summary>
	/// Wall tint for base decors, keyed by decor prefab name; "Jungle" gives (0.580, 0.894, 0.365),
	/// and any unknown name falls to the lavender default.
	/// </summary>
	public static Color GetMyDecorColor(string name)
	{
		switch(name)
		{
		case "FutureCity":
			return new Color(0x04/255.0f, 0x65/255.0f, 0xAC/255.0f);
		case "Feerique":
			return new Color(254/255.0f, 59/255.0f, 225/255.0f);
		case "Jungle":
			return new Color(148/255.0f, 228/255.0f, 93/255.0f);
		case "Western":
			return new Color(229/255.0f, 157/255.0f, 67/255.0f);
		case "Banquise":
			return new Color(194/255.0f, 245/255.0f, 255/255.0f);
		case "Mars":
			return new Color(106/255.0f, 201/255.0f, 0/255.0f);
		case "Chine":
			return new Color(255/255.0f, 195/255.0f, 100/255.0f);
		case "Hawai":
			return new Color(71/255.0f, 168/255.0f, 209/255.0f);
		default:
			return new Color(182/255.0f, 164/255.0f, 236/255.0f, 255/255.0f);
		};
	}
	
	/// <summary>
	/// Calcul le WallID
	/// </summary>
	public static void RecalculateWallsID()
	{
        Debug.Log("RECALCULATE WALL ID");
		List<SQLiteAPIRow> wallRows = DatabaseHandler.database.SelectItemFromTable("Wall", "nextLevel,version,universeID", "DLCHash = 0 ORDER BY nextLevel ASC", -1);

		for(int i = 0 ; i < wallRows.Count; i++)
		{
			if(wallRows[i].FindData("universeID").AsInt != (i+1))
			{
				DatabaseHandler.database.UpdateTable("Wall", new List<SQLiteAPIData>(){new SQLiteAPIData("universeID", i+1)}, "version = '" + EscapeSql(wallRows[i]["version"].dataValue.ToString()) + "'");
			}	
		}
        hasAlreadyRecalculateWallsID = true;
	}
	
	/// <summary>
	/// Splits base levels into decors at walls whose endStep is 1, in nextLevel order. With such
	/// walls at nextLevel 20 and 45, levels 0–20 get decor 0, then 20–45 get decor 1, and levels
	/// from 45 up get decor 2; a boundary level lies in two ranges and keeps the later decor.
	/// </summary>
	public static void RecalculateDecorID()
	{
		Debug.LogError("======= RecalculateDecorID =======");
		int lastEndedStepEndLevelNum = 0;
		int nextEndLevelSep = 0;
		int actualDecor = 0;
		
		List<SQLiteAPIRow> countDecorData = DatabaseHandler.database.SelectItemFromTable("Wall","nextLevel,endStep","DLCHash = '0' ORDER BY nextLevel ASC",-1);
		
		for(int i = 0 ; i < countDecorData.Count; i ++)
		{
			if(countDecorData[i].FindData("endStep").AsInt == 1)
			{
				nextEndLevelSep = countDecorData[i].FindData("nextLevel").AsInt;
				DatabaseHandler.database.UpdateTable("Levels", new List<SQLiteAPIData>(){new SQLiteAPIData("decorID", actualDecor)}, "numLevel BETWEEN '" + lastEndedStepEndLevelNum + "' AND '" + nextEndLevelSep + "' AND DLCHash = '0'" );
				lastEndedStepEndLevelNum = nextEndLevelSep;
				actualDecor++;
			}
		}
		DatabaseHandler.database.UpdateTable("Levels", new List<SQLiteAPIData>(){new SQLiteAPIData("decorID", actualDecor)}, "numLevel >= '" + lastEndedStepEndLevelNum + "'  AND DLCHash = '0' " );
	}

	/// <summary>
	///  Génération du mur
	/// </summary>
	/// <returns>The wall;</returns>
	/// <param name="nextLevel">Next level.</param>
	/// <param name="starCap">Star cap.</param>
	/// <param name="endOfWorld">If set to <c>true</c> end of world.</param>
	/// <param name="hash">Hash.</param>
	/// <param name="price">Price.</param>
	/// <param name="wallIndex">Index du mur dans le decor</param>
	/// <param name="decor">Decor.</param>
	public static GameObject CreateWallGO(LevelHandler nextLevel, int starCap, bool endOfWorld, string hash, int price, string rewardType, string rewardValue ,int wallIndex ,ref GameObject decor)
	{
		GameObject wallGO = NGUITools.AddChild (decor.transform.Find ("Walls").gameObject, prefabWall);
		wallGO.name = "Wall";


		Wall w = wallGO.GetComponent<Wall>();
		w.endOfWorld = endOfWorld;
		w.alertCoinPopupHandler = instance.alertPopupHandler;
		w.noMoreCoinPanel = instance.noMoreCoinPanel;
		w.shaked = instance.cameraShaked;
		w.nextLevel = nextLevel;
		w.starsCap = starCap;
		w.hash = hash;
		w.price = price;
		w.sizeOnePopup = instance.sizeOnePopup;
		w.unlockedCar = instance.unlockedCar;


		w.roundPopupHandler = instance.roundPopupHandler;
		w.roundPanel = instance.roundPanel;
		w.roundPanelLabel = instance.roundPanelLabel;
		w.stepGiveGold = instance.stepGiveGoldPanel;
		w.panelFriendRequestAlready = instance.panelFriendRequestAlready;
		w.rewardType = rewardType;
		w.rewardValue = rewardValue;
		// The wall index is the universe ID for walls inside the layout and numLevelInStep + 1 for
		// the closing wall.
		w.numStep = wallIndex;
		
		w.labelGoldPrice.text = price.ToString();

	    // Restores the prefab's own scale after adding the child, before the wall is activated and
	    // refreshes its display.
	    wallGO.transform.localScale = prefabWall.transform.localScale;
		wallGO.SetActive(true);
		w.MajDisplay();
		return (wallGO);
	}
	
	/// <summary>
	/// Génération du Gamobject du niveau
	/// </summary>
	/// <param name="lvl">Lvl.</param>
	/// <param name="decor">Decor.</param>
	public static GameObject CreateLevelGO(ref Level lvl, ref GameObject decor)
	{
		if (lvl.perturbateur.code != "hide")
		{	
			lvl.score.scoreEtoile1 += lvl.perturbateur.starModifier;
			lvl.score.scoreEtoile2 += lvl.perturbateur.starModifier;
			lvl.score.scoreEtoile3 += lvl.perturbateur.starModifier;
		}
		GameObject levelGO = NGUITools.AddChild (decor.transform.Find ("Levels").gameObject, prefabLevel);
		levelGO.name = lvl.numLvl.ToString();

		GameObject numLevel = levelGO.transform.FindChild ("numLevel").gameObject;
		
		// Three-digit level numbers get a smaller font so they fit the sticker.
		if(lvl.numLvl >= 100)
		{
			numLevel.GetComponent<UILabel>().fontSize = 80;
		}
		
		UILabel lbl = numLevel.GetComponent<UILabel>();
		string name = lvl.numLvl.ToString();
		numLevel.name = name;
		lbl.text = name;

		// Renamed to "Level<n>" so later lookups of "Level" + the sticker name find the
		// LevelHandler.
		levelGO.transform.FindChild ("LevelX").name = "Level" + lvl.numLvl;

		
		LevelHandler lh = levelGO.transform.FindChild("Level" + levelGO.name).GetComponent<LevelHandler>();
		lh.sticker = levelGO;
		// Stars and unlock state come from levelsRows at index numLvl − 1, which assumes levels of
		// the hash are numbered from 1 without gaps; a level past the end gets 0 stars and stays
		// locked, and only the text "true" unlocks.
		if (levelsRows.Count > (lvl.numLvl-1))
			lh.SetLevel(lvl, int.Parse(levelsRows[lvl.numLvl-1].FindData("stars").dataValue.ToString()), ((levelsRows[lvl.numLvl-1].FindData("unlocked").dataValue.ToString() == "true") ? true : false));
		else
			lh.SetLevel(lvl, 0, false);
		GameStatus.levelHandlers.Add(lh);

		return (levelGO);
	}

	/// <summary>
	/// Générateur de world LOCAL.
	/// </summary>
	public static void CreateListLevelForUniverse(int targetDecorID, string DLCHash = "0")
    {
		float tempTime = Time.realtimeSinceStartup;
		Debug.Log("Time Before Level Build:" + tempTime);
        listLevelHasBeedCreated = false;
        Debug.LogWarning("Creating List Level From Local BDD");

        List<Level> lvls = new List<Level>();
        List<Question> questions = new List<Question>();

        List<SQLiteAPIRow> levelRows = DatabaseHandler.database.SelectItemFromTable("Levels", "numLevel, uneEtoile, deuxEtoile, troisEtoile, nbQuestions, universeID, themeID, version, fuelMalus,stars,unlocked,nbQuestions,levelID,errorMaxTotal,errorMaxFirstStar,rewardAmount,category,rewardGotten", "decorID = '" + targetDecorID + "' AND DLCHash = '" + EscapeSql(DLCHash) + "' ORDER BY numLevel", -1);
        
        // Builds an SQL IN list from the theme of each level row, e.g. themes 3, 3, 7 give "IN
        // (3,3,7)"; the three next queries reuse it.
        StringBuilder sb = new StringBuilder("IN (");
        for (int i = 0; i < levelRows.Count; i++)
        {
            sb.Append(levelRows[i]["themeID"].AsInt);
            if (i < levelRows.Count - 1)
                sb.Append(",");
            else
                sb.Append(")");
        }

		List<SQLiteAPIRow> questionRows = DatabaseHandler.database.SelectItemFromTable("Questions", "questionTheme, questionID, questionText, reponseQuestion, version", "enabled = 'true' AND DLCHash = '" + EscapeSql(DLCHash) + "' AND questionTheme " + sb.ToString(), -1);
        List<SQLiteAPIRow> themeRows = DatabaseHandler.database.SelectItemFromTable("Themes", "themeID, themeName, themeChoix1, themeChoix2, version", "DLCHash = '" + EscapeSql(DLCHash) + "' AND themeID " + sb.ToString(), -1);
        List<SQLiteAPIRow> perturbateurRows = DatabaseHandler.database.SelectItemFromTable("Perturbateurs", "code,quantity,starModifier,hash,themeID", "DLCHash = '" + EscapeSql(DLCHash) + "' AND themeID " + sb.ToString(), -1);
        List<SQLiteAPIRow> wallRows = DatabaseHandler.database.SelectItemFromTable("Wall", "universeID,nbStars,nextLevel,price,endStep,version,rewardType,rewardValue", "DLCHash = '" + EscapeSql(DLCHash) + "'", -1);


        Debug.LogWarning("Wall founded in BDD : " + wallRows.Count);
        Debug.LogWarning("Levels founded in BDD : " + levelRows.Count);
        List<WallItem> walls = new List<WallItem>();
        List<PerturbateurData> perturbateurs = new List<PerturbateurData>();

        int lastChunkEnded = 0;
        int themeID = 0;
        Score scr;
        int nbQuest;
        int actualTheme = 0;
		int universeID = 0;
        int levelNum = 1;
        int fuelMalus;
        int uniLvlNum = 0;
		int errorMaxFirstStar = -1;
		int errorMaxTotal = -1;
		string rewardType = "none";
		int rewardAmount = 0;
		bool rewardGotten = false;


        List<LevelBuild> levelBuilds = new List<LevelBuild>();
        for (int i = 0; i < levelRows.Count; i++)
        {
            LevelBuild build = new LevelBuild(levelRows[i]["themeID"].AsInt, levelRows[i]);
            levelBuilds.Add(build);
        }

        List<QuestionBuild> questionBuilds = new List<QuestionBuild>();
        for (int i = 0; i < questionRows.Count; i++)
        {
            QuestionBuild build = new QuestionBuild(questionRows[i]["questionTheme"].AsInt, questionRows[i]);
            questionBuilds.Add(build);
        }

        List<ThemeBuild> themeBuilds = new List<ThemeBuild>();
        for (int i = 0; i < themeRows.Count; i++)
        {
            ThemeBuild build = new ThemeBuild(themeRows[i]["themeID"].AsInt, themeRows[i]);
            themeBuilds.Add(build);
        }

        List<PerturbateurBuild> perturbateurBuilds = new List<PerturbateurBuild>();
        for (int i = 0; i < perturbateurRows.Count; i++)
        {
            PerturbateurBuild build = new PerturbateurBuild(perturbateurRows[i]["themeID"].AsInt, perturbateurRows[i]);
            perturbateurBuilds.Add(build);
        }


		// Counts levels already processed; a WallItem records this count, so a universe starting
		// after 10 levels gets a wall with 10.
		int allowUnlockStep = 0;
        foreach (LevelBuild build in levelBuilds)
        {
			universeID = build.row["universeID"].AsInt;

            levelNum = build.row["numLevel"].AsInt;
            scr = new Score(build.row["uneEtoile"].AsInt,
                            build.row["deuxEtoile"].AsInt,
                            build.row["troisEtoile"].AsInt);
            nbQuest = build.row["nbQuestions"].AsInt;
            themeID = build.themeID;
            string version = build.row["version"].AsString;

			fuelMalus = build.row["fuelMalus"].AsInt;
			errorMaxFirstStar = build.row["errorMaxFirstStar"].AsInt;
			errorMaxTotal = build.row["errorMaxTotal"].AsInt;
			rewardType = build.row["category"].AsString;
			rewardAmount = build.row["rewardAmount"].AsInt;
			rewardGotten = (build.row["rewardGotten"].AsString == "true");

			
            questions = new List<Question>();
            foreach (QuestionBuild questionBuild in questionBuilds)
            {
                if (questionBuild.questionThemeID == themeID)
                {
                    questions.Add(new Question(questionBuild.row["questionID"].AsInt,
                                               questionBuild.row["questionTheme"].AsInt,
                                               AMTools.UnEscapeCharacters(questionBuild.row["questionText"].AsString),
                                               questionBuild.row["reponseQuestion"].AsInt,
                                               AMTools.UnEscapeCharacters(questionBuild.row["version"].AsString)));

                }

            }
            // A Level is only emitted when its theme row is found; with several theme rows sharing
            // an ID, the level is added once per match.
            if (themeRows.Count > 0)
            {
                foreach (ThemeBuild themeBuild in themeBuilds)
                {
                    if (themeBuild.themeID == themeID)
                    {
                        SQLiteAPIRow themeData = themeBuild.row;
                        Theme th = new Theme(themeID,
                                             AMTools.UnEscapeCharacters(themeData["themeName"].AsString),
											 AMTools.UnEscapeCharacters(themeData["themeChoix1"].AsString),
											 AMTools.UnEscapeCharacters(themeData["themeChoix2"].AsString),
											 AMTools.UnEscapeCharacters(themeData["version"].AsString));

                        // Levels without a perturbator get an "empty" one with zero values;
                        // otherwise the first row of the theme wins because of the break.
                        PerturbateurData perturbateur = new PerturbateurData("empty", 0, 0, "0");
                        if (perturbateurRows.Count > 0)
                        {
                            foreach (PerturbateurBuild perturbateurBuild in perturbateurBuilds)
                            {
                                if (perturbateurBuild.themeID == themeID)
                                {
                                    SQLiteAPIRow perturbateurRow = perturbateurBuild.row;
                                    perturbateur = new PerturbateurData( perturbateurRow["code"].AsString,
                                                                   perturbateurRow["quantity"].AsInt, 
                                                                   perturbateurRow["starModifier"].AsInt, 
                                                                   perturbateurRow["hash"].AsString);
                                    break;
                                }
                            }
                        }
						lvls.Add(new Level(levelNum, scr, nbQuest, universeID, questions, th, perturbateur, fuelMalus, version, targetDecorID, uniLvlNum, errorMaxFirstStar, errorMaxTotal, rewardType, rewardAmount, rewardGotten));
                        // Position of the level within this list, counted only for emitted levels.
                        uniLvlNum ++;
                    }
                }
            }
            else
                Debug.LogError("Theme not founded");


            // The first level of each higher universe appends every wall row with that universeID;
            // this relies on universe IDs rising along numLevel order. Universes 1, 1, 2 add walls
            // at the first and third level, and universe 0 adds none.
            if (lastChunkEnded < universeID)
            {
                for (int j = 0; j < wallRows.Count; j++)
                {
                    if (wallRows[j]["universeID"].AsInt == universeID)
					{	
						SQLiteAPIRow wallRow = wallRows[j];
                        WallItem wallItem = new WallItem(wallRow["nbStars"].AsInt, allowUnlockStep, ((wallRow["endStep"].AsInt == 1) ? true : false), wallRow["version"].AsString, wallRow["price"].AsInt, wallRow["rewardType"].AsString, wallRow["rewardValue"].AsString);
                        walls.Add(wallItem);
						lastWallItemOfDecor = wallItem;
                        lastChunkEnded = universeID;
                    }

                }

            }

				
			
			allowUnlockStep++;
        }




        // After the loop the first end-step wall of the next universe is appended as the wall
        // closing this decor, with allowUnlockStep equal to the level count; with no levels it
        // looks for universe 1.
        for (int i = 0; i < wallRows.Count; i++)
        {
            if (wallRows[i]["universeID"].AsInt == (universeID + 1) && wallRows[i]["endStep"].AsInt == 1)
            {
				SQLiteAPIRow wallRow = wallRows[i];
				WallItem wallItem = new WallItem(wallRow["nbStars"].AsInt, allowUnlockStep, ((wallRow["endStep"].AsInt == 1) ? true : false), wallRow["version"].AsString, wallRow["price"].AsInt, wallRow["rewardType"].AsString, wallRow["rewardValue"].AsString);
                walls.Add(wallItem);
				lastWallItemOfDecor = wallItem;
                lastChunkEnded = universeID;
                break;
            }
        }
		Debug.Log("Time After Level Build:" + (Time.realtimeSinceStartup - tempTime));
        GameStatus.levels = lvls;
        GameStatus.walls = walls;

        foreach (WallItem wall in walls)
        {
            Debug.LogWarning("Step // nbStars :  " + wall.nbStars + " // numStep : " + wall.nbNextLevel + " // Hash : " + wall.hash);
        }


        // The current level becomes the first level of the list, when there is one.
        if (GameStatus.levels.Count > 0)
        {
            GameStatus.level = GameStatus.levels[0];
        }
        listLevelHasBeedCreated = true;
    }

	/// <summary>
	/// Returns at once; the coroutine receives the current decor reference, so reassigning the
	/// variable later does not affect it. A decorIDTarget of -1 lays out every level.
	/// </summary>
	public static void GenerateLDPartial(ref GameObject decor, int decorIDTarget = -1, string DLCHash = "0")
	{
		instance.StartCoroutine(instance.GenerateLDPartial_CR(decor, decorIDTarget, DLCHash));
	}

	/// <summary>
	/// Lays the levels of GameStatus.levels out along x, inserts a wall at each new universe,
	/// closes the decor, places the edge bands and background, trims layers and finishes
	/// generation. It relies on GameStatus.levels and GameStatus.walls from
	/// CreateListLevelForUniverse being in the same universe order.
	/// </summary>
	public IEnumerator GenerateLDPartial_CR(GameObject decor, int decorIDTarget, string DLCHash)
	{
		Debug.LogWarning("Starting LD generation for DLC : " + DLCHash);
        GameStatus.levelHandlers.Clear();
        WallChecker.walls = new List<Wall>();
		firstWallOfDecor = null;
		
		// Stars and unlock state for every level of the hash, ordered so that index numLvl − 1
		// maps to level numLvl in CreateLevelGO.
		levelsRows = DatabaseHandler.database.SelectItemFromTable("Levels", "stars, unlocked", "DLCHash = '" + EscapeSql(DLCHash) + "' ORDER BY numLevel ASC", -1);
		int numLevelInUniverse = 0;
		int curUniID = 0;
		// Starting grid of the decor; each wall brings its own Grid, which is moved under "Grids"
		// and becomes the next lastGrid.
		UI2DSprite lastGrid = decor.transform.Find("Grids/Grid").GetComponent<UI2DSprite>();
		
		if(prefabWall == null)
		prefabWall = Resources.Load<GameObject>("Prefabs/WallRootPrefab");

		
		if(prefabLevel == null)
		{
			prefabLevel = Resources.Load<GameObject>("Prefabs/LevelRootPrefab");
		}
		
		// The decor is forced active while it is built and its earlier state is restored at the
		// end.
		bool decorActive = decor.activeInHierarchy;
		decor.SetActive(true);
		
		// Spacing is measured on each call: the wall width from the wall prefab widget and the
		// level spacing from the grid sprite texture width, overriding the static defaults.
		offsetOfAWall = prefabWall.GetComponent<UIWidget>().width;
		
		offsetBetweenLevels = lastGrid.GetComponent<UI2DSprite>().sprite2D.texture.width;
		
		int paysageID = 0;
		Debug.LogWarning(GameStatus.levels.Count + " levels to instantiate");
		
		
		int numLevelInDecor = 0;
		int numLevelInStep = 0;
		int numStepInDecor = 0;
		for (int allLevelIndex = 0; allLevelIndex < GameStatus.levels.Count; allLevelIndex++)
		{	
			Level lvl = GameStatus.levels[allLevelIndex];

			if(decorIDTarget > -1 && lvl.decorID != decorIDTarget)
				continue;


			GameObject LevelGO = CreateLevelGO(ref lvl, ref decor);
			lastLevelGO = LevelGO;
			
			// The first level of each new universe closes the previous grid at levels-in-step ×
			// spacing (4 × 258 = 1032) and gets a wall in front of it, with a 0.1 s pause so the
			// work spreads over frames.
			if (curUniID < lvl.universeID)
			{
				curUniID = lvl.universeID;
				
				if (lastGrid != null)
				{
					lastGrid.transform.GetComponent<UIWidget>().width = Mathf.RoundToInt(numLevelInStep * offsetBetweenLevels);
					
					yield return new WaitForSeconds(0.1f);
				}




				LevelGO.SetActive(true);
				// Steps are 1-based here, so step n reads GameStatus.walls[n − 1]; there must be
				// at least one wall per universe laid out.
				numStepInDecor ++;
				Debug.Log("Wall count:" + GameStatus.walls.Count);
				
				
				GameObject WallGO = CreateWallGO(LevelGO.transform.FindChild("Level" + LevelGO.name).GetComponent<LevelHandler>(),
				                                 GameStatus.walls[numStepInDecor-1].nbStars,
				                                 GameStatus.walls[numStepInDecor-1].endWorld,
				                                 GameStatus.walls[numStepInDecor-1].hash,
				                                 GameStatus.walls[numStepInDecor-1].price,
				                                 GameStatus.walls[numStepInDecor-1].rewardType,
				                                 GameStatus.walls[numStepInDecor-1].rewardValue,
				                                 lvl.universeID,
				                                 ref decor);

				// Only a wall created before any other and standing before the first registered
				// level becomes the decor's first wall.
				if (WallChecker.walls.Count == 0 && lvl.numLvl == GameStatus.levelHandlers[0].numLvl)
				{
					firstWallOfDecor = WallGO;
					// The first wall of the decor sits half a wall past the starting grid, pulled
					// back by gridInWallOffset. The level offset below subtracts the same
					// amount so the levels stay aligned with it.
					WallGO.transform.localPosition = new Vector3(Mathf.RoundToInt(lastGrid.transform.localPosition.x + offsetOfAWall * 0.5f - gridInWallOffset),
					                                             0, 
					                                             WallGO.transform.localPosition.z);
				}
				else
				{
					// Later walls stand past the right edge of the previous grid plus half a wall:
					// a grid at 400 of width 1032 with a 300 wide wall gives 400 + 1032 + 150 =
					// 1582.
					WallGO.transform.localPosition = new Vector3(Mathf.RoundToInt(lastGrid.transform.localPosition.x + lastGrid.transform.GetComponent<UIWidget>().width + (offsetOfAWall * 0.5f)), 0, WallGO.transform.localPosition.z);
				}
				lastGrid = WallGO.transform.FindChild("Grid").GetComponent<UI2DSprite>();
				lastGrid.transform.parent = decor.transform.Find("Grids");
				
				// Base decors tint the wall overlay by decor name, DLC decors by the color read
				// from the bundle.
				if(DLCHash == GameStatus.baseDLCHash)
				{
					WallGO.transform.FindChild("Rajout").GetComponent<UITexture>().color = GetMyDecorColor(PartialLevelBuilder.currentDecorPrefab.name);
				}else
				{
					WallGO.transform.FindChild("Rajout").GetComponent<UITexture>().color = lastDLCLoadedColor;

				}

				WallChecker.walls.Add(WallGO.GetComponent<Wall>());
				// The first level of a step resets both counters and does not advance
				// numLevelInDecor; the wall width added below moves it instead.
				numLevelInUniverse = 0;
				numLevelInStep = 0;
			}
			else
			{
				numLevelInUniverse ++;
				numLevelInStep ++;
				numLevelInDecor ++;
			}

			// Level x = numLevelInDecor × spacing + walls so far × wall width, minus
			// gridInWallOffset once a first wall exists: with 258, 300 and 150, the second level
			// of the first step sits at 258 + 300 − 150 = 408.
			float offsetForFirstWall = 0;
			if (firstWallOfDecor != null)
			{
				offsetForFirstWall = gridInWallOffset;
			}
			LevelGO.transform.localPosition = new Vector3(numLevelInDecor * offsetBetweenLevels + offsetOfAWall * (numStepInDecor) - offsetForFirstWall,
			                                              0,
			                                              LevelGO.transform.localPosition.z);


			LevelGO.transform.localScale = prefabLevel.transform.localScale;
		}
		// Closes the last grid of the decor, which the loop never reaches.
		lastGrid.transform.GetComponent<UIWidget>().width = Mathf.RoundToInt(numLevelInStep * offsetBetweenLevels);


		if(lastWallItemOfDecor != null)
        Debug.LogError("IsLastDecorOf LD : " + (lastWallItemOfDecor.endWorld == false));
        // True only when a closing wall item exists and it is not the end of the world.
        bool isLastDecorOfLD = (lastWallItemOfDecor != null && lastWallItemOfDecor.endWorld == false);
		// Base decors with a closing wall item get a placeholder level numbered one past the last
		// level in GameStatus.levels; it anchors the closing wall, is removed from the level
		// handlers so it does not count, and is hidden once the wall is placed.
		if (lastWallItemOfDecor != null && DLCHash == GameStatus.baseDLCHash)
		{


			Debug.Log("Level count:" + GameStatus.levels.Count);
			Theme th = new Theme(0,"0","0","0","0");
			Level fakelvl = new Level(GameStatus.levels[GameStatus.levels.Count-1].numLvl + 1, new Score(0, 0, 0), 0, 0, null, th, new PerturbateurData("empty", 0, 0, "0"), 0, string.Empty, 0, 0, -1, -1, "none", 0, false);
			GameObject LastLevelGO = CreateLevelGO(ref fakelvl, ref decor);
			GameStatus.levelHandlers.Remove(LastLevelGO.transform.FindChild("Level" + LastLevelGO.name).GetComponent<LevelHandler>());
			GameObject LastWallGO = CreateWallGO(LastLevelGO.transform.FindChild("Level" + LastLevelGO.name).GetComponent<LevelHandler>(),
			                                     lastWallItemOfDecor.nbStars,
			                                     lastWallItemOfDecor.endWorld,
			                                     lastWallItemOfDecor.hash,
			                                     lastWallItemOfDecor.price,
												 lastWallItemOfDecor.rewardType,
												 lastWallItemOfDecor.rewardValue,
			                                     numLevelInStep + 1,
			                                     ref decor);
			
			// The closing wall is placed past the last grid like any other wall; its own grid is
			// disabled because no levels follow it.
			LastWallGO.transform.localPosition = new Vector3(Mathf.RoundToInt(lastGrid.transform.localPosition.x + lastGrid.transform.GetComponent<UIWidget>().width + (offsetOfAWall * 0.5f)), 0, LastWallGO.transform.localPosition.z);
			
			lastGrid = LastWallGO.transform.FindChild("Grid").GetComponent<UI2DSprite>();
			lastGrid.transform.parent = decor.transform.Find("Grids");
			lastGrid.enabled = false;

			if(DLCHash == GameStatus.baseDLCHash)
			{
				LastWallGO.transform.FindChild("Rajout").GetComponent<UITexture>().color = GetMyDecorColor(PartialLevelBuilder.currentDecorPrefab.name);
			}else
			{
				LastWallGO.transform.FindChild("Rajout").GetComponent<UITexture>().color = lastDLCLoadedColor;
			}

			lastWallOfDecor = LastWallGO.GetComponent<Wall>();

			WallChecker.walls.Add(lastWallOfDecor);
			
			LastLevelGO.SetActive(false);
			
			// The closing wall's texture is drawn horizontally filled to 0.822 of its width.
			UITexture lastWallTexture = LastWallGO.GetComponent<UITexture>();
			lastWallTexture.type = UIBasicSprite.Type.Filled;
			lastWallTexture.fillDirection = UIBasicSprite.FillDirection.Horizontal;
			lastWallTexture.fillAmount = 0.822f;
			
			
			// BandesNext takes the closing wall's world x, keeps its own y and z, then moves 238.5
			// local units to the right.
			bandeNext = currentDecorInstance.transform.FindChild("BandesNext");

            if (bandeNext != null)
            {
                Vector3 temp = LastWallGO.transform.position;
                temp.z = bandeNext.position.z;
                temp.y = bandeNext.position.y;
                bandeNext.position = temp;
                temp = bandeNext.localPosition;
                temp.x += 238.5f;
                bandeNext.localPosition = temp;
            }
        }
        else if (isLastDecorOfLD == false)
        {
            bandeNext = currentDecorInstance.transform.FindChild("BandesNext");

            if (bandeNext != null)
            {
            
                Vector3 temp = lastLevelGO.transform.GetComponentInChildren<UILabel>().transform.position;

                temp.z = bandeNext.position.z;
                temp.y = bandeNext.position.y;
                bandeNext.position = temp;
                temp = bandeNext.localPosition;
                bandeNext.localPosition = temp;
            }
        }
        else
        {
            // Reached only for a DLC decor whose closing wall item does not end the world: the
            // band is hidden and the last grid widened by one more spacing.
            bandeNext = currentDecorInstance.transform.FindChild("BandesNext");
            bandeNext.gameObject.SetActive(false);
            lastGrid.width = (int)((numLevelInStep +1) * offsetBetweenLevels);
        }
        

        bandePrev = currentDecorInstance.transform.FindChild("BandesPrev");

        // The first wall's texture is drawn from the opposite side, filled to 0.802 of its width.
        if(firstWallOfDecor != null && bandePrev != null)
        {
            UITexture firstWallTexture = firstWallOfDecor.GetComponent<UITexture>();
            firstWallTexture.type = UIBasicSprite.Type.Filled;
            firstWallTexture.fillDirection = UIBasicSprite.FillDirection.Horizontal;
            firstWallTexture.fillAmount = 0.802f;
            firstWallTexture.invert = true;

            Vector3 temp = firstWallOfDecor.transform.position;
            temp.z = bandePrev.position.z;
            temp.y = bandePrev.position.y;
        }


		// The background's width runs from BandesPrev either to the last level handler's x
		// (handler parent plus its container) when this decor is the last or a DLC, or to
		// BandesNext otherwise: bands at −200 and 3000 give width 3200, centred at −200 + 1600
		// plus the decor parent's x.
		UIWidget widgetDraggableBackground = currentDecorInstance.transform.parent.parent.FindChild("DraggableBackground").GetComponent<UIWidget>();
		if(isLastDecorOfLD || GameStatus.isOnDLCDecor)
		{
			calculatedDraggableBackgroundWidth = GameStatus.levelHandlers[GameStatus.levelHandlers.Count-1].transform.parent.localPosition.x + GameStatus.levelHandlers[GameStatus.levelHandlers.Count-1].transform.parent.parent.localPosition.x - bandePrev.localPosition.x;
		}else{
			calculatedDraggableBackgroundWidth = bandeNext.localPosition.x - bandePrev.localPosition.x;
		}
		widgetDraggableBackground.width = (int)(calculatedDraggableBackgroundWidth);
		widgetDraggableBackground.transform.localPosition = new Vector3(bandePrev.localPosition.x + calculatedDraggableBackgroundWidth/2 + PartialLevelBuilder.currentDecorInstance.transform.parent.localPosition.x,
		                                                                widgetDraggableBackground.transform.localPosition.y,
		                                                                widgetDraggableBackground.transform.localPosition.z);
		
		
		// Base decors that are not the last one trim layer meshes lying past the last level.
		if(!isLastDecorOfLD && GameStatus.isOnBaseDecor)
		{
			CleanWorld(currentDecorInstance.transform.FindChild("Layers"));
		}
        
		// lastWallOfDecor is only set in the branch above; with no such wall, or a destroyed one of
		// an earlier decor, there is nothing to mark.
		if(lastWallOfDecor != null && lastWallOfDecor.isLastOfAllWalls)
		{
			// The closing wall of the last decor gets the WallChecker fake hash.
			lastWallOfDecor.hash = WallChecker.fakeHash;
		}
        // One more 0.1 s pause before the decor's earlier active state is restored.
        yield return new WaitForSeconds(0.1f);
		decor.SetActive(decorActive);

		Debug.LogError("LEVEL HANDLER SIZE:" + GameStatus.levelHandlers.Count);
		// On a DLC decor the car is moved straight to the last level reached in it.
		if(GameStatus.isOnDLCDecor)
		{
			GameStatus.carHandler.ForcePosition(GameStatus.lastLevelHandlerReachedInCurrentDecor);
		}


		// Stars and theme display are recomputed on the final handlers, the build is flagged done,
		// and generation finishes one frame later.
		LevelHandler.RecalculateAllStars();
		LevelHandler.DisplayThemeNeeded();
		LDbuilded = true;
		yield return null;
		GenerationFinished();

	}

	/// <summary>
	/// Sets the current level to the last reached in this decor, recomputes total and universe
	/// stars, checks the walls, then raises the event with the current decor name and ID.
	/// </summary>
	public void GenerationFinished()
	{
        Debug.LogWarning("GENERATION FINISHED // DLC : " + GameStatus.currentDLCHash);
		GameStatus.level = GameStatus.lastLevelReachedInCurrentDecor;
        StarsHandler.ComputeTotalStars();
        StarsHandler.ComputeUniverseStars(-1);
		WallChecker.CheckWalls();
		if (OnGenerationFinished != null)
			OnGenerationFinished(PartialLevelBuilder.currentDecorName, PartialLevelBuilder.currentDecorID);
	}

	/// <summary>
	/// For each layer other than Item1, destroys mesh children whose left edge (local x + bounds
	/// min x × scale) lies right of the last level handler in that layer's space. A child at 5000
	/// with min −100 and scale 2 has its edge at 4800 and goes if the handler is at 4500. It needs
	/// level handlers and BandesPrev, both set by the layout.
	/// </summary>
	public void CleanWorld(Transform decor)
	{
		Debug.LogError("Cleaning : " + decor.name);
		int u = 0;

		Transform bandeNext = currentDecorInstance.transform.FindChild("BandesNext");
		bool hasBeenCuted = false;
		foreach(Transform t in decor)
		{
			u = 0;

			if(t.name != "Item1")
			{
				foreach(Transform t2 in t)
				{
					u++;
					if(t2.GetComponent<MeshFilter>() != null && t2.GetComponent<MeshFilter>().sharedMesh != null)
					{
						// Bounds are recalculated on the shared mesh before its min x is read.
						t2.GetComponent<MeshFilter>().sharedMesh.RecalculateBounds();
						float x = t2.localPosition.x + (t2.GetComponent<MeshFilter>().sharedMesh.bounds.min.x)*t2.localScale.x;
						Vector3 temp = t.InverseTransformPoint(GameStatus.levelHandlers[GameStatus.levelHandlers.Count-1].transform.position);
						if(x > temp.x)
						{
							// Destroy takes effect at the end of the frame, so the flag below only
							// records that something was removed.
							Destroy(t2.gameObject);
							hasBeenCuted = true;
						}
					}
				}
			}
		}

		// When anything was removed, Item1 takes the draggable background's width as its x scale
		// and is centred from BandesPrev like that background.
		if(hasBeenCuted)
		{
			Transform t = decor.FindChild("Item1");
			MeshFilter m = t.GetComponent<MeshFilter>();
			t.localScale = new Vector3(calculatedDraggableBackgroundWidth, t.localScale.y, t.localScale.z);
			t.localPosition = new Vector3(t.transform.parent.localPosition.x + bandePrev.localPosition.x + calculatedDraggableBackgroundWidth / 2, t.localPosition.y, t.localPosition.z);
		}
    }
}
