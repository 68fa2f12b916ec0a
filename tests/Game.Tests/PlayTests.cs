using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using ZalmeLio;
using Xunit;

namespace Game.Tests
{
	/// Playing a level (jobs P1–P5, P10) through PlayerControl → JBCharacter → PlatformControllerJB.
	public class PlayTests : TestWorld
	{
		// --- a small level of the game's own components, wired as their fields require ---

		static void Set(object target, string field, object value)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null)
				{
					f.SetValue(target, value);
					return;
				}
			}
			throw new ArgumentException(field);
		}

		static T Get<T>(object target, string field)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null) return (T)f.GetValue(target);
			}
			throw new ArgumentException(field);
		}

		static GameObject Child(GameObject parent, string name)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		static T Make<T>(string name, Vector3 position) where T : Component
		{
			var go = new GameObject(name);
			go.transform.position = position;
			return go.AddComponent<T>();
		}

		protected static JBCharacter MakeCharacter<T>(string name, CharacterType type, Vector3 position) where T : JBCharacter
		{
			var go = new GameObject(name);
			go.tag = "Player";
			go.transform.position = position;
			go.AddComponent<Rigidbody>();
			var capsule = go.AddComponent<CapsuleCollider>();
			capsule.radius = 0.4f;
			capsule.height = 1f;
			GameObject graphic = Child(go, "Graphic");
			var controller = go.AddComponent<PlatformControllerJB>();
			Set(controller, "_graphic", graphic);
			Set(controller, "_anim", graphic.AddComponent<Animator>());
			Set(controller, "_groundedDampingStatic", 20f);
			Set(controller, "_alignmentPoint1", -0.25f);
			Set(controller, "_alignmentPoint2", 0.25f);
			Set(controller, "_alignmentStartHeight", 0.25f);
			Set(controller, "_surfaceAlignmentDistance", 0.75f);
			Set(controller, "_surfaceTestDistance", 1.5f);
			// The alignment verlet: points pinned to its transform; 2 is the pose, 3 − 4 the facing.
			var verlet = Make<VerletStructure>(name + "Alignment", position);
			verlet.useInitialStructure = true;
			verlet.initialPoints = new List<VerletStructure.VerletPoint>();
			foreach (var p in new[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.forward, Vector3.zero })
				verlet.initialPoints.Add(new VerletStructure.VerletPoint(p));
			verlet.points = verlet.initialPoints;
			verlet.initialJoints = new List<VerletStructure.VerletJoint> { new VerletStructure.VerletJoint(3, 4, verlet) };
			var pin = verlet.gameObject.AddComponent<ResetVerletPoints>();
			verlet.modifiers = new List<VerletStructure.VerletModifier>
			{
				new VerletStructure.VerletModifier { effector = pin, points = new List<int> { 0, 1, 2, 3, 4 } }
			};
			Set(controller, "alignmentVerlet", verlet);

			GameObject walkable = Child(go, "Walkable");
			walkable.AddComponent<BoxCollider>();
			walkable.AddComponent<Rigidbody>().isKinematic = true;
			JBCharacter character = go.AddComponent<T>();
			Set(character, "_type", type);
			Set(character, "_controller", controller);
			Set(character, "_currentIndicatorOrigin", graphic.transform);
			Set(character, "_walkable", walkable.GetComponent<BoxCollider>());
			Set(character, "_jumpArc", new JBCharacter.JumpArc { height = 2f, distance = 2f });
			Set(character, "_longJumpArc", new JBCharacter.JumpArc { height = 2f, distance = 4f });
			character.ignoreBuffs = new List<string>();
			character.canPickup = new List<PickupItem> { PickupItem.Banana, PickupItem.BeatBlock_B, PickupItem.BeatBlock_E, PickupItem.BeatBlock_A, PickupItem.BeatBlock_T };
			return character;
		}

		protected static BBGesture MakeCamera()
		{
			var cam = Make<Camera>("GameCamera", new Vector3(0f, 0f, -40f));
			var gesture = cam.gameObject.AddComponent<BBGesture>();
			gesture.regions = new List<BBGesture.BBGestureRegion>();
			var arcs = new BBGesture.BBGestureArcSet { name = "SwipeMotion" };
			foreach (string n in Enum.GetNames(typeof(JumpDirection)))
				arcs.swipeArcs.Add(new BBGesture.BBGestureArc { name = n, weight = 1f });
			gesture.swipeArcSets.Add(arcs);
			var follow = cam.gameObject.AddComponent<ZENRITOR.CameraController>();
			follow.WorldBounds = new Bounds(Vector3.zero, new Vector3(400f, 400f, 400f));
			var control = Make<PlayerControl>("PlayerControl", Vector3.zero);
			Set(control, "_gesture", gesture);
			return gesture;
		}

		protected static BoxCollider MakeGround(Vector3 top, float width)
		{
			var ground = Make<BoxCollider>("Ground", top + Vector3.down * 0.5f);
			ground.size = new Vector3(width, 1f, 4f);
			return ground;
		}

		// The profile controller and a sound factory with no sounds.
		protected static void MakeServices()
		{
			Profiles.profiles = null;
			new GameObject("Profiles").AddComponent<Profiles>();
			var sounds = new GameObject("SoundFactory").AddComponent<SoundFactory>();
			sounds.channels = new List<SoundFactoryChannel>();
			sounds.factoryPrototypes = new List<SoundFactoryPrototype>();
		}

		static GameObject Ui(string name, GameObject parent)
		{
			var go = new GameObject(name);
			go.AddComponent<RectTransform>();
			if (parent != null) go.transform.SetParent(parent.transform, false);
			return go;
		}

		// GameController with its HUD (UIController), the level list and a blank level-complete screen.
		protected static GameController MakeGame(Camera cam)
		{
			var levels = new GameObject("LevelManager").AddComponent<LevelManager>();
			levels.levels = new List<LevelManager.LevelInstance>();
			GameObject canvas = Ui("GameUI", null);
			var ui = canvas.AddComponent<UIController>();
			ui.hud = Ui("HUD", canvas);
			ui.hud.AddComponent<CanvasGroup>();
			ui.pauseMenu = Ui("PauseMenu", canvas);
			ui.pauseMenu.AddComponent<CanvasGroup>();
			ui.cinematicPanel = Ui("Cinematic", canvas).GetComponent<RectTransform>();
			ui.skipCinematic = Ui("Skip", canvas).AddComponent<UnityEngine.UI.Button>();
			ui.contextButton = Ui("ContextButton", ui.hud).AddComponent<ContextButton>();
			ui.hintWidget = Ui("HintWidget", ui.hud).AddComponent<HintWidget>();
			ui.collectables = new UIController.Collectables
			{
				beatB = Ui("B", ui.hud).AddComponent<UnityEngine.UI.Image>(),
				beatE = Ui("E", ui.hud).AddComponent<UnityEngine.UI.Image>(),
				beatA = Ui("A", ui.hud).AddComponent<UnityEngine.UI.Image>(),
				beatT = Ui("T", ui.hud).AddComponent<UnityEngine.UI.Image>(),
				bananaCount = Ui("Bananas", ui.hud).AddComponent<UnityEngine.UI.Text>(),
				bananaTotalCount = Ui("BananaTotal", ui.hud).AddComponent<UnityEngine.UI.Text>(),
			};
			var game = new GameObject("GameController").AddComponent<GameController>();
			Set(game, "_gameCamera", cam);
			Set(game, "_cameraFollow", cam.GetComponent<ZENRITOR.CameraController>());
			Set(game, "_uiController", ui);
			// Jubilations wait switched off on inactive objects: the test reads their enabled flag.
			GameObject joy = new GameObject("Jubilations");
			joy.SetActive(false);
			var banana = joy.AddComponent<BananaJubilation>();
			var beat = joy.AddComponent<BeatJubilation>();
			banana.enabled = beat.enabled = false;
			Set(game, "_bananaJubilation", banana);
			Set(game, "_beatJubilation", beat);
			GameObject complete = Ui("LevelComplete", canvas);
			complete.SetActive(false);
			game.levelCompleteScreen = complete.AddComponent<LevelCompleteScreen>();
			return game;
		}

		protected static T Trigger<T>(string name, Vector3 position, Vector3 size) where T : Component
		{
			var box = Make<BoxCollider>(name, position);
			box.size = size;
			box.isTrigger = true;
			return box.gameObject.AddComponent<T>();
		}

		protected static Pickup MakePickup(PickupItem item, float x)
		{
			var pickup = Trigger<Pickup>(item.ToString() + x, new Vector3(x, 1f, 0f), Vector3.one);
			pickup.type = item;
			Set(pickup, "_graphic", Child(pickup.gameObject, "Graphic"));
			Set(pickup, "_colliders", new Collider[] { pickup.GetComponent<Collider>() });
			return pickup;
		}

		static JBCharacter BuildLevel(Action more)
		{
			MakeServices();
			MakeGame(MakeCamera().GetComponent<Camera>());
			MakeGround(Vector3.zero, 100f);
			JBCharacter hedgehog = MakeCharacter<Hedgehog>("Hedgehog", CharacterType.Hedgehog, new Vector3(0f, 0.5f, 0f));
			more();
			return hedgehog;
		}

		// A level: profile, camera and input, HUD, ground from x = -50 to 50, and the hedgehog at x = 0.
		protected static JBCharacter Level(Action more)
		{
			JBCharacter hedgehog = null;
			Engine.Build(() => hedgehog = BuildLevel(more));
			PlayerControl.ForceUnlockInput();
			Engine.RunFrames(10);
			return hedgehog;
		}

		static void Walk(KeyCode key, int frames)
		{
			Input.SetKey(key, true);
			Engine.RunFrames(frames);
			Input.SetKey(key, false);
			Engine.RunFrames(20);
		}

		// Records the leaf state the controller's Hsm enters last.
		protected static List<string> Track(PlatformControllerJB controller)
		{
			var entered = new List<string>();
			Get<Hsm>(controller, "hsm").SubscribeStateEnter(s => entered.Add(s.Name));
			return entered;
		}

		static string Last(List<string> l) { return l.Count > 0 ? l[l.Count - 1] : ""; }

		[Fact]
		public void P1_MoveJumpFallAndDieFromKeys()
		{
			JBCharacter hedgehog = Level(() => { });
			hedgehog.transform.position = new Vector3(0f, 1.5f, 0f);
			var states = Track(hedgehog.controller);
			Engine.RunFrames(60);
			Assert.Equal("Grounded", Last(states));
			Assert.InRange(hedgehog.transform.position.y, 0.45f, 0.55f);

			Input.SetKey(KeyCode.D, true);
			Engine.RunFrames(60);
			Input.SetKey(KeyCode.D, false);
			Assert.InRange(hedgehog.GetComponent<Rigidbody>().velocity.x, 9.5f, 10.01f);
			Engine.RunFrames(30);
			Assert.InRange(hedgehog.transform.position.x, 8f, 12f);
			Assert.InRange(hedgehog.GetComponent<Rigidbody>().velocity.x, -0.1f, 0.1f);

			Input.SetKey(KeyCode.Space, true);
			Engine.RunFrames(1);
			Input.SetKey(KeyCode.Space, false);
			Engine.RunFrames(30);
			Assert.Equal("AirBorne", Last(states));
			Assert.InRange(hedgehog.transform.position.y, 2f, 2.6f);
			Engine.RunFrames(15);
			Assert.Equal("FreeFall", Last(states));
			Engine.RunFrames(60);
			Assert.Equal("Grounded", Last(states));
			Assert.InRange(hedgehog.transform.position.y, 0.45f, 0.55f);

			Input.SetKey(KeyCode.K, true);
			Engine.RunFrames(1);
			Assert.True(hedgehog.dead);
			Assert.Equal("Dead", Last(states));
		}

		// Two characters on the ground; the first one registered is active.
		static JBCharacter[] TwoCharacters(out ZENRITOR.CameraController follow)
		{
			JBCharacter[] pair = null;
			ZENRITOR.CameraController cam = null;
			Engine.Build(() =>
			{
				MakeServices();
				cam = MakeCamera().GetComponent<ZENRITOR.CameraController>();
				MakeGround(Vector3.zero, 100f);
				pair = new[]
				{
					MakeCharacter<Hedgehog>("Hedgehog", CharacterType.Hedgehog, new Vector3(0f, 0.5f, 0f)),
					MakeCharacter<JBCharacter>("Ant", CharacterType.Ant, new Vector3(6f, 0.5f, 0f)),
				};
			});
			PlayerControl.ForceUnlockInput();
			Engine.RunFrames(10);
			follow = cam;
			return pair;
		}

		[Fact]
		public void P3_SwitchButtonMovesControlAndCamera()
		{
			ZENRITOR.CameraController follow;
			JBCharacter[] c = TwoCharacters(out follow);
			Assert.Same(c[0], PlayerControl.Instance.character);
			Assert.Same(c[0].transform, follow.FollowTarget);

			Input.SetButton("Switch", true);
			Engine.RunFrames(1);
			Input.SetButton("Switch", false);
			Assert.Same(c[1], PlayerControl.Instance.character);
			Assert.Same(c[1].transform, follow.FollowTarget);

			Input.SetKey(KeyCode.A, true);
			Engine.RunFrames(60);
			Input.SetKey(KeyCode.A, false);
			Assert.InRange(c[0].transform.position.x, -0.1f, 0.1f);
			Assert.True(c[1].transform.position.x < 3f);
			Assert.InRange(follow.transform.position.x, c[1].transform.position.x - 3f, c[1].transform.position.x + 3f);
		}

		[Fact]
		public void P2_DragMovesSwipeJumpsTapSwitchesPinchZooms()
		{
			ZENRITOR.CameraController follow;
			JBCharacter[] c = TwoCharacters(out follow);
			var states = Track(c[0].controller);

			// Drag right from (100, 100) by 200 px and hold.
			Input.SetTouch(0, new Vector2(100f, 100f), TouchPhase.Began);
			Engine.RunFrames(20);
			Input.SetTouch(0, new Vector2(300f, 100f), TouchPhase.Moved);
			Engine.RunFrames(40);
			Assert.True(c[0].transform.position.x > 1f);
			Input.SetTouch(0, new Vector2(300f, 100f), TouchPhase.Ended);
			Engine.RunFrames(30);

			// A quick flick up and right leaps right (JumpDirection.TopRight, the arc at 45°).
			Input.SetTouch(0, new Vector2(500f, 100f), TouchPhase.Began);
			Engine.RunFrames(1);
			Input.SetTouch(0, new Vector2(700f, 300f), TouchPhase.Moved);
			Engine.RunFrames(1);
			Input.SetTouch(0, new Vector2(700f, 300f), TouchPhase.Ended);
			Engine.RunFrames(10);
			Assert.Equal("AirBorne", Last(states));
			Assert.True(c[0].GetComponent<Rigidbody>().velocity.x > 1f);
			Engine.RunFrames(90);

			// Two fingers spreading apart zoom out.
			Input.SetTouch(0, new Vector2(400f, 300f), TouchPhase.Began);
			Input.SetTouch(1, new Vector2(500f, 300f), TouchPhase.Began);
			Engine.RunFrames(1);
			Input.SetTouch(0, new Vector2(300f, 300f), TouchPhase.Moved);
			Input.SetTouch(1, new Vector2(600f, 300f), TouchPhase.Moved);
			Engine.RunFrames(1);
			Assert.True(follow.Zoom > 0f);
			Input.SetTouch(0, new Vector2(300f, 300f), TouchPhase.Ended);
			Input.SetTouch(1, new Vector2(600f, 300f), TouchPhase.Ended);
			Engine.RunFrames(2);

			// A tap on the other character switches to it.
			Vector3 ant = follow.GetComponent<Camera>().WorldToScreenPoint(c[1].transform.position);
			Input.SetTouch(0, ant, TouchPhase.Began);
			Engine.RunFrames(1);
			Input.SetTouch(0, ant, TouchPhase.Ended);
			Engine.RunFrames(1);
			Assert.Same(c[1], PlayerControl.Instance.character);
		}

		[Fact]
		public void P4_PickupsCountBananasAndBeatLettersOnTheHud()
		{
			JBCharacter hedgehog = Level(() =>
			{
				MakePickup(PickupItem.Banana, 3f);
				MakePickup(PickupItem.Banana, 5f);
				MakePickup(PickupItem.Banana, 40f);
				MakePickup(PickupItem.BeatBlock_B, 7f);
				MakePickup(PickupItem.BeatBlock_E, 9f);
				MakePickup(PickupItem.BeatBlock_A, 11f);
				MakePickup(PickupItem.BeatBlock_T, 13f);
			});
			GameController game = GameController.Instance;
			UIController.Collectables hud = UIController.Instance.collectables;
			Engine.RunFrames(30);
			Assert.True(UIController.Instance.hud.activeInHierarchy);
			Assert.Equal(3, game.TotalBananas);
			Assert.Equal("3", hud.bananaTotalCount.text);

			Walk(KeyCode.D, 100);
			Assert.True(hedgehog.transform.position.x > 14f);
			Assert.Equal(2, game.CollectedBananas);
			Assert.Equal("2", hud.bananaCount.text);
			Assert.Equal(0xF, game.CollectedBEATs);
			Assert.True(hud.beatB.enabled && hud.beatE.enabled && hud.beatA.enabled && hud.beatT.enabled);
			Assert.True(Get<BeatJubilation>(game, "_beatJubilation").enabled);
			Assert.False(Get<BananaJubilation>(game, "_bananaJubilation").enabled);
		}

		[Fact]
		public void P5_CheckpointSetsRespawnAndHazardsKillButSpikesSpareTheHedgehog()
		{
			Hazard laser = null;
			JBCharacter hedgehog = Level(() =>
			{
				Trigger<Checkpoint>("Checkpoint", new Vector3(4f, 2f, 0f), new Vector3(1f, 4f, 4f));
				Trigger<Hazard>("Spikes", new Vector3(8f, 0.5f, 0f), new Vector3(1f, 1f, 4f));
				laser = Trigger<Hazard>("Laser", new Vector3(12f, 0.5f, 0f), new Vector3(1f, 1f, 4f));
				laser.Type = HazardType.Laser;
			});
			var states = Track(hedgehog.controller);
			Input.SetKey(KeyCode.D, true);
			Engine.RunFrames(60);
			Assert.InRange(hedgehog.transform.position.x, 8.5f, 11f);
			Assert.False(hedgehog.dead);
			Engine.RunFrames(30);
			Input.SetKey(KeyCode.D, false);
			Assert.True(hedgehog.dead);
			Assert.Equal("Dead", Last(states));

			Engine.RunFrames(90);
			Assert.False(hedgehog.dead);
			Assert.Equal("Grounded", Last(states));
			Assert.InRange(hedgehog.transform.position.x, 3.9f, 4.1f);
			Assert.InRange(hedgehog.transform.position.y, 0.45f, 0.55f);
			Walk(KeyCode.A, 20);
			Assert.True(hedgehog.transform.position.x < 3f);
		}

		static TutorialPanel MakeTutorialPanel()
		{
			GameObject root = Ui("Tutorial", null);
			var panel = root.AddComponent<TutorialPanel>();
			Set(panel, "_panel", root.AddComponent<CanvasGroup>());
			Set(panel, "_canvas", root.AddComponent<Canvas>());
			Set(panel, "_animator", root.AddComponent<Animator>());
			Set(panel, "_touches", new List<TutorialTouch>());
			foreach (string side in new[] { "_bottom", "_right", "_left" })
				Set(panel, side, Ui(side, root).GetComponent<RectTransform>());
			panel.arrow = Ui("Arrow", root);
			panel.characterButton = Ui("CharacterButton", root);
			panel.context = Ui("Context", root);
			panel.shadow = Ui("Shadow", root);
			return panel;
		}

		static TutorialTrigger MakeTutorialTrigger(float x)
		{
			var trigger = Trigger<TutorialTrigger>("TutorialTrigger" + x, new Vector3(x, 1f, 0f), new Vector3(1f, 2f, 4f));
			Set(trigger, "info", new TutorialInfo
			{
				tutorialName = "walk",
				animation = "Walk",
				userActions = new List<TutorialInfo.TutorialAction> { new TutorialInfo.TutorialAction(TutorialInfo.CloseAction.MoveLeft) },
			});
			return trigger;
		}

		[Fact]
		public void P10_TutorialShowsClosesOnItsActionAndIsNotShownAgain()
		{
			TutorialPanel panel = null;
			JBCharacter hedgehog = Level(() =>
			{
				panel = MakeTutorialPanel();
				MakeTutorialTrigger(6f);
				MakeTutorialTrigger(-2f);
			});
			Assert.False(panel.Visible);
			Walk(KeyCode.D, 45);
			Assert.True(panel.Visible);
			Assert.Equal("walk", panel._currentInfo.tutorialName);

			Walk(KeyCode.A, 90);
			Assert.True(hedgehog.transform.position.x < -2.5f);
			Engine.RunFrames(30);
			Assert.False(panel.Visible);
			Assert.Null(panel._currentInfo);
			Assert.True(ProfileController<Profiles, Profile>.CurrentProfile.WasTutorialCompleted("walk"));
		}

		[Fact]
		public void DisabledPlayerControlIgnoresTouches()
		{
			ZENRITOR.CameraController follow;
			JBCharacter[] c = TwoCharacters(out follow);
			PlayerControl.Instance.enabled = false;
			Vector3 ant = follow.GetComponent<Camera>().WorldToScreenPoint(c[1].transform.position);
			Input.SetTouch(0, ant, TouchPhase.Began);
			Engine.RunFrames(1);
			Input.SetTouch(0, ant, TouchPhase.Ended);
			Engine.RunFrames(1);
			Assert.Same(c[0], PlayerControl.Instance.character);
		}

		[Fact]
		public void GameEndingHazardReloadsTheLevel()
		{
			Engine.RegisterScene("PlayLevel", () => BuildLevel(() =>
				Trigger<Hazard>("Pit", new Vector3(3f, 0.5f, 0f), new Vector3(1f, 1f, 4f)).Type = HazardType.GameEnding));
			Application.LoadLevel("PlayLevel");
			Engine.RunFrames(10);
			PlayerControl.ForceUnlockInput();
			JBCharacter first = PlayerControl.Instance.character;
			Walk(KeyCode.D, 30);
			Assert.True(first == null);
			Assert.False(PlayerControl.Instance.character.dead);
			Assert.InRange(PlayerControl.Instance.character.transform.position.x, -0.1f, 2.5f);
		}

		[Fact]
		public void P10_HintShowsUntilACharacterReachesIt()
		{
			EnvironmentalHint hint = null;
			Level(() =>
			{
				hint = Trigger<EnvironmentalHint>("Hint", new Vector3(3f, 1f, 0f), new Vector3(1f, 2f, 4f));
				Set(hint, "info", new TutorialInfo());
			});
			HintWidget widget = Get<List<HintWidget>>(UIController.Instance, "hintWidgets").Find(w => w.hint == hint);
			Assert.True(widget.enabled && widget.gameObject.activeSelf);
			Walk(KeyCode.D, 30);
			Engine.RunFrames(30);
			Assert.False(widget.enabled);
		}
	}
}
