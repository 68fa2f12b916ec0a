/*
 * Drives the level-select map. It builds one LevelButton per slot and shows or hides each by the
 * profile's unlock state. It scrolls the map to a level, reveals spline paths and fog up to the
 * last unlocked level, and handles two-finger pinch zoom. OnEnable registers the gesture callback
 * and calls Initialize. In the MainMenu scene, or when the map has already animated, Initialize
 * centers and shows paths at once; otherwise it defers both through BBJuice.NextThink. When the
 * profile has a new level, AnimateShowPaths hides that level's incoming paths, scrolls, lifts the
 * fog and replays the paths. OnComplete counts path completions through the shared started field
 * and pops in the new button when the count reaches zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using PelviVio;

public class LevelSelectScreen : ScreenBase 
{
    /// <summary>
    /// Reset to false on every OnEnable.
    /// </summary>
    public static   bool    skipAnimation;
    public          CanvasGroup panel;
    public          LevelButton levelButton;
    /// <summary>
    /// Slot index equals level index. Each slot's anchorMin doubles as the scroll target when
    /// centering on it.
    /// </summary>
    public          List<RectTransform> levelButtonPlaces;
    [ContextMenuItem("Find Paths", "FindPaths")]
    public          List<UISplinePath> splinePaths;
    public          FogOfWar    fogOfWar;
    public          ScrollRect  scrollView;
    public          RawImage    map;
    public          GameObject  menuItems;

    /// <summary>
    /// When true, Initialize takes the immediate branch with no deferred path animation. OnComplete
    /// sets it after the new button has popped in.
    /// </summary>
    private         bool        hasAnimated;
    private         List<LevelButton>   levelButtons;
    private         LevelButton         currentButton;
    private         BBGesture           _gesture;
    /// <summary>
    /// Number of path animations still running in AnimateShowPaths. OnComplete decrements it.
    /// </summary>
    private         int         started;

    /// <summary>
    /// The two fingers tracked for pinch zoom. A slot is null while free.
    /// </summary>
    private         BBGesture.BBGestureTouch _touch1;
    private         BBGesture.BBGestureTouch _touch2;
    private         bool _zooming;
    /// <summary>
    /// Zoom level at the moment two fingers first came down; the pinch is applied relative to it.
    /// </summary>
    private         float _lastZoom;
    /// <summary>
    /// Finger spacing at the moment the pinch began.
    /// </summary>
    private         float _downDelta;

    public          float   ZoomLevel
    {
        get
        {
            return _zoomLevel;
        }
        set
        {
            // The clamp matches the Range attribute on the backing field. Scaling the map shifts
            // the scroll content, so the normalized position is cached and restored to keep the
            // view at the same relative spot. Rebuild applies the change in the same frame.
            _zoomLevel = Mathf.Clamp(value, 0.6f, 1.2f);

            if (map != null && scrollView != null)
            {
                Vector2 cachedScrollViewPosition = scrollView.normalizedPosition;
                map.transform.localScale = Vector3.one * _zoomLevel;
                scrollView.normalizedPosition = cachedScrollViewPosition;
                scrollView.Rebuild(CanvasUpdate.PostLayout);
            }
        }
    }
    /// <summary>
    /// Assigning the backing field directly, for example in the inspector, skips the setter, so no
    /// scaling happens until ZoomLevel is assigned.
    /// </summary>
    [SerializeField]
    private         float   _zoomSensitivity = 0.1f;
    [SerializeField, Range(0.6f, 1.2f)]
    private         float   _zoomLevel = 1.0f;

    public          bool    Visible
    {
        get
        {
            return gameObject.activeInHierarchy;
        }
    }

    /// <summary>
    /// Set by ShowPaths from GetNewLevel and read by OnComplete. It stays -1 until ShowPaths runs.
    /// </summary>
    private         int     newLevel = -1;

    void Awake()
    {
        // Starts from LevelLoadFlow.SkipMap. For example, a nextLevel of 3 that the profile has
        // already seen forces hasAnimated to true.
        hasAnimated = LevelLoadFlow.SkipMap;

        // if we are already animated then check if we are showing a new level, if not then we should not display the animation
        if (ProfileController<Profiles, Profile>.HasCurrentProfile)
        {
            int nextLevel = ProfileController<Profiles, Profile>.CurrentProfile.nextLevel;
            if ((nextLevel >= 0) && !ProfileController<Profiles, Profile>.CurrentProfile.IsLevelNew(nextLevel))
            {
                hasAnimated = true;
            }
        }
    }
	// Use this for initialization
	void OnEnable() 
    {
        // Everything below dereferences CurrentProfile, so without a profile the screen is left
        // uninitialized.
        if (!ProfileController<Profiles, Profile>.HasCurrentProfile)
        {
            return;
        }

        if (_gesture == null)
        {
            // The gesture source is looked up once and cached. The callback is added on each
            // enable and removed in OnDisable, so it is registered only once at a time.
            _gesture    = FindObjectOfType<BBGesture>();
        }

        if (_gesture != null)
        {
            _gesture.AddCallback(OnGesture);
        }

        Initialize();
        skipAnimation = false;

        Debug.Log(map.texture);
        // Loaded again on every enable; OnDestroy unloads map.mainTexture.
        map.texture = Resources.Load<Texture2D>("LevelSelectMap");
    }

    void OnDisable()
    {
        if (_gesture != null)
        {
            _gesture.RemoveCallback(OnGesture);
        }
    }

    void OnDestroy()
    {
        Resources.UnloadAsset(map.mainTexture);
    }

    public void Initialize()
    {
        currentButton = null;
        LevelButton button;
		// Buttons are clickable at once only in the MainMenu scene. In any other scene they stay
		// disabled until EnableButtons runs.
		bool buttonsEnabled = Application.loadedLevelName == "MainMenu";

        // Buttons are created only on the first Initialize. Later calls reuse them and only
        // refresh their visibility.
        if (levelButtons == null)
        {
            levelButtons = new List<LevelButton>();

            for (int i = 0; i < levelButtonPlaces.Count; i++)
            {
                // Copies are made from the levelButton template, which is deactivated after this
                // loop so that only the copies show.
                button = Instantiate(levelButton) as LevelButton;
                button.transform.parent = levelButtonPlaces[i];
                button.transform.localPosition = Vector3.zero;
                button.transform.localRotation = Quaternion.identity;
                button.transform.localScale = Vector3.one;
                button.name = "LevelButton - " + levelButtonPlaces[i];
				button.enabled = buttonsEnabled;

                // Slots past the number of levels get inactive buttons. For example, 30 slots and
                // 25 levels leave slots 25 to 29 hidden.
                if (LevelManager.Instance.levels.Count > i)
                {
                    button.level = LevelManager.Instance.levels[i].level;
                    button.gameObject.SetActive(true);
                }
                else
                {
                    button.gameObject.SetActive(false);
                }

                levelButtons.Add(button);
            }
        }

        for (int i = 0; i < levelButtons.Count; i++)
        {
            // Slots with no level behind them fall to the else branch and stay inactive, as
            // creation left them.
            if ((LevelManager.Instance.levels.Count > i) && !ProfileController<Profiles, Profile>.CurrentProfile.IsLevelUnlocked(i))
            {
                levelButtons[i].gameObject.SetActive(false);
            }
            else
            {
                levelButtons[i].gameObject.SetActive(LevelManager.Instance.levels.Count > i);
            }
            levelButtons[i].enabled = buttonsEnabled;
        }

        levelButton.gameObject.SetActive(false);

		// Immediate branch: it centers on the last level now, then after the deferred call
		// re-centers with animation and shows paths without animation.
		if (buttonsEnabled || hasAnimated)
        {
            menuItems.SetActive(true);
            CenterOnLastLevel();

            // Priority order is the new level first, then nextLevel when it is 0 or more, then
            // lastLevel.
            BBJuice.NextThink(1, () => 
            {
                if (ProfileController<Profiles, Profile>.CurrentProfile.HasNewLevel())
                {
                    CenterOnLevel(ProfileController<Profiles, Profile>.CurrentProfile.GetNewLevel(), true);
                }
                else if (ProfileController<Profiles, Profile>.CurrentProfile.nextLevel >= 0)
                {
                    CenterOnLevel(ProfileController<Profiles, Profile>.CurrentProfile.nextLevel, true);
                }
                else
                {
                    CenterOnLevel(ProfileController<Profiles, Profile>.CurrentProfile.lastLevel, true);
                }
                ShowPaths(false, true);
            });
        }
        else
        {
            // First-visit branch: menu items and paths start hidden. The deferred ShowPaths(true,
            // false) can lead into AnimateShowPaths.
            menuItems.SetActive(false);
            ShowPaths(false, false);

            BBJuice.NextThink(1, () => 
            {
                CenterOnLastLevel();
            });
            BBJuice.NextThink(1.0f, () =>
            {
                ShowPaths(true, false);
            });
        }
    }

    void CenterOnLastLevel()
    {
        CenterOnLevel(ProfileController<Profiles, Profile>.CurrentProfile.lastLevel);
    }

    void CenterOnLevel(int center, bool animated = false)
    {
        if ((levelButtons == null) || (levelButtons.Count > 0))
        {
            // The clamp keeps out-of-range levels on a real button. With 25 buttons, -1 selects
            // button 0 and 40 selects button 24.
            currentButton = levelButtons[Mathf.Clamp(center, 0, levelButtons.Count - 1)];

            if (animated)
            {
                // The target is the button's parent slot, since that slot's anchorMin is the
                // scroll position.
                CenterOn(currentButton.rectTransform.parent as RectTransform);
            }
            else
            {
                CenterOnImmediate(currentButton.rectTransform.parent as RectTransform);
            }
        }
        else
        {
            Debug.Log("NoButtons");
        }
    }

    void CenterOn(RectTransform target)
    {
        Vector2 start = scrollView.normalizedPosition;
        // The anchorMin is used directly as the normalized scroll position, so slot anchors must
        // lie in the 0 to 1 range of the map.
        Vector2 end = target.anchorMin;

        BBJuice.Juice(scrollView, (t) =>
        {
            scrollView.normalizedPosition = bbMath.Lerp(start, end, t);
            scrollView.Rebuild(CanvasUpdate.PostLayout);
        }, 0.25f, BBJuice.Options.TweenCubicInOut().Single("center"));
    }

    void CenterOnImmediate(RectTransform target)
    {
        scrollView.normalizedPosition = target.anchorMin;
        scrollView.Rebuild(CanvasUpdate.PostLayout);
    }

    public void ShowPaths(bool animated, bool levelSelect)
    {
        List<UISplinePath> paths = null;

        for (int i = 0; i < levelButtonPlaces.Count; i++)
        {
            // FindAll and ForEach run at once, so the lambdas still see the current value of the
            // loop index i.
            paths = splinePaths.FindAll((UISplinePath s) => (s.endWidget == levelButtonPlaces[i].GetComponent<RectTransform>()));

            paths.ForEach((p) =>
            {
                // Paths into unlocked levels are shown, except a new level's paths outside level
                // select, which the animated reveal handles. Paths into locked levels are hidden.
                if (ProfileController<Profiles, Profile>.CurrentProfile.IsLevelUnlocked(i))
                {
                    if (levelSelect || !ProfileController<Profiles, Profile>.CurrentProfile.IsLevelNew(i))
                    {                            
                        p.Show(false, null);
                    }
                }
                else
                {
                    p.Hide();
                }
            });
        }

        // Stored in the field so that OnComplete knows which button to pop in.
        newLevel = ProfileController<Profiles, Profile>.CurrentProfile.GetNewLevel();

        // With no new level, or an index of 25 or more, the fog opens to one past the last
        // unlocked level. For example, if level 7 is the last unlocked, VisibleLevel becomes 8.
        if (!ProfileController<Profiles, Profile>.CurrentProfile.HasNewLevel() || (newLevel >= 25))
        {
            fogOfWar.VisibleLevel = ProfileController<Profiles, Profile>.CurrentProfile.LastUnlockedLevel() + 1;
            EnableButtons();
        }
        else
        {
            // Outside level select the fog stops at the new level so that AnimateShowPaths can
            // lift it. The new level's button stays hidden until OnComplete shows it.
            if ((newLevel >= 0) && (newLevel < 25))
            {
                if (!levelSelect)
                {
                    fogOfWar.VisibleLevel = newLevel;
                }
                else
                {
                    fogOfWar.VisibleLevel = ProfileController<Profiles, Profile>.CurrentProfile.LastUnlockedLevel() + 1;
                }

                Debug.Log(newLevel);
                levelButtons[newLevel].gameObject.SetActive(levelSelect);
            }

            // Only the deferred call in Initialize's first-visit branch passes animated as true.
            if (animated && ProfileController<Profiles, Profile>.CurrentProfile.HasNewLevel())
            {
                StartCoroutine(AnimateShowPaths());
            }
            else
            {
                EnableButtons();
            }
        }
    }

    void EnableButtons()
    {
        for (int i = 0; i < levelButtons.Count; i++)
        {
            levelButtons[i].enabled = true;
        }
        menuItems.SetActive(true);
    }

    IEnumerator AnimateShowPaths()
    {
        // Reads the new level from the profile again and does not use the field. The slot lookup
        // below needs this to be a valid slot index.
        int newLevel = ProfileController<Profiles, Profile>.CurrentProfile.GetNewLevel();

        // center the last accessible level
        if (newLevel > 0)
        {
            // A new level of 0 has no previous level to center on, so the view stays where it is.
            CenterOnLevel(newLevel - 1);
        }

        RectTransform button = levelButtonPlaces[newLevel].GetComponent<RectTransform>();

        List<UISplinePath> paths = splinePaths.FindAll((s) => (s.endWidget == button));
        Debug.Log("Hiding ANIMATE");
        paths.ForEach((p) =>
        {
            p.Hide();
        });

        // wait for UI
        yield return new WaitForSeconds(0.5f);

        // center on the new level
        CenterOnLevel(newLevel, true);

        // The pause gives the animated scroll time to finish before the fog moves.
        yield return new WaitForSeconds(1);

        // animate in the map fog
        float   fromLevel = fogOfWar.VisibleLevel;
        // The fog tweens over 1 second to one past the new level. For example, with new level 4,
        // ShowPaths left it at 4 and it moves to 5.
        float   toLevel = newLevel + 1;

        yield return BBJuice.Juice(this, (t) =>
        {
            fogOfWar.VisibleLevel = bbMath.Lerp(fromLevel, toLevel, t);
        }, 1, BBJuice.Options.TweenQuadInOut());

        if (button != null)
        {
            // The counter is raised once per path started with OnComplete as its callback.
            started = 0;
            if (paths.Count > 0)
            {
                paths.ForEach((p) =>
                {
                    p.Show(true, OnComplete);
                    started++;
                });
            }
            else
            {
                // When no path leads into the level, a single delayed OnComplete takes the place
                // of the paths so the button still appears.
                started = 1;
                BBJuice.NextThink(0.25f, OnComplete);
            }

            // wait until all the paths are completed
            while (started > 0)
            {
                // Waits one frame at a time until OnComplete has brought started back down to
                // zero.
                yield return null;
            }

            // wait a little          
            yield return new WaitForSeconds(0.5f);
        }

        // Buttons and menu items become usable only after the whole reveal has finished.
        EnableButtons();
    }

    void OnComplete()
    {
        // When the last completion arrives, the new button is shown but kept disabled while it
        // scales in elastically from zero over 1.5 seconds. It is re-enabled when the tween ends.
        started--;
        if ((started == 0) && (newLevel >= 0))
        {
            levelButtons[newLevel].gameObject.SetActive(true);
            levelButtons[newLevel].enabled = false;

            BBJuice.ScaleFrom(levelButtons[newLevel].gameObject, Vector3.zero, 1.5f, BBJuice.Options.TweenElasticOut().CallbackEnd((juiceObject) =>
            {
                levelButtons[newLevel].enabled = true;
                hasAnimated = true;
            }));
        }
    }

    void CloseMap()
    {
        // Fades the panel from its current alpha to 0 over half a second, then deactivates the
        // object, which runs OnDisable.
        float fromAlpha = panel.alpha;
        BBJuice.Juice(panel, (t) =>
        {
            panel.alpha = bbMath.Lerp(fromAlpha, 0f, t);
        }, 0.5f, BBJuice.Options.CallbackEnd((obj) =>
        {
            gameObject.SetActive(false);
        }));
    }

    void OnGesture(BBGestureType type, BBGesture.BBGestureTouch touch)
    {        
        // Snapshot used below to detect the moment zooming starts.
        bool wasZooming = _zooming;

        // A touch fills a free slot only in its Began phase. A touch already held in the other
        // slot is excluded, so one finger can't fill both slots.
        if ((_touch1 == null) && (touch != _touch2))
        {
            if (touch.phase == TouchPhase.Began)
            {
                _touch1 = touch;
                _zooming = (_touch2 != null);
            }
        }

        if ((_touch2 == null) && (touch != _touch1))
        {
            if (touch.phase == TouchPhase.Began)
            {
                _touch2 = touch;
                _zooming = (_touch1 != null);
            }
        }

        // Lifting either finger ends the zoom. The remaining finger stays tracked.
        if ((_touch1 == touch) && (touch.phase == TouchPhase.Ended))
        {
            _touch1 = null;
            _zooming = false;
        }

        if ((_touch2 == touch) && (touch.phase == TouchPhase.Ended))
        {
            _touch2 = null;
            _zooming = false;
        }

        // Scrolling comes back only after both fingers are up. It is turned off while two tracked
        // fingers are active.
        if ((_touch1 == null) && (_touch2 == null))
        {
            scrollView.enabled = true;
        }

        // On entering the zoom, the current zoom level and finger spacing are recorded as the
        // baseline for the pinch.
        if (!wasZooming && _zooming)
        {
            _lastZoom = _zoomLevel;
            _downDelta = (_touch1.position - _touch2.position).magnitude;
        }

        if ((_touch1 != null) && (_touch2 != null))
        {
            if ((_touch1 == touch) || (_touch2 == touch))
            {
                if (touch.phase == TouchPhase.Moved)
                {
                    // The pinch compares current finger spacing with spacing at zoom start. The
                    // result is divided by sensitivity, so e.g. a 0.05 spacing gain at 0.1 adds
                    // 0.5 to zoom before clamping.
                    float   delta     = (_touch1.position     - _touch2.position).magnitude;

                    ZoomLevel = _lastZoom + (delta - _downDelta) / _zoomSensitivity;
                }
                // Disabled so that the scroll view doesn't pan while the pinch is zooming.
                scrollView.enabled = false;
            }
        }
    }
}
