using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using static Scenes;

namespace Game.Tests
{
	/// Scene pieces the tests share; characters, objects and UI come from the host's own builders (Scenes).
	static class TestScene
	{
		public static T Get<T>(object target, string field)
		{
			return (T)Field(target, field).GetValue(target);
		}

		public static void SetStatic(Type type, string field, object value)
		{
			type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
		}

		// Ground whose top is at y = 0 from x0 to x1.
		public static void Ground(float x0, float x1)
		{
			Box(Obj("Ground", null, new Vector3((x0 + x1) * 0.5f, -0.5f, 0f)), new Vector3(x1 - x0, 1f, 4f), false);
		}

		public static void Walk(KeyCode key, int frames, int after = 20)
		{
			Input.SetKey(key, true);
			Engine.RunFrames(frames);
			Input.SetKey(key, false);
			Engine.RunFrames(after);
		}

		/// Builds a level as a scene load does, unlocks the player's input and lets it settle.
		public static void Play(Action build, int frames = 10)
		{
			Engine.Build(build);
			PlayerControl.ForceUnlockInput();
			Engine.RunFrames(frames);
		}

		/// A fresh profile, a sound factory with no sounds, and the camera (following the player) whose
		/// gesture reader feeds the player's input.
		public static Camera Services()
		{
			Profiles.profiles = null;
			Obj<Profiles>("Profiles", null, Vector3.zero);
			Sounds(new string[0], new string[0]);
			Camera cam = MainCamera("GameCamera", new Vector3(0f, 0f, -40f));
			cam.gameObject.AddComponent<ZENRITOR.CameraController>().WorldBounds = new Bounds(Vector3.zero, new Vector3(400f, 400f, 400f));
			Set(Obj<PlayerControl>("PlayerControl", null, Vector3.zero), "_gesture", Gesture(cam));
			return cam;
		}

		/// GameController with its HUD (UIController), the level list and a blank level-complete screen.
		public static GameController GameHud(Camera cam)
		{
			Obj<LevelManager>("LevelManager", null, Vector3.zero).levels = new List<LevelManager.LevelInstance>();
			Transform canvas = Ui("GameUI", null);
			UIController ui = canvas.gameObject.AddComponent<UIController>();
			Transform hud = Ui<CanvasGroup>("HUD", canvas).transform;
			ui.hud = hud.gameObject;
			ui.pauseMenu = Ui<CanvasGroup>("PauseMenu", canvas).gameObject;
			ui.cinematicPanel = Ui("Cinematic", canvas);
			ui.skipCinematic = Ui<Button>("Skip", canvas);
			ui.hintWidget = Ui<HintWidget>("HintWidget", hud);
			ui.contextButton = Ui<ContextButton>("ContextButton", hud);
			ui.contextButton.widget = Ui("Widget", ui.contextButton.transform);
			ui.contextButton.sprite = Ui<Image>("Sprite", ui.contextButton.widget);
			ui.collectables = new UIController.Collectables
			{
				beatB = Ui<Image>("B", hud), beatE = Ui<Image>("E", hud), beatA = Ui<Image>("A", hud), beatT = Ui<Image>("T", hud),
				bananaCount = Ui<Text>("Bananas", hud), bananaTotalCount = Ui<Text>("BananaTotal", hud)
			};
			GameController game = Obj<GameController>("GameController", null, Vector3.zero);
			Set(game, "_gameCamera", cam);
			Set(game, "_cameraFollow", cam.GetComponent<ZENRITOR.CameraController>());
			Set(game, "_uiController", ui);
			// Jubilations wait switched off on inactive objects: a test reads their enabled flag.
			GameObject joy = new GameObject("Jubilations");
			joy.SetActive(false);
			var banana = joy.AddComponent<BananaJubilation>();
			var beat = joy.AddComponent<BeatJubilation>();
			banana.enabled = beat.enabled = false;
			Set(game, "_bananaJubilation", banana);
			Set(game, "_beatJubilation", beat);
			game.levelCompleteScreen = Ui<LevelCompleteScreen>("LevelComplete", canvas);
			game.levelCompleteScreen.gameObject.SetActive(false);
			return game;
		}
	}
}
