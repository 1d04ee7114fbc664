/*
 * Drives gameplay components through the GameTest host. Each test builds GameObjects and
 * components by hand, advances time with Host.Run or one frame with Host.Frame, then checks the
 * state. Covered areas include disruptor memory in the data folder, map helpers, the slow and
 * freeze bonuses, bonus widget visibility, sprite animation, destruction timing, prefab copies and
 * SVG import. Tests that touch shared state (GameStatus counts, the GAME_DATA_DIR variable, the
 * current culture) put it back at the end or in a finally block, so the next test starts from the
 * defaults.
 */
using System;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class EngineTests : GameTest
{
	[Fact]
	public void AMetDisruptorIsRememberedAcrossARestartInItsDataFolder()
	{
		Assert.False(PerturbateurHandler.HasAlreadyEnconterThisPerturbateur("reverse"));
		PerturbateurHandler.SetThisPerturbateurToAlreadyEncounter("reverse");
		// After the host is reset the disruptor is still known, so the record outlives in-memory
		// state.
		Host.Reset();
		Assert.True(PerturbateurHandler.HasAlreadyEnconterThisPerturbateur("reverse"));
		Assert.False(PerturbateurHandler.HasAlreadyEnconterThisPerturbateur("light"));

		// Pointing GAME_DATA_DIR at a fresh folder shows the record lives in the data folder:
		// there, "reverse" has not been met. The finally block restores the variable and deletes
		// the folder even when the assertion fails.
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir + "-other");
		try { Assert.False(PerturbateurHandler.HasAlreadyEnconterThisPerturbateur("reverse")); }
		finally { Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir); System.IO.Directory.Delete(DataDir + "-other", true); }
	}

	// Map helpers: a road on one point, an SD pool with an empty entry, the map panel's clip.
	[Fact]
	public void MapHelpersTakeARoadOfOnePointAPoolHoleAndTheScreensShape()
	{
		GameObject road = new GameObject("Road");
		// The road stays inactive while lp and resolution are set, so its start-up code on
		// activation sees them.
		road.SetActive(false);
		road.AddComponent<MeshFilter>();
		road.AddComponent<MeshRenderer>();
		Road r = road.AddComponent<Road>();
		// A single control point must still give a spline.
		r.lp = new System.Collections.Generic.List<Transform> { new GameObject("P").transform };
		r.resolution = 4;
		road.SetActive(true);
		Assert.NotNull(r.GetSpline());

		Texture2D sd = new Texture2D(2, 2) { name = "bg" };
		GameObject widget = new GameObject("Widget");
		widget.AddComponent<UITexture>().mainTexture = new Texture2D(2, 2) { name = "bg" };
		TextureHD hd = widget.AddComponent<TextureHD>();
		GameObject pool = new GameObject("Pool");
		pool.SetActive(false);
		// The pool's null entry must not stop the lookup. The widget's texture and the pool's SD
		// texture are both named "bg", and the widget must end up with the pool's one.
		pool.AddComponent<SDTexturePool>().pool = new System.Collections.Generic.List<Texture2D> { null, sd };
		pool.SetActive(true);
		Assert.Same(sd, widget.GetComponent<UITexture>().mainTexture);

		GameObject map = new GameObject("Map");
		map.SetActive(false);
		map.AddComponent<UIPanel>();
		map.AddComponent<MapResizer>();
		map.SetActive(true);
		// The map panel's clip covers the whole screen, from (0, 0) to Screen.width by
		// Screen.height.
		Assert.Equal(new Vector4(0f, 0f, Screen.width, Screen.height), map.GetComponent<UIPanel>().baseClipRegion);
	}

	[Fact]
	public void TheSlowBonusLastsItsTimeInRealSecondsThenRestoresTheGameSpeed()
	{
		GameObject go = new GameObject("Cooler");
		Cooler cooler = go.AddComponent<Cooler>();
		cooler.gameplaySourceAudio = go.AddComponent<AudioSource>();
		cooler.gameplaySecondSource = new GameObject("Music").AddComponent<AudioSource>();

		// Halves the game speed for 4 seconds.
		cooler.CoolGame(0.5f, 4f);
		// At 3.8 s the slow bonus is still on. At 3.8 + 0.4 = 4.2 s it must be over, which
		// brackets the 4 s duration. If the bonus counted scaled time at 0.5, it would need 8 s.
		Host.Run(3.8f);
		Assert.Equal(0.5f, Time.timeScale);
		Assert.True(cooler.isCoolen);
		Assert.Equal(0.5f, cooler.gameplaySecondSource.pitch);
		Host.Run(0.4f);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(cooler.isCoolen);
		Assert.Equal(1f, cooler.gameplaySecondSource.pitch);
	}

	[Fact]
	public void ATimedFreezeGivesTheMusicBackAndAFreezeOverAFreezeKeepsItsVolume()
	{
		Freezer freezer = new GameObject("Freezer").AddComponent<Freezer>();
		GameObject chrono = new GameObject("Chrono");
		chrono.SetActive(false);
		freezer.chrono = chrono.AddComponent<ChronoScript>();
		freezer.sourceFreeze = freezer.gameObject.AddComponent<AudioSource>();
		freezer.sourceMusic = new GameObject("Music").AddComponent<AudioSource>();
		freezer.secondMusicSource = new GameObject("Music2").AddComponent<AudioSource>();
		freezer.sourceMusic.volume = freezer.secondMusicSource.volume = 0.8f;

		// A timed freeze mutes the music at once. After 2.5 s, past its 2 s, both sources are back
		// at 0.8.
		freezer.FreezeGame(2f);
		Assert.Equal(0f, freezer.sourceMusic.volume);
		Host.Run(2.5f);
		Assert.Equal((false, 0.8f, 0.8f), (freezer.isFrozen, freezer.sourceMusic.volume, freezer.secondMusicSource.volume));
		// Two freezes of -1 in a row, then one UnFreeze. The second freeze must not take the
		// already-muted 0 as the volume to give back, so both sources return to 0.8.
		freezer.FreezeGame(-1f);
		freezer.FreezeGame(-1f);
		freezer.UnFreeze();
		Assert.Equal((0.8f, 0.8f), (freezer.sourceMusic.volume, freezer.secondMusicSource.volume));
	}

	[Fact]
	public void TheBonusWidgetShowsWhileEitherBonusIsLeft()
	{
		GameStatus.nbSlow = 1;
		GameStatus.nbFreeze = 0;
		GameObject go = new GameObject("Bonus");
		go.AddComponent<UISprite>();
		go.AddComponent<HideOnNoBonus>();
		// The widget follows GameStatus counts without a frame running: one slow left shows it,
		// none of either hides it.
		Assert.True(go.activeSelf);
		GameStatus.nbSlow = 0;
		Assert.False(go.activeSelf);
		GameStatus.nbFreeze = 1;
		Assert.True(go.activeSelf);
		// Destroys the widget and zeroes the shared count so later tests start without bonuses.
		Object.DestroyImmediate(go);
		GameStatus.nbFreeze = 0;
	}

	[Fact]
	public void AReversedSpriteAnimationStepPlaysBackwardsEveryTime()
	{
		GameObject go = new GameObject("Anim");
		UI2DSpriteAnimation anim = go.AddComponent<UI2DSpriteAnimation>();
		SpriteAnimationHandler handler = go.AddComponent<SpriteAnimationHandler>();
		Sprite last = Sprite.Create(null, default(Rect), default(Vector2));
		// One reversed step of two sprites at 10 FPS lasting 1 s. Played backwards, its first
		// frame is the last sprite.
		handler.keyFrames = new[] { new AnimationKeyFrame { sprites = new[] { Sprite.Create(null, default(Rect), default(Vector2)), last }, FPS = 10, playReverse = true, duration = 1 } };
		// Playing twice checks that the second play again starts from the last sprite.
		for (int i = 0; i < 2; i++)
		{
			handler.PlayAnim();
			Assert.Same(last, anim.frames[0]);
			Host.Run(1f); // the step runs through
		}
	}

	[Fact]
	public void ADestroyedLoadingScreenGoesAtTheEndOfTheFrameAndThenEqualsNull()
	{
		GameObject screen = new GameObject("LoadingQuestion");
		new GameObject("Label").transform.parent = screen.transform;
		screen.AddComponent<LoadingQuestionHandler>().ActiveMenu();

		// ActiveMenu removes the screen, but until the frame ends the screen and its child can
		// still be reached.
		Assert.True(screen != null);
		Assert.NotNull(GameObject.Find("LoadingQuestion/Label"));
		Host.Frame();
		Assert.True(screen == null);
		// After the frame, the destroyed screen compares equal to null and reads as false, and
		// Find no longer reaches it or its child.
		Assert.False(screen);
		Assert.Null(GameObject.Find("LoadingQuestion"));
		Assert.Null(GameObject.Find("Label"));
	}

	[Fact]
	public void AnInstantiatedPrefabWorksOnItsOwnCopiesOfTheObjectsItPointsAt()
	{
		// The prefab's components point at its own children: the background at the camera, and the
		// tutorial blocker at both colliders.
		Host.RegisterPrefab("Prefabs/ZoomedBackground", () =>
		{
			GameObject root = new GameObject("ZoomedBackground");
			GameObject cam = new GameObject("Camera");
			cam.transform.parent = root.transform;
			cam.AddComponent<Camera>().orthographicSize = 2f;
			GameObject bg = new GameObject("Background");
			bg.transform.parent = root.transform;
			bg.AddComponent<BackgroundZoomFix>().camera = cam.GetComponent<Camera>();
			DisableClickTuto tuto = root.AddComponent<DisableClickTuto>();
			tuto.collider = new Collider[] { cam.AddComponent<BoxCollider>(), bg.AddComponent<BoxCollider>() };
			return root;
		});
		GameObject prefab = Resources.Load<GameObject>("Prefabs/ZoomedBackground");
		GameObject copy = (GameObject)Object.Instantiate(prefab);

		// One frame lets the copy's components start before its camera changes. The second frame
		// lets the background react.
		Host.Frame();
		copy.transform.Find("Camera").GetComponent<Camera>().orthographicSize = 3f;
		copy.GetComponent<DisableClickTuto>().DisableClick();
		Host.Frame();

		// The background scales by 3 / 2 = 1.5 with the camera's new size against its starting
		// size of 2.
		Assert.Equal(1.5f, copy.transform.Find("Background").localScale.x, 3);
		Assert.False(copy.transform.Find("Background").GetComponent<BoxCollider>().enabled);
		Assert.False(copy.transform.Find("Camera").GetComponent<BoxCollider>().enabled);
		// The prefab keeps size 2 and enabled colliders, so the copy's references were to its own
		// children and not the prefab's.
		Assert.Equal(2f, prefab.transform.Find("Camera").GetComponent<Camera>().orthographicSize);
		Assert.True(prefab.transform.Find("Background").GetComponent<BoxCollider>().enabled);
		// Neither the loaded prefab nor the copy is found under the bare prefab name.
		Assert.Null(GameObject.Find("ZoomedBackground"));
	}

	[Fact]
	public void AnSvgOfThreeShapesImportsAsThreeMeshesWithTheirMaterials()
	{
		GameObject board = new GameObject("Board");
		SVGImporterCS importer = board.AddComponent<SVGImporterCS>();
		importer.mat = Resources.Load<Material>("Materials/Plateau");
		importer.asset = new TextAsset { name = "shapes", m_bytes = System.Text.Encoding.UTF8.GetBytes("<svg>\n" +
			"<polygon id=\"tri\" fill=\"#FF0000\" points=\"0,0 10,0 10,10 \"/>\n" +
			"<rect x=\"0\" y=\"20\" fill=\"#00FF00\" width=\"10\" height=\"5\"/>\n" +
			"<path fill=\"#0000FF\" d=\"M20,0l10,0l0,10z\"/>\n</svg>") };
		SVGLoaderCS loader = board.AddComponent<SVGLoaderCS>();
		loader.Generate();
		// Generating twice must still leave three children, not six.
		loader.Generate(); // the new import takes the place of the last one

		Assert.Equal(3, board.transform.childCount);
		Color[] fills = { Color.red, Color.green, new Color(0f, 0f, 1f) };
		for (int i = 0; i < 3; i++)
		{
			Transform shape = board.transform.GetChild(i);
			Assert.NotEmpty(shape.GetComponent<MeshFilter>().sharedMesh.triangles);
			Assert.Equal(fills[i], shape.renderer.sharedMaterial.GetColor("_Color"));
		}
	}

	/// <summary>
	/// Wraps the given shapes in an svg root, imports them straight through ImportData and returns
	/// the board, whose children are the shapes in order.
	/// </summary>
	static Transform ImportSvg(string shapes)
	{
		GameObject board = new GameObject("Board");
		SVGImporterCS importer = board.AddComponent<SVGImporterCS>();
		importer.mat = Resources.Load<Material>("Materials/Plateau");
		importer.asset = new TextAsset { name = "shapes", m_bytes = System.Text.Encoding.UTF8.GetBytes("<svg>\n" + shapes + "</svg>") };
		importer.ImportData();
		return board.transform;
	}

	[Fact]
	public void AnSvgShapeKeepsEveryCornerItsTextGives()
	{
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		// Under fr-FR a comma is the decimal separator, so "5.5" must still read as 5.5 whatever
		// the culture. The finally block restores the culture even if the import throws.
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR"); // a decimal comma
		Transform board;
		try
		{
			board = ImportSvg("<polygon fill=\"#FF0000\" points=\"0,0 10,0 10,10\"/>\n" +
			"<rect y=\"20\" fill=\"#00FF00\" width=\"10\" height=\"5.5\"/>\n" +
			"<path fill=\"#0000FF\" d=\"m20,0l10,0s5,5,0,10l-10,0z\"/>\n" +
			"<polygon fill=\"#FF0000\"\n\tpoints=\"0,0 10,0 \n\t10,10\"/>\n");
		}
		finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
		// The rect has no x, so it starts at 0, and its height gives 20 + 5.5 = 25.5. The path's
		// relative moves reach (30, 0), then the smooth curve ends at (30, 10), then -10 leads to
		// (20, 10), so the curve adds no vertex of its own. The last polygon's tabs and line
		// breaks split the same as the first's spaces.
		Vector3[][] corners = {
			new[] { new Vector3(0, 0), new Vector3(10, 0), new Vector3(10, 10) },
			new[] { new Vector3(0, 20), new Vector3(0, 25.5f), new Vector3(10, 25.5f), new Vector3(10, 20) },
			new[] { new Vector3(20, 0), new Vector3(30, 0), new Vector3(30, 10), new Vector3(20, 10) },
			new[] { new Vector3(0, 0), new Vector3(10, 0), new Vector3(10, 10) } };
		for (int i = 0; i < 4; i++)
			Assert.Equal(corners[i], board.GetChild(i).GetComponent<MeshFilter>().sharedMesh.vertices);
	}

	[Fact]
	public void AnSvgShapesFillAndOpacityGiveItsColour()
	{
		// Four triangles: no fill, fill "none" with a red stroke, red at opacity 1, and red at
		// opacity .5 written without a leading zero.
		Transform board = ImportSvg("<polygon points=\"0,0 10,0 10,10 \"/>\n" +
			"<polygon fill=\"none\" stroke=\"#FF0000\" points=\"0,0 10,0 10,10 \"/>\n" +
			"<polygon fill=\"#FF0000\" opacity=\"1\" points=\"0,0 10,0 10,10 \"/>\n" +
			"<polygon fill=\"#FF0000\" opacity=\".5\" points=\"0,0 10,0 10,10 \"/>\n");
		// A missing fill gives black. Fill "none" gives fully transparent whatever the stroke.
		// Opacity becomes the alpha, so .5 gives a half-transparent red.
		Color[] colours = { Color.black, new Color(0f, 0f, 0f, 0f), Color.red, new Color(1f, 0f, 0f, 0.5f) };
		for (int i = 0; i < 4; i++)
			Assert.Equal(colours[i], board.GetChild(i).renderer.sharedMaterial.GetColor("_Color"));
	}
}
