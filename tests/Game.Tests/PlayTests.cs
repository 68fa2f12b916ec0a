/*
 * Drives whole levels frame by frame with simulated keys, touches and buttons. It checks the
 * character's position and velocity, and the leaf state its controller's state machine entered
 * last. Each test builds a scene through BuildLevel, Level or TwoCharacters, then alternates Input
 * calls with Engine.RunFrames. An input stays set until the test releases it, and it only acts in
 * the frames run after it. Physics results are checked against ranges rather than exact values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZalmeLio;
using Xunit;
using static Scenes;
using static Game.Tests.TestScene;

namespace Game.Tests
{
	/// Playing a level (jobs P1–P5, P10) through PlayerControl → JBCharacter → PlatformControllerJB.
	public class PlayTests : TestWorld
	{
		// A level: profile, camera and input, HUD, ground from x = -50 to 50, and the hedgehog at x = 0.
		static JBCharacter BuildLevel(Action more)
		{
			GameHud(Services());
			Ground(-50f, 50f);
			JBCharacter hedgehog = Character<Hedgehog>("Hedgehog", CharacterType.Hedgehog, new Vector3(0f, 0.5f, 0f));
			// more runs after the hedgehog exists, so whatever it adds shares the scene with it;
			// the reload test registers this same builder so that a reload rebuilds the same
			// level.
			more();
			return hedgehog;
		}

		static JBCharacter Level(Action more)
		{
			// The lambda given to Play assigns this variable, so it only holds the hedgehog once
			// Play has run the builder.
			JBCharacter hedgehog = null;
			Play(() => hedgehog = BuildLevel(more));
			return hedgehog;
		}

		// Records the leaf state the controller's Hsm enters last.
		static List<string> Track(PlatformControllerJB controller)
		{
			var entered = new List<string>();
			// Get reads the controller's private hsm field, and each entered state's name is
			// appended in order, so tests compare only the newest item.
			Get<Hsm>(controller, "hsm").SubscribeStateEnter(s => entered.Add(s.Name));
			return entered;
		}

		/// <summary>
		/// Returns an empty string on an empty list, so a state assertion fails as a mismatch
		/// instead of an index exception.
		/// </summary>
		static string Last(List<string> l) { return l.Count > 0 ? l[l.Count - 1] : ""; }

		[Fact]
		public void P1_MoveJumpFallAndDieFromKeys()
		{
			JBCharacter hedgehog = Level(() => { });
			// Raised to y 1.5, the hedgehog first drops; after 60 frames it must be Grounded at
			// about its spawn height of 0.5.
			hedgehog.transform.position = new Vector3(0f, 1.5f, 0f);
			var states = Track(hedgehog.controller);
			Engine.RunFrames(60);
			Assert.Equal("Grounded", Last(states));
			Assert.InRange(hedgehog.transform.position.y, 0.45f, 0.55f);

			Input.SetKey(KeyCode.D, true);
			Engine.RunFrames(60);
			Input.SetKey(KeyCode.D, false);
			// Holding D for 60 frames must reach a speed of about 10 (9.5 to 10.01); the 30
			// released frames must stop it between x 8 and 12.
			Assert.InRange(hedgehog.GetComponent<Rigidbody>().velocity.x, 9.5f, 10.01f);
			Engine.RunFrames(30);
			Assert.InRange(hedgehog.transform.position.x, 8f, 12f);
			Assert.InRange(hedgehog.GetComponent<Rigidbody>().velocity.x, -0.1f, 0.1f);

			// Space is pressed for a single frame; 30 frames later the hedgehog must be AirBorne
			// at y 2 to 2.6, and 15 more must turn it to FreeFall.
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

		[Fact]
		public void P1_OnAStepDownInFrontTheCharacterPivotsOnTheLowerGround()
		{
			JBCharacter hedgehog = null;
			Play(() =>
			{
				GameHud(Services());
				// High is centred at y -0.5 with height 1, so its top is at y 0 for z 0 to 2;
				// Low's top is at y -0.2 for z -2 to 0, a 0.2 step down.
				Box(Obj("High", null, new Vector3(0f, -0.5f, 1f)), new Vector3(100f, 1f, 2f), false);
				Box(Obj("Low", null, new Vector3(0f, -0.7f, -1f)), new Vector3(100f, 1f, 2f), false);
				hedgehog = Character<Hedgehog>("Hedgehog", CharacterType.Hedgehog, new Vector3(0f, 0.5f, 0f));
			});
			Engine.RunFrames(30);
			// The idle character faces -z, towards the lower ground, and tilts down to it.
			Assert.True(hedgehog.transform.forward.y < -0.2f);
			Assert.True(hedgehog.transform.position.y > 0.3f);
		}

		// Two characters on the ground; the first one registered is active.
		static JBCharacter[] TwoCharacters(out ZENRITOR.CameraController follow)
		{
			JBCharacter[] pair = null;
			ZENRITOR.CameraController cam = null;
			Play(() =>
			{
				cam = Services().GetComponent<ZENRITOR.CameraController>();
				Ground(-50f, 50f);
				// The hedgehog, listed first, starts active; the ant 6 units to its right is the
				// switch target.
				pair = new[]
				{
					Character<Hedgehog>("Hedgehog", CharacterType.Hedgehog, new Vector3(0f, 0.5f, 0f)),
					Character<JBCharacter>("Ant", CharacterType.Ant, new Vector3(6f, 0.5f, 0f)),
				};
			});
			follow = cam;
			return pair;
		}

		// A touch down and up where the camera shows the character.
		static void Tap(ZENRITOR.CameraController follow, JBCharacter character)
		{
			// The character's world position becomes screen pixels, so the touch lands wherever
			// the camera shows it; one frame after Began and one after Ended lets each phase be
			// seen.
			Vector3 at = follow.GetComponent<Camera>().WorldToScreenPoint(character.transform.position);
			Input.SetTouch(0, at, TouchPhase.Began);
			Engine.RunFrames(1);
			Input.SetTouch(0, at, TouchPhase.Ended);
			Engine.RunFrames(1);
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
			// Only the active ant moves: the hedgehog stays near x 0 while the ant, from x 6,
			// walks past x 3 with the camera within 3 units of it.
			Assert.InRange(c[0].transform.position.x, -0.1f, 0.1f);
			Assert.True(c[1].transform.position.x < 3f);
			Assert.InRange(follow.transform.position.x, c[1].transform.position.x - 3f, c[1].transform.position.x + 3f);

			// Taking the active character out hands control to the one left.
			c[1].gameObject.SetActive(false);
			Engine.RunFrames(1);
			Assert.Same(c[0], PlayerControl.Instance.character);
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
			// The touch moved 200 px right and was held 40 frames, so the hedgehog must have gone
			// more than 1 unit right.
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
			// The fingers go from 100 px to 300 px apart, which must give a positive Zoom.
			Input.SetTouch(0, new Vector2(300f, 300f), TouchPhase.Moved);
			Input.SetTouch(1, new Vector2(600f, 300f), TouchPhase.Moved);
			Engine.RunFrames(1);
			Assert.True(follow.Zoom > 0f);
			Input.SetTouch(0, new Vector2(300f, 300f), TouchPhase.Ended);
			Input.SetTouch(1, new Vector2(600f, 300f), TouchPhase.Ended);
			Engine.RunFrames(2);

			// Closing them zooms in, as far as the camera's nearest dolly (from a character's default
			// distance of 40).
			follow.FollowDolly = 40f;
			Input.SetTouch(0, new Vector2(300f, 300f), TouchPhase.Began);
			Input.SetTouch(1, new Vector2(600f, 300f), TouchPhase.Began);
			Engine.RunFrames(1);
			// Closing from 300 px to 20 px apart clamps the zoom, so Zoom equals the private
			// _dollyMin minus the 40 set above.
			Input.SetTouch(0, new Vector2(440f, 300f), TouchPhase.Moved);
			Input.SetTouch(1, new Vector2(460f, 300f), TouchPhase.Moved);
			Engine.RunFrames(2);
			Assert.Equal(Get<float>(follow, "_dollyMin") - follow.FollowDolly, follow.Zoom);
			Input.SetTouch(0, new Vector2(440f, 300f), TouchPhase.Ended);
			Input.SetTouch(1, new Vector2(460f, 300f), TouchPhase.Ended);
			Engine.RunFrames(2);

			// A tap on the other character switches to it.
			Tap(follow, c[1]);
			Assert.Same(c[1], PlayerControl.Instance.character);
		}

		[Fact]
		public void P4_PickupsCountBananasAndBeatLettersOnTheHud()
		{
			JBCharacter hedgehog = Level(() => Pickups(7f, 3f, 5f, 40f));
			GameController game = GameController.Instance;
			UIController.Collectables hud = UIController.Instance.collectables;
			Engine.RunFrames(30);
			Assert.True(UIController.Instance.hud.activeInHierarchy);
			Assert.Equal(3, game.TotalBananas);
			Assert.Equal("3", hud.bananaTotalCount.text);

			// Banana achievements count the bananas of every level.
			ProfileController<Profiles, Profile>.CurrentProfile.bananaCollection.Set("Other", 50);
			Walk(KeyCode.D, 100);
			Assert.True(hedgehog.transform.position.x > 14f);
			// 50 bananas stored under Other plus the 2 taken here give 52, read as 0.52 of the
			// achievement named for 100.
			Assert.Equal(0.52f, ProfileController<Profiles, Profile>.CurrentProfile.AchievementProgress("[collectbananas100]"), 4);
			Assert.Equal(2, game.CollectedBananas);
			Assert.Equal("2", hud.bananaCount.text);
			// 0xF has four bits set, matching the four letters B, E, A and T checked next; the
			// BEAT celebration is on, the banana one off with 2 of 3 taken.
			Assert.Equal(0xF, game.CollectedBEATs);
			Assert.True(hud.beatB.enabled && hud.beatE.enabled && hud.beatA.enabled && hud.beatT.enabled);
			Assert.True(Get<BeatJubilation>(game, "_beatJubilation").enabled);
			Assert.False(Get<BananaJubilation>(game, "_bananaJubilation").enabled);

			// A death takes the character back to the start; what it picked up stays counted once.
			hedgehog.Kill();
			Engine.RunFrames(120);
			Assert.True(hedgehog.transform.position.x < 3f);
			// Walking the same path again must not raise the count.
			Walk(KeyCode.D, 100);
			Assert.Equal(2, game.CollectedBananas);
			Assert.Equal("2", hud.bananaCount.text);
		}

		[Fact]
		public void P5_CheckpointSetsRespawnAndHazardsKillButSpikesSpareTheHedgehog()
		{
			Hazard laser = null;
			JBCharacter hedgehog = Level(() =>
			{
				Box<Checkpoint>("Checkpoint", new Vector3(4f, 2f, 0f), new Vector3(1f, 4f, 4f), true);
				Box<Hazard>("Spikes", new Vector3(8f, 0.5f, 0f), new Vector3(1f, 1f, 4f), true);
				laser = Box<Hazard>("Laser", new Vector3(12f, 0.5f, 0f), new Vector3(1f, 1f, 4f), true);
				laser.Type = HazardType.Laser;
			});
			var states = Track(hedgehog.controller);
			Input.SetKey(KeyCode.D, true);
			Engine.RunFrames(60);
			// At 60 frames the hedgehog is past the spikes at x 8 and alive; 30 more frames bring
			// it to the laser at x 12, which kills it.
			Assert.InRange(hedgehog.transform.position.x, 8.5f, 11f);
			Assert.False(hedgehog.dead);
			Engine.RunFrames(30);
			Input.SetKey(KeyCode.D, false);
			Assert.True(hedgehog.dead);
			Assert.Equal("Dead", Last(states));

			// Within 90 frames it respawns at the checkpoint, x about 4, not at the start; 20
			// frames left then take it below x 3.
			Engine.RunFrames(90);
			Assert.False(hedgehog.dead);
			Assert.Equal("Grounded", Last(states));
			Assert.InRange(hedgehog.transform.position.x, 3.9f, 4.1f);
			Assert.InRange(hedgehog.transform.position.y, 0.45f, 0.55f);
			Walk(KeyCode.A, 20);
			Assert.True(hedgehog.transform.position.x < 3f);
		}

		[Fact]
		public void P10_TutorialShowsClosesOnItsActionAndIsNotShownAgain()
		{
			TutorialPanel panel = null;
			JBCharacter hedgehog = Level(() =>
			{
				panel = TutorialPanel(null);
				// Both triggers close on MoveLeft, one ahead at x 6 and one behind the start at x
				// -2.
				WalkTutorial("TutorialTrigger6", new Vector3(6f, 1f, 0f), TutorialInfo.CloseAction.MoveLeft);
				WalkTutorial("TutorialTrigger-2", new Vector3(-2f, 1f, 0f), TutorialInfo.CloseAction.MoveLeft);
			});
			Assert.False(panel.Visible);
			Walk(KeyCode.D, 45);
			Assert.True(panel.Visible);
			Assert.Equal("walk", panel._currentInfo.tutorialName);

			// Walking left meets the close action and passes the trigger at x -2; with walk
			// recorded as completed, the panel must stay hidden.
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
			Tap(follow, c[1]);
			Assert.Same(c[0], PlayerControl.Instance.character);
		}

		[Fact]
		public void GameEndingHazardReloadsTheLevel()
		{
			// The level is registered as a named scene so a reload can build it again; the
			// GameEnding pit is at x 3, ahead of the spawn.
			Engine.RegisterScene("PlayLevel", () => BuildLevel(() =>
				Box<Hazard>("Pit", new Vector3(3f, 0.5f, 0f), new Vector3(1f, 1f, 4f), true).Type = HazardType.GameEnding));
			Application.LoadLevel("PlayLevel");
			Engine.RunFrames(10);
			PlayerControl.ForceUnlockInput();
			JBCharacter first = PlayerControl.Instance.character;
			Walk(KeyCode.D, 30);
			// Unity's == reports a destroyed object as null, so the first hedgehog must be gone;
			// the new one is alive near the start, short of the pit.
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
				hint = Hint(new Vector3(3f, 1f, 0f));
			});
			// Picks, from the UI controller's private hintWidgets list, the widget bound to the
			// hint built above.
			HintWidget widget = Get<List<HintWidget>>(UIController.Instance, "hintWidgets").Find(w => w.hint == hint);
			Assert.True(widget.enabled && widget.gameObject.activeSelf);
			Walk(KeyCode.D, 30);
			Engine.RunFrames(30);
			Assert.False(widget.enabled);
		}
	}
}
