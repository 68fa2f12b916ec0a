// The LevelLoader scene and the one small playable level.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZENRITOR;

public static partial class Scenes
{
	/// The first level. ComicLoader labels a comic "Play / Level N" only for a numeric level name.
	public const string LevelName = "1";

	// --- LevelLoader ---

	static void BuildLevelLoader()
	{
		// Every level of the level list is reached through this scene and played in the one small
		// level; each comic a level names is a blank story panel.
		foreach (LevelManager.LevelInstance level in LevelManager.Instance.levels)
		{
			Engine.RegisterScene(level.level, BuildLevel);
			if (level.HasComic) Resources.Register("StoryPanels/" + level.comicPanel, ComicPrefab(level.comicPanel));
		}

		Camera cam = MainCamera("UICamera", new Vector3(0f, 0f, -10f));
		Obj<EventSystem>("EventSystem", null, Vector3.zero);
		Gesture(cam);
		Sounds(new[] { "menuSlide" }, new string[0]);

		Transform canvas = Canvas("LoaderCanvas").transform;
		CanvasGroup loading = Ui<CanvasGroup>("Loading", canvas);
		RectTransform bar = Ui("LoadingBar", loading.transform);

		// The map of the levels, shown between levels; its buttons post the flow's signals.
		RectTransform mapRoot = Ui("Map", canvas);
		mapRoot.gameObject.SetActive(false);
		CanvasGroup mapPanel = mapRoot.gameObject.AddComponent<CanvasGroup>();
		LevelSelectScreen map = mapRoot.gameObject.AddComponent<LevelSelectScreen>();
		ScrollRect scroll = Ui<ScrollRect>("MapScroll", mapRoot);
		RawImage mapImage = Ui<RawImage>("MapImage", scroll.transform);
		var places = new List<RectTransform>();
		for (int i = 0; i < 2; i++)
		{
			RectTransform place = Ui("LevelPlace" + (i + 1), mapImage.transform);
			place.anchorMin = place.anchorMax = new Vector2(0.25f + 0.5f * i, 0.5f);
			places.Add(place);
		}
		LevelButton levelButton = Ui<LevelButton>("LevelButton", mapImage.transform);
		levelButton.gameObject.AddComponent<Button>();
		Set(levelButton, "label", Ui<Text>("Label", levelButton.transform));
		FogOfWar fog = Ui<FogOfWar>("Fog", mapImage.transform);
		fog.gameObject.AddComponent<MeshFilter>();
		fog.gameObject.AddComponent<MeshRenderer>();
		Set(fog, "fogFields", new List<FogOfWar.FogField>());
		Set(fog, "_sharedMesh", new Mesh { vertices = new Vector3[4], triangles = new[] { 0, 1, 2, 0, 2, 3 } });
		RectTransform menuItems = Ui("MapMenuItems", mapRoot);
		SignalButton("MapPlay", menuItems, LevelLoadFlow.Signal.Comic);
		SignalButton("MapMainMenu", menuItems, LevelLoadFlow.Signal.MainMenu);
		map.panel = mapPanel;
		map.levelButton = levelButton;
		map.levelButtonPlaces = places;
		map.splinePaths = new List<UISplinePath>();
		map.fogOfWar = fog;
		map.scrollView = scroll;
		map.map = mapImage;
		map.menuItems = menuItems.gameObject;

		// The story comic.
		ComicLoader comic = Ui<ComicLoader>("Comic", canvas);
		comic.comicPanel = Ui("ComicPanel", comic.transform);
		comic.comicPanel.gameObject.SetActive(false);
		comic.comicPanelGroup = comic.comicPanel.gameObject.AddComponent<CanvasGroup>();
		RectTransform page = Ui("ComicPage", comic.comicPanel);
		page.sizeDelta = new Vector2(800f, 600f);
		comic.comicPage = page;
		comic.continueButton = Button("ComicContinue", comic.comicPanel, null);
		comic.continuePlay = Ui<Text>("ContinuePlay", comic.continueButton.transform);
		comic.continueLevel = Ui<Text>("ContinueLevel", comic.continueButton.transform);
		comic.nextButton = Button("ComicNext", comic.comicPanel, null);
		comic.previousButton = Button("ComicPrevious", comic.comicPanel, null);
		comic.mapButton = Button("ComicMap", comic.comicPanel, null);
		Set(comic, "_uiCamera", cam);

		LevelLoader loader = Obj<LevelLoader>("LevelLoader", null, Vector3.zero);
		loader.uiCamera = cam;
		loader.loadingBarOrigin = bar.gameObject;
		LevelLoadFlow flow = loader.gameObject.AddComponent<LevelLoadFlow>();
		Set(flow, "_loader", loader);
		Set(flow, "_map", map);
		Set(flow, "_comicLoader", comic);
		Set(flow, "_loadWidgets", new List<CanvasGroup> { loading });
	}

	static void SignalButton(string name, Transform parent, int signal)
	{
		var broadcast = Ui<ZalmeLio.EventSignalBroadcast>(name, parent);
		Set(broadcast, "_signal", signal);
	}

	/// A story comic of two blank panels side by side.
	static ComicViewer ComicPrefab(string name)
	{
		RectTransform root = Ui(name, null);
		root.sizeDelta = new Vector2(1600f, 600f);
		CanvasGroup group = root.gameObject.AddComponent<CanvasGroup>();
		ComicViewer viewer = root.gameObject.AddComponent<ComicViewer>();
		viewer.Regions = new List<Rect> { new Rect(0f, 0f, 0.5f, 1f), new Rect(0.5f, 0f, 0.5f, 1f) };
		Set(viewer, "_canvasGroup", group);
		Ui<RawImage>("Pages", root).texture = new Texture2D(2, 2);
		Engine.MakePrefab(root.gameObject);
		return viewer;
	}

	// --- The level ---

	static void BuildLevel()
	{
		// Services the scripts reach by name or by type.
		Camera cam = MainCamera("Main Camera", new Vector3(0f, 2f, -20f));
		CameraController follow = cam.gameObject.AddComponent<CameraController>();
		ObliqueProjection oblique = cam.gameObject.AddComponent<ObliqueProjection>();
		Light sun = Obj<Light>("Sun", null, new Vector3(0f, 20f, -10f));
		Obj<EventSystem>("EventSystem", null, Vector3.zero);
		BBGesture gesture = Gesture(cam);
		Sounds(new[] { "menuSlide", "bananaCollect", "beatBlockCollect", "mushroomBounce", "progressFlower", "levelAmbient" }, new[] { "levelMusic" });
		Objects("CurrentIndicator", "Bubble", "WallHitEffect", "FootprintDust", "StunEffect", "CanyonBG");
		Obj<SpriteFactory>("SpriteFactory", null, Vector3.zero).sprites = new List<Sprite>
		{
			BlankSprite("char_monkey_active"), BlankSprite("char_monkey_inactive"),
			BlankSprite("char_hedgehog_active"), BlankSprite("char_hedgehog_inactive"), BlankSprite("questionPOI")
		};
		Obj<BackgroundRoot>("Background", null, Vector3.zero);

		GameController game = Obj<GameController>("GameController", null, Vector3.zero);
		UIController ui = BuildHud(game);
		LevelCompleteScreen complete = BuildLevelComplete(ui.transform, cam, game);

		// Jubilations: beat blocks and bananas in front of the camera.
		BeatJubilation beatJoy = Obj<BeatJubilation>("BeatJubilation", cam.transform, new Vector3(0f, 0f, 10f));
		var blocks = new List<GameObject>();
		var sparks = new List<ParticleSystem>();
		foreach (char c in "BEAT")
		{
			GameObject block = Obj("JubilationBeat" + c, beatJoy.transform, Vector3.zero);
			blocks.Add(block);
			sparks.Add(block.AddComponent<ParticleSystem>());
		}
		Set(beatJoy, "_beatBlocks", blocks);
		Set(beatJoy, "_beatParticles", sparks);
		Set(beatJoy, "_beatAnimation", AnimationCurve.Linear(0f, 0f, 1f, 1f));
		Set(beatJoy, "_oblique", oblique);
		BananaJubilation bananaJoy = Obj<BananaJubilation>("BananaJubilation", cam.transform, new Vector3(0f, 0f, 10f));
		Set(bananaJoy, "_bananaParticles", bananaJoy.gameObject.AddComponent<ParticleSystem>());

		Set(game, "_gameCamera", cam);
		Set(game, "_cameraFollow", follow);
		Set(game, "_uiController", ui);
		Set(game, "_socialMediaFailPrefab", Engine.MakePrefab(Ui<SocialMediaFailMessage>("SocialMediaFail", null).gameObject));
		Set(game, "_beatJubilation", beatJoy);
		Set(game, "_bananaJubilation", bananaJoy);
		game.levelCompleteScreen = complete;

		PlayerControl player = Obj<PlayerControl>("PlayerControl", null, Vector3.zero);
		Set(player, "_gesture", gesture);

		EnvironmentController environment = Obj<EnvironmentController>("Environment", null, Vector3.zero);
		environment.sun = sun;
		environment.ambientColor = new Color(0.4f, 0.4f, 0.4f, 1f);

		// The ground: a 100 wide slab whose top is y = 0, from x = -10 to 90, walled at both ends.
		Box(Obj("Ground", null, new Vector3(40f, -1f, 0f)), new Vector3(100f, 2f, 4f), false);
		Box(Obj("WallLeft", null, new Vector3(-10.5f, 5f, 0f)), new Vector3(1f, 12f, 4f), false);
		Box(Obj("WallRight", null, new Vector3(90.5f, 5f, 0f)), new Vector3(1f, 12f, 4f), false);

		JBCharacter monkey = Character<Monkey>("Monkey", CharacterType.Monkey, new Vector3(0f, 0.5f, 0f));
		Set(monkey, "_swingOrigin", monkey.transform);
		Set(monkey, "_swingOrigins", new[] { monkey.transform, monkey.transform });
		Set(monkey, "_climbCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
		JBCharacter hedgehog = Character<Hedgehog>("Hedgehog", CharacterType.Hedgehog, new Vector3(-3f, 0.5f, 0f));

		Pickups(14f, 6f, 8f, 10f);

		// A tutorial on the way to the bananas, closed by walking on, and a hint the character walks up to.
		WalkTutorial("TutorialTrigger", new Vector3(3f, 1f, 0f), TutorialInfo.CloseAction.MoveRight);
		Hint(new Vector3(12f, 1f, 0f));
		Box<Checkpoint>("Checkpoint", new Vector3(26f, 2f, 0f), new Vector3(1f, 4f, 4f), true);
		Set(Box<Hazard>("Spikes", new Vector3(32f, 0.5f, 0f), new Vector3(1f, 1f, 4f), true), "_type", HazardType.Spikes);

		// A pit past the exit that reloads the level.
		Set(Box<Hazard>("Pit", new Vector3(84f, 0.5f, 0f), new Vector3(4f, 1f, 4f), true), "_type", HazardType.GameEnding);

		// A point of interest the camera frames while the active character stands in its trigger.
		TriggerCameraTarget target = Box<TriggerCameraTarget>("CameraTarget", new Vector3(40f, 3f, 0f), new Vector3(6f, 6f, 4f), true);
		Set(target, "points", new List<Transform> { Obj("CameraPoint", null, new Vector3(46f, 8f, 0f)).transform });
		Set(target, "validCharacters", new List<CharacterType>());
		Set(target, "dependants", new List<GameObject>());
		Set(target, "dependableBehaviours", new List<Behaviour>());

		// A zoom that holds while the character stands in its trigger.
		GameObject zoomArea = Obj("CameraZoomArea", null, new Vector3(52f, 3f, 0f));
		Box(zoomArea, new Vector3(6f, 6f, 4f), true);
		CameraZoom zoom = Obj<CameraZoom>("CameraZoom", zoomArea.transform, Vector3.zero);
		zoom.controller = follow;
		zoom.followDolly = 25f;
		zoom.smoothingPosition = 4f;
		zoom.smoothingDolly = 8f;
		zoom.gameObject.SetActive(false);
		TriggerGameObjectActive zoomTrigger = zoomArea.AddComponent<TriggerGameObjectActive>();
		Set(zoomTrigger, "targets", new List<GameObject> { zoom.gameObject });
		Set(zoomTrigger, "targetBehaviours", new List<Behaviour>());
		Set(zoomTrigger, "onTriggerEnter", TriggerGameObjectActive.TriggerEffect.Activate);
		Set(zoomTrigger, "onTriggerExit", TriggerGameObjectActive.TriggerEffect.Deactivate);

		LevelExit exit = BuildExit(new Vector3(70f, 0f, 0f));

		LevelController level = Obj<LevelController>("LevelController", null, Vector3.zero);
		level.cameraFollow = follow;
		level.cameraBounds = new Bounds(new Vector3(40f, 10f, 0f), new Vector3(100f, 30f, 20f));
		level.levelCharacters = new List<LevelController.LevelCharacter> { new LevelController.LevelCharacter(monkey), new LevelController.LevelCharacter(hedgehog) };
		level.exits = new List<LevelController.LevelExitPair> { new LevelController.LevelExitPair(exit) { character = CharacterType.Monkey } };
		level.introCameraPath = new List<LevelController.LevelIntroPoint>
		{
			new LevelController.LevelIntroPoint { position = new Vector3(70f, 4f, -20f), speed = 35f },
			new LevelController.LevelIntroPoint { position = new Vector3(0f, 2f, -20f), speed = 35f }
		};
	}

	static UIController BuildHud(GameController game)
	{
		Canvas canvas = Canvas("GameUI");
		UIController ui = canvas.gameObject.AddComponent<UIController>();

		RectTransform hud = Ui("HUD", canvas.transform);
		hud.gameObject.AddComponent<CanvasGroup>();
		Button("PauseButton", hud, game.Pause);
		ui.collectables = new UIController.Collectables
		{
			beatB = Ui<Image>("HudB", hud), beatE = Ui<Image>("HudE", hud),
			beatA = Ui<Image>("HudA", hud), beatT = Ui<Image>("HudT", hud),
			bananaCount = Ui<Text>("HudBananas", hud), bananaTotalCount = Ui<Text>("HudBananaTotal", hud)
		};
		ui.characterGrid = Ui<GridLayoutGroup>("CharacterGrid", hud);
		CharacterToggle toggle = Ui<CharacterToggle>("CharacterToggle", ui.characterGrid.transform);
		toggle.gameObject.AddComponent<Button>();
		ClickCall click = toggle.gameObject.AddComponent<ClickCall>();
		click.target = toggle;
		click.method = "OnSetCharacter";
		toggle.activeSprite = Ui<Image>("Active", toggle.transform);
		toggle.activeSprite.gameObject.AddComponent<CanvasGroup>();
		toggle.inactiveSprite = Ui<Image>("Inactive", toggle.transform);
		toggle.inactiveSprite.gameObject.AddComponent<CanvasGroup>();
		toggle.poweredUp = Ui<Image>("PoweredUp", toggle.transform);
		toggle.levelExiter = new List<GameObject> { Ui("ExitMarker", toggle.transform).gameObject };
		ui.toggle = toggle;
		ContextButton context = Ui<ContextButton>("ContextButton", hud);
		context.widget = Ui("Widget", context.transform);
		context.sprite = Ui<Image>("Sprite", context.widget);
		ui.contextButton = context;
		HintWidget hint = Ui<HintWidget>("HintWidget", hud);
		hint.widget = Ui("Widget", hint.transform);
		hint.sprite = Ui<Image>("Sprite", hint.widget);
		ui.hintWidget = hint;
		ui.hud = hud.gameObject;

		RectTransform pause = Ui("PauseMenu", canvas.transform);
		pause.gameObject.AddComponent<CanvasGroup>();
		PauseScreen pauseScreen = pause.gameObject.AddComponent<PauseScreen>();
		pauseScreen.howToPlayPanel = Ui("PauseHowToPlay", pause);
		Button("PauseHowToPlayButton", pause, pauseScreen.ShowHowToPlay);
		Button("ResumeButton", pause, game.Unpause);
		Button("RestartButton", pause, game.ResetLevel);
		Button("QuitButton", pause, game.GoToMainMenu);
		ui.pauseMenu = pause.gameObject;

		TutorialPanel(canvas.transform);

		// The banner that shows an achievement once the intro is over; pausing offers how to play.
		AchievementNotification notification = Ui<AchievementNotification>("AchievementNotification", canvas.transform);
		RectTransform banner = Ui("Banner", notification.transform);
		Set(notification, "_panel", banner);
		Set(notification, "_name", Ui<Text>("AchievementName", banner));
		Set(notification, "_description", Ui<Text>("AchievementDescription", banner));
		Set(notification, "_sprite", Ui<Image>("AchievementIcon", banner));
		Button("HowToPlayInGameBack", pauseScreen.howToPlayPanel, pauseScreen.howToPlayPanel.gameObject.AddComponent<HowToPlayInGame>().HideScreen);
		pauseScreen.howToPlayPanel.gameObject.SetActive(false);

		ui.cinematicPanel = Ui("CinematicPanel", canvas.transform);
		ui.skipCinematic = Button("SkipCinematic", ui.cinematicPanel, null);
		return ui;
	}

	/// The tutorial panel with its three sides, its arrow and its markers.
	internal static TutorialPanel TutorialPanel(Transform parent)
	{
		RectTransform tutorial = Ui("Tutorial", parent);
		TutorialPanel panel = tutorial.gameObject.AddComponent<TutorialPanel>();
		Set(panel, "_panel", tutorial.gameObject.AddComponent<CanvasGroup>());
		Set(panel, "_canvas", tutorial.gameObject.AddComponent<Canvas>());
		Set(panel, "_animator", tutorial.gameObject.AddComponent<Animator>());
		foreach (string side in new[] { "_bottom", "_right", "_left" }) Set(panel, side, Ui(side, tutorial));
		panel.arrow = Ui("Arrow", tutorial).gameObject;
		panel.characterButton = Ui("CharacterButton", tutorial).gameObject;
		panel.context = Ui("Context", tutorial).gameObject;
		panel.shadow = Ui("Shadow", tutorial).gameObject;
		return panel;
	}

	/// A trigger showing the "walk" tutorial, closed by the given move.
	internal static TutorialTrigger WalkTutorial(string name, Vector3 position, TutorialInfo.CloseAction close)
	{
		return Set(Box<TutorialTrigger>(name, position, new Vector3(1f, 2f, 4f), true), "info", new TutorialInfo
		{
			tutorialName = "walk",
			animation = "Walk",
			userActions = new List<TutorialInfo.TutorialAction> { new TutorialInfo.TutorialAction(close) },
		});
	}

	/// A hint the character walks up to.
	internal static EnvironmentalHint Hint(Vector3 position)
	{
		return Set(Box<EnvironmentalHint>("Hint", position, new Vector3(1f, 2f, 4f), true), "info", new TutorialInfo());
	}

	static LevelCompleteScreen BuildLevelComplete(Transform canvas, Camera cam, GameController game)
	{
		LevelCompleteScreen screen = Ui<LevelCompleteScreen>("LevelComplete", canvas);
		Set(screen, "_gameCamera", cam);
		Set(screen, "levelNumberLabel", Ui<Text>("LevelNumber", screen.transform));
		Set(screen, "bananaCountLabel", Ui<Text>("CompleteBananas", screen.transform));
		Set(screen, "totalBananasLabel", Ui<Text>("CompleteBananaTotal", screen.transform));
		LevelCompleteBeatControl beats = Ui<LevelCompleteBeatControl>("Beats", screen.transform);
		foreach (char c in "BEAT") Set(beats, "beat" + c, Ui("CompleteBeat" + c, beats.transform).gameObject);
		Set(beats, "beats", new GameObject[0]);
		Set(screen, "beatControl", beats);
		LevelCompleteStarControl stars = Ui<LevelCompleteStarControl>("Stars", screen.transform);
		Set(stars, "stars", new[] { Ui("Star1", stars.transform).gameObject, Ui("Star2", stars.transform).gameObject, Ui("Star3", stars.transform).gameObject });
		Set(screen, "starControl", stars);
		Button("LevelCompleteContinue", screen.transform, screen.ContinueClicked);
		Button("LevelCompleteMenu", screen.transform, game.GoToMainMenu);
		return screen;
	}

	/// A character standing at position (its middle; the capsule reaches 0.5 down): body, collider,
	/// platform controller with its animator and surface-alignment verlet, and the walkable top
	/// other characters stand on.
	internal static T Character<T>(string name, CharacterType type, Vector3 position) where T : JBCharacter
	{
		GameObject go = Obj(name, null, position);
		go.tag = "Player";
		go.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
		CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
		capsule.height = 1f;
		capsule.radius = 0.4f;
		GameObject graphic = Obj(name + "Graphic", go.transform, Vector3.zero);
		PlatformControllerJB controller = go.AddComponent<PlatformControllerJB>();
		Set(controller, "_graphic", graphic);
		Set(controller, "_anim", graphic.AddComponent<Animator>());
		Set(controller, "_groundedDampingStatic", 20f);
		Set(controller, "_alignmentPoint1", -0.25f);
		Set(controller, "_alignmentPoint2", 0.25f);
		Set(controller, "_alignmentStartHeight", 0.25f);
		Set(controller, "_surfaceAlignmentDistance", 0.75f);
		Set(controller, "_surfaceTestDistance", 1.5f);
		// The alignment verlet: five points pinned to its transform; 2 is the pose, 3 - 4 the facing.
		VerletStructure verlet = Obj<VerletStructure>(name + "Alignment", null, position);
		verlet.useInitialStructure = true;
		verlet.initialPoints = new List<VerletStructure.VerletPoint>();
		foreach (Vector3 p in new[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.forward, Vector3.zero })
			verlet.initialPoints.Add(new VerletStructure.VerletPoint(p));
		verlet.points = verlet.initialPoints;
		verlet.initialJoints = new List<VerletStructure.VerletJoint> { new VerletStructure.VerletJoint(3, 4, verlet) };
		verlet.modifiers = new List<VerletStructure.VerletModifier>
		{
			new VerletStructure.VerletModifier { effector = verlet.gameObject.AddComponent<ResetVerletPoints>(), points = new List<int> { 0, 1, 2, 3, 4 } }
		};
		Set(controller, "alignmentVerlet", verlet);

		GameObject walkable = Obj(name + "Walkable", go.transform, Vector3.zero);
		BoxCollider top = walkable.AddComponent<BoxCollider>();
		walkable.AddComponent<Rigidbody>().isKinematic = true;

		T character = go.AddComponent<T>();
		Set(character, "_type", type);
		Set(character, "_controller", controller);
		Set(character, "_walkable", top);
		Set(character, "_jumpArc", new JBCharacter.JumpArc { height = 2f, distance = 2f });
		Set(character, "_longJumpArc", new JBCharacter.JumpArc { height = 2f, distance = 4f });
		Set(character, "_currentIndicatorOrigin", Obj("IndicatorOrigin", go.transform, new Vector3(0f, 1f, 0f)).transform);
		Set(character, "_bubbleOrigin", Obj("BubbleOrigin", go.transform, Vector3.zero).transform);
		Set(character, "_contextButtonOrigin", Obj("ContextOrigin", go.transform, new Vector3(0f, 1f, 0f)).transform);
		character.ignoreBuffs = new List<string>();
		character.cameraDistance = -20f;
		character.canPickup = new List<PickupItem> { PickupItem.Banana, PickupItem.BeatBlock_B, PickupItem.BeatBlock_E, PickupItem.BeatBlock_A, PickupItem.BeatBlock_T };
		return character;
	}

	internal static Pickup Pickup(PickupItem item, string name, float x)
	{
		Pickup pickup = Box<Pickup>(name, new Vector3(x, 1f, 0f), Vector3.one, true);
		pickup.type = item;
		Set(pickup, "_graphic", Obj(name + "Graphic", pickup.transform, Vector3.zero));
		Set(pickup, "_colliders", new Collider[] { pickup.GetComponent<BoxCollider>() });
		Set(pickup, "_collectSound", item == PickupItem.Banana ? "bananaCollect" : "beatBlockCollect");
		return pickup;
	}

	/// Bananas at the given places, and the letters B, E, A and T two apart from x = letters on; a
	/// death does not hand them back.
	internal static void Pickups(float letters, params float[] bananas)
	{
		for (int i = 0; i < bananas.Length; i++) Set(Pickup(PickupItem.Banana, "Banana" + (i + 1), bananas[i]), "_returnable", false);
		for (int i = 0; i < 4; i++) Set(Pickup(PickupItem.BeatBlock_B + i, "Letter" + "BEAT"[i], letters + 2f * i), "_returnable", false);
	}

	static LevelExit BuildExit(Vector3 position)
	{
		GameObject go = Obj("LevelExit", null, position);
		Box(go, new Vector3(4f, 4f, 4f), true).center = new Vector3(0f, 2f, 0f);
		LevelExit exit = go.AddComponent<LevelExit>();
		exit.orientation = Obj("Orientation", go.transform, Vector3.zero).transform;
		GameObject beams = Obj("Beams", exit.orientation, Vector3.zero);
		beams.AddComponent<MeshRenderer>();
		exit.colorCyclers = new List<CycleMaterialColor> { beams.AddComponent<CycleMaterialColor>() };
		exit.characterExit = Obj<SpriteRenderer>("CharacterSign", go.transform, new Vector3(0f, 4f, 0f));
		exit.characterSprites = new List<Sprite> { BlankSprite("exit_monkey"), BlankSprite("exit_hedgehog") };
		Set(exit, "_beams", beams.transform);
		Set(exit, "_lightCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
		return exit;
	}
}
