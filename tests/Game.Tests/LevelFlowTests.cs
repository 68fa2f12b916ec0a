/*
 * Drives the host's scenes frame by frame to check how a level is reached and played: menu to
 * loader to level, comic pages before a level, the intro and its skip, completion with saved stars
 * and letters, pause, restart and quit, and the camera's framing. The constructor clears static
 * state that would otherwise carry over from an earlier test, then registers the scenes. Tests
 * that load a level directly call Levels first, so the level list exists and profile 0 is current.
 * The helpers share one pattern: advance frames until a condition holds or a frame budget runs
 * out, then assert on the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using ZENRITOR;
using static Game.Tests.TestScene;

namespace Game.Tests
{
	/// Loading and level flow (L1–L5) and the level camera (P11), run through the host's scenes.
	public class LevelFlowTests : TestWorld
	{
		/// <summary>
		/// Reads the current profile on each access, so it follows whatever profile index the test
		/// set last.
		/// </summary>
		static Profile Player { get { return ProfileController<Profiles, Profile>.CurrentProfile; } }

		public LevelFlowTests()
		{
			// The profile list, the loader's aSync and _levelName fields and the flow's level
			// instance are all static, so they are nulled here to keep one test's load from
			// showing up in the next.
			ProfileController<Profiles, Profile>.profiles = null;
			foreach (string f in new[] { "aSync", "_levelName" }) SetStatic(typeof(LevelLoader), f, null);
			SetStatic(typeof(LevelLoadFlow), "_levelInstance", null);
			// Both skip flags and the map flag go back to false, so the flow takes its full path
			// unless a test asks otherwise.
			LevelLoadFlow.SkipMap = LevelLoadFlow.SkipComic = false;
			MainMenu.DirectToMap = false;
			// The input lock is static; a test that ended mid-intro would leave it locked, and
			// Play would then wait for an unlock that never comes.
			PlayerControl.ForceUnlockInput();
			Scenes.Register();
		}

		/// The host's level list, as the MainMenu scene registers it, with profile 0 current; a test may
		/// change its levels before loading one.
		static List<LevelManager.LevelInstance> Levels()
		{
			// Runs the MainMenu scene's global registration without loading that scene, which is
			// enough to fill LevelManager's list; the live list is returned, so a test's edits,
			// such as setting comicPanel, apply to the next load.
			Engine.Build(Scenes.RegisterGlobals);
			ProfileController<Profiles, Profile>.CurrentProfileIndex = 0;
			return LevelManager.Instance.levels;
		}

		static bool RunUntil(Func<bool> done, int frames = 900)
		{
			// The condition is checked before every frame, so one that already holds costs no
			// frames; the final check is returned so a false result means the budget ran out.
			for (int i = 0; i < frames && !done(); i++) Engine.RunFrames(1);
			return done();
		}

		/// Runs the level's start: its intro fly-through, after which input unlocks.
		static bool Play()
		{
			// The first wait also guarantees LevelController.Instance is set before the second
			// lambda reads it, and the && skips the second wait when the intro never starts.
			return RunUntil(() => LevelController.Instance != null && LevelController.Instance.InIntro)
				&& RunUntil(() => !LevelController.Instance.InIntro && !PlayerControl.IsInputLocked);
		}

		static bool Active(string name) { GameObject go = GameObject.Find(name); return go != null && go.activeInHierarchy; }

		static void Click(string name) { Assert.True(EventSystem.Click(GameObject.Find(name)), name); }

		/// <summary>
		/// Holds the key for one frame and releases it for one, so input polling sees a press and
		/// then a release.
		/// </summary>
		static void Key(KeyCode key) { Input.SetKey(key, true); Engine.RunFrames(1); Input.SetKey(key, false); Engine.RunFrames(1); }

		/// Puts a character at a spot and holds it there, as standing still would.
		static void Place(string name, float x)
		{
			Rigidbody body = GameObject.Find(name).GetComponent<Rigidbody>();
			// A kinematic body is no longer moved by physics, and setting both the body's and the
			// transform's position makes the new spot take effect at once; the five frames let
			// triggers at that spot fire.
			body.isKinematic = true;
			body.position = body.transform.position = new Vector3(x, 0.5f, 0f);
			Engine.RunFrames(5);
		}

		[Fact]
		public void L1_GoToLevelLoadsTheLevelThroughTheLoaderAndUnlocksInput()
		{
			Application.LoadLevel("MainMenu");
			Engine.RunFrames(30);
			ProfileController<Profiles, Profile>.CurrentProfileIndex = 0;
			MainMenu.Instance.GoToLevel(Scenes.LevelName);

			// The loader scene has to show first; only after it does the level's own scene load.
			Assert.True(RunUntil(() => Application.loadedLevelName == "LevelLoader"));
			Assert.NotNull(LevelLoadFlow.Instance);
			Assert.True(RunUntil(() => Application.loadedLevelName == Scenes.LevelName));
			Assert.NotNull(GameController.Instance);
			Assert.True(Play());
			Assert.Equal(new[] { "Monkey", "Hedgehog" }, PlayerControl.characterList.Select(c => c.name));
			Assert.Equal("Monkey", PlayerControl.Instance.character.name);
			Assert.Equal(0, Player.lastLevel);
		}

		[Fact]
		public void L2_ComicPagesTurnAndContinueLoadsTheLevel()
		{
			// A comic panel on level 0 makes the loader show Comic1 before the level loads.
			Levels()[0].comicPanel = "Comic1";
			LevelLoader.LoadLevel(Scenes.LevelName);

			Assert.True(RunUntil(() => ComicViewer.Instance != null));
			Engine.RunFrames(30);
			Assert.False(Active("ComicContinue"));
			// One click reaches the last page, which is when Continue shows and names the level.
			Click("ComicNext");
			Engine.RunFrames(30);
			Assert.False(ComicViewer.Instance.HasNextPage());
			Assert.True(Active("ComicContinue"));
			Assert.Equal("Level 1", GameObject.Find("ContinueLevel").GetComponent<UnityEngine.UI.Text>().text);
			// The comic does not move on by itself: 120 more frames later the loader scene is
			// still up.
			Engine.RunFrames(120);
			Assert.Equal("LevelLoader", Application.loadedLevelName);

			Click("ComicContinue");
			Assert.True(RunUntil(() => Application.loadedLevelName == Scenes.LevelName));
			Assert.True(Play());

			// A comic of one page ends as soon as it shows, and paging it leaves nothing.
			int ends = 0, leaves = 0;
			Messenger.AddListener(ComicViewer.Signals.ComicEnd, m => ends++);
			Messenger.AddListener(ComicViewer.Signals.ComicLeaveEnd, m => leaves++);
			var page = new GameObject("Page").AddComponent<RectTransform>();
			page.sizeDelta = new Vector2(800f, 600f);
			RectTransform single = new GameObject("Single").AddComponent<RectTransform>();
			single.SetParent(page, false);
			single.sizeDelta = page.sizeDelta;
			single.gameObject.AddComponent<CanvasGroup>();
			var viewer = single.gameObject.AddComponent<ComicViewer>();
			// One region spanning the whole page makes a single-page comic, so PreviousPage on its
			// first page and NextPage on its last are both edge cases.
			viewer.Regions = new List<Rect> { new Rect(0f, 0f, 1f, 1f) };
			Engine.RunFrames(3);
			viewer.PreviousPage();
			viewer.NextPage();
			Engine.RunFrames(3);
			Assert.Equal(1, ends);
			Assert.Equal(0, leaves);
		}

		[Fact]
		public void L3_LevelStartCountsBananasStartsSoundAndTheIntroSkipsOnDoubleTap()
		{
			Levels();
			// The intro is marked as seen before the load; the intro still plays with the skip
			// button showing.
			Player.SeenIntro(Scenes.LevelName);
			LevelLoader.LoadLevel(Scenes.LevelName);

			Assert.True(RunUntil(() => LevelController.Instance != null && LevelController.Instance.InIntro));
			Assert.True(PlayerControl.IsInputLocked);
			// The level holds three bananas, and the UI total shows the same count as text.
			Assert.Equal(3, GameController.Instance.TotalBananas);
			Assert.Equal(1, GameObject.Find("Background").transform.childCount);
			Assert.Equal("3", UIController.Instance.collectables.bananaTotalCount.text);
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.isPlaying && a.clip != null && a.clip.name == "levelAmbient");
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.isPlaying && a.clip != null && a.clip.name == "levelMusic");
			Assert.True(Active("SkipCinematic"));

			// Each tap is a Began frame and then an Ended touch with two frames after it; two such
			// taps set SkipIntro.
			for (int tap = 0; tap < 2; tap++)
			{
				Input.SetTouch(0, new Vector2(100f, 100f), TouchPhase.Began);
				Engine.RunFrames(1);
				Input.SetTouch(0, new Vector2(100f, 100f), TouchPhase.Ended);
				Engine.RunFrames(2);
			}
			Assert.True(LevelController.Instance.SkipIntro);
			Assert.True(Play());
			Assert.False(Active("SkipCinematic"));
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<HintWidget>(), w => w.hint != null && w.sprite.sprite != null && w.sprite.sprite.name == "questionPOI");
		}

		[Fact]
		public void L4_ExitSavesTheLevelShowsCollectedLettersAndContinuesThroughTheMap()
		{
			List<LevelManager.LevelInstance> levels = Levels();
			// With no comic on level 1, the map's Play button goes straight to level 1's scene.
			levels[1].comicPanel = "";
			LevelLoader.LoadLevel(Scenes.LevelName);
			Assert.True(Play());

			Place("Monkey", 14f);
			Place("Monkey", 16f);
			// CollectedBEATs is a bit mask: spots 14 and 16 set bits 1 and 2, giving 3, so B and E
			// show on the complete screen while A and T do not.
			Assert.Equal(1 | 2, GameController.Instance.CollectedBEATs);
			Place("Monkey", 70f);
			Assert.True(RunUntil(() => Active("LevelComplete")));
			// The 180 frames give the complete screen time to show its letters before they are
			// checked.
			Engine.RunFrames(180);
			Assert.Equal(new[] { true, true, false, false }, "BEAT".Select(c => Active("CompleteBeat" + c)));
			Assert.True(Player.IsLevelUnlocked(1));
			Assert.Equal(1, Player.stars.Get(Scenes.LevelName, 0));

			Click("LevelCompleteContinue");
			Assert.True(RunUntil(() => Active("MapPlay")));
			Click("MapPlay");
			Assert.True(RunUntil(() => Application.loadedLevelName == levels[1].level));
			Assert.True(Play());
		}

		[Fact]
		public void L4_AllFourLettersAndEveryBananaGiveThreeStarsAndTheFirstLevelsBanner()
		{
			Levels();
			// Another level already has all four letter bits (0xF), so filling this one makes two
			// complete levels: 2 of 25 gives the progress of 0.08.
			Player.beatCollection.Set("other", 0xF);
			LevelLoader.LoadLevel(Scenes.LevelName);
			Assert.True(Play());

			// Passing these spots gathers all four letters (mask 0xF) and, going by the three
			// stars, every banana.
			foreach (float x in new[] { 6f, 8f, 10f, 14f, 16f, 18f, 20f }) Place("Monkey", x);
			Place("Monkey", 70f);
			Assert.True(RunUntil(() => Active("LevelComplete")));
			Assert.Equal(0xF, Player.beatCollection.Get(Scenes.LevelName, 0));
			Assert.Equal(2f / 25f, Player.AchievementProgress("[collectallbeatblocks]"), 4);
			Assert.Equal(3, Player.stars.Get(Scenes.LevelName, 0));
			Assert.True(RunUntil(() => Active("Banner") && GameObject.Find("AchievementName").GetComponent<UnityEngine.UI.Text>().text == "First Level"));
		}

		[Fact]
		public void L5_PauseResumeResetSkipsTheComicAndQuitReachesTheMainMenu()
		{
			Levels()[0].comicPanel = "Comic1";
			LevelLoader.LoadLevel(Scenes.LevelName);
			Assert.True(RunUntil(() => ComicViewer.Instance != null));
			Engine.RunFrames(30);
			Click("ComicNext");
			Engine.RunFrames(30);
			Click("ComicContinue");
			Assert.True(Play());

			// The Menu key pauses at once (time scale 0); Escape resumes (time scale 1).
			Key(KeyCode.Menu);
			Assert.Equal(0f, Time.timeScale);
			Engine.RunFrames(30);
			Assert.True(Active("PauseMenu"));
			Assert.False(Active("PauseHowToPlay"));
			Click("PauseHowToPlayButton");
			Assert.True(Active("PauseHowToPlay"));
			Click("HowToPlayInGameBack");
			Assert.False(Active("PauseHowToPlay"));
			Key(KeyCode.Escape);
			Assert.Equal(1f, Time.timeScale);
			Engine.RunFrames(30);
			Assert.False(Active("PauseMenu"));

			Click("PauseButton");
			Engine.RunFrames(30);
			Click("RestartButton");
			Assert.True(RunUntil(() => Application.loadedLevelName == "LevelLoader"));
			// Waiting for either the level or a comic, then asserting the level, shows that a
			// restart skips the comic this level has.
			Assert.True(RunUntil(() => Application.loadedLevelName == Scenes.LevelName || ComicViewer.Instance != null));
			Assert.Equal(Scenes.LevelName, Application.loadedLevelName);
			Assert.True(Play());

			Click("PauseButton");
			Engine.RunFrames(30);
			Click("QuitButton");
			Assert.True(RunUntil(() => Application.loadedLevelName == "MainMenu"));
		}

		[Fact]
		public void P11_CameraFollowsTheCharacterInsideBoundsWithPointsOfInterestAndZoom()
		{
			Levels();
			LevelLoader.LoadLevel(Scenes.LevelName);
			Assert.True(Play());
			CameraController cam = GameController.Instance.cameraFollow;
			Transform monkey = GameObject.Find("Monkey").transform;
			Assert.Same(monkey, cam.FollowTarget);
			// Fade alpha 0 means the view is not faded once the level plays.
			Assert.Equal(0f, Get<Color>(cam.GetComponent<CameraFade>(), "_fadeColor").a);

			// At the left end of the level the view stops at the world bounds (x from -10).
			Place("Monkey", 0f);
			Engine.RunFrames(120);
			// Half the view's width at distance 20 with a 60° vertical field: 20·tan 30°·aspect,
			// about 20.5 for a 16:9 aspect, which puts the camera near x = 10.5 against a left
			// bound of -10.
			float halfWidth = 20f * Mathf.Tan(30f * Mathf.Deg2Rad) * cam.GetComponent<Camera>().aspect;
			Assert.Equal(-10f + halfWidth, cam.transform.position.x, 1);
			// Without a zoom or override, the camera sits at the follow distance, z = -20.
			Assert.Equal(-20f, cam.transform.position.z, 1);
			// A pinch's zoom is added to the follow distance once.
			cam.Zoom = 5f;
			Place("Monkey", 20f);
			Engine.RunFrames(180);
			Assert.Equal(cam.FollowDolly + 5f, cam.Dolly, 3);
			// The zoom is reset so later depth checks see the plain follow distance.
			cam.Zoom = 0f;

			// In the trigger the camera frames the character and the point of interest.
			Place("Monkey", 40f);
			Engine.RunFrames(180);
			Assert.True(cam.HasPoi());
			// The camera settles at x 43, pulled three units past the character toward the point
			// of interest.
			Assert.Equal(43f, cam.transform.position.x, 0);

			// In the zoom area the camera backs off to the zoom's dolly, and comes back after.
			Place("Monkey", 52f);
			Engine.RunFrames(180);
			Assert.True(cam.useOverrideDolly);
			// The zoom area's dolly puts the camera at z = -25; leaving the area drops the
			// override and the camera returns to -20.
			Assert.Equal(-25f, cam.transform.position.z, 0);
			Place("Monkey", 60f);
			Engine.RunFrames(180);
			Assert.False(cam.useOverrideDolly);
			Assert.Equal(-20f, cam.transform.position.z, 0);
		}
	}
}
