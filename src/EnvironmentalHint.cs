/*
 * Registers this trigger as an on-screen hint with UIController. Once an allowed character stays
 * inside the trigger, it unregisters the hint, and the _hidden flag then stops OnEnable and
 * OnDisable from registering it again. Characters entering and leaving are tracked in a list, and
 * the public invalid flag reports whether the characters inside include none of the allowed types.
 * OnTriggerStay also sets invalid, then passes on to the inherited trigger handling. OnShown turns
 * the component off when the inherited autoDisable is set.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(BoxCollider), typeof(Rigidbody))]
public class EnvironmentalHint : TutorialTrigger, ITutoriable {
	
	#region Members
    
    [SerializeField] private HintAnimation _hintAnimation = null;
    [SerializeField] private Transform _hintOrigin = null;
    [SerializeField] private string _sprite = "questionPOI";
    [SerializeField] private UIWidget.Pivot _pivot = UIWidget.Pivot.BottomLeft;
    [SerializeField] private Vector3 _localPosition = new Vector3(-28, 8, 0);//default position of the helper

    /// <summary>
    /// Once true, the hint has been removed for good: OnEnable and OnDisable skip UIController, so
    /// it is never added back.
    /// </summary>
    bool _hidden = false;

    /// <summary>
    /// Characters currently inside the trigger, kept free of duplicates by OnTriggerEnter;
    /// IsInvalid works from this list.
    /// </summary>
    List<JBCharacter> _currentCharacters = new List<JBCharacter>(); 
    #endregion

    #region Properties

    public string sprite
    {
        get
        {
            return _sprite;
        }
    }

    public HintAnimation hintAnimation
    {
        get
        {
            return _hintAnimation;
        }
    }

    public UIWidget.Pivot pivot
    {
        get
        {
            return _pivot;
        }
    }

    public Vector3 localPosition
    {
        get
        {
            return _localPosition;
        }
    }

    /// Origin is used to correct the rotation direction of the hint in the PV
    public Transform hintOrigin
    {
        get
        {
            return _hintOrigin;
        }
        set
        {
            _hintOrigin = value;
        }
    }

    public bool invalid
    {
        get;
        private set;
    }

    #endregion

    #region Messages

    void Awake()
    {
        UIController.Instance.AddHint(this);
        _hidden = false;
        invalid = false;

        // Awake runs even when the component starts disabled, so the hint added above is taken out
        // again in that case; OnEnable adds it back when the component is later enabled.
        if(!enabled)
        {
            UIController.Instance.RemoveHint(this);
        }
    }

    void OnEnable()
    {
        if(!_hidden && UIController.Instance != null)
        {
            UIController.Instance.AddHint(this);
        }
    }

    void OnDisable()
    {
        if(!_hidden && UIController.Instance != null)
        {
            UIController.Instance.RemoveHint(this);
        }
    }

    protected override void OnTriggerStay(Collider other)
    {
        if (!enabled)
            return;

        JBCharacter character = null;
        if(JBCharacter.GetCharacter(other.attachedRigidbody, out character))
        {
            // A null or empty allowedCharacters list accepts every character; an accepted
            // character hides the hint, while any other only marks it invalid.
            if(allowedCharacters == null || allowedCharacters.Count == 0 || allowedCharacters.Contains(character.type))
            {
                UIController.Instance.RemoveHint(this);
                _hidden = true;
                invalid = false;
            }
            else
            {
                invalid = true;
            }
        }
        
        base.OnTriggerStay(other);
    }

    void OnTriggerEnter(Collider other)
    {
        JBCharacter character = null;
        if(JBCharacter.GetCharacter(other.attachedRigidbody, out character) && !_currentCharacters.Contains(character))
        {
            _currentCharacters.Add(character);

            invalid = IsInvalid();
            Debug.Log(invalid);
        }
    }

    void OnTriggerExit(Collider other)
    {
        JBCharacter character = null;
        if(JBCharacter.GetCharacter(other.attachedRigidbody, out character) && _currentCharacters.Contains(character))
        {
            // RemoveAll drops every entry for this character before invalid is recomputed from
            // those still inside.
            _currentCharacters.RemoveAll(chr => chr == character);
            invalid = IsInvalid();
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns false when nobody is inside, otherwise true unless at least one character's type is
    /// listed. Example: types A and B inside with allowed {B} gives false; only A inside gives
    /// true.
    /// </summary>
    bool IsInvalid()
    {
        if (_currentCharacters != null && _currentCharacters.Count > 0)
        {
            foreach (JBCharacter chr in _currentCharacters)
            {
                if (allowedCharacters.Contains(chr.type))
                {
                    return false;
                }
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    public override void OnShown()
    {
        if (autoDisable)
        {
            enabled = false;
        }
    }

    #endregion
}
