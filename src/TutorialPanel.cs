/*
 * Shows one tutorial at a time on a canvas panel in response to messages: MessageShowTutorial
 * starts the tutorial it carries, and MessageTutorialAction forwards a close action to the current
 * one. Tutorials already completed in the current profile are not shown. When a close action
 * succeeds, the tutorial is marked completed, and after a short delay the panel fades out and the
 * tutorial is stopped. Showing and hiding fade the CanvasGroup alpha and switch the canvas, and
 * Update mirrors the show flags onto their graphics every frame, in edit mode too.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class TutorialPanel : MonoBehaviour 
{
	#region Members
    [SerializeField] private CanvasGroup _panel = null;
    [SerializeField] private Canvas _canvas = null;
    [SerializeField] private Animator _animator = null;

    [SerializeField] private List<TutorialTouch> _touches = null;
    public List<TutorialTouch> Touches
    {
        get
        {
            return _touches;
        }
    }
    [SerializeField] private RectTransform _bottom = null;
    [SerializeField] private RectTransform _right = null;
    [SerializeField] private RectTransform _left = null;

    /// <summary>
    /// Reports the canvas state rather than the alpha, so a panel that is fading out counts as
    /// visible until the fade ends.
    /// </summary>
    public bool Visible
    {
        get
        {
            return _canvas.enabled;
        }
    }

    [InspectorNote("Animation", "")]
    public bool showArrow = false;
    public GameObject arrow = null;
    public bool showCharacterButton = false;
    public GameObject characterButton = null;
    public bool showContext = false;
    public GameObject context = null;
    public bool showShadow = false;
    public GameObject shadow = null;

    public TutorialInfo _currentInfo = null;

    #endregion

    #region Messages


    void Reset()
    {
        // Gathers touches from inactive children too.
        _touches = new List<TutorialTouch>(GetComponentsInChildren<TutorialTouch>(true));
        _panel = GetComponent<CanvasGroup>();
    }

    void Awake()
    {
        // Hides the panel at play start without a fade; in the editor it is left as it is.
        if (Application.isPlaying)
        {
            ShowTutorial(false, false);
        }
    }

    void OnEnable()
    {
        Messenger.AddListener<MessageTutorialAction>(HandleTutorialAction, 0);
        Messenger.AddListener<MessageShowTutorial>(HandleShowTutorial, 0);
    }

    void OnDisable()
    {
        Messenger.RemoveListener<MessageTutorialAction>(HandleTutorialAction);
        Messenger.RemoveListener<MessageShowTutorial>(HandleShowTutorial);
    }

    void Update()
    {
		// Tutorial graphics
		if(showArrow != arrow.activeSelf)
		{
			arrow.SetActive(showArrow);
		}
		if(showCharacterButton != characterButton.activeSelf)
		{
			characterButton.SetActive(showCharacterButton);
		}
		if(showContext != context.activeSelf)
		{
			context.SetActive(showContext);
		}
		if(showShadow != shadow.activeSelf)
		{
			shadow.SetActive(showShadow);
		}
    }

    void HandleTutorialAction(MessageTutorialAction message)
    {
        if(_currentInfo != null)
        {
            PerformAction(message.action);
        }
    }

    void HandleShowTutorial(MessageShowTutorial message)
    {
        // Prevent hint and tutorial from messing with each other
        if(_currentInfo != message.info && !string.IsNullOrEmpty(message.info.tutorialName))
        {
            // New logic for prompt from an object in the game
            ShowTutorial(message.info);
            // OnShown is called even when ShowTutorial skipped the tutorial as already completed.
            message.tutoriable.OnShown();
        }
    }

    #endregion

    #region Methods

    public void ShowTutorial(TutorialInfo info)
    {
        // The previous tutorial is stopped before the completion check, so even a completed
        // tutorial still ends it.
        if (_currentInfo != null)
        {
            _currentInfo.Stop();
        }
        
        // if the tutorial given has been completed, then let's not show it
        if (ProfileController<Profiles, Profile>.CurrentProfile.WasTutorialCompleted(info.tutorialName))
            return;

        _currentInfo = info;

        _bottom.gameObject.SetActive(info.side == TutorialInfo.TutorialSide.Bottom);
        _right.gameObject.SetActive(info.side == TutorialInfo.TutorialSide.Right);
        _left.gameObject.SetActive(info.side == TutorialInfo.TutorialSide.Left);

        // Every touch is pointed at the new tutorial's target.
        _touches.ForEach(t => { t.target = _currentInfo.target; });

        ShowTutorial(true, true);

        _currentInfo.Show(this);
    }

    public void PerformAction(TutorialInfo.CloseAction action)
    {
        if (_currentInfo != null && _currentInfo.PerformAction(action))
        {
            TutorialInfo tutorial = _currentInfo;
            // Clearing the current tutorial at once means any further actions during the 0.2 delay
            // are ignored; the local copy keeps the tutorial for the delayed Stop.
            _currentInfo = null;
            ProfileController<Profiles, Profile>.CurrentProfile.CompletedTutorial(tutorial.tutorialName);

            BBJuice.NextThink(0.2f, () =>
            {
                ShowTutorial(false, true);
                tutorial.Stop();
            });
        }
    }

    void ShowTutorial(bool show, bool animated)
    {
        float target = show ? 1 : 0;

        // Showing a panel that is already visible does nothing; hiding always proceeds.
        if(Visible && show)
        {
            return;
        }

        if (animated)
        {
            float initial = _panel.alpha;

            var options = BBJuice.Options;

            if(show)
            {
                if (!_canvas.enabled)
                {
                    // From a hidden canvas the fade starts at 0 rather than at the leftover alpha.
                    initial = 0;
                    _canvas.enabled = true;
                }
            }
            else
            {
                // The canvas stays enabled during the fade-out and is turned off when the fade
                // ends. Example: from alpha 1, alpha falls to 0 over 0.25, and then the canvas is
                // disabled.
                options.CallbackEnd((obj) => { _canvas.enabled = false; });
            }

            BBJuice.Juice(_panel, t => _panel.alpha = bbMath.Lerp(initial, target, t), 0.25f, options);
        }
        else
        {
            _panel.alpha = target;
            _canvas.enabled = show;
        }
    }

    public void SetAnimation(string animationState)
    {
        BBJuice.NextThink(1, () =>
        {
            // Waits through BBJuice.NextThink with a delay of 1, then plays the state by its full
            // path on the base layer.
            _animator.Play("Base Layer." + animationState);
        });
    }

    public void StopAnimation()
    {
        _animator.SetTrigger("Stop");
    }

    #endregion
}
