/*
 * Loads the MainMenu scene in the host and drives it by clicking named objects, checking the names
 * of the states the menu controller enters, in order. The tests cover profile slots, offline and
 * signed-in profile creation, the saved profile format and its tamper check, deletion, the level
 * map, saved options, how-to-play panels, achievements and sharing. StartMenu resets static flags
 * and hooks the log before each load; Click runs frames after each click so transitions finish
 * before the asserts. What waits on the sign-in server uses a RunUntil that lets real time pass
 * between frames.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Xunit;
using static Scenes;
using static Game.Tests.TestScene;

namespace Game.Tests
{
	/// The MainMenu scene as the host builds it, played by clicks on its named objects (jobs M1–M10).
	public class MenuTests : TestWorld
	{
		/// <summary>
		/// Names of entered menu states in the order entered; tests read the newest one through
		/// Last.
		/// </summary>
		readonly List<string> entered = new List<string>();
		/// <summary>
		/// Every log message's text; some tests assert on exact log lines, such as the login result
		/// or a share's outcome.
		/// </summary>
		readonly List<string> log = new List<string>();

		void StartMenu(int frames = 60)
		{
			ProfileController<Profiles, Profile>.profiles = null;
			MainMenu.DirectToMap = false;
			LevelLoadFlow.SkipMap = false;
			SetStatic(typeof(LevelLoader), "aSync", null);
			// Registers a log callback on each start, so every message logged after it lands in
			// log.
			Application.RegisterLogCallback((text, stack, type) => log.Add(text));
			Scenes.Register();
			Application.LoadLevel("MainMenu");
			Engine.RunFrames(2);
			// Subscribes only after two frames, once the scene has loaded; states entered before
			// this line are not recorded.
			MainMenu.Instance.MenuController.SubscribeStateEnter(s => entered.Add(s.Name));
			Engine.RunFrames(frames);
		}

		/// <summary>
		/// By default runs 30 frames after the click; a caller passes 0 when it waits on something
		/// else next.
		/// </summary>
		static void Click(string name, int frames = 30)
		{
			Assert.True(EventSystem.Click(GameObject.Find(name)), name);
			Engine.RunFrames(frames);
		}

		static T Find<T>(string name) where T : Component
		{
			return GameObject.Find(name).GetComponent<T>();
		}

		// Frames with real time between them, for what waits on the sign-in server.
		static void RunUntil(Func<bool> done)
		{
			// Gives up after 10 seconds of wall clock, sleeping 5 ms per frame, then asserts
			// rather than returning the result.
			Stopwatch clock = Stopwatch.StartNew();
			while (!done() && clock.ElapsedMilliseconds < 10000)
			{
				Engine.RunFrames(1);
				Thread.Sleep(5);
			}
			Assert.True(done());
		}

		// An offline profile in a slot, made through the menu; it becomes current and the menu shows.
		void CreateOfflineProfile(int slot, string username)
		{
			Click("NewProfileButton" + slot);
			Find<InputField>("OfflineUsernameInput").text = username;
			Click("OfflineGoButton");
		}

		/// <summary>
		/// Throws if no state has been entered yet, since Last on an empty list throws.
		/// </summary>
		string Last { get { return entered.Last(); } }

		[Fact]
		public void M1_LoadsMainMenuThroughTheHostsBuildersAndRunsFramesUntilSelectProfileIsEntered()
		{
			// No frames after the load here, so the loop below counts the frames until
			// SelectProfile, up to 300.
			StartMenu(0);
			Assert.Equal("MainMenu", Application.loadedLevelName);
			for (int i = 0; i < 300 && !entered.Contains("SelectProfile"); i++)
			{
				Engine.RunFrames(1);
			}
			// With no profile, the menu goes from Active straight to SelectProfile.
			Assert.Equal(new[] { "Active", "SelectProfile" }, entered);
			Assert.NotNull(GameObject.Find("ProfileSelectPanel"));

			Engine.RunFrames(30);

			// With a current profile the intro goes on to the main menu, or to the map when asked.
			CreateOfflineProfile(0, "Ann");
			// Unlocking level 1 gives the map somewhere to go; the menu is then reloaded with the
			// same saved profile.
			ProfileController<Profiles, Profile>.CurrentProfile.UnlockLevel(1);
			entered.Clear();
			StartMenu(0);
			MainMenu.DirectToMap = true;
			Engine.RunFrames(60);
			Assert.Equal("LevelSelect", Last);
			// The flag is used up once: having taken the menu to the map, it is back to false.
			Assert.False(MainMenu.DirectToMap);
			Input.SetKey(KeyCode.Escape, true);
			Engine.RunFrames(30);
			Assert.Equal("MainMenu", Last);
		}

		[Fact]
		public void M2_ProfileSlotsOpenManagementWhenEmptyAndLoadTheSavedProfileWhenFilled()
		{
			StartMenu();
			CreateOfflineProfile(1, "Cid");
			// The cached profiles are dropped, so the slots must come from the saved data; Cid
			// still shows in slot 1.
			ProfileController<Profiles, Profile>.profiles = null;
			Click("ProfilesButton");

			ProfileWidget[] slots = UnityEngine.Object.FindObjectsOfType<ProfileWidget>().OrderBy(w => w.ProfileNumber).ToArray();
			Assert.Equal(new[] { 0, 1, 2, 3 }, slots.Select(w => w.ProfileNumber));
			Assert.Equal("Cid", Find<Text>("UsernameLabel").text);
			// An empty slot has no profile behind it.
			Assert.Null(slots[2].ProfileReference);

			Click("NewProfileButton2");
			Assert.Equal("ManageProfiles", Last);
			// The management panel opens bound to the clicked slot, 2.
			Assert.Equal(2, Find<ProfileManagement>("ProfileManagementPanel").CurrentProfileWidget.ProfileNumber);
			Click("ManageBackButton");
			Assert.Equal("SelectProfile", Last);

			ProfileController<Profiles, Profile>.profiles = null;
			// Play on a filled slot loads that saved profile and makes it current.
			Click("PlayProfileButton1");
			Assert.Equal("MainMenu", Last);
			Assert.Equal(1, ProfileController<Profiles, Profile>.CurrentProfileIndex);
			Assert.Equal("Cid", ProfileController<Profiles, Profile>.CurrentProfile.username);
		}

		[Fact]
		public void M3_CreatesAnOfflineProfileSavedAsHashAndJsonThatReloadsAndRefusesTampering()
		{
			StartMenu();
			CreateOfflineProfile(0, "Kim");
			Assert.Equal("MainMenu", Last);
			Assert.Equal(0, ProfileController<Profiles, Profile>.CurrentProfileIndex);

			// The save key for slot 0; its value is a hash and a JSON body joined by one dot.
			string saved = PlayerPrefs.GetString("Profile00");
			string[] parts = saved.Split('.');
			Assert.Equal(2, parts.Length);
			// The first part must equal the MD5 of the JSON with the Profiles object's salt.
			Assert.Equal(ProfileController<Profiles, Profile>.CalculateMD5Hash(parts[1], UnityEngine.Object.FindObjectOfType<Profiles>().salt), parts[0]);
			// Spaces are stripped so the JSON's formatting does not matter to the check.
			Assert.Contains("\"username\":\"Kim\"", parts[1].Replace(" ", ""));

			ProfileController<Profiles, Profile>.profiles = null;
			Profile reloaded = ProfileController<Profiles, Profile>.LoadProfile(0);
			Assert.Equal("Kim", reloaded.username);
			Assert.Equal(new List<int> { 0 }, reloaded.unlockedLevels);

			// Changing the name in the saved body without a matching hash makes the load return
			// null.
			PlayerPrefs.SetString("Profile00", saved.Replace("Kim", "Tim"));
			ProfileController<Profiles, Profile>.profiles = null;
			Assert.Null(ProfileController<Profiles, Profile>.LoadProfile(0));

			// An empty name is not taken: the profile shows as "Player N".
			Click("ProfilesButton");
			CreateOfflineProfile(1, "");
			// The default name numbers slots from 1, so slot 1 gives "Player 2".
			Assert.Equal("Player 2", ProfileController<Profiles, Profile>.LoadProfile(1).username);
		}

		[Fact]
		public void M4_DeletingTheCurrentProfileAfterConfirmationLeavesItsKeyGone()
		{
			StartMenu();
			CreateOfflineProfile(0, "Dee");
			Profile current = ProfileController<Profiles, Profile>.CurrentProfile;
			Click("ProfilesButton");

			Click("DeleteProfileButton0");
			Assert.Contains("Dee", Find<Text>("Question").text);
			// Cancel keeps the save and removes the confirmation.
			Click("CancelDeleteButton");
			Assert.True(PlayerPrefs.HasKey("Profile00"));
			Assert.Null(GameObject.Find("DeleteProfileConfirmation"));

			Click("DeleteProfileButton0");
			Click("ConfirmDeleteButton");
			// Confirming removes the key, clears the current profile and turns the slot back into
			// a new-profile button.
			Assert.False(PlayerPrefs.HasKey("Profile00"));
			Assert.False(ProfileController<Profiles, Profile>.HasCurrentProfile);
			Assert.NotNull(GameObject.Find("NewProfileButton0"));

			// Neither the profile's own setters nor the controller's OnDisable write it back.
			current.lastLevel = 2;
			// Changing a field and disabling the Profiles object are the two ways a save could
			// happen here; neither brings the key back.
			UnityEngine.Object.FindObjectOfType<Profiles>().gameObject.SetActive(false);
			Assert.False(PlayerPrefs.HasKey("Profile00"));
		}

		[Fact]
		public void M5_SignInCreatesAnOnlineProfileInItsSlotAndARefusalCreatesNone()
		{
			StartMenu();
			Click("NewProfileButton0");
			Click("LoginTabButton");
			Assert.Null(GameObject.Find("OfflineProfilePanel"));
			Find<UIInput>("LoginUsernameInput").value = SignInServer.TestUser;
			Find<UIInput>("LoginPasswordInput").value = "wrong";
			// No frames after the click; RunUntil advances frames while the server answers.
			Click("LoginGoButton", 0);
			RunUntil(() => log.Any(l => l.StartsWith("Login Completed")));
			// A wrong password logs the 401 result, saves no profile, and leaves the menu in
			// ManageProfiles.
			Assert.Contains("Login Completed401", log);
			Assert.False(PlayerPrefs.HasKey("Profile00"));
			Assert.Equal("ManageProfiles", Last);

			Find<UIInput>("LoginPasswordInput").value = SignInServer.TestPassword;
			Click("LoginGoButton", 0);
			// Success shows as the slot's key being written; 30 more frames let the menu return to
			// SelectProfile.
			RunUntil(() => PlayerPrefs.HasKey("Profile00"));
			Engine.RunFrames(30);
			Assert.Equal("SelectProfile", Last);
			Assert.Equal(SignInServer.TestUser, Find<Text>("UsernameLabel").text);
			Assert.True(ProfileController<Profiles, Profile>.profiles[0].OnlineProfile);

			Click("PlayProfileButton0");
			Assert.Equal("MainMenu", Last);
			Assert.Equal(SignInServer.TestUser, ProfileController<Profiles, Profile>.CurrentProfile.username);
		}

		[Fact]
		public void M6_TheLevelMapShowsAButtonPerUnlockedLevelAndAButtonStartsItsLevel()
		{
			StartMenu();
			CreateOfflineProfile(0, "Eve");
			// With only the first level unlocked, Play skips the map and loads the first level
			// through the loader while the state stays MainMenu.
			Click("PlayButton", 80);
			Assert.Equal("MainMenu", Last);
			Assert.Equal("LevelLoader", Application.loadedLevelName);
			Assert.Equal(Scenes.LevelName, LevelLoader.LevelName);

			StartMenu();
			// With level 1 unlocked, Play opens the map instead.
			ProfileController<Profiles, Profile>.CurrentProfile.UnlockLevel(1);
			Click("PlayButton", 60);
			Assert.Equal("LevelSelect", Last);
			LevelSelectScreen map = Find<LevelSelectScreen>("LevelSelectPanel");
			Assert.Same(Resources.Load<Texture2D>("LevelSelectMap"), map.map.texture);
			Assert.Equal(Scenes.LevelName, Find<LevelButton>("LevelButton1").level);
			Assert.True(Find<LevelButton>("LevelButton2").enabled);
			Assert.True(Find<Button>("LevelButton2").interactable);
			// One button per unlocked level gives two buttons, and the fog reveals up to level 2.
			Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<LevelButton>().Length);
			Assert.Equal(2f, map.fogOfWar.VisibleLevel);

			Click("LevelButton1", 80);
			Assert.Equal("LevelLoader", Application.loadedLevelName);
			Assert.Equal(Scenes.LevelName, LevelLoader.LevelName);
		}

		[Fact]
		public void M7_OptionsKeepVolumesAndLanguageInPlayerPrefsForTheNextStart()
		{
			StartMenu();
			// The scene's load gives the mixer its saved volumes, seeding the defaults.
			Assert.Equal(0.8f, PlayerPrefs.GetFloat("SFXVolume", 0f));
			CreateOfflineProfile(0, "Fay");
			Assert.True(Scenes.MenuMixer.GetFloat("MusicVolume", out float db));
			// The mixer holds the dB value converted from 0.8.
			Assert.Equal(bbMath.VolumeToDB(0.8f), db);
			Click("OptionsButton");
			Assert.Equal("Options", Last);

			// Moving the slider writes the mixer at once.
			Find<Slider>("MusicVolumeSlider").value = 0.5f;
			Scenes.MenuMixer.GetFloat("MusicVolume", out db);
			Assert.Equal(bbMath.VolumeToDB(0.5f), db);
			UIVolumeSlider music = Find<UIVolumeSlider>("MusicChannelSlider");
			// Setting the channel slider alone is not enough here: OnVolumeChanged is what passes
			// 0.3 to SoundFactory.
			music.slider.value = 0.3f;
			music.OnVolumeChanged();
			Assert.Equal(0.3f, SoundFactory.GetVolume(VolumeChannel.Music.ToString()));
			Find<UIPopupList>("LanguageList").value = "Deutsch";
			Assert.Equal("Deutsch", Localization.language);

			// The host is reset and pointed back at the same data folder, so the restart reads
			// what this run saved.
			Engine.Reset();
			Application.persistentDataPath = dataFolder;
			StartMenu();
			Scenes.MenuMixer.GetFloat("MusicVolume", out db);
			Assert.Equal(bbMath.VolumeToDB(0.5f), db);
			Assert.Equal("Deutsch", Localization.language);
			Click("PlayProfileButton0");
			Click("OptionsButton");
			Assert.Equal(0.5f, Find<Slider>("MusicVolumeSlider").value);
			Assert.Equal(0.3f, Find<UIVolumeSlider>("MusicChannelSlider").slider.value);
			// The sound effects channel was never changed and reads 1.
			Assert.Equal(1f, Find<UIVolumeSlider>("SoundFXChannelSlider").slider.value);
		}

		[Fact]
		public void M8_HowToPlaySlidesItsPanelsInAndThePausePanelsShowAndHideIt()
		{
			StartMenu();
			CreateOfflineProfile(0, "Gus");
			Click("HowToPlayButton", 60);
			Assert.Equal("HowToPlay", Last);
			// After 60 frames both panels have slid into their set positions, within 0.01.
			Assert.True((GameObject.Find("MovePanel").transform.localPosition - new Vector3(-334, 53, 0)).magnitude < 0.01f);
			Assert.True((GameObject.Find("JumpPanel").transform.localPosition - new Vector3(541, 19, 0)).magnitude < 0.01f);
			Input.SetKey(KeyCode.Escape, true);
			Engine.RunFrames(30);
			Assert.Equal("MainMenu", Last);

			// The level's pause panel, as a designer places it.
			PauseScreen pause = null;
			InGamePause inGame = null;
			HowToPlayInGame howTo = null;
			// The pause objects are built inside Engine.Build, and InGamePause's private howToPlay
			// field is set by reflection, as a designer's scene would wire it.
			Engine.Build(() =>
			{
				pause = new GameObject("PauseScreen").AddComponent<PauseScreen>();
				inGame = pause.gameObject.AddComponent<InGamePause>();
				GameObject panel = new GameObject("HowToPlayInGame", typeof(RectTransform), typeof(UIPanel));
				panel.transform.SetParent(pause.transform);
				howTo = panel.AddComponent<HowToPlayInGame>();
				pause.howToPlayPanel = (RectTransform)panel.transform;
				Set(inGame, "howToPlay", panel.GetComponent<UIPanel>());
			});
			// start is called directly, and after it the how-to-play panel is hidden.
			pause.start();
			Assert.False(howTo.gameObject.activeSelf);
			inGame.ShowHowToPlay();
			Assert.True(howTo.gameObject.activeSelf);
			howTo.HideScreen();
			Assert.False(howTo.gameObject.activeSelf);
			pause.ShowHowToPlay();
			Assert.True(howTo.gameObject.activeSelf);
			pause.HideHowToPlay();
			Assert.False(howTo.gameObject.activeSelf);
		}

		[Fact]
		public void M9_ACompletedAchievementIsReportedShownAndListed()
		{
			StartMenu();
			CreateOfflineProfile(0, "Hal");
			Profile profile = ProfileController<Profiles, Profile>.CurrentProfile;
			AchievementNotification notification = null;
			Engine.Build(() =>
			{
				notification = new GameObject("AchievementNotification").AddComponent<AchievementNotification>();
				GameObject banner = new GameObject("Banner", typeof(RectTransform));
				banner.transform.SetParent(notification.transform);
				Set(notification, "_panel", banner.transform);
				Set(notification, "_name", banner.AddComponent<Text>());
				Set(notification, "_description", new GameObject("Description", typeof(RectTransform)).AddComponent<Text>());
				Set(notification, "_sprite", new GameObject("Icon", typeof(RectTransform)).AddComponent<Image>());
			});
			Engine.RunFrames(2);

			// The achievement cache's static entries are cleared so none carry over from an
			// earlier test.
			SetStatic(typeof(AchievementCache), "_entries", null);
			// One achievement is complete (1 of 1) and one is half done (25 of 50).
			profile.TestAchievement("[completestorymode]", 1, 1);
			profile.TestAchievement("[elephantpips50]", 25, 50);
			// The banner shows within 12 frames, names only the completed achievement, and is gone
			// 240 frames later, leaving no new achievements flagged.
			Engine.RunFrames(12);
			Assert.True(notification.transform.Find("Banner").gameObject.activeSelf);
			Assert.Equal("Story Teller", notification.GetComponentInChildren<Text>().text);
			Engine.RunFrames(240);
			Assert.False(notification.transform.Find("Banner").gameObject.activeSelf);
			Assert.False(profile.HasNewAchievements());

			IAchievement[] reported = null;
			Social.LoadAchievements(a => reported = a);
			// The social report gives 100 percent for the complete one and 50 for the half-done
			// one.
			Assert.Equal(100.0, reported.Single(a => a.id == "completestorymode").percentCompleted);
			Assert.Equal(50.0, reported.Single(a => a.id == "elephantpips50").percentCompleted);

			Click("AchievementsButton");
			Assert.Equal("Achievements", Last);
			AchievementWidget[] rows = UnityEngine.Object.FindObjectsOfType<AchievementWidget>();
			// The list has a row for every achievement; the half-done row's fill is 0.5, that is
			// 25 / 50.
			Assert.Equal(GlobalObject<AchievementController>.Instance.achievements.Count, rows.Length);
			AchievementWidget story = rows.Single(r => r.item.name == "[completestorymode]");
			Assert.Equal(1f, story.GetComponentsInChildren<Text>()[0].color.a);
			Assert.Equal(0.5f, rows.Single(r => r.item.name == "[elephantpips50]").GetComponentsInChildren<Image>()[0].fillAmount);
		}

		[Fact]
		public void M10_SharingPostsOnFacebookOnceSignedInAndATweetWithoutServiceShowsTheFailMessage()
		{
			StartMenu();
			CreateOfflineProfile(0, "Ida");
			// With login cancelled, the share stays at Initialized, logs the failure and posts
			// nothing.
			FB.CancelLogin = true;
			Click("FacebookButton");
			Assert.Equal(FacebookManager.FacebookStatus.Initialized, FacebookManager.Status);
			Assert.Contains("Attempted a feed but couldn't log in", log);
			Assert.Contains("Should show the fail screen now", log);
			Assert.Empty(FB.Posted);

			// With login allowed, the same button logs in and posts once.
			FB.CancelLogin = false;
			Click("FacebookButton");
			Assert.Equal(FacebookManager.FacebookStatus.LoggedIn, FacebookManager.Status);
			Assert.Equal(new[] { "http://www.game-site.example/the-game/" }, FB.Posted);
			Assert.Contains("Message has been sent.", log);

			// A tweet with no service makes one request and shows the fail message under Menu; its
			// back button removes it.
			Click("TwitterButton");
			Assert.Single(TweetSheet.Requested);
			SocialMediaFailMessage fail = UnityEngine.Object.FindObjectOfType<SocialMediaFailMessage>();
			Assert.Same(GameObject.Find("Menu").transform, fail.transform.parent);
			Assert.Equal("No Service", fail.GetComponentInChildren<UILabel>().text);
			Click("SocialFailBackButton");
			Assert.Null(UnityEngine.Object.FindObjectOfType<SocialMediaFailMessage>());
		}
	}
}
