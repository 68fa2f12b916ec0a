/*
 * Routes player input to whichever character is active in a static roster of characters. Keyboard
 * and touch both write one shared set of values: horizontal and vertical stick values plus a
 * one-shot jump vector. FixedUpdate hands these to the active character unless a lock counter is
 * raised. Touch events arrive through a gesture callback that selects characters by tap, zooms the
 * camera with a two-finger pinch, steers with a drag that acts as a virtual stick, and jumps or
 * turns on swipes. Changing characters also retargets the camera and notifies the game controller.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PlayerControl : Singleton<PlayerControl>
{
    #region Vars
    [SerializeField]
    string              _jumpButton = "Jump";
    [SerializeField]
    string              _switchButton = "Switch";
    [SerializeField]
    BBGesture           _gesture;
    [SerializeField]
    float               _sensitivity = 100f;
    [SerializeField]
    float               _zoomSensitivity = 100f;
    [SerializeField]
    float                _zoomGestureSeparationTime = .1f;
    [SerializeField]
    bool                _debug = false;
    [SerializeField]
    List<JumpDirection> _directionMap;

    /// <summary>
    /// Counter rather than flag, so nested LockInput calls each need a matching UnlockInput before
    /// input flows again.
    /// </summary>
    static int          inputLock = 0;
    JBCharacter         _character;
    int                 _characterIndex = -1;
    PlatformControllerJB _controller;
    ZENRITOR.CameraController     _cameraFollow;
    int                 _dragFinger = -1;
    int                 _pinchFinger1 = -1;
    int                 _pinchFinger2 = -1;
    float               _horizontal;
    float               _vertical;
    /// <summary>
    /// Pending jump; FixedUpdate sets it back to null once applied, so each press or swipe jumps
    /// once.
    /// </summary>
    Vector3?            _jump;
    /// <summary>
    /// Static roster shared by every PlayerControl; characters register here through Add, SetList
    /// or Remove.
    /// </summary>
    static List<JBCharacter> _characterList = new List<JBCharacter>();
    /// <summary>
    /// True after keyboard activity, false again on any touch event; Update only overwrites the
    /// stick values in keyboard mode.
    /// </summary>
    bool                _useKeyboard = false;
    BBGesture.BBGestureTouch _pinchTouch1;
    BBGesture.BBGestureTouch _pinchTouch2;
    /// <summary>
    /// Zoom committed by earlier pinches; _zoomCurrent is the live offset of the pinch in progress
    /// and is folded in when it ends.
    /// </summary>
    float                _zoom;
    float                _zoomCurrent;
    /// <summary>
    /// Anchor of the virtual stick; it is dragged along when the finger goes past the allowed
    /// radius.
    /// </summary>
    Vector3             _downPosition;

    public BBGesture    gesture                     { get { return _gesture; } }

    #endregion

    #region Static Methods
    public static void LockInput()
    {
        inputLock++;
    }

    public static void UnlockInput()
    {   
        // Guards against going negative, so a stray unlock cannot cancel a later lock.
        if ( inputLock > 0 ) {
            inputLock--;
        }
    }

    public static void ForceUnlockInput ()
    {
        // Drops every outstanding lock at once, whatever the nesting depth.
        inputLock = 0;
    }

    public static bool IsInputLocked {
        get { return inputLock > 0; }
    }

    public static List<JBCharacter> characterList         { get { return _characterList; } }

    public static void  Add( JBCharacter character)
    {
        if ( _characterList == null) {
            _characterList = new List<JBCharacter>();
        }

        // Duplicates are ignored; the first character added to an empty roster becomes active.
        if ( !_characterList.Contains(character)) {
            _characterList.Add(character);
            if ( Instance != null && _characterList.Count == 1 )
                Instance.SetCharacter(0);
        }
    }

    public static void  SetList( List<JBCharacter> characterList)
    {
        _characterList = characterList;
        // The game controller is initialised before selection, so SetCharacter(0) reaches an
        // initialised controller.
        GameController.Instance.InitializeCharacters();
        if ( Instance != null)
            Instance.SetCharacter(0);
    }

    public static void Remove( JBCharacter character)
    {
        if ( _characterList == null ) {
            return;
        }

        // -1 makes SetCharacter pick the last remaining character.
        _characterList.RemoveAll(c => c == character);
        if (Instance != null && _characterList.Count > 0)
            Instance.SetCharacter(-1);
    }

    public static void UpdateContext()
    {
        if ( characterList != null) {
            characterList.ForEach(c => { c.UpdateContext(); });
        }
    }

    public static void LevelComplete()
    {
        if ( _characterList == null)
            return;

        // Characters are notified before the roster is cleared, then the selection is reset so
        // FixedUpdate finds no character.
        foreach ( var c in _characterList) {
            c.OnLevelComplete();
        }
        _characterList.Clear();

        Instance._character = null;
        Instance._characterIndex = -1;
    }
    #endregion

    #region Properties
    public JBCharacter       character       { get { return _character; } }

    #endregion

    #region Public Methods
    public static void ClearInput()
    {
        // Resets Unity's axes, the gesture state, the stick values and every character's movement
        // vector, so no held input survives.
        Input.ResetInputAxes();
        Instance.gesture.ResetInput();
        Instance._horizontal = 0f;
        Instance._vertical   = 0f;
        characterList.ForEach(c => { c.controller.ResetMovementVector(); });
    }

    public static void ClearActiveCharacterInput( JBCharacter character)
    {
        // Only acts when the given character is the active one; other characters keep their input.
        if ( character == Instance.character) {
            Input.ResetInputAxes();
            Instance.gesture.ResetInput();
            Instance._horizontal = 0f;
            Instance._vertical   = 0f;
            character.controller.ResetMovementVector();
        }
    }

    #endregion

    #region Monobehaviour Methods

    void Start()
    {
        _cameraFollow = FindObjectOfType<ZENRITOR.CameraController>();
    }

    void OnEnable()
    {
        // Paired with RemoveCallback in OnDisable so touch handling follows the component's
        // enabled state.
        _gesture.AddCallback( TouchMovement);
    }

    void OnDisable()
    {
        ClearInput();
        _gesture.RemoveCallback( TouchMovement);
    }

    void FixedUpdate()
    {
        // While locked, a pending jump is kept and fires once input is unlocked. With no active
        // character it retries index 0 each physics step.
        if ( _character != null) {
            if (!IsInputLocked) {
                _character.ApplyInput( _horizontal, _vertical, _jump);
                _jump = null;
            }
        } else {
            SetCharacter(0);
        }
    }

    void Update()
    {
        // K kills the active character.
        if ( Input.GetKeyDown(KeyCode.K) ) {
            character.Kill();
        }
        if ( Input.GetButtonDown(_switchButton)) {
            SwitchCharacter();
        }

        if ( !_useKeyboard) {
            // Any horizontal axis value or jump press switches to keyboard mode.
            if (Mathf.Abs( Input.GetAxis("Horizontal")) > 0f ||
                Input.GetButtonDown( _jumpButton))
                _useKeyboard = true;
        }

        if ( _useKeyboard ) {
            _horizontal = Input.GetAxis("Horizontal");
            _vertical = Input.GetAxis("Vertical");

            if (Input.GetButtonDown( _jumpButton)) {                
                // Jump height scales with the controller's gravityScale; a horizontal input above
                // 0.05 makes it a leap, e.g. horizontal -0.6 with gravityScale 1 gives (-1, 1, 0).
                Vector3 jump = Vector3.up * character.controller.gravityScale;
                if ( Mathf.Abs(_horizontal) > 0.05f) {
                    jump.x = Mathf.Sign( _horizontal);
                    Debug.Log("Leap");
                } else {
                    Debug.Log("Jump");
                }
                _jump = jump;
            }
        }
    }
    #endregion

    #region Private methods
    public void SwitchCharacter()
    {
        // Steps to the next index; SetCharacter passes it through bbMath.Wrap with the roster
        // count.
        SetCharacter( _characterIndex + 1);
    }

    public void SetToCharacter( JBCharacter character)
    {
        SetCharacter( _characterList.FindIndex( c => c == character));
    }

    /// <summary>
    /// Selects the character at index, with -1 or any negative value meaning the last one. It
    /// activates the new character, sends the switch messages, points the camera at it and only
    /// then deactivates the previous one if it differs. An empty roster clears the selection.
    /// </summary>
    void SetCharacter( int index)
    {
        if ( _characterList.Count < 1) {
            _characterIndex = -1;
            _character = null;
            return;
        }
        
        JBCharacter prev = _character;
        if ( index < 0 ) {
            index = _characterList.Count -1;
        }
        
        _characterIndex  = bbMath.Wrap( index, _characterList.Count);
        _character       = _characterList[_characterIndex];
        _controller      = _character.controller;

        _character.Activate();

        // A destroyed Unity object compares equal to null; null entries are then purged and
        // selection restarts at index 0.
        if ( _character == null ) {
            _characterList.RemoveAll( s => s == null);
            SetCharacter(0);
            return;
        }

        MessageTutorialAction.Send(TutorialInfo.CloseAction.SwitchCharacter);
        MessageCharacterSwitch.Send( _character.type);
        SetFollow( _character);

        if ( GameController.Instance != null) {
            GameController.Instance.SetCharacter( _character);
        }

        if (prev != null && _character != prev) {
            prev.Deactivate();
        }
    }

    /// <summary>
    /// Finds the camera lazily if Start found none. The dolly uses the absolute value of
    /// cameraDistance, so a negative setting still gives a positive distance.
    /// </summary>
    void SetFollow( JBCharacter character)
    {
        if ( _cameraFollow == null) {
            _cameraFollow = FindObjectOfType<ZENRITOR.CameraController>();
            if ( _cameraFollow == null) {
                Debug.LogError("No CameraFollow object found in scene.");
                return;
            }
        }
        
        _cameraFollow.FollowTarget = character.transform;
        _cameraFollow.PoiClearAll();
        _cameraFollow.FollowDolly = Mathf.Abs(character.cameraDistance);
    }
    void TouchMovement( BBGestureType gestureType, BBGesture.BBGestureTouch gestureTouch)
    {
        _useKeyboard = false;

        // A tap selects the other character whose screen position is nearest the touch-down point,
        // within 50 pixels; the active character is skipped.
        if ( gestureType == BBGestureType.Tap ) {
            Vector3 screenPos;
            JBCharacter bestCharacter = null;
            float bestDistance = 50f;
            foreach( var character in _characterList) {
                if ( character == _character) {
                    continue;
                }

                screenPos = _cameraFollow.GetComponent<Camera>().WorldToScreenPoint( character.transform.position);
                float dist = ((Vector2)gestureTouch.downPosition - (Vector2)screenPos).magnitude;
                if ( dist <  bestDistance) {
                    bestCharacter = character;
                    bestDistance = dist;
                }
            }

            if ( bestCharacter != null) {
                SetToCharacter( bestCharacter);
            }

        }

        // Every first finger down becomes a pinch candidate; a pinch is confirmed only if a second
        // finger lands within _zoomGestureSeparationTime of it.
        if ( _pinchFinger1 < 0 && gestureType == BBGestureType.Down) {
            if (_debug) Debug.Log("Evaluate pinch");
            _pinchFinger1 = gestureTouch.fingerId;
            _pinchTouch1 = gestureTouch;
        }

        if ( _pinchFinger1 >= 0 && _pinchFinger2 < 0 && gestureTouch.fingerId != _pinchFinger1 && gestureType == BBGestureType.Down) {
            if (_debug) Debug.Log("Possible pinch");
            if ( gestureTouch.downTime - _pinchTouch1.downTime < _zoomGestureSeparationTime ) {
                if (_debug) Debug.Log("Pinch confirmed");
                _pinchFinger2 = gestureTouch.fingerId;
                _pinchTouch2 = gestureTouch;
            } else {
                if (_debug) Debug.Log(string.Format("Pinch time: {0}", gestureTouch.downTime - _pinchTouch1.downTime));
            }
        }

        // An Up from either tracked finger ends the pinch, even one where only the first finger
        // was recorded. It commits the zoom, clears all input and skips drag and swipe handling
        // for this event.
        if ( _pinchFinger1 == gestureTouch.fingerId || _pinchFinger2 == gestureTouch.fingerId) {
            if ( gestureType == BBGestureType.Up) {
                if (_debug) Debug.Log("End Pinch");
                _pinchFinger1 = -1;
                _pinchTouch1 = null;

                _pinchFinger2 = -1;
                _pinchTouch2 = null;

                _zoom = _zoomCurrent;
                ClearInput();
                return;
            }
        }

        // While a confirmed pinch is active, every event is consumed here and drag and swipe are
        // ignored. Example: fingers started 200 px apart and are now 300, with DPI 100 and
        // sensitivity 100: (100 / 100) * 100 = 100 added to _zoom.
        if ( _pinchFinger1 >= 0 && _pinchFinger2 >= 0) {
            if (gestureTouch.fingerId != _pinchFinger1 && gestureTouch.fingerId != _pinchFinger2) {
                if (_debug) Debug.Log("Non-pinch finger motion!!!");
                return;
            }
            if ( gestureType == BBGestureType.Move) {
                if (_debug) Debug.Log("Pinching!!!");

                float start = Vector3.Distance( _pinchTouch1.downPosition, _pinchTouch2.downPosition);
                float current = Vector3.Distance( _pinchTouch1.position, _pinchTouch2.position);
                _zoomCurrent = ((current - start) / BBGesture.DPI) * _zoomSensitivity;
                _cameraFollow.Zoom = _zoom + _zoomCurrent;
            }
            return;
        }

        // Only one finger drives the drag; the first DragStart claims it and resets the camera
        // zoom to 0.
        if ( _dragFinger <0 && gestureType == BBGestureType.DragStart) {
            _dragFinger = gestureTouch.fingerId;
            _downPosition = gestureTouch.downPosition;
            _zoom = 0;
            _zoomCurrent = 0;
            _cameraFollow.Zoom = 0f;
        }

        if ( _dragFinger == gestureTouch.fingerId) {
            if ( gestureType == BBGestureType.DragHold || gestureType == BBGestureType.DragUpdate) {
                Vector3 delta = gestureTouch.position - _downPosition;
                // Stick radius in pixels converted from _sensitivity millimetres. Past it, the
                // anchor follows the finger, so reversing direction responds at once. Example: max
                // 100 and the finger 150 px right gives delta.x 100, the anchor moves 50 px right
                // and horizontal is 1.
                float max = BBGesture.CalcPixelDistanceFromMM( _sensitivity);

                if ( Mathf.Abs(delta.x) > max || Mathf.Abs(delta.y) > max) {
                    delta.x = Mathf.Clamp( delta.x, -max, max);
                    _downPosition.x = gestureTouch.position.x - delta.x;

                    delta.y = Mathf.Clamp( delta.y, -max, max);
                    _downPosition.y = gestureTouch.position.y - delta.y;
                }

                _horizontal = Mathf.Clamp( delta.x / max, -1f, 1f);
                _vertical   = Mathf.Clamp( delta.y / max, -1f, 1f);
                // Dead zone: values under 0.1 become 0 so small finger drift does not move the
                // character.
                if ( Mathf.Abs(_horizontal) < 0.1f) {
                    _horizontal = 0f;
                }
                if ( Mathf.Abs(_vertical) < 0.1f) {
                    _vertical = 0f;
                }
            } else if ( gestureType == BBGestureType.DragEnd) {
                _horizontal = 0f;
                _vertical = 0f;
                _dragFinger = -1;
            }
        }

        // Swipes are ignored while the controller has input disabled. Up and down swipes set a
        // jump vector, diagonals also set facing, and plain left or right only flips facing when
        // not already facing that way.
        if ( gestureType == BBGestureType.Swipe && _controller.inputEnabled) {
            JumpDirection dir = (JumpDirection)gestureTouch.SwipeDirectionFromArc("SwipeMotion");

            if ( dir == JumpDirection.Top) {
                _jump = new Vector3( 0, 1, 0);
                if (_debug) MessageTicker.Write("Jump Up", Color.cyan);
            } else if ( dir == JumpDirection.TopRight) {
                _jump = new Vector3( 1, 1, 0);
                _controller.directionX = 1f;
                if (_debug) MessageTicker.Write("Jump Up Right", Color.cyan);
            } else if ( dir == JumpDirection.TopLeft){
                _jump = new Vector3( -1, 1, 0);
                _controller.directionX = -1f;
                if (_debug) MessageTicker.Write("Jump Up Left", Color.cyan);
            } 

            if ( dir == JumpDirection.Bottom) {
                _jump = new Vector3( 0, -1, 0);
                if (_debug) MessageTicker.Write("Jump Down", Color.cyan);
            } else if ( dir == JumpDirection.BottomRight) { 
                _jump = new Vector3( 1, -1, 0);
                _controller.directionX = 1f;
                if (_debug) MessageTicker.Write("Jump Down Right", Color.cyan);
            } else if ( dir == JumpDirection.BottomLeft){
                _jump = new Vector3( -1, -1, 0);
                _controller.directionX = -1f;
                if (_debug) MessageTicker.Write("Jump Down Left", Color.cyan);
            } 

            if ( dir == JumpDirection.Right) {
                if ( _controller.directionX <= 0f) {
                    _controller.directionX = 1f;
                    if (_debug) MessageTicker.Write("Nudge Left", Color.magenta);
                }
            } else if ( dir == JumpDirection.Left && _controller.directionX >= 0f) {
                _controller.directionX = -1f;
                if (_debug) MessageTicker.Write("Nudge Right", Color.magenta);
            }
        }

    }
    #endregion

}
