/*
 * Drives the screens shown before a level starts with a hierarchical state machine of evaluate,
 * map, comic, load and main menu states. Assigning levelInstance picks the signal to post from the
 * level's showMap and comicPanel and the SkipMap and SkipComic flags, so Instance must exist with
 * its machine built in Start first. Enter and exit actions are deferred through BBJuice.NextThink,
 * fading the load widgets or toggling the map and comic loader.
 */
using UnityEngine;
using System.Collections.Generic;
using ZalmeLio;
using ZalmeLioInternals;

public class LevelLoadFlow : MonoBehaviour 
{
	private static LevelLoadFlow _instance = null;
	public static LevelLoadFlow Instance { get { return _instance; } private set { _instance = value; } }

	public static bool SkipMap { get; set; }
	public static bool SkipComic { get; set; }
	/// <summary>
	/// Only stores the looked-up level; unlike the levelInstance setter, it posts no signal.
	/// </summary>
	public static string levelName { set { _levelInstance = LevelManager.GetLevel(value); } }
	public static LevelManager.LevelInstance levelInstance 
	{
		get { return _levelInstance; }
		set 
		{
			_levelInstance = value;
			if (levelInstance != null)				
				Debug.Log (string.Format ("-------------------------------- {0} Map: {1} Comic: {2}",
						_levelInstance.level, _levelInstance.showMap, _levelInstance.comicPanel));
		
			// show no scene extras 
			if (levelInstance == null || (levelInstance.showMap < 0 && string.IsNullOrEmpty(levelInstance.comicPanel))) {
				Debug.Log ("=========== Loading level directly");
				Instance.hsm.Post (Signal.Load);
			}
			
			// show map 
			else if (levelInstance.showMap >= 0 && !SkipMap)  {
				Debug.Log ("=========== Showing map");
				Instance.hsm.Post (Signal.Map);
			}
	
			// show comic 
			else if (!string.IsNullOrEmpty (levelInstance.comicPanel) && !SkipComic) {
				Debug.Log ("=========== Showing comic");
				Instance.hsm.Post (Signal.Comic);
			} 
		
			else {
				Debug.Log ("=========== Loading level directly, catch all");
				// Only this branch calls LevelLoader.LoadLevel itself before posting Load.
				LevelLoader.LoadLevel(_levelInstance.level);
				Instance.hsm.Post (Signal.Load);
			}
		}
	}
	[SerializeField ] private LevelLoader _loader;
	[SerializeField ] private LevelSelectScreen _map;
	[SerializeField ] private ComicLoader _comicLoader;
	[SerializeField ] private List<CanvasGroup> _loadWidgets;

	Hsm hsm;
	public class Signal : Hsm.Signal {
		public static int Map = EventSignal.Define("Map", 1);
		public static int Comic = EventSignal.Define("Comic", 1);
		public static int Load = EventSignal.Define("Load", 1);
		public static int Evaluate = EventSignal.Define("Evaluate", 1);
		public static int MainMenu = EventSignal.Define("MainMenu", 1);
		public static int Back = EventSignal.Define("Back", 1);
	}
	static LevelManager.LevelInstance _levelInstance;

	public static void LoadLevel () {
		Instance.hsm.Post (Signal.Load);
	}

	void OnEnable()
	{		
		// The first enabled instance claims the singleton, and only that instance clears it in
		// OnDisable.
		if (_instance == null) 
		{
			_instance = this;
		}
	}	
	
	void OnDisable()
	{
		if (_instance == this) 
		{
			_instance = null;
		}
	}

	void Awake()
	{		
		// The map and comic loader start off, so only their state's enter action shows them.
		_map.gameObject.SetActive (false);
		_comicLoader.enabled = false;
	}

	void Start () 
	{
		hsm = new Hsm("LevelLoader");

		IState rootState = hsm.Root;
		
		// evaluate next state 
		IState eval = rootState.CreateState("evaluate", EvaluateEnter, EvaluateExit);
		IState map = rootState.CreateState("map", MapEnter, MapExit);
		IState comic = rootState.CreateState("comic", ComicEnter, ComicExit);
		IState load = rootState.CreateState("load", LoadEnter, LoadExit);
		IState mainMenu = rootState.CreateState ("mainMenu", MainMenuEnter);

		eval.CreateTransition(Signal.Map, map);
		eval.CreateTransition(Signal.Load, load);
		eval.CreateTransition(Signal.Comic, comic);

		map.CreateTransition(Signal.Comic, comic, null, null, () => levelInstance != null && levelInstance.HasComic);
		map.CreateTransition (Signal.Comic, load);
		map.CreateTransition (Signal.MainMenu, mainMenu);
		map.CreateTransition (Signal.Back, mainMenu);

		mainMenu.CreateTransition (Signal.Load, load);

		comic.CreateTransition (Signal.Map, map);
		comic.CreateTransition (Signal.Back, map);
		comic.CreateTransition (Signal.Load, load);
		
		hsm.Start();

		// The machine must be started before this assignment, because the setter posts a signal to
		// it at once.
		levelInstance = LevelManager.GetLevel (LevelLoader.currentLevelName);
	}
	
	void Update()
	{
		// Back transitions are listed only for the map and comic states.
		if (Input.GetKeyDown (KeyCode.Escape))
			hsm.Post (Signal.Back);
	}

	void EvaluateEnter()
	{		
		BBJuice.NextThink (1, delegate {
			_loadWidgets.ForEach ((w) => ShowWidget (w));
		});
	}

	void EvaluateExit()
	{
		BBJuice.NextThink (1, delegate {
			_loadWidgets.ForEach( (w) => HideWidget( w));
		});
	}

	void LoadEnter()
	{
		BBJuice.NextThink (1, delegate {
			_loadWidgets.ForEach ((w) => ShowWidget (w));
			// After a further 0.5 delay, the loader is unpaused and the level choice and both skip
			// flags are reset, so the next selection starts with no skips.
			BBJuice.NextThink (0.5f, delegate {
				LevelLoader.pause = false;
				_levelInstance = null;
				SkipMap = false;
				SkipComic = false;
			});
		});
	}
	
	void LoadExit()
	{
		BBJuice.NextThink (1, delegate {
			_loadWidgets.ForEach( (w) => HideWidget( w));
		});
	}

	void MapEnter()
	{
		BBJuice.NextThink (1, delegate {
			_map.gameObject.SetActive(true);
		});
	}

	void MapExit()
	{
		BBJuice.NextThink (1, delegate {
			_map.gameObject.SetActive(false);
		});
	}

	void ComicEnter()
	{
		BBJuice.NextThink (1, delegate {
			_comicLoader.enabled = true;
			Debug.Log("================ ComicLoader Enable");
		});
	}

	void ComicExit()
	{
		BBJuice.NextThink (1, delegate {
			_comicLoader.enabled = false;
		});
	}

	void MainMenuEnter()
	{
		BBJuice.NextThink (1, delegate {
			LevelLoader.LoadLevel ("MainMenu");
			// Assigning null goes through the setter's first branch and posts Load, which mainMenu
			// handles by moving to the load state.
			levelInstance = null;
		});
	}

	void HideWidget(CanvasGroup widget)
	{
		// Fades from the current alpha rather than from 1, so a widget caught mid-fade does not
		// jump. The fade spans 0.25.
		float start = widget.alpha;
		BBJuice.Juice (widget, delegate(float t) {
			widget.alpha = bbMath.Lerp(start, 0f, t);
		}, 0.25F); 
	}

	void ShowWidget(CanvasGroup widget)
	{
		float start = widget.alpha;
		BBJuice.Juice (widget, delegate(float t) {
			widget.alpha = bbMath.Lerp(start, 1f, t);
		}, 0.25F); 
	}
}
