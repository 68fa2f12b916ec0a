/*
 * Runs the story comic shown before a level. When enabled, a coroutine waits for LevelLoadFlow's
 * level instance to report a comic, loads that comic's ComicViewer prefab, shows the panel and
 * fades the viewer in. Page buttons forward to ComicViewer.Instance, and Messenger signals from
 * the viewer show or hide the Continue button. Continue starts the level load, fades the panel
 * out, then clears LevelLoader.pause; both early exits that skip the comic clear it too.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ComicLoader : MonoBehaviour {
	public static ComicLoader Instance { get; private set; }

	public RectTransform comicPanel;
	public CanvasGroup comicPanelGroup;
	public Transform comicPage;
	public Button continueButton;

	public Text continuePlay;
	public Text continueLevel;

	public Button nextButton;
	public Button previousButton;

	public Button mapButton;
	public bool routeMapThroughMainMenu;

	[SerializeField] Camera _uiCamera;

	bool atComicEnd;

	IEnumerator startComic;

	private ComicViewer comicViewer;
	private ComicViewer comicResource;

	/// <summary>
	/// Disabling itself here means OnEnable, and with it the comic flow, runs only once something
	/// enables this component.
	/// </summary>
	void Awake () {
		if(Instance == null) {
			Instance = this;
		}


		this.enabled = false;
	}

	private bool _lastStoryImage;
	
	void OnEnable() {
		if(Instance == null) {
			Instance = this;
		}

		Debug.Log("================ ComicLoader ON");

		comicPanel.gameObject.SetActive(false);
		comicPanelGroup.alpha = 0;

		continueButton.gameObject.SetActive(false);

		Messenger.AddListener(ComicViewer.Signals.ComicEnd, OnShowContinue);
		Messenger.AddListener(ComicViewer.Signals.ComicLeaveEnd, OnHideContinue);

		Messenger.AddListener(LevelLoader.Signals.LevelLoaded, OnLevelLoaded);

		nextButton.onClick.AddListener(NextPage);
		previousButton.onClick.AddListener(PreviousPage);

		if(routeMapThroughMainMenu) {
			mapButton.onClick.AddListener(GotoMap);
		}

		startComic = StartComic();
		StartCoroutine(startComic);
	}

	/// <summary>
	/// Teardown mirrors OnEnable: the coroutine stops, a visible panel hides (faded only if a
	/// viewer exists, which is then destroyed), and the listeners added there are removed.
	/// </summary>
	void OnDisable() {
		BBJuice.StopAll(this);

		if(startComic != null) {
			StopCoroutine(startComic);
			startComic = null;
		}

		if(comicPanelGroup.gameObject.activeSelf) {
			HidePanel(comicPanelGroup, comicViewer != null, () => {
				if(comicViewer != null) {
					Destroy(comicViewer.gameObject);
					comicViewer = null;
				}
			});
		}

		if(Instance == this) {
			Instance = null;
		}

		Messenger.RemoveListener(ComicViewer.Signals.ComicEnd, OnShowContinue);
		Messenger.RemoveListener(ComicViewer.Signals.ComicLeaveEnd, OnHideContinue);

		Messenger.RemoveListener(LevelLoader.Signals.LevelLoaded, OnLevelLoaded);

		nextButton.onClick.RemoveListener(NextPage);
		previousButton.onClick.RemoveListener(PreviousPage);

		if(routeMapThroughMainMenu) {
			mapButton.onClick.RemoveListener(GotoMap);
		}
	}

	void OnShowContinue(MessageSignal message) {
		atComicEnd = true;
		ShowContinue();
	}

	void OnHideContinue(MessageSignal message) {
		atComicEnd = false;
		HideContinue();
	}

	/// <summary>
	/// Refreshes only the labels unless the comic has already reached its end.
	/// </summary>
	void OnLevelLoaded(MessageSignal message) {
		ShowContinue();
	}

	void NextPage() {
		ComicViewer.Instance.NextPage();
	}

	void PreviousPage() {
		ComicViewer.Instance.PreviousPage();
	}

	/// <summary>
	/// Sets MainMenu.DirectToMap, fades the UI camera to black, then loads the MainMenu scene.
	/// </summary>
	void GotoMap() {
		MainMenu.DirectToMap = true;
		CameraFade.FadeCameraOut(_uiCamera, Color.black, 0, 0.5f, () => Application.LoadLevel( "MainMenu" ));
	}

	void ShowContinue() {
		if(atComicEnd) {
			continueButton.gameObject.SetActive(true);
			BBJuice.ScaleTo(continueButton.gameObject, Vector3.one, 0.3f, BBJuice.Options.TweenCubicOut());
			// Paired with the RemoveListener in HideContinue; removed first so repeated shows
			// register Continue only once.
			continueButton.onClick.RemoveListener(Continue);
			continueButton.onClick.AddListener(Continue);
		}

		// Mmmmm, hacky!
		int levelNumber = 0;
		if(int.TryParse(LevelLoader.currentLevelName, out levelNumber)) {
			continuePlay.text = "Play";
			continueLevel.text = string.Format("Level {0}",levelNumber);
		}else{
			continuePlay.text = "The";
			continueLevel.text = "End";
			_lastStoryImage = true;
		}
	}

	void HideContinue() {
		BBJuice.ScaleTo(continueButton.gameObject, Vector3.zero, 0.1f, BBJuice.Options.TweenCubicOut());
		continueButton.onClick.RemoveListener(Continue);
	}

	/// <summary>
	/// Starts the level load, then fades the panel out. Once it is hidden, this unpauses the
	/// loader, unloads the textures of every UITexture under the viewer (inactive ones included)
	/// and destroys the viewer.
	/// </summary>
	void Continue() {
		// let's just hack it here...
		if(_lastStoryImage) {
			ProfileController<Profiles, Profile>.CurrentProfile.TestAchievement("[completestorymode]",1, 1);
		}

		LevelLoadFlow.LoadLevel();

		HidePanel(comicPanelGroup, true, () => {
			LevelLoader.pause = false;
			if(comicResource != null) {
				comicResource = null;
			}
			if(comicViewer != null) {
				
				var images = comicViewer.GetComponentsInChildren<UITexture>(true);
				foreach (var img in images)
				{
					 Resources.UnloadAsset(img.mainTexture);
					Debug.Log(img.name);
				}

				Destroy(comicViewer.gameObject);
			}
		});
	}

	IEnumerator StartComic() {
		if(comicResource != null) {
			comicResource = null;
		}

		if(comicViewer != null) {
			Destroy(comicViewer);
			comicViewer = null;
		}
		comicPanel.gameObject.SetActive(false);

		// Waits one frame at a time until a level instance with a comic exists, then until
		// LevelLoader has an instance.
		while(LevelLoadFlow.levelInstance == null || !LevelLoadFlow.levelInstance.HasComic) {
			yield return null;
		}
		Debug.Log(LevelLoader.currentLevelName);
		var level = LevelLoadFlow.levelInstance;
		
		while(LevelLoader.Instance == null) {
			Debug.Log("Waiting for LevelLoader");
			yield return null;
		}

		// Every early exit unpauses the level loader so play can start; LevelLoadFlow.SkipComic is
		// reset so it only applies once.
		if(level == null || string.IsNullOrEmpty(level.comicPanel) || LevelLoadFlow.SkipComic) {
			LevelLoader.pause = false;
			Debug.Log("Skipping comic");
			LevelLoadFlow.SkipComic = false;
			yield break;
		}

		// The prefab is loaded from Resources at StoryPanels/ plus the level's comicPanel name.
		comicResource = Resources.Load<ComicViewer>("StoryPanels/" + level.comicPanel);

		if(comicResource == null) {
			LevelLoader.pause = false;
			Debug.LogWarning(string.Format("Comic 'StoryPanels/{0}' does not exist.", level.comicPanel));
			yield break; 
		}

		ShowPanel(comicPanelGroup, null);
		comicViewer = Instantiate(comicResource) as ComicViewer;

		// The copy sits under comicPage at its origin with identity rotation and unit scale; its
		// canvas group then fades in over 0.25 s.
		comicViewer.transform.parent = comicPage;
		comicViewer.transform.localPosition = Vector3.zero;
		comicViewer.transform.localRotation = Quaternion.identity;
		comicViewer.transform.localScale = Vector3.one;

		BBJuice.Juice(this, (t) => {
			comicViewer.canvasGroup.alpha = bbMath.Lerp(0, 1, t);
		}, 0.25f);

		var shaders = Resources.LoadAll<Shader>("Shaders");
		Debug.Log(shaders.Length);
		Shader.WarmupAllShaders();
	}

	/// <summary>
	/// Animated hiding fades from the current alpha to 0 over 0.5 s, runs the callback, then
	/// deactivates the panel. Otherwise the panel is deactivated, its alpha zeroed and the callback
	/// run at once.
	/// </summary>
	void HidePanel(CanvasGroup panel, bool animated, Action callback) {
		var origAlpha = panel.alpha;

		if(animated) {
			BBJuice.Juice(this, (t) => {
				panel.alpha = bbMath.Lerp(origAlpha, 0, t);
			}, 0.5f, BBJuice.Options.CallbackEnd((obj) => {
				if(callback != null) {
					callback();
				}

				panel.gameObject.SetActive(false);
			}));
		}else{
			panel.gameObject.SetActive(false);
			panel.alpha = 0;

			if(callback != null) {
				callback();
			}
		}
	}

	void ShowPanel(CanvasGroup panel, Action callback) {
		var origAlpha = panel.alpha;
		// An inactive panel fades in from 0, whatever alpha it had stored.
		if(!panel.gameObject.activeSelf) {
			origAlpha = 0;
		}

		panel.gameObject.SetActive(true);

		BBJuice.Juice(this, (t) => {
			panel.alpha = bbMath.Lerp(origAlpha, 1, t);
		}, 0.5f, BBJuice.Options.CallbackEnd((obj) => {
			if(callback != null) {
				callback();
			}
		}));
	}
}
