/*
 * Drives the front-end menu with a hierarchical state machine. Start parks every panel offscreen
 * or hidden, builds Intro plus the menu states under Active with their signal transitions, and
 * then starts the machine. Each state's enter and exit actions either slide a panel between anchor
 * presets or fade a CanvasGroup. Overlay states dim a shared guard Graphic, and other states clear
 * it. Signals come from the machine's own callbacks and from Escape in Update. The actions near
 * the end load levels behind a camera and music fade, and share to social services.
 */
using UnityEngine;
using System;
using ZalmeLio;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour {

	/// <summary>
	/// Its RectTransform is slid on and off. Activating it runs ProfileSelectScreen.OnEnable, which
	/// builds the widgets that InitializeProfiles later fills.
	/// </summary>
	[SerializeField] private ProfileSelectScreen	_profileSelectPanel;
	/// <summary>
	/// Receives the chosen ProfileWidget in ManageProfilesEnter.
	/// </summary>
	[SerializeField] private ProfileManagement 		_profileManagementPanel;
	[SerializeField] private RectTransform _mainMenuPanel;
	/// <summary>
	/// Moved only through the alpha overload of TransitionPanel, so it needs a CanvasGroup on the
	/// same object.
	/// </summary>
	[SerializeField] private RectTransform _levelSelectPanel;
	[SerializeField] private RectTransform _optionsPanel;
	[SerializeField] private RectTransform _howToPlayPanel;
	[SerializeField] private RectTransform _achievementsPanel;
	
	/// <summary>
	/// Instantiated under this menu when the tweet sheet reports no service.
	/// </summary>
	[SerializeField] private GameObject _socialMediaFailPrefab;
	/// <summary>
	/// Shared backdrop. Options, Achievements and ManageProfiles fade it to 0.6 alpha and keep it
	/// active. Other states fade it to 0 and deactivate it.
	/// </summary>
	[SerializeField] private Graphic _mainMenuGuard;

	[SerializeField] private bool _debug = false;

	[HideInInspector] public string testLevelName = "ModularLevel01";

	/// <summary>
	/// Set by the first MainMenu to be enabled and cleared only by that same instance on disable,
	/// so a second enabled menu never replaces it.
	/// </summary>
	static public MainMenu Instance { get; set; }

	/// <summary>
	/// Static, so it outlives this component across scene loads. Intro's Next goes to level select
	/// while it is true, and LevelSelectEnter resets it.
	/// </summary>
	static public bool DirectToMap { get; set; }

	/// <summary>
	/// Created in Start, so MenuController is null before Start runs.
	/// </summary>
	Hsm				menuController;
	public Hsm		MenuController 			{ get { return menuController; } }

	/// <summary>
	/// Anchor presets for a panel that fills its parent. ONSCREEN covers the parent exactly. Each
	/// other pair shifts it by one full parent size; for example, UP spans y from 1 to 2, directly
	/// above the visible area.
	/// </summary>
	static public readonly Vector2 ONSCREEN_MIN = new Vector2(0f,0f);
	static public readonly Vector2 ONSCREEN_MAX = new Vector2(1f,1f);
	
	static public readonly Vector2 UP_MIN = 	new Vector2(0f,1f);
	static public readonly Vector2 UP_MAX = 	new Vector2(1f,2f);
	
	static public readonly Vector2 DOWN_MIN = 	new Vector2(0f,-1f);
	static public readonly Vector2 DOWN_MAX = 	new Vector2(1f,0f);
	
	static public readonly Vector2 LEFT_MIN = 	new Vector2(-1f,0f);
	static public readonly Vector2 LEFT_MAX = 	new Vector2(0f,1f);
	
	static public readonly Vector2 RIGHT_MIN = 	new Vector2(1f,0f);
	static public readonly Vector2 RIGHT_MAX = 	new Vector2(2f,1f);
	
	/// <summary>
	/// The target music
	/// </summary>
	string music = "mainMenuMusic";
	
	/// <summary>
	/// Handle for the music
	/// </summary>
	SoundFactoryHandle	musicHandle;
	
	/// <summary>
	/// Transition speed
	/// </summary>
	float transitionSpeed = 0.25f;

	void OnEnable() {
		if (Instance == null) {
			Instance = this;
		}
	}

	void OnDisable() {
		if (Instance == this) {
			Instance = null;
		}
	}
	
	/// <summary>
	/// SetInitialPanelPositions runs before the machine is built and started, so every panel is
	/// already parked and inactive when the first enter action runs.
	/// </summary>
	void Start() {
		SetInitialPanelPositions();
		
		// Create states
		menuController = new Hsm("MenuController");
		
		// Intro is a direct child of the root. Every menu screen is a child of Active, which has
		// no actions of its own.
		IState	root 				= menuController.Root;
		IState	intro 				= root.CreateState("Intro",		IntroEnter, 			IntroExit);
		IState	active 				= root.CreateState("Active",	null, 					null);
		IState	selectProfile 		= active.CreateState("SelectProfile",		SelectProfileEnter, 	SelectProfileExit);
		IState	manageProfiles 		= active.CreateState("ManageProfiles", 		ManageProfilesEnter, 	ManageProfilesExit);
		IState	mainMenu 			= active.CreateState("MainMenu", 			MainMenuEnter, 			MainMenuExit);
		IState	levelSelect 		= active.CreateState("LevelSelect", 		LevelSelectEnter, 		LevelSelectExit);
		IState	options 			= active.CreateState("Options", 			OptionsEnter,			OptionsExit);
		IState	howToPlay 			= active.CreateState("HowToPlay", 			HowToPlayEnter,			HowToPlayExit);
		IState	achievements 		= active.CreateState("Achievements", 		AchievementsEnter,		AchievementsExit);
		
		// Menu Transitions
		intro.CreateTransition (Signals.Next,			selectProfile,		null,						null,		() => !ProfileController<Profiles,Profile>.HasCurrentProfile);
		intro.CreateTransition (Signals.Next,			levelSelect,		null,						null,		() =>  DirectToMap);
		intro.CreateTransition (Signals.Next,			mainMenu,			null,						null,		null);
		intro.CreateTransition (Signals.MainMenu,		mainMenu,			null,						null,		null);
		selectProfile.CreateTransition (Signals.ManageProfiles, manageProfiles,		null,												null,		null);
		selectProfile.CreateTransition (Signals.MainMenu, mainMenu,			null,												null,		null);
		manageProfiles.CreateTransition (Signals.SelectProfile,	selectProfile,	null,												null,		() => !ProfileController<Profiles,Profile>.HasCurrentProfile);
		manageProfiles.CreateTransition (Signals.SelectProfile,	mainMenu,		null,												null,		null);
		manageProfiles.CreateTransition (Signals.Back,			selectProfile,	null,												null,		null);
		manageProfiles.CreateTransition (Signals.MainMenu,		mainMenu,		null,												null,		null);
		// The four transitions with an action slide the main panel away from where the next panel
		// is parked. HowToPlay, Achievements and SelectProfile appear again below without an
		// action.
		mainMenu.CreateTransition (Signals.Options,				options,		MainMenuExitLeft,									null,		null);
		// Targets MainMenu itself and is guarded to apply only while level 1 is locked, running
		// GoDirectlyToLevel1 instead of opening level select.
		mainMenu.CreateTransition (Signals.LevelSelect,			mainMenu,		GoDirectlyToLevel1,									null,		() => !ProfileController<Profiles,Profile>.CurrentProfile.IsLevelUnlocked(1));
		mainMenu.CreateTransition (Signals.LevelSelect,			levelSelect,	null,												null,		null);
		mainMenu.CreateTransition (Signals.HowToPlay,			howToPlay,   	MainMenuExitDown,									null,		null);
		mainMenu.CreateTransition (Signals.Achievements,		achievements,	MainMenuExitUp,										null,		null);
		mainMenu.CreateTransition (Signals.SelectProfile,		selectProfile,	MainMenuExitRight,									null,		null);
		mainMenu.CreateTransition (Signals.HowToPlay,			howToPlay,		null,												null,		null);
		mainMenu.CreateTransition (Signals.Achievements,		achievements,	null,												null,		null);
		mainMenu.CreateTransition (Signals.SelectProfile,		selectProfile,	null,												null,		null);
		// Back from the main menu returns to profile selection.
		mainMenu.CreateTransition (Signals.Back,				selectProfile,	null,												null,		null);
		levelSelect.CreateTransition (Signals.MainMenu,			mainMenu,		null,												null,		null);
		levelSelect.CreateTransition (Signals.Back,				mainMenu,		null,												null,		null);
		options.CreateTransition (Signals.MainMenu,				mainMenu,		null,												null,		null);
		options.CreateTransition (Signals.Back,					mainMenu,		null,												null,		null);
		options.CreateTransition (Signals.HowToPlay,			howToPlay,		null,												null,		null);
		achievements.CreateTransition (Signals.MainMenu,		mainMenu,		null,												null,		null);
		achievements.CreateTransition (Signals.Back,			mainMenu,		null,												null,		null);
		howToPlay.CreateTransition (Signals.MainMenu,			mainMenu,		null,												null,		null);
		howToPlay.CreateTransition (Signals.Back,				mainMenu,		null,												null,		null);
		
		// Called only after every state and transition above is registered.
		menuController.Start();
	}
	
	// Update is called once per frame
	void Update () {
		// Escape posts Back. Of the states, only Intro and SelectProfile define no Back
		// transition.
		if( Input.GetKeyDown(KeyCode.Escape) ) {
			menuController.Post(Signals.Back);
		}	
	}

	/// <summary>
	/// Transition actions that move the main panel opposite to the incoming panel's parking side.
	/// For example, Options rests at RIGHT, so MainMenuExitLeft sends the main panel LEFT.
	/// </summary>
	void MainMenuExitDown() {
		TransitionPanel(_mainMenuPanel, DOWN_MIN, DOWN_MAX, false, transitionSpeed, 0);
	}

	void MainMenuExitUp() {
		TransitionPanel(_mainMenuPanel, UP_MIN, UP_MAX, false, transitionSpeed, 0);
	}

	void MainMenuExitLeft() {
		TransitionPanel(_mainMenuPanel, LEFT_MIN, LEFT_MAX, false, transitionSpeed, 0);
	}

	void MainMenuExitRight() {
		TransitionPanel(_mainMenuPanel, RIGHT_MIN, RIGHT_MAX, false, transitionSpeed, 0);
	}
	
	void OnDestroy() {
		menuController.Stop();		
	}
	
	/*
	
	 _____ _   _  ___  _     _____ 
	|_   _| | | |/ _ \| |   | ____|
	  | | | |_| | | | | |   |  _|  
	  | | |  _  | |_| | |___| |___ 
	  |_| |_| |_|\___/|_____|_____|

	*/

	void IntroEnter() {
		// Starts the menu music looping at volume 0 and fades the camera in from black.
		// FadeMusicIn receives the fade progress and raises the volume with it. The fade's
		// callback posts Next, which leaves Intro through the three Next transitions set up in
		// Start.
		if( _debug ) {
			Debug.Log("Intro: Enter action");
		}
		
		// Sound
		
		musicHandle = SoundFactory.Prefetch(music).PlayLoop().SetVolume (0);
		
		// Start the fade in
		CameraFade.FadeCameraIn(Camera.main, Color.black, 0.1f, 0.5f, () => menuController.Post(Signals.Next), FadeMusicIn); 
	}
	
	void IntroExit() {
		if( _debug ) {
			Debug.Log("Intro: Exit action");
		}
	}
	
	/*

	  ____  ____    ___  _____ ___ _     _____      ____   ____ ____  _____ _____ _   _ 
	 |  _ \|  _ \  / _ \|  ___|_ _| |   | ____|    / ___| / ___|  _ \| ____| ____| \ | |
	 | |_) | |_) || | | | |_   | || |   |  _|      \___ \| |   | |_) |  _| |  _| |  \| |
	 |  __/|  _ < | |_| |  _|  | || |___| |___      ___) | |___|  _ <| |___| |___| |\  |
	 |_|   |_| \_\ \___/|_|   |___|_____|_____|    |____/ \____|_| \_\_____|_____|_| \_|

	*/
	
	void SelectProfileEnter() {
		if( _debug ) {
			Debug.Log("SelectProfile: Enter action");
		}
		
		// Activating the panel here runs ProfileSelectScreen.OnEnable, which creates the widgets
		// on first use, so InitializeProfiles must come after this call.
		TransitionPanel(_profileSelectPanel.GetComponent<RectTransform>(), ONSCREEN_MIN, ONSCREEN_MAX, true, transitionSpeed, 0f);
		// Fades the guard to 0 and deactivates it when the fade ends.
		TransitionWidget(_mainMenuGuard,0f,false,transitionSpeed,0f);
		_profileSelectPanel.InitializeProfiles();
	}
	
	void SelectProfileExit() {
		Debug.Log("SelectProfile: Exit action");

		// Slides back to its parked LEFT position and deactivates when the tween ends.
		TransitionPanel(_profileSelectPanel.GetComponent<RectTransform>(), LEFT_MIN, LEFT_MAX, false, transitionSpeed, 0f);
	}
	
	/*
	
	 __  __    _    _   _    _    ____ _____    ____  ____   ___  _____ ___ _     _____ ____  
	|  \/  |  / \  | \ | |  / \  / ___| ____|  |  _ \|  _ \ / _ \|  ___|_ _| |   | ____/ ___| 
	| |\/| | / _ \ |  \| | / _ \| |  _|  _|    | |_) | |_) | | | | |_   | || |   |  _| \___ \ 
	| |  | |/ ___ \| |\  |/ ___ \ |_| | |___   |  __/|  _ <| |_| |  _|  | || |___| |___ ___) |
	|_|  |_/_/   \_\_| \_/_/   \_\____|_____|  |_|   |_| \_\\___/|_|   |___|_____|_____|____/ 
	                                                                                                                                                   
	*/

	void ManageProfilesEnter() {

		if( _debug ) {
			Debug.Log("ManageProfiles: Enter action");
		}

		// Panel and guard both start after a 0.2 delay. The guard ends at 0.6 alpha and stays
		// active, dimming what lies behind the panel.
		TransitionPanel(_profileManagementPanel.GetComponent<RectTransform>(), ONSCREEN_MIN, ONSCREEN_MAX, true, transitionSpeed, 0.2f);
		TransitionWidget(_mainMenuGuard,0.6f,true,transitionSpeed,0.2f);

		// The event that caused this entry must be an HsmEvent<int> carrying the profile number;
		// any other event type makes this cast throw InvalidCastException.
		int profileNumber = ((HsmEvent<int>)menuController.CurrentEvent).Arg;
		
		// find the profile
		foreach (ProfileWidget p in _profileSelectPanel.gameObject.GetComponentsInChildren<ProfileWidget>()){
			if (p.ProfileNumber == profileNumber){
				_profileManagementPanel.CurrentProfileWidget = p;
			}
		}
	}
	
	void ManageProfilesExit() {
		if( _debug ) {
			Debug.Log("ManageProfiles: Exit action");
		}

		// Slides to its parked RIGHT position and clears the guard.
		TransitionPanel(_profileManagementPanel.GetComponent<RectTransform>(), RIGHT_MIN, RIGHT_MAX, false, transitionSpeed, 0f);
		TransitionWidget(_mainMenuGuard,0f,false,transitionSpeed,0f);
	}
	
	/*
	
	  __  __    _    ___ _   _     __  __ _____ _   __   _ 
	 |  \/  |  / \  |_ _| \ | |   |  \/  | ____| \ | | | | |
	 | |\/| | / _ \  | ||  \| |   | |\/| |  _| |  \| | | | |
	 | |  | |/ ___ \ | || |\  |   | |  | | |___| |\  | |_| |
	 |_|  |_/_/   \_\___|_| \_|   |_|  |_|_____|_| \_|\___/ 
	
	*/

	void MainMenuEnter() {
		if( _debug ) {
			Debug.Log("MainMenu: Enter action");
		}

		// The main panel returns to fill its parent, and the guard is cleared whichever overlay
		// was open.
		TransitionPanel(_mainMenuPanel, ONSCREEN_MIN, ONSCREEN_MAX, true, transitionSpeed, 0f);
		TransitionWidget(_mainMenuGuard,0f,false,transitionSpeed,0f);
	}
	
	void MainMenuExit() {
		if( _debug ) {
			Debug.Log("MainMenu: Exit action");
		}

		TransitionPanel(_mainMenuPanel, DOWN_MIN, DOWN_MAX, false, transitionSpeed, 0f);
	}
	
	/*
	
	   ____ ____    _    _     _____ ____  _____ _     _____ ____ _____ 
	  / ___/ ___|  / \  | |   | ____/ ___|| ____| |   | ____/ ___|_   _|
	 | |  _\___ \ / _ \ | |   |  _| \___ \|  _| | |   |  _|| |     | |  
	 | |_| |___) / ___ \| |___| |___ ___) | |___| |___| |__| |___  | |  
	  \____|____/_/   \_\_____|_____|____/|_____|_____|_____\____| |_|  
	                                                                    
	*/
	
	void LevelSelectEnter() {
		if( _debug ) {
			Debug.Log("LevelSelect: Enter action");
		}

		// Uses the alpha overload, so the level select CanvasGroup fades to 1 over 0.25 after a
		// 0.2 delay instead of sliding, and no slide sound plays.
		TransitionPanel(_levelSelectPanel, 1f, true ,.25f, 0.2f);

		// clear the direct to map
		DirectToMap = false;
	}
	
	void LevelSelectExit() {
		if( _debug ) {
			Debug.Log("LevelSelect: Exit action");
		}

		// Fades out over a longer 0.45 and deactivates the panel once alpha reaches 0.
		TransitionPanel(_levelSelectPanel, 0f, false, 0.45f, 0f);
	}
	
	/*
	
	  _   _  _____        __  _____ ___  _ 
	 | | | |/ _ \ \      / / |_   _/ _ \| |
	 | |_| | | | \ \ /\ / /    | || | | | |
	 |  _  | |_| |\ V  V /     | || |_| | |
	 |_| |_|\___/  \_/\_/      |_| \___/|_|
	
	*/

	void HowToPlayEnter() {
		if( _debug ) {
			Debug.Log("HowToPlay: Enter action");
		}

		// Enters from above and returns there on exit, matching its parked UP position.
		TransitionPanel(_howToPlayPanel, ONSCREEN_MIN, ONSCREEN_MAX, true, transitionSpeed, 0f);
	}
	
	void HowToPlayExit() {
		if( _debug ) {
			Debug.Log("HowToPlay: Exit action");
		}

		TransitionPanel(_howToPlayPanel, UP_MIN, UP_MAX, false, transitionSpeed, 0f);
	}
	
	/*
	
	   ___  ____ _____ ___ ___  _   _ ____  
	  / _ \|  _ \_   _|_ _/ _ \| \ | / ___| 
	 | | | | |_) || |  | | | | |  \| \___ \ 
	 | |_| |  __/ | |  | | |_| | |\  |___) |
	  \___/|_|    |_| |___\___/|_| \_|____/ 
	
	*/
	
	void OptionsEnter() {
		if( _debug ) {
			Debug.Log("Options: Enter action");
		}

		// Options overlays the main menu with the guard dimmed to 0.6. On exit it slides back
		// RIGHT and the guard is cleared.
		TransitionPanel(_optionsPanel, ONSCREEN_MIN, ONSCREEN_MAX, true, transitionSpeed, 0f);

		TransitionWidget(_mainMenuGuard,0.6f,true,transitionSpeed,0f);
	}
	
	void OptionsExit() {
		if( _debug ) {
			Debug.Log("Options: Exit action");
		}

		TransitionPanel(_optionsPanel, RIGHT_MIN, RIGHT_MAX, false, transitionSpeed, 0f);

		TransitionWidget(_mainMenuGuard,0f,false,transitionSpeed,0f);
	}
	
	/*

	   _    ____ _   _ ___ _______     _______ __  __ _____ _   _ _____ ____  
	  / \  / ___| | | |_ _| ____\ \   / / ____|  \/  | ____| \ | |_   _/ ___| 
	 / _ \| |   | |_| || ||  _|  \ \ / /|  _| | |\/| |  _| |  \| | | | \___ \ 
	/ ___ \ |___|  _  || || |___  \ V / | |___| |  | | |___| |\  | | |  ___) |
	/_/   \_\____|_| |_|___|_____|  \_/  |_____|_|  |_|_____|_| \_| |_| |____/ 
	
	*/

	void AchievementsEnter() {
		if( _debug ) {
			Debug.Log("Achievements: Enter action");
		}

		// Only the panel waits 0.2 before moving; the guard starts dimming at once.
		TransitionPanel(_achievementsPanel, ONSCREEN_MIN, ONSCREEN_MAX, true, transitionSpeed, 0.2f);
		
		TransitionWidget(_mainMenuGuard,0.6f,true,transitionSpeed,0f);
	}
	
	void AchievementsExit() {
		if( _debug ) {
			Debug.Log("Achievements: Exit action");
		}
		
		// Returns to its parked DOWN position.
		TransitionPanel(_achievementsPanel, DOWN_MIN, DOWN_MAX, false, transitionSpeed, 0f);
		TransitionWidget(_mainMenuGuard,0f,false,transitionSpeed,0f);
	}

	
	/*

		   _    ____ _____ ___ ___  _   _ ____  
		  / \  / ___|_   _|_ _/ _ \| \ | / ___| 
		 / _ \| |     | |  | | | | |  \| \___ \ 
		/ ___ \ |___  | |  | | |_| | |\  |___) |
	   /_/   \_\____| |_| |___\___/|_| \_|____/ 

	*/
	
	public void GoToLevel(string levelName) {

		// Sets two static flags read elsewhere, then fades the camera to black while FadeMusicOut
		// lowers the volume with the fade progress. The level loads from the fade's callback.
		LevelSelectScreen.skipAnimation = true;
		LevelLoadFlow.SkipMap = true;
		
		// fade out music
		
		CameraFade.FadeCameraOut(Camera.main, Color.black, 0.1f, 1.0f, () => LevelLoader.LoadLevel(levelName) ,FadeMusicOut);
	}
	
	public void GoToTestLevel() {
		
		// Unlike GoToLevel, leaves the skip flags untouched and loads testLevelName.
		CameraFade.FadeCameraOut(Camera.main, Color.black, 0.1f, 1.0f, () => LevelLoader.LoadLevel (testLevelName) ,FadeMusicOut);
	}

	public void ResetBeat() {
		Profiles.ResetBeat();
	}

	public void TwitterClicked() {
		string status = TweetSheet.Show("I've been playing this awesome game called Jungle Beat! Check it out at http://www.game-site.example/the-game/");

		// Only an exact "No Service" status creates the fail message; any other status does
		// nothing. Setting transform.parent keeps world position and scale, so local position and
		// scale are reset afterwards to centre the message at unit size within this menu.
		if(string.Compare(status, "No Service") == 0){
			GameObject noServiceObject = Instantiate(_socialMediaFailPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			noServiceObject.transform.parent = transform;
			noServiceObject.transform.localPosition = Vector3.zero;
			noServiceObject.transform.localScale = Vector3.one;
		}
	}

	public void FacebookClicked() {
		Debug.Log("Clicked facebook button");
		// Runs the feed post as a coroutine and passes FacebookClickedCallBack, which only logs
		// the outcome.
		StartCoroutine(FacebookManager.Feed("http://www.game-site.example/the-game/", "Jungle Beat", "Jungle Beat", "Check out this cool game I have been playing!", string.Empty, FacebookClickedCallBack));
	}

	void SetInitialPanelPositions() {
		// Time 0 makes each call snap the anchors and deactivate the panel with no tween or sound.
		// Every panel except the main one is parked where its own exit sends it; the main panel
		// starts RIGHT and level select starts transparent.
		TransitionPanel(_profileSelectPanel.GetComponent<RectTransform>(), LEFT_MIN, LEFT_MAX, false, 0f, 0f);
		TransitionPanel(_profileManagementPanel.GetComponent<RectTransform>(), RIGHT_MIN, RIGHT_MAX, false, 0f, 0f);
		TransitionPanel(_mainMenuPanel, RIGHT_MIN, RIGHT_MAX, false, 0f, 0f);
		TransitionPanel(_levelSelectPanel, 0f, false, 0f, 0f);
		TransitionPanel(_optionsPanel, RIGHT_MIN, RIGHT_MAX, false, 0f, 0f);
		TransitionPanel(_howToPlayPanel, UP_MIN, UP_MAX, false, 0f, 0f);
		TransitionPanel(_achievementsPanel, DOWN_MIN, DOWN_MAX, false, 0f, 0f);
	}

	void FadeMusicIn (float t) {
		// Skipped while no music handle exists. Fade progress maps linearly to volume, so t 0.25
		// gives 0.25.
		if (musicHandle != null) {
			musicHandle.SetVolume(bbMath.Lerp(0,1,t));
		}
	}

	void FadeMusicOut (float t) {
		// Mirror of FadeMusicIn: t 0.25 gives volume 0.75.
		if (musicHandle != null) {
			musicHandle.SetVolume(bbMath.Lerp(1, 0, t));
		}
	}

	#region Juice stuff

	void TransitionPanel(RectTransform panel, Vector2 targetMin, Vector2 targetMax, bool show, float time, float delay) {
		// A missing panel is logged with this object's name and skipped.
		if (panel == null) {
			Debug.LogWarning(string.Format("'panel' (RectTransform) must be non-null: {0}", name ));
			return;
		}
		
		// A non-positive time snaps at once and returns before the slide sound, which keeps the
		// initial layout silent.
		if (time <= 0) {
			panel.anchorMin = targetMin;
			panel.anchorMax = targetMax;
			panel.gameObject.SetActive(show);
			return;
		}
		else {
			// Start anchors are read now, so a new tween begins from wherever the panel currently
			// is.
			Vector2 startAnchorMin = panel.anchorMin;
			Vector2	startAnchorMax = panel.anchorMax;

			if (show) {
				// Showing activates the panel first so the slide is visible, then eases out on a
				// quadratic curve after the delay.
				panel.gameObject.SetActive(true);

				BBJuice.Juice(panel.gameObject, t => { panel.anchorMin = bbMath.Lerp(startAnchorMin, targetMin, t); panel.anchorMax = bbMath.Lerp(startAnchorMax, targetMax, t); }, 
					time, BBJuice.Options.UseLocalSpace().Single("positionTransition").TweenQuadOut().Delay(delay));
			}
			else {
				// Hiding eases in and deactivates the panel only when the tween ends, so it stays
				// visible while moving.
				BBJuice.Juice(panel.gameObject, t => { panel.anchorMin = bbMath.Lerp(startAnchorMin, targetMin, t); panel.anchorMax = bbMath.Lerp(startAnchorMax, targetMax, t); },
				      time, BBJuice.Options.UseLocalSpace().CallbackEnd( o => panel.gameObject.SetActive(false) ).TweenQuadIn().Single("positionTransition").Delay(delay));
			}
			
		}

		// Pitch is set from the transition length.
		SoundFactory.Prefetch("menuSlide").SetPitchByLength(time).Play();
	}

	/// <summary>
	/// Fades a CanvasGroup on the same object instead of moving anchors. GetComponent returns null
	/// when that component is absent, so it is required. This overload plays no sound.
	/// </summary>
	void TransitionPanel (RectTransform panelTransform, float target, bool show, float time, float delay) {
		// Get the canvas group
		CanvasGroup panel = panelTransform.GetComponent<CanvasGroup>();

		if (time <= 0) {
			panel.alpha = target;
			panel.gameObject.SetActive(show);
		}
		else {
			float	startAlpha = panel.alpha;
			
			// Same show and hide pattern as the anchor overload: activate before fading in,
			// deactivate when a fade out ends.
			if (show) {
				panel.gameObject.SetActive(true);
				
				BBJuice.Juice(panel, t => panel.alpha = bbMath.Lerp(startAlpha, target, t), time, BBJuice.Options.Delay(delay).Single("alphaTransition"));
			}
			else {
				BBJuice.Juice(panel, t => panel.alpha = bbMath.Lerp(startAlpha, target, t), time, BBJuice.Options.CallbackEnd( o => panel.gameObject.SetActive(false) ).Single("alphaTransition").Delay(delay));
			}
		}
	}

	/// <summary>
	/// Color is a struct, so a copy is changed and written back; assigning graphic.color.a directly
	/// would not compile.
	/// </summary>
	void SetAlpha (Graphic graphic, float alpha) {
		Color col = graphic.color;
		col.a = alpha;
		graphic.color = col;
	}

	/// <summary>
	/// Fades a Graphic's alpha with the same pattern as the CanvasGroup overload. A time of 0 sets
	/// alpha and active state immediately.
	/// </summary>
	void TransitionWidget(Graphic widget, float target, bool show, float time, float delay )
	{
		if (time <= 0) {
			SetAlpha(widget,target);
			widget.gameObject.SetActive(show);
		}
		else {
			float	startAlpha = widget.color.a;
			
			if (show) {
				widget.gameObject.SetActive(true);
				
				BBJuice.Juice(widget, t => SetAlpha(widget,bbMath.Lerp(startAlpha, target, t)), time, BBJuice.Options.Delay(delay).Single("alphaTransition"));
			}
			else {
				BBJuice.Juice(widget, t => SetAlpha(widget,bbMath.Lerp(startAlpha, target, t)), time, BBJuice.Options.CallbackEnd( o => widget.gameObject.SetActive(false) ).Single("alphaTransition").Delay(delay));
			}
		}
	}


	void FacebookClickedCallBack()
	{
		// Statuses ordered below LoggedIn count as failure.
		if(FacebookManager.Status < FacebookManager.FacebookStatus.LoggedIn)
		{
			Debug.LogWarning("Should show the fail screen now");
		}
		else
		{
			Debug.Log("Message has been sent.");
		}
	}

	#endregion

	private void GoDirectlyToLevel1() {
		// GoToLevel sets SkipMap as well. This loads the level named by the first entry of
		// LevelManager's levels list.
		LevelLoadFlow.SkipMap = true;
		GoToLevel(GlobalObject<LevelManager>.Instance.levels[0].level);
	}
}
