/*
 * Drives the in-game UI as a scene singleton: collectible counters, character toggles, the HUD and
 * pause panels, the cinematic overlay with an optional skip button, context buttons and hint
 * widgets. Templates assigned in the inspector are hidden in Awake and cloned under the same
 * parent whenever characters, context items or hints appear. Panel fades go through
 * TransitionPanel, which tweens a CanvasGroup's alpha and switches its GameObject on or off at the
 * right end of the fade. Awake must run before Start and the public calls, because it caches the
 * CanvasGroups they use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIController : MonoBehaviour {

    public Collectables collectables;
    public CharacterToggle toggle;
    public UnityEngine.UI.GridLayoutGroup characterGrid;
    public GameObject pauseMenu;
    public GameObject hud;
    public ContextButton contextButton;
    public HintWidget hintWidget;
    public RectTransform cinematicPanel;
    public UnityEngine.UI.Button skipCinematic;

    /// <summary>
    /// Null until InitializeCharacters runs, and UpdateCharacters does nothing before then.
    /// </summary>
    private List<CharacterToggle> toggles;
    private List<ContextItem> _contextItems = new List<ContextItem>();
    /// <summary>
    /// Created lazily by AddHint. It holds one widget per hint, and each widget is reused after
    /// removal.
    /// </summary>
    private List<HintWidget> hintWidgets;

    /// <summary>
    /// Groups the beat-letter images and banana counters shown on the HUD.
    /// </summary>
    [System.Serializable]
    public class Collectables {
        public UnityEngine.UI.Image beatB;
        public UnityEngine.UI.Image beatE;
        public UnityEngine.UI.Image beatA;
        public UnityEngine.UI.Image beatT;
        public UnityEngine.UI.Text bananaCount;
        public UnityEngine.UI.Text bananaTotalCount;

        public void Clear() {
            bananaCount.text = "0";
            bananaTotalCount.text = GameController.Instance.TotalBananas.ToString();
            // Each letter is one bit of the level's saved beat value, keyed by the loaded level
            // name with 0 as default: B is 1, E is 2, A is 4 and T is 8, so a stored 5 lights B
            // and A.
            beatB.enabled = (ProfileController<Profiles, Profile>.CurrentProfile.beatCollection.Get(Application.loadedLevelName, 0) & 1) > 0;
            beatE.enabled = (ProfileController<Profiles, Profile>.CurrentProfile.beatCollection.Get(Application.loadedLevelName, 0) & 2) > 0;
            beatA.enabled = (ProfileController<Profiles, Profile>.CurrentProfile.beatCollection.Get(Application.loadedLevelName, 0) & 4) > 0;
            beatT.enabled = (ProfileController<Profiles, Profile>.CurrentProfile.beatCollection.Get(Application.loadedLevelName, 0) & 8) > 0;
        }

        /// <summary>
        /// Reflects the items picked up in this run from GameController rather than the saved
        /// profile, and animates any change.
        /// </summary>
        public void Update() {
            Show(beatB, GameController.Instance.Items.Contains(PickupItem.BeatBlock_B), true);
            Show(beatE, GameController.Instance.Items.Contains(PickupItem.BeatBlock_E), true);
            Show(beatA, GameController.Instance.Items.Contains(PickupItem.BeatBlock_A), true);
            Show(beatT, GameController.Instance.Items.Contains(PickupItem.BeatBlock_T), true);

            UpdateBananas(GameController.Instance.CollectedBananas.ToString(), true);
        }

        public void UpdateBananas(string newCount, bool animated) {
            // Skipping unchanged text keeps the pop tween from restarting on every call.
            if(bananaCount.text != newCount) {
                bananaCount.text = newCount;
                // Resetting scale first means an interrupted tween never leaves the label enlarged
                // before the next one starts.
                bananaCount.transform.localScale = Vector3.one;

                if(animated) {
                    BBJuice.ScaleFrom(bananaCount.gameObject,Vector3.one * 1.2f,0.2f,BBJuice.Options.TweenCircIn().Single("banana"));
                }
            }
        }

        public void Show(UnityEngine.UI.Image sprite, bool show, bool animated) {
            // When the image is already in the requested state, no tween is replayed.
            if(sprite.enabled == show) {
                return;
            }

            sprite.enabled = show;
            // This overload also switches the GameObject on or off, while the UISprite overload
            // below only toggles the component.
            sprite.gameObject.SetActive(show);
            sprite.transform.localScale = Vector3.one;

            if(show && animated) {
                BBJuice.ScaleFrom(sprite.gameObject, Vector3.zero, 1.2f, BBJuice.Options.TweenElasticOut().Single("beat"));
            }
        }

        public void Show(UISprite sprite, bool show, bool animated) {
            if(sprite.enabled == show) {
                return;
            }

            sprite.enabled = show;
            sprite.transform.localScale = Vector3.one;

            if(show && animated) {
                BBJuice.ScaleFrom(sprite.gameObject, Vector3.zero, 1.2f, BBJuice.Options.TweenElasticOut().Single("beat"));
            }
        }
    }

	/// <summary>
	/// Set by whichever instance reaches Awake or OnEnable first while it is empty, and cleared
	/// only by that same instance on disable.
	/// </summary>
	public static UIController Instance { get; protected set; }

	void Awake () {
        if(Instance == null) {
            Instance = this;
        }

        // Every panel method uses these cached groups, including the HidePauseMenu call in Start.
        _hudPanel = hud.GetComponent<CanvasGroup>();
        _pausePanel = pauseMenu.GetComponent<CanvasGroup>();
        
        // The cinematic panel starts visible, while the context button, hint and skip button
        // templates start hidden.
        cinematicPanel.gameObject.SetActive(true);
        contextButton.gameObject.SetActive(false);
        hintWidget.gameObject.SetActive(false);
        skipCinematic.gameObject.SetActive(false);
	}

    void OnEnable() {
        if(Instance == null) {
            Instance = this;
            Debug.Log(Instance);
        }
    }

    void OnDisable() {
        if(Instance == this) {
            Instance = null;
        }
    }

    /// <summary>
    /// Hides the pause menu at once, then calls Clear after one frame and again 0.1 seconds later,
    /// so the counters and beat images are rebuilt from GameController and the saved profile at
    /// both points.
    /// </summary>
    IEnumerator Start() {
        HidePauseMenu(false);
        yield return null;            
        collectables.Clear();
        yield return new WaitForSeconds(0.1f);
        collectables.Clear();
    }
	
	void Update () {
		// Escape only routes to Unpause, and this class never opens the pause menu from input.
		if(Input.GetKeyDown(KeyCode.Escape)) {
            GameController.Instance.Unpause();
        }
	}

    public void UpdatePickups() {
        collectables.Update();
    }

    public void UpdateCharacters(JBCharacter currentCharacter) {
        
        if(toggles != null) {
            foreach(CharacterToggle c in toggles) {
                // Toggles whose character matches are activated and the rest are deactivated, so
                // an unknown or null character deactivates them all.
                if(c.character == currentCharacter) {
                    c.ActivateCharacter();
                }
                else {
                    c.DeactivateCharacter();
                }
            }
        }
    }

    public void InitializeCharacters() {
        if(toggles == null) {
            toggles = new List<CharacterToggle>();
        }

        // Destroying clones from a previous call keeps repeated calls from stacking toggles.
        toggles.ForEach(t => Destroy(t.gameObject));
        toggles.Clear();        

        // Makes one clone per entry in PlayerControl.characterList, copying the template's parent
        // and local transform so each clone sits where the template was laid out, and names it by
        // its index.
        for(int i =0; i < PlayerControl.characterList.Count; i++) {
            CharacterToggle t = Instantiate(toggle);
            t.transform.SetParent(toggle.transform.parent);
            t.transform.localPosition = toggle.transform.localPosition;
            t.transform.localScale = toggle.transform.localScale;
            t.transform.localRotation = toggle.transform.localRotation;
            // Activation is needed because the template itself is deactivated after the first
            // call.
            t.gameObject.SetActive(true);

            t.name = i.ToString();
            t.character = PlayerControl.characterList[i];            
            t.DeactivateCharacter();
            toggles.Add(t);
        }
        toggle.gameObject.SetActive(false);
    }

    void HideSkipButton() {
        skipCinematic.gameObject.SetActive(false);
        // Clears every listener, including the skip callback, so a later cinematic starts with a
        // fresh set.
        skipCinematic.onClick.RemoveAllListeners();
    }

    public void Cinematic(bool isCinematic,bool animated = false,UnityEngine.Events.UnityAction skippable = null) {
        // The skip button appears only when entering a cinematic with a callback, and any other
        // call hides it.
        if(isCinematic && skippable != null) { 
            skipCinematic.gameObject.SetActive(true);
            // Added before the skip callback so the button hides first, and that click removes
            // both listeners.
            skipCinematic.onClick.AddListener(HideSkipButton);
            skipCinematic.onClick.AddListener(skippable);
        }
        else {
            HideSkipButton();
        }

        // Without animation the panel simply toggles. Animated, it shows at once and scales to 1,
        // or scales to 1.4 and deactivates only when the tween ends.
        if(!animated) {
            cinematicPanel.gameObject.SetActive(isCinematic);
        } else {
            Vector3 targetScale = Vector3.one * (isCinematic ? 1f : 1.4f);
            if(isCinematic) {
                cinematicPanel.gameObject.SetActive(true);
            }

            BBJuice.ScaleTo(cinematicPanel.gameObject, targetScale, 0.5f,BBJuice.Options.Single("cinematic").CallbackEnd(delegate(object o) {
                if(!isCinematic) { cinematicPanel.gameObject.SetActive(false); }
            }));
        }

        // The HUD is always set to the inverse of the cinematic state.
        if (isCinematic) {
            HideHud(animated);
        }
        else {
            ShowHud(animated);
        }
    }

    private CanvasGroup _pausePanel;
    private CanvasGroup _hudPanel;

	public void HidePauseMenu(bool animated) {
        // Hiding the pause menu brings the HUD back and showing it hides the HUD, using the same
        // animation choice.
        ShowHud(animated);

        if(animated) {
            // Animated fades last 0.15 seconds with no delay.
            TransitionPanel(_pausePanel, 0, false, 0.15f, 0);
        }
        else {
            pauseMenu.SetActive(false);            
            _pausePanel.alpha = 0;
        }
    }

    public void ShowPauseMenu(bool animated) {
        HideHud(animated);

        if(animated) {
            TransitionPanel(_pausePanel, 1, true, 0.15f, 0);
        }
        else {
            pauseMenu.SetActive(true);            
            _pausePanel.alpha = 1;
        }
    }

    public void ShowHud(bool animated) {
        if(animated) {
            TransitionPanel(_hudPanel, 1, true, 0.15f, 0);
        }
        else {
            hud.SetActive(true);            
            _hudPanel.alpha = 1;
        }
    }

    public void HideHud(bool animated) {
        if(animated) {
            TransitionPanel(_hudPanel, 0, false, 0.15f, 0);
        }
        else {
            hud.SetActive(false);            
            _hudPanel.alpha = 0;
        }
    }

    public void PushContext(List<ContextItem> newItems) {
        if(newItems != null) {
            // Filters the caller's own list in place, dropping null and disabled items.
            newItems.RemoveAll(n => (n == null || !n.enabled));
        }

        if(_contextItems == null) {
            _contextItems = new List<ContextItem>();
        }

        _contextItems.RemoveAll(c => (c == null));

        // Removing items that shouldn't be there
        for (int i = 0; i < _contextItems.Count; i++) {
            // An existing item is dropped when newItems is null, when no new item matches it by
            // IsEqual, or when it is disabled. Its button is destroyed and its slot nulled, so
            // indices stay valid during the loop.
            if(newItems == null || newItems.TrueForAll(c => !c.IsEqual(_contextItems[i])) || !_contextItems[i].enabled) {
                if (_contextItems[i].button != null) {
                    Destroy(_contextItems[i].button.gameObject);
                }
                _contextItems[i] = null;
            }
        }

        // Adding items that should be there
        if(newItems != null) {
            for(int i = 0; i < newItems.Count; i++) {            
                // Skips items already shown, which keep their button, and items without a context
                // object. For example, with {A, B} shown and {B, C} pushed, A's button is
                // destroyed, B is kept and C gets a new button.
                if(!newItems[i].enabled || _contextItems.Find(c => newItems[i].IsEqual(c)) != null || newItems[i].contextObject == null) {
                    continue;
                }

                ContextButton newButton = Instantiate(contextButton);
                newButton.transform.SetParent(contextButton.transform.parent);
                newButton.transform.localPosition = contextButton.transform.localPosition;
                newButton.transform.localRotation = contextButton.transform.localRotation;
                newButton.transform.localScale = contextButton.transform.localScale;
                newButton.gameObject.SetActive(true);

                // Stores whatever SetContext returns, and a null return is removed by the final
                // sweep.
                _contextItems.Add(newButton.SetContext(newItems[i]));
            }
        }

        if(_contextItems != null) { 
            _contextItems.RemoveAll(c => (c == null));
        }
    }

    public void AddHint(EnvironmentalHint hint) {
        if(hintWidgets == null) {
            hintWidgets = new List<HintWidget>();
        }

        // Widgets are matched by hint, and a new one is cloned only when none matches.
        HintWidget widget = hintWidgets.Find(h => h.hint == hint);
        if(widget == null) {
            widget = Instantiate(hintWidget);
            widget.transform.SetParent(hintWidget.transform.parent);
            widget.transform.localPosition = hintWidget.transform.localPosition;
            widget.transform.localRotation = hintWidget.transform.localRotation;
            widget.transform.localScale = hintWidget.transform.localScale;
            widget.gameObject.SetActive(true); 
            widget.hint = hint;
            hintWidgets.Add(widget);
        }
        else {
            // A reused widget may have been disabled by RemoveHint, so it is re-enabled and
            // tweened back to full scale, and from its current alpha to 1, over 1.25 seconds.
            widget.enabled = true;
            widget.gameObject.SetActive(true);
            float prev = widget.alpha;
            BBJuice.ScaleTo(widget.gameObject, Vector3.one, 1.25f,  BBJuice.Options.ExtraJuice(t=> {
                widget.alpha = bbMath.Lerp(prev, 1f, t);
            }).TweenElasticOut());
        }
    }

    public void RemoveHint(EnvironmentalHint hint) {
        HintWidget widget = hintWidgets.Find(w => w.hint == hint);
        if(widget != null) {
            // The current alpha is captured so the fade starts from it, for example 0.6 down to 0,
            // while scale shrinks to zero over 0.25 seconds. At the end only the component is
            // disabled and the GameObject stays active.
            float prev = widget.alpha;
            BBJuice.ScaleTo(widget.gameObject, Vector3.zero, 0.25f, BBJuice.Options.ExtraJuice(t=> {
                widget.alpha = bbMath.Lerp(prev, 0f, t);
            }).CallbackEnd(o=> { widget.enabled = false; }).TweenCircIn());
        }
    }

    void TransitionPanel(CanvasGroup panel, float target, bool show, float time, float delay) {
        // A zero or negative time applies the alpha and active state at once.
        if(time <= 0f) {
            panel.alpha = target;
            panel.gameObject.SetActive(show);
            return;
        }

        // The fade starts from the panel's current alpha, so reversing mid-fade continues from
        // there: fading in from 0.4 runs from 0.4 to 1.
        float opacity = 0;
        if(panel != null) 
        {
            opacity = panel.alpha;
        }

        if(show) {
            // Showing activates the panel before the fade-in, so the fade is visible.
            panel.gameObject.SetActive(show);
            BBJuice.Juice(panel, t=> {        
                panel.alpha = bbMath.Lerp(opacity, target, t);
            }, time, BBJuice.Options.Delay(delay).UseUnscaledTimeUpdate().Single("alphaTransition"));
        }
        else {
            // Hiding deactivates the panel only once the fade-out ends.
            BBJuice.Juice(panel, t=> {        
                panel.alpha = bbMath.Lerp(opacity, target, t);
            }, time, BBJuice.Options.CallbackEnd(o=> {
                panel.gameObject.SetActive(show);
            }).Single("alphaTransition").UseUnscaledTimeUpdate().Delay(delay));
        }
    }
}
