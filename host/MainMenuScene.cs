// The MainMenu scene, and the global objects the game loads from Resources (Profiles, LevelManager,
// AchievementController, SoundFactory). Clickable objects are named for the host's `click`.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZalmeLio;

public static partial class Scenes
{
	/// The mixer the options' volume sliders and the AudioManager share.
	public static AudioMixer MenuMixer;

	static void BuildMainMenu()
	{
		RegisterGlobals();

		MainCamera("Main Camera", Vector3.zero);
		new GameObject("EventSystem", typeof(EventSystem));

		AccountManager account = new GameObject("AccountManager").AddComponent<AccountManager>();
		Set(account, "authenticationURI", SignInServer.Start());
		new GameObject("FacebookManager").AddComponent<FacebookManager>();

		Transform canvas = MenuUi("Canvas", null);
		canvas.gameObject.AddComponent<Canvas>();
		MainMenu menu = MenuUi("Menu", canvas).gameObject.AddComponent<MainMenu>();

		// Main menu panel: each button posts the signal its state machine answers.
		Transform mainPanel = MenuUi("MainMenuPanel", canvas);
		MenuSignalButton("PlayButton", mainPanel, Signals.LevelSelect);
		MenuSignalButton("OptionsButton", mainPanel, Signals.Options);
		MenuSignalButton("HowToPlayButton", mainPanel, Signals.HowToPlay);
		MenuSignalButton("AchievementsButton", mainPanel, Signals.Achievements);
		MenuSignalButton("ProfilesButton", mainPanel, Signals.SelectProfile);
		MenuCallButton("FacebookButton", mainPanel, menu, "FacebookClicked");
		MenuCallButton("TwitterButton", mainPanel, menu, "TwitterClicked");

		// Profile slots: the screen clones the template four times.
		Transform selectPanel = MenuUi("ProfileSelectPanel", canvas);
		ProfileSelectScreen select = selectPanel.gameObject.AddComponent<ProfileSelectScreen>();
		Transform template = MenuUi("ProfileWidgetTemplate", selectPanel);
		ProfileWidget widget = template.gameObject.AddComponent<ProfileWidget>();
		Transform filled = MenuUi("Filled", template);
		Transform empty = MenuUi("Empty", template);
		Set(widget, "usernameLabel", MenuUi("UsernameLabel", filled).gameObject.AddComponent<Text>());
		Set(widget, "background", MenuUi("Background", template).gameObject.AddComponent<Image>());
		Set(widget, "filledContent", filled.gameObject);
		Set(widget, "emptyContent", empty.gameObject);
		MenuSlotButton("NewProfileButton{0}", empty).AddComponent<AddProfileButton>();
		MenuSlotButton("PlayProfileButton{0}", filled).AddComponent<AddProfileButton>();
		MenuClick(MenuSlotButton("DeleteProfileButton{0}", filled), widget, "DeleteClicked");
		Set(select, "profileWidgetPrototype", widget);
		Set(select, "profileColors", new[] { Color.red, Color.green, Color.blue, Color.yellow });

		// Profile management: the offline and the sign-in panel, one shown at a time.
		Transform managePanel = MenuUi("ProfileManagementPanel", canvas);
		ProfileManagement manage = managePanel.gameObject.AddComponent<ProfileManagement>();
		Transform offline = MenuUi("OfflineProfilePanel", managePanel);
		Set(manage, "createOfflineProfilePanel", offline.gameObject.AddComponent<UIPanel>());
		CreateOfflineProfileScreen create = offline.gameObject.AddComponent<CreateOfflineProfileScreen>();
		GameObject nameField = MenuUi("OfflineUsernameInput", offline).gameObject;
		nameField.AddComponent<InputField>();
		nameField.AddComponent<KeyboardField>();
		Set(create, "usernameInputField", nameField.GetComponent<InputField>());
		MenuCallButton("OfflineGoButton", offline, create, "GoClicked");
		Transform login = MenuUi("LoginPanel", managePanel);
		login.gameObject.AddComponent<UIPanel>();
		LoginToProfileScreen loginScreen = login.gameObject.AddComponent<LoginToProfileScreen>();
		Set(loginScreen, "usernameInput", MenuTextInput("LoginUsernameInput", login));
		Set(loginScreen, "passwordInput", MenuTextInput("LoginPasswordInput", login));
		MenuCallButton("LoginGoButton", login, loginScreen, "GoButtonPressed");
		login.gameObject.SetActive(false);
		MenuCallButton("LoginTabButton", managePanel, manage, "SwitchToPanel", login.gameObject);
		MenuCallButton("OfflineTabButton", managePanel, manage, "SwitchToPanel", offline.gameObject);
		MenuSignalButton("ManageBackButton", managePanel, Signals.Back);

		// Level map: a button per place, the places anchored where they sit on the map.
		Transform levelPanel = MenuUi("LevelSelectPanel", canvas);
		CanvasGroup group = levelPanel.gameObject.AddComponent<CanvasGroup>();
		LevelSelectScreen map = levelPanel.gameObject.AddComponent<LevelSelectScreen>();
		ScrollRect scroll = MenuUi("MapView", levelPanel).gameObject.AddComponent<ScrollRect>();
		RectTransform content = MenuUi("MapContent", scroll.transform);
		content.sizeDelta = new Vector2(2000f, 0f);
		scroll.content = content;
		map.scrollView = scroll;
		map.map = content.gameObject.AddComponent<RawImage>();
		map.panel = group;
		map.levelButtonPlaces = new List<RectTransform>();
		for (int i = 0; i < 3; i++)
		{
			RectTransform place = MenuUi("LevelPlace" + (i + 1), content);
			place.anchorMin = place.anchorMax = new Vector2(0.2f + 0.3f * i, 0.5f);
			map.levelButtonPlaces.Add(place);
		}
		map.splinePaths = new List<UISplinePath>();
		GameObject buttonTemplate = MenuUi("LevelButtonTemplate", levelPanel).gameObject;
		buttonTemplate.AddComponent<Button>();
		map.levelButton = buttonTemplate.AddComponent<LevelButton>();
		Set(map.levelButton, "label", MenuUi("Label", buttonTemplate.transform).gameObject.AddComponent<Text>());
		buttonTemplate.AddComponent<SlotName>().format = "LevelButton{0}";
		map.fogOfWar = MenuFog(content, group, 3);
		map.menuItems = MenuUi("MapMenuItems", levelPanel).gameObject;
		MenuSignalButton("MapBackButton", map.menuItems.transform, Signals.Back);

		// Options: mixer volumes, channel volumes and the language.
		Transform options = MenuUi("OptionsPanel", canvas);
		AudioManager audio = new GameObject("AudioManager").AddComponent<AudioManager>();
		var channels = new List<AudioManager.AudioChannel>();
		foreach (string parameter in new[] { "MusicVolume", "SFXVolume" })
		{
			channels.Add(new AudioManager.AudioChannel { audioMixer = MenuMixer, defaultValue = 0.8f, parameter = parameter });
			GameObject sliderObject = MenuUi(parameter + "Slider", options).gameObject;
			Slider slider = sliderObject.AddComponent<Slider>();
			AudioMixerVolumeSlider volume = sliderObject.AddComponent<AudioMixerVolumeSlider>();
			Set(volume, "_slider", slider);
			Set(volume, "_default", 0.8f);
			Set(volume, "_parameter", parameter);
			Set(volume, "_audioMixer", MenuMixer);
			sliderObject.AddComponent<KeyboardField>();
		}
		Set(audio, "channels", channels);
		foreach (VolumeChannel channel in Enum.GetValues(typeof(VolumeChannel)))
		{
			GameObject sliderObject = MenuUi(channel + "ChannelSlider", options).gameObject;
			UIVolumeSlider volume = sliderObject.AddComponent<UIVolumeSlider>();
			volume.volumeChannel = channel;
			volume.slider = sliderObject.AddComponent<UISlider>();
			KeyboardField keys = sliderObject.AddComponent<KeyboardField>();
			keys.changeTarget = volume;
			keys.changeMethod = "OnVolumeChanged";
		}
		Localization.knownLanguages = new[] { "English", "Deutsch", "Français" };
		GameObject language = MenuUi("LanguageList", options).gameObject;
		language.AddComponent<UIPopupList>();
		language.AddComponent<LanguageSelection>();
		language.AddComponent<KeyboardField>();
		MenuSignalButton("OptionsHowToPlayButton", options, Signals.HowToPlay);
		MenuSignalButton("OptionsBackButton", options, Signals.Back);

		// How to play: two panels slide in.
		Transform howToPlay = MenuUi("HowToPlayPanel", canvas);
		HowToPlayMainMenu how = howToPlay.gameObject.AddComponent<HowToPlayMainMenu>();
		Set(how, "_movePanel", MenuUi("MovePanel", howToPlay).gameObject);
		Set(how, "_jumpPanel", MenuUi("JumpPanel", howToPlay).gameObject);
		MenuSignalButton("HowToPlayBackButton", howToPlay, Signals.Back);

		// Achievements: one widget per achievement, cloned from the prototype.
		Transform achievements = MenuUi("AchievementsPanel", canvas);
		AchievementPanel list = achievements.gameObject.AddComponent<AchievementPanel>();
		ScrollRect listView = MenuUi("AchievementList", achievements).gameObject.AddComponent<ScrollRect>();
		listView.content = MenuUi("AchievementContent", listView.transform);
		Transform row = MenuUi("AchievementWidgetTemplate", listView.content);
		AchievementWidget rowWidget = row.gameObject.AddComponent<AchievementWidget>();
		Set(rowWidget, "_title", MenuUi("Title", row).gameObject.AddComponent<Text>());
		Set(rowWidget, "_description", MenuUi("Description", row).gameObject.AddComponent<Text>());
		Set(rowWidget, "_progressSprite", MenuUi("Progress", row).gameObject.AddComponent<Image>());
		Set(rowWidget, "_image", MenuUi("Icon", row).gameObject.AddComponent<Image>());
		Image back = MenuUi("Background", row).gameObject.AddComponent<Image>();
		back.gameObject.AddComponent<Shadow>();
		Set(rowWidget, "_background", back);
		Set(list, "_achievementPrototype", rowWidget);
		Set(list, "_scrollView", listView);
		Set(list, "_scrollBar", MenuUi("AchievementScrollbar", achievements).gameObject.AddComponent<Scrollbar>());
		Set(list, "_bottomLimit", MenuUi("BottomLimit", achievements).gameObject.AddComponent<Image>());
		Set(list, "_topLimit", MenuUi("TopLimit", achievements).gameObject.AddComponent<Image>());
		MenuSignalButton("AchievementsBackButton", achievements, Signals.Back);

		// Above the panels: the guard that dims what is behind, and the delete confirmation.
		Image guard = MenuUi("MainMenuGuard", canvas).gameObject.AddComponent<Image>();
		Transform confirm = MenuUi("DeleteProfileConfirmation", canvas);
		DeleteProfileConfirmationScreen confirmation = confirm.gameObject.AddComponent<DeleteProfileConfirmationScreen>();
		Set(confirmation, "usernameLabel", MenuUi("Question", confirm).gameObject.AddComponent<Text>());
		MenuCallButton("ConfirmDeleteButton", confirm, confirmation, "Confirm");
		MenuCallButton("CancelDeleteButton", confirm, confirmation, "Cancel");
		confirm.gameObject.SetActive(false);
		Set(select, "deleteProfileConfirmationScreen", confirmation);

		// What a share that finds no service shows.
		Transform fail = MenuUi("SocialMediaFailMessage", null);
		SocialMediaFailMessage failMessage = fail.gameObject.AddComponent<SocialMediaFailMessage>();
		Set(failMessage, "errorMessage", "No Service");
		Set(failMessage, "errorMessageLabel", MenuUi("ErrorLabel", fail).gameObject.AddComponent<UILabel>());
		MenuCallButton("SocialFailBackButton", fail, failMessage, "BackButtonClicked");

		Set(menu, "_profileSelectPanel", select);
		Set(menu, "_profileManagementPanel", manage);
		Set(menu, "_mainMenuPanel", mainPanel);
		Set(menu, "_levelSelectPanel", levelPanel);
		Set(menu, "_optionsPanel", options);
		Set(menu, "_howToPlayPanel", howToPlay);
		Set(menu, "_achievementsPanel", achievements);
		Set(menu, "_socialMediaFailPrefab", Engine.MakePrefab(fail.gameObject));
		Set(menu, "_mainMenuGuard", guard);
		Set(menu, "_debug", true);
	}

	/// Registers, once, what the game loads by name from Resources: the global objects every scene
	/// reaches through GlobalObject/SoundFactory, and the level map's texture.
	public static void RegisterGlobals()
	{
		if (Resources.Load("Profiles") != null)
		{
			return;
		}
		MenuMixer = new AudioMixer();
		Resources.Register("LevelSelectMap", new Texture2D(4, 4));
		Resources.Register("Profiles", Engine.MakePrefab(new GameObject("Profiles", typeof(Profiles))));

		LevelManager levels = new GameObject("LevelManager").AddComponent<LevelManager>();
		levels.levels = new List<LevelManager.LevelInstance>();
		string[] names = { LevelName, "2", "3" };
		for (int i = 0; i < names.Length; i++)
		{
			levels.levels.Add(new LevelManager.LevelInstance
			{
				level = names[i],
				targetLevel = i + 1 < names.Length ? names[i + 1] : "MainMenu",
				showMap = i == 0 ? -1 : i,
				comicPanel = i == 0 ? "" : "Comic" + names[i],
				ambientSound = "levelAmbient",
				music = "levelMusic",
				musicArrangement = "Jungle",
			});
		}
		levels.musicArrangements = new List<LevelManager.MusicArrangement>
		{
			new LevelManager.MusicArrangement { name = "Jungle", musicTracks = new List<string> { "levelMusic" } },
		};
		Resources.Register("LevelManager", Engine.MakePrefab(levels.gameObject));

		AchievementController achievements = new GameObject("AchievementController").AddComponent<AchievementController>();
		achievements.achievements = new List<AchievementItem>
		{
			new AchievementItem("completestorymode", "Story Teller", "Finish the story", "You finished the story", 50) { image = new Sprite() },
			new AchievementItem("elephantpips50", "Pip Spitter", "Spit 50 pips as the elephant", "You spat 50 pips", 10) { image = new Sprite() },
			new AchievementItem("walkelephant100", "Elephant Walk", "Walk 100 m as the elephant", "You walked 100 m", 10) { image = new Sprite() },
			// What the host's level earns: its three stars, the monkey's walks and the banana counts.
			new AchievementItem("finishfirstlevel", "First Level", "Finish the first level with three stars", "You finished the first level", 10) { image = new Sprite() },
			new AchievementItem("collectallbananas", "Every Banana", "Collect every banana", "You collected every banana", 50) { image = new Sprite() },
		};
		foreach (int metres in new[] { 100, 500, 1000 })
		{
			achievements.achievements.Add(new AchievementItem("walkmonkey" + metres, "Monkey Walk " + metres, "Walk " + metres + " m as the monkey", "You walked " + metres + " m", 10) { image = new Sprite() });
		}
		foreach (int bananas in new[] { 100, 250, 500, 1000, 5000, 10000 })
		{
			achievements.achievements.Add(new AchievementItem("collectbananas" + bananas, bananas + " Bananas", "Collect " + bananas + " bananas", "You collected " + bananas + " bananas", 10) { image = new Sprite() });
		}
		Resources.Register("AchievementController", Engine.MakePrefab(achievements.gameObject));

		SoundFactory sounds = new GameObject("SoundFactory").AddComponent<SoundFactory>();
		sounds.channels = new List<SoundFactoryChannel>
		{
			new SoundFactoryChannel(VolumeChannel.SoundFX.ToString(), "soundfx", 1f),
			new SoundFactoryChannel(VolumeChannel.Music.ToString(), "music", 1f),
		};
		sounds.factoryPrototypes = new List<SoundFactoryPrototype>();
		foreach (string sound in new[] { "mainMenuMusic:Music", "levelMusic:Music", "levelAmbient:SoundFX", "menuSlide:SoundFX" })
		{
			string[] parts = sound.Split(':');
			var prototype = new SoundFactoryPrototype { name = parts[0], channel = parts[1] };
			prototype.clips.Add(AudioClip.Create(parts[0], 44100, 1, 44100, false));
			sounds.factoryPrototypes.Add(prototype);
		}
		Resources.Register("SoundFactory", Engine.MakePrefab(sounds.gameObject));
	}

	// A UI object: a RectTransform filling its parent.
	static RectTransform MenuUi(string name, Transform parent)
	{
		RectTransform rt = Ui(name, parent);
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		return rt;
	}

	static GameObject MenuSignalButton(string name, Transform parent, int signal)
	{
		GameObject button = MenuUi(name, parent).gameObject;
		Set(button.AddComponent<EventSignalBroadcast>(), "_signal", signal);
		return button;
	}

	static GameObject MenuCallButton(string name, Transform parent, Component target, string method, UnityEngine.Object argument = null)
	{
		GameObject button = MenuUi(name, parent).gameObject;
		MenuClick(button, target, method).argument = argument;
		return button;
	}

	static ClickCall MenuClick(GameObject button, Component target, string method)
	{
		button.AddComponent<Button>();
		ClickCall call = button.AddComponent<ClickCall>();
		call.target = target;
		call.method = method;
		return call;
	}

	static GameObject MenuSlotButton(string format, Transform parent)
	{
		GameObject button = MenuUi(string.Format(format, "Template"), parent).gameObject;
		button.AddComponent<SlotName>().format = format;
		return button;
	}

	static UIInput MenuTextInput(string name, Transform parent)
	{
		GameObject field = MenuUi(name, parent).gameObject;
		field.AddComponent<KeyboardField>();
		return field.AddComponent<UIInput>();
	}

	// The map's fog: a mesh of four vertices per level, cleared level by level.
	static FogOfWar MenuFog(Transform parent, CanvasGroup panel, int levels)
	{
		GameObject fog = MenuUi("MapFog", parent).gameObject;
		fog.AddComponent<MeshFilter>();
		fog.AddComponent<MeshRenderer>();
		Mesh mesh = new Mesh();
		var vertices = new Vector3[levels * 4];
		var fields = new List<FogOfWar.FogField>();
		for (int i = 0; i < levels; i++)
		{
			for (int k = 0; k < 4; k++)
			{
				vertices[i * 4 + k] = new Vector3(i + (k & 1), k >> 1, 0f);
			}
			fields.Add(new FogOfWar.FogField(i, i * 4, i * 4 + 1, i * 4 + 2, i * 4 + 3));
		}
		mesh.vertices = vertices;
		FogOfWar fogOfWar = fog.AddComponent<FogOfWar>();
		Set(fogOfWar, "_sharedMesh", mesh);
		Set(fogOfWar, "fogFields", fields);
		Set(fogOfWar, "_panel", panel);
		return fogOfWar;
	}
}
