using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// Juice system (BBJuice)
/// </summary>
[Symbol("BBJUICE")]
public class BBJuice : MonoBehaviour
{
    public static List<JuiceLog> loggedJuices;

    public List<BBJuiceInstance> juices;
    public List<BBCurve> curves;

    static BBJuice instance;

    /// <summary>
    /// The started flag is used to queue juices issued before the BBJuice is initialized
    /// </summary>
    bool started;

    // enable/disable debug logging
    public bool debug = false;

    #region easing function delegates

    /// <summary>
    /// Delegate for juiced <see cref="BBJuice.JuiceAction"/> call
    /// </summary>
    public delegate void JuiceAction();

    /// <summary>
    /// Delegate for juiced <see cref="BBJuice.JuiceCallback"/> call
    /// </summary>
    /// <value>The reference to the juice object.</value>
    public delegate void JuiceCallback(object juiceObject);

    /// <summary>
    /// Delegate for juiced <see cref="BBJuice.JuiceFunction"/> call
    /// </summary>
    /// <value>The step of the juice function between 0 and 1.</value>
    public delegate void JuiceFunction(float alphaValue);


    /// <summary>
    /// Delegate for a juiced wait instruction to hand over to a coroutine's yield
    /// </summary>
    public delegate YieldInstruction JuiceWait();

    /// <summary>
    /// Delegate for every <see cref="BBJuice.JuiceTween"/> call
    /// </summary>
    public delegate float JuiceTween(ref float alphaValue);

    /// <summary>
    /// Delegate for returning time and duration of a <see cref="BBJuice.JuiceTime"/> delta call
    /// </summary>
    public delegate void JuiceTime(ref float timeValue, float invDuration);
    public delegate bool JuiceBoolFunction();
    #endregion


    #region default juice time
    /// <summary>
    /// Default time function of BBJuice
    /// </summary>
    public static JuiceTime DefaultTimeDelta = TimeDelta;
    #endregion

    #region application closing check
    static bool appClosing = false;
    #endregion

    #region curve accessor
    /// <summary>
    /// Gets a named <see cref="AnimationCurve"/> from BBJuice's <see cref="BBJuice.curves"/> list.
    /// </summary>
    /// <returns>The named curve or <see cref="AnimationCurve.Linear(float, float, float, float)"/> if named curve wasn't found</returns>
    /// <param name="name">Name.</param>
    public static AnimationCurve GetCurve(string name)
    {
        if (instance != null && instance.curves != null) {
            var curve = instance.curves.Find(c => c.name == name);
            if (curve != null) {
                return curve.curve;
            }
        }

        return AnimationCurve.Linear(0f, 0f, 1f, 1f);
    }
    #endregion

    /// <summary>
    /// Returns the cached instance of BBJuice or <code>null</code> if in play mode but app is closing.
    /// </summary>
    /// <value>The instance.</value>
    public static BBJuice Instance {
        get {
            // No instance is returned outside play mode or once the application is quitting, so
            // nothing new is created during shutdown; callers that do not check for null will
            // throw then.
            if (Application.isEditor && !Application.isPlaying || !Application.isPlaying || appClosing) {
                return null;
            }

            if (instance == null) {
                // An existing component in the scene takes priority over creating a new
                // GameObject.
                instance = (BBJuice)FindObjectOfType (typeof(BBJuice));
                if (instance == null) {
                    GameObject juiceObject = new GameObject ("BBJuice", typeof(BBJuice));
                    instance = juiceObject.GetComponent<BBJuice>();
                }
            }

            if (instance == null) {
                Debug.LogWarning ("Cannot find or create a BBJuice instance");
            } else if (!instance.gameObject.activeSelf) {
                Debug.LogWarning (string.Format("BBJuice Instance on {0} has been deactivated, BBJuice functions won't run", instance.name), instance);
            } else if (!instance.gameObject.activeInHierarchy) {
                Debug.LogWarning (string.Format("BBJuice Instance is attached to a parent gameObject that has been deactivated, BBJuice functions won't run", instance.name), instance);
            }

            return instance;
        }
    }

    /// <summary>
    /// Validate that a BBjuice instance exists in Unity Editor
    /// </summary>
    public static bool Validate ()
    {
        // The return value reflects whether an instance was cached before this call, even though
        // Instance may create one.
        bool found = instance != null;
        if (Instance == null) {
            Debug.Log ("Error validating BBJuice");
        }

        return found;
    }

    /// <summary>
    /// Gets the a juiced tween function of the supplied tween type
    /// </summary>
    /// <param name="tweenType">Tween type.</param>
    public static JuiceTween GetTween(BBTweenType tweenType)
    {
        switch (tweenType) {
        case BBTweenType.Linear:
            return TweenLinear;
        case BBTweenType.SmoothStep:
            return TweenSmoothStep;
        case BBTweenType.Quad:
            return TweenQuadIn;
        case BBTweenType.Cubic:
            return TweenCubicIn;
        case BBTweenType.Quart:
            return TweenQuartIn;
        case BBTweenType.BackIn:
            return TweenBackIn;
        case BBTweenType.BackOut:
            return TweenBackOut;
        case BBTweenType.BackInOut:
            return TweenBackInOut;
        case BBTweenType.BounceOut:
            return TweenBounceOut;
        case BBTweenType.BounceIn:
            return TweenBounceIn;
        case BBTweenType.BounceInOut:
            return TweenBounceInOut;
        case BBTweenType.CircIn:
            return TweenCircIn;
        case BBTweenType.CircOut:
            return TweenCircOut;
        case BBTweenType.CircInOut:
            return TweenCircInOut;
        case BBTweenType.CubicIn:
            return TweenCubicIn;
        case BBTweenType.CubicOut:
            return TweenCubicOut;
        case BBTweenType.CubicInOut:
            return TweenCubicInOut;
        case BBTweenType.ElasticIn:
            return TweenElasticIn;
        case BBTweenType.ElasticOut:
            return TweenElasticOut;
        case BBTweenType.ElasticInOut:
            return TweenElasticInOut;
        case BBTweenType.ExpoIn:
            return TweenExpoIn;
        case BBTweenType.ExpoOut:
            return TweenExpoOut;
        case BBTweenType.ExpoInOut:
            return TweenExpoInOut;
        case BBTweenType.QuadIn:
            return TweenQuadIn;
        case BBTweenType.QuadOut:
            return TweenQuadOut;
        case BBTweenType.QuadInOut:
            return TweenQuadInOut;
        case BBTweenType.QuartIn:
            return TweenQuartIn;
        case BBTweenType.QuartOut:
            return TweenQuartOut;
        case BBTweenType.QuartInOut:
            return TweenQuartInOut;
        case BBTweenType.QuintIn:
            return TweenQuintIn;
        case BBTweenType.QuintOut:
            return TweenQuintOut;
        case BBTweenType.QuintInOut:
            return TweenQuintInOut;
        case BBTweenType.SineIn:
            return TweenSineIn;
        case BBTweenType.SineOut:
            return TweenSineOut;
        case BBTweenType.SineInOut:
            return TweenSineInOut;
        }

        return TweenLinear;
    }

    /// <summary>
    /// Gets default options
    /// </summary>
    public static BBJuiceOptions Options {
        get {
            return new BBJuiceOptions ();
        }
    }

    #region Think
    /// <summary>
    /// Executes the action after the defined time
    /// </summary>
    /// <param name="time">Time to wait before executing the action.</param>
    /// <param name="action">Action to execute after the wait time passed.</param>
    public static Coroutine NextThink(float time, JuiceAction action)
    {
        return Instance.StartCoroutine(NextThinkCoroutine(time, action));
    }

    /// <summary>
    /// Executes the action after the defined amount of frames have passed.
    /// </summary>
    /// <param name="time">Number of frames to wait before executing the action.</param>
    /// <param name="action">Action to execute after the wait time passed.</param>
    public static Coroutine NextThink(int frames, JuiceAction action)
    {
        return Instance.StartCoroutine(NextThinkCoroutine(frames, action));
    }

    /// <summary>
    /// Executes the action after the defined amount of fixed update frames have passed
    /// </summary>
    /// <returns>The fixed.</returns>
    /// <param name="fixedFrames">Fixed frames.</param>
    /// <param name="action">Action.</param>
    public static Coroutine NextThinkFixed(int fixedFrames, JuiceAction action)
    {
        return Instance.StartCoroutine(NextThinkFixedCoroutine(fixedFrames, action));
    }

    static IEnumerator NextThinkCoroutine(float time, JuiceAction action)
    {
        yield return new WaitForSeconds(time);
        if (action != null){
            action();
        }
    }

    static IEnumerator NextThinkCoroutine(int frames, JuiceAction action)
    {
        for (int i=0; i < frames; i++) {
            yield return null;
        }

        if (action != null){
            action();
        }
    }

    static IEnumerator NextThinkFixedCoroutine(int fixedframes, JuiceAction action)
    {
        for (int i=0; i < fixedframes; i++) {
            yield return new WaitForFixedUpdate();
        }

        if (action != null){
            action();
        }
    }
    #endregion

    #region juiceMakers
    /// <summary>
    /// Bring wonderful juice to your objects.
    /// </summary>
    /// <param name="juiceObject">Some object that is a parameter in your JuiceFunction</param>
    /// <param name="juice">A juviceFunction that tweens any value between 0 and 1</param>
    /// <param name="duration">The duration in seconds for the juice to make an impact</param>
    public static Coroutine Juice(object juiceObject, JuiceFunction juice, float duration)
    {
        // This overload does not check for a null Instance, unlike the one with options, and
        // always uses the identifier "juice".
        return Instance.StartCoroutine(Instance.JuiceCoroutine(juiceObject, juice, duration, Options.Identifier("juice")));
    }

    /// <summary>
    /// Bring wonderful juice to your objects.
    /// </summary>
    /// <param name="juiceObject">Some object that is a parameter in your JuiceFunction</param>
    /// <param name="juice">A juviceFunction that tweens any value between 0 and 1</param>
    /// <param name="duration">The duration in seconds for the juice to make an impact</param>
    /// <param name="options">JuiceOptions that determine the juices performances</param>
    public static Coroutine Juice(object juiceObject, JuiceFunction juice, float duration, BBJuiceOptions options)
    {
        if (Instance == null) {
            return null;
        }

        // An empty identifier is replaced here, but a null options value throws before reaching
        // the coroutine.
        if (string.IsNullOrEmpty (options.identifier)) {
            options.Identifier ("juice");
        }

        return Instance.StartCoroutine(Instance.JuiceCoroutine(juiceObject, juice, duration, options));
    }

    /// <summary>
    /// Check if any juice is ongoing
    /// </summary>
    /// <returns><c>true</c>, if any juices are running, <c>false</c> otherwise.</returns>
    public static bool IsJuicing()
    {
        if (Instance != null && Instance.juices != null) {
            for (int i = 0; i < Instance.juices.Count; ++i) {
                if (Instance.juices [i].IsJuicing) {
                    return true;
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Check whether the specified juice object a juiced.
    /// </summary>
    /// <returns><c>true</c> if there is a juice that has been instantiated with the <paramref name="juiceObject"/>; otherwise, <c>false</c>.</returns>
    /// <param name="juiceObject">Key of the juice object.</param>
    public static bool IsJuicing(object juiceObject)
    {
        if (Instance != null && Instance.juices != null) {
            for (int i = 0; i < Instance.juices.Count; ++i) {
                if (Instance.juices [i].juiceObject == juiceObject && Instance.juices [i].IsJuicing) {
                    return true;
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Check whether the specified juice is juiced.
    /// </summary>
    /// <returns><c>true</c> if there is a juice that has been instantiated with the <paramref name="juiceObject"/>; otherwise, <c>false</c>.</returns>
    /// <param name="juiceObject">Key of the juice object.</param>
    /// <param name="identifier">Juice identifier key.</param>
    public static bool IsJuicing(object juiceObject, string identifier)
    {
        if (Instance != null && Instance.juices != null) {
            for (int i = 0; i < Instance.juices.Count; ++i) {
                if (Instance.juices [i].juiceObject == juiceObject 
                    && Instance.juices [i].identifier == identifier
                    && Instance.juices [i].IsJuicing) {
                    return true;
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Skips all juices that have an associated juiceObject
    /// </summary>
    public static void SkipAll()
    {
        if (Instance != null && Instance.juices != null) {
            Instance.juices.ForEach (s =>
            {
                // Marking an instance only flags it; the running coroutine reacts to the state on
                // its next frame.
                s.juiceState = BBJuiceInstance.State.Skipped;
            });
        }
    }
    /// <summary>
    /// Skips all juices that have an associated <paramref name="juiceObject"/>
    /// </summary>
    /// <param name="juiceObject">Reference to the juice object to skip.</param>
    public static int SkipAll(object juiceObject)
    {
        int skippedCount = 0;
        if (Instance != null && Instance.juices != null) {
            Instance.juices.ForEach (s =>
            {
                if (s.juiceObject == juiceObject) {
                    s.juiceState = BBJuiceInstance.State.Skipped;
                    ++skippedCount;
                }
            });
        }

        return skippedCount;
    }
    /// <summary>
    /// Skips all juices with a matching <see cref="juiceObject"/> and <see cref="identifer"/>
    /// </summary>
    /// <param name="juiceObject">Reference to the juiceObject as key</param>
    /// <param name="identifier">Identifier string belonging to a </param>
    public static int SkipAll(object juiceObject, string identifier)
    {
        // A null or empty identifier falls back to matching on the object alone.
        if (string.IsNullOrEmpty (identifier)) {
            return SkipAll (juiceObject);
        }

        int skippedCount = 0;
        if (Instance != null && Instance.juices != null) {
            Instance.juices.ForEach (s =>
                {
                    if (s.juiceObject == juiceObject && s.identifier == identifier) {
                        s.juiceState = BBJuiceInstance.State.Skipped;
                        ++skippedCount;
                    }
                });
        }

        return skippedCount;
    }

    /// <summary>
    /// Stops all juices that have an associated juiceObject
    /// </summary>
    public static void StopAll()
    {
        if (Instance != null && Instance.juices != null) {
            Instance.juices.ForEach (s =>
            {
                s.juiceState = BBJuiceInstance.State.Stopped;
            });
            if (Instance.debug) {
                Debug.Log ("Stopping all juices");
            }
        }
    }
    /// <summary>
    /// Stops all juices that have an associated <paramref name="juiceObject"/>
    /// </summary>
    /// <param name="juiceObject">Reference to the juice object to skip.</param>
    public static int StopAll(object juiceObject)
    {
        int stoppedCount = 0;
        if (Instance != null && Instance.juices != null) {
            Instance.juices.ForEach (s =>
            {
                if (s.juiceObject == juiceObject) {
                    s.juiceState = BBJuiceInstance.State.Stopped;
                    if (Instance.debug) {
                        Debug.LogFormat("Stopped {0}", s.juiceObjectName);
                    }
                    ++stoppedCount;
                }
            });
        }

        return stoppedCount;
    }
    /// <summary>
    /// Stops all juices with a matching <see cref="juiceObject"/> and <see cref="identifer"/>
    /// </summary>
    /// <param name="juiceObject">Reference to the juiceObject as key</param>
    /// <param name="identifier">Identifier string belonging to a </param>
    public static int StopAll(object juiceObject, string identifier)
    {
        if (string.IsNullOrEmpty (identifier)) {
            return StopAll (juiceObject);
        }

        int stoppedCount = 0;
        if (Instance != null && Instance.juices != null) {
            Instance.juices.ForEach (s =>
                {
                    if (s.juiceObject == juiceObject && s.identifier == identifier) {
                        s.juiceState = BBJuiceInstance.State.Stopped;
                        if (Instance.debug) {
                            Debug.LogFormat("Stopped {0} {1}", s.juiceObjectName, identifier);
                        }
                        ++stoppedCount;
                    }
                });
        }

        return stoppedCount;
    }
    #endregion


    #region high level juice methods
    /// <summary>
    /// Performs a juice move by <paramref name="positionOffset"/> over <paramref name="duration"/>
    /// </summary>
    /// <param name="gameObject">Game object</param>
    /// <param name="positionOffset">Target position of the juice object</param>
    /// <param name="duration">Duration of the juice</param>
    public static Coroutine MoveBy(GameObject gameObject, Vector3 positionOffset, float duration)
    {
        if (Instance == null) {
            return null;
        }

        Vector3 startPosition = gameObject.transform.position;
        Vector3 targetPosition = startPosition + positionOffset;
        return Instance.StartCoroutine(Instance.MoveCoroutine(gameObject, startPosition, targetPosition, duration, Options));
    }
    /// <summary>
    /// Performs a juice move by <paramref name="positionOffset"/> over <paramref name="duration"/>
    /// </summary>
    /// <param name="gameObject">Game object</param>
    /// <param name="positionOffset">Target position of the juice object</param>
    /// <param name="duration">Duration of the juice</param>
    /// <param name="options">Options of the juice</param>
    public static Coroutine MoveBy(GameObject gameObject, Vector3 positionOffset, float duration, BBJuiceOptions options)
    {
        if (Instance == null) {
            return null;
        }

        Space space = options.space;
        Vector3 startPosition = (space == Space.Self) ? gameObject.transform.localPosition : gameObject.transform.position;
        Vector3 targetPosition = startPosition + positionOffset;
        return Instance.StartCoroutine(Instance.MoveCoroutine(gameObject, startPosition, targetPosition, duration, options));
    }

    /// <summary>
    /// Performs a juice move from <paramref name="startPosition"/> over <paramref name="duration"/>
    /// </summary>
    /// <param name="gameObject">Game object</param>
    /// <param name="startPosition">Start position of the juice object</param>
    /// <param name="duration">Duration of the juice</param>
    public static Coroutine MoveFrom(GameObject gameObject, Vector3 startPosition, float duration)
    {
        if (Instance == null) {
            return null;
        }

        Vector3 targetPosition = gameObject.transform.position;
        return Instance.StartCoroutine(Instance.MoveCoroutine(gameObject, startPosition, targetPosition, duration, Options));
    }
    /// <summary>
    /// Performs a juice move from <paramref name="startPosition"/> over <paramref name="duration"/>
    /// </summary>
    /// <param name="gameObject">Game object</param>
    /// <param name="startPosition">Start position of the juice object</param>
    /// <param name="duration">Duration of the juice</param>
    /// <param name="options">Options of the juice</param>
    public static Coroutine MoveFrom(GameObject gameObject, Vector3 startPosition, float duration, BBJuiceOptions options)
    {
        if (Instance == null) {
            return null;
        }

        Space space = options.space;
        Vector3 targetPosition = (space == Space.Self) ? gameObject.transform.localPosition : gameObject.transform.position;
        return Instance.StartCoroutine(Instance.MoveCoroutine(gameObject, startPosition, targetPosition, duration, options));
    }

    /// <summary>
    /// Performs a juice move from the gameObject's current position to <paramref name="targetPosition"/> over <paramref name="duration"/>
    /// </summary>
    /// <param name="gameObject">Game object</param>
    /// <param name="targetPosition">Target position of the juice object</param>
    /// <param name="duration">Duration of the juice</param>
    public static Coroutine MoveTo(GameObject gameObject, Vector3 targetPosition, float duration)
    {
        if (Instance == null) {
            return null;
        }

        Vector3 startPosition = gameObject.transform.position;
        return Instance.StartCoroutine(Instance.MoveCoroutine(gameObject, startPosition, targetPosition, duration, Options));
    }
    /// <summary>
    /// Performs a juice move from the gameObject's current position to <paramref name="targetPosition"/> over <paramref name="duration"/>
    /// </summary>
    /// <param name="gameObject">Game object</param>
    /// <param name="targetPosition">Target position of the juice object</param>
    /// <param name="duration">Duration of the juice</param>
    /// <param name="options">Options of the juice</param>
    public static Coroutine MoveTo(GameObject gameObject, Vector3 targetPosition, float duration, BBJuiceOptions options)
    {
        if (Instance == null) {
            return null;
        }

        Space space = options.space;
        Vector3 startPosition = (space == Space.Self) ? gameObject.transform.localPosition : gameObject.transform.position;
        return Instance.StartCoroutine(Instance.MoveCoroutine(gameObject, startPosition, targetPosition, duration, options));
    }

    IEnumerator MoveCoroutine(GameObject gameObject, Vector3 startPosition, Vector3 targetPosition, float duration, BBJuiceOptions options)
    {
        Transform tm = gameObject.transform;
        Space space = options.space;
        // Only a null identifier is replaced here, so an empty string set by the caller is kept.
        if (options.identifier == null) {
            options.Identifier ("position");
        }
        Rigidbody body = gameObject.GetComponent<Rigidbody>();

        if (body != null) {
            bool storeKinematic = body.isKinematic;
            // The kinematic toggles are prepended to the caller's callbacks, so they run first;
            // the options object is changed, so reusing it for another move adds the toggles
            // again.
            options.callbackStart = new JuiceCallback((o) => { body.isKinematic = true; }) + options.callbackStart;
            // The null check on body covers a Rigidbody destroyed before the juice ends;
            // callbackEnd does not run when the juice is stopped or cancelled, so isKinematic is
            // also restored in callbackStopped.
            options.callbackEnd = new JuiceCallback((o) => { if (body) body.isKinematic = storeKinematic; }) + options.callbackEnd;
            options.callbackStopped = new JuiceCallback((o) => { if (body) body.isKinematic = storeKinematic; }) + options.callbackStopped;

            if (space == Space.Self) {
                yield return StartCoroutine(JuiceCoroutine(gameObject, (s) => { tm.localPosition = bbMath.Lerp(startPosition, targetPosition, s); }, duration, options));
            }
            else {
                // In world space a Rigidbody is moved with MovePosition, which is meant for
                // kinematic bodies, hence the toggle above.
                yield return StartCoroutine(JuiceCoroutine(gameObject, (s) => { body.MovePosition(bbMath.Lerp(startPosition, targetPosition, s)); }, duration, options));
            }
        }
        else {
            if (space == Space.Self) {
                yield return StartCoroutine(JuiceCoroutine(gameObject, (s) => { tm.localPosition = bbMath.Lerp(startPosition, targetPosition, s); }, duration, options));
            }
            else {
                yield return StartCoroutine(JuiceCoroutine(gameObject, (s) => { tm.position = bbMath.Lerp(startPosition, targetPosition, s); }, duration, options));
            }
        }

    }

    public static Coroutine RotateBy(GameObject gameObject, Quaternion rotationOffset, float duration, BBJuiceOptions options)
    {
        if (Instance == null) {
            return null;
        }

        Space space = options.space;
        Quaternion startRotation = (space == Space.Self) ? gameObject.transform.localRotation : gameObject.transform.rotation;
        // With options the offset is applied before the start rotation, while the overload without
        // options applies it after; the two differ unless the rotations commute.
        Quaternion targetRotation = rotationOffset * startRotation;

        return Instance.StartCoroutine(Instance.RotateCoroutine(gameObject, startRotation, targetRotation, duration, options));
    }

    public static Coroutine RotateBy(GameObject gameObject, Quaternion rotationOffset, float duration)
    {
        if (Instance == null) {
            return null;
        }

        Quaternion startRotation = gameObject.transform.rotation;
        Quaternion targetRotation = startRotation * rotationOffset;
        return Instance.StartCoroutine(Instance.RotateCoroutine(gameObject, startRotation, targetRotation, duration, Options));
    }

    public static Coroutine RotateFrom(GameObject gameObject, Vector3 startRotation, float duration)
    {
        if (Instance == null) {
            return null;
        }

        Quaternion targetRotation = gameObject.transform.rotation;
        return Instance.StartCoroutine(Instance.RotateCoroutine(gameObject, Quaternion.Euler(startRotation), targetRotation, duration, Options));
    }

    public static Coroutine RotateFrom(GameObject gameObject, Vector3 startRotation, float duration, BBJuiceOptions options)
    {
        if (Instance == null) {
            return null;
        }

        Space space = options.space;
        Quaternion targetRotation = (space == Space.Self) ? gameObject.transform.localRotation : gameObject.transform.rotation;
        return Instance.StartCoroutine(Instance.RotateCoroutine(gameObject, Quaternion.Euler(startRotation), targetRotation, duration, options));
    }

    public static Coroutine RotateTo(GameObject gameObject, Vector3 targetRotation, float duration)
    {
        if (Instance == null) {
            return null;
        }

        Quaternion startRotation = gameObject.transform.rotation;
        return Instance.StartCoroutine(Instance.RotateCoroutine(gameObject, startRotation, Quaternion.Euler(targetRotation), duration, Options));
    }

    public static Coroutine RotateTo(GameObject gameObject, Vector3 targetRotation, float duration, BBJuiceOptions options)
    {
        if (Instance == null) {
            return null;
        }

        Space space = options.space;
        Quaternion startRotation = (space == Space.Self) ? gameObject.transform.localRotation : gameObject.transform.rotation;
        return Instance.StartCoroutine(Instance.RotateCoroutine(gameObject, startRotation, Quaternion.Euler(targetRotation), duration, options));
    }

    IEnumerator RotateCoroutine(GameObject gameObject, Quaternion startRotation, Quaternion targetRotation, float duration, BBJuiceOptions options)
    {
        Transform tm = gameObject.transform;
        Space space = options.space;
        if (options.identifier == null) {
            options.Identifier ("rotation");
        }
        if (space == Space.Self) {
            yield return StartCoroutine (JuiceCoroutine(gameObject, (s) => { tm.localRotation = bbMath.Lerp(startRotation, targetRotation, s); }, duration, options));
        } else {
            yield return StartCoroutine (JuiceCoroutine(gameObject, (s) => { tm.rotation = bbMath.Lerp(startRotation, targetRotation, s); }, duration, options));
        }
    }


    public static Coroutine ScaleFrom(GameObject gameObject, Vector3 startScale, float duration)
    {
        if (Instance == null) {
            return null;
        }

        Vector3 targetScale = gameObject.transform.localScale;
        return Instance.StartCoroutine (Instance.ScaleCoroutine (gameObject, startScale, targetScale, duration, Options));
    }

    public static Coroutine ScaleFrom(GameObject gameObject, Vector3 startScale, float duration, BBJuiceOptions options)
    {
        if (Instance == null) {
            return null;
        }

        Vector3 targetScale = gameObject.transform.localScale;
        return Instance.StartCoroutine (Instance.ScaleCoroutine (gameObject, startScale, targetScale, duration, options));
    }

    public static Coroutine ScaleTo(GameObject gameObject, Vector3 targetScale, float duration)
    {
        if (Instance == null) {
            return null;
        }

        Vector3 startScale = gameObject.transform.localScale;
        return Instance.StartCoroutine (Instance.ScaleCoroutine (gameObject, startScale, targetScale, duration, Options));
    }

    public static Coroutine ScaleTo(GameObject gameObject, Vector3 targetScale, float duration, BBJuiceOptions options)
    {
        if (Instance == null) {
            return null;
        }

        Vector3 startScale = gameObject.transform.localScale;
        return Instance.StartCoroutine (Instance.ScaleCoroutine (gameObject, startScale, targetScale, duration, options));
    }

    IEnumerator ScaleCoroutine(GameObject gameObject, Vector3 startScale, Vector3 targetScale, float duration, BBJuiceOptions options)
    {
        Transform tm = gameObject.transform;
        if (options.identifier == null) {
            options.Identifier ("scale");
        }
        yield return StartCoroutine (JuiceCoroutine(gameObject, (s) => { tm.localScale = bbMath.Lerp(startScale, targetScale, s); }, duration, options));
    }

    //Rumble juices
    public static Coroutine RumblePosition(GameObject gameObject, Vector3 positionOffset, float duration, BBJuiceOptions options = null)
    {
        // Default options are created only when none are passed; caller options keep whatever
        // identifier they have.
        if (options == null) {
            options = Options.Identifier ("rumblePosition");
        }
        return Instance.StartCoroutine(Instance.RumblePositionCoroutine(gameObject, positionOffset, duration, options));
    }

    IEnumerator RumblePositionCoroutine(GameObject gameObject, Vector3 positionOffset, float duration, BBJuiceOptions options)
    {
        Transform tm = gameObject.transform;
        Space space = options.space;
        var originalPosition = (space == Space.Self) ? gameObject.transform.localPosition : gameObject.transform.position;

        //Disable kinematic while juicing if rigidbody is attached
        var storeKinematic = false;
        var body = gameObject.GetComponent<Rigidbody>();
        if (body != null) {
            storeKinematic = body.isKinematic;
            body.isKinematic = true;
        }
        //Juice-Juice-Juice!
        if (space == Space.Self) {
            // The shake is scaled by 1 - s, so it fades to nothing at the end; the position is
            // restored afterwards because the last random offset need not be exactly zero.
            yield return StartCoroutine(JuiceCoroutine(gameObject, (s) => { tm.localPosition = originalPosition + Vector3.Scale(UnityEngine.Random.insideUnitSphere, positionOffset * Mathf.Clamp01(1f - s)); }, duration, options));
            tm.localPosition = originalPosition;
        } else {
            yield return StartCoroutine(JuiceCoroutine(gameObject, (s) => { tm.position = originalPosition + Vector3.Scale(UnityEngine.Random.insideUnitSphere, positionOffset * Mathf.Clamp01(1f - s)); }, duration, options));
            tm.position = originalPosition;
        }

        if (body != null) {
            // This restore is reached only when the juice coroutine ends normally; if this
            // coroutine is stopped, isKinematic is not restored.
            body.isKinematic = storeKinematic;
        }
    }

    public static Coroutine RumbleRotation(GameObject gameObject, Vector3 rotationMagnitude, float duration, BBJuiceOptions options = null)
    {
        if (options == null) {
            options = Options.Identifier ("rumbleRotation");
        }
        return Instance.StartCoroutine(Instance.RumbleRotationCoroutine(gameObject, rotationMagnitude, duration, options));
    }

    IEnumerator RumbleRotationCoroutine(GameObject gameObject, Vector3 rotationMagnitude, float duration, BBJuiceOptions options)
    {
        Transform tm = gameObject.transform;
        Space space = options.space;
        // Euler angles are offset directly, so the shake is added in degrees per axis around the
        // original angles.
        var originalRotation = (space == Space.Self) ? gameObject.transform.localEulerAngles : gameObject.transform.eulerAngles;

        //Disable kinematic while juicing if rigidbody is attached
        var storeKinematic = false;
        var body = gameObject.GetComponent<Rigidbody>();
        if (body != null) {
            storeKinematic = body.isKinematic;
            body.isKinematic = true;
        }

        //Juice-Juice-Juice!
        if (space == Space.Self) {
            yield return StartCoroutine(JuiceCoroutine(gameObject, (s) => { tm.localEulerAngles = originalRotation + Vector3.Scale(UnityEngine.Random.insideUnitSphere, rotationMagnitude * Mathf.Clamp01(1f - s)); }, duration, options));
            tm.localEulerAngles = originalRotation;
        } else {
            yield return StartCoroutine(JuiceCoroutine(gameObject, (s) => { tm.eulerAngles = originalRotation + Vector3.Scale(UnityEngine.Random.insideUnitSphere, rotationMagnitude * Mathf.Clamp01(1f - s)); }, duration, options));
            tm.eulerAngles = originalRotation;
        }

        if (body != null) {
            body.isKinematic = storeKinematic;
        }
    }

    public static Coroutine RumbleScale(GameObject gameObject, Vector3 scaleMagnitude, float duration, BBJuiceOptions options = null)
    {
        if (options == null) {
            options = Options.Identifier ("rumbleScale");
        }
        return Instance.StartCoroutine(Instance.RumbleScaleCoroutine(gameObject, scaleMagnitude, duration, options));
    }

    IEnumerator RumbleScaleCoroutine(GameObject gameObject, Vector3 scaleMagnitude, float duration, BBJuiceOptions options)
    {
        Transform tm = gameObject.transform;
        var originalScale = tm.localScale;

        //Juice-Juice-Juice!
        yield return StartCoroutine(JuiceCoroutine(gameObject, (s) => { tm.localScale = originalScale + Vector3.Scale(UnityEngine.Random.insideUnitSphere, scaleMagnitude * Mathf.Clamp01(1f - s)); }, duration, options));
        tm.localScale = originalScale;
    }
    public static Coroutine RumbleScale(GameObject gameObject, float scaleMagnitude, float duration, BBJuiceOptions options = null)
    {
        if (options == null) {
            options = Options.Identifier ("rumbleScale");
        }
        return Instance.StartCoroutine(Instance.RumbleScaleCoroutine(gameObject, scaleMagnitude, duration, options));
    }

    IEnumerator RumbleScaleCoroutine(GameObject gameObject, float scaleMagnitude, float duration, BBJuiceOptions options)
    {
        Transform tm = gameObject.transform;
        var originalScale = tm.localScale;

        //Juice-Juice-Juice!
        yield return StartCoroutine(JuiceCoroutine(gameObject, (s) => { tm.localScale = originalScale + Vector3.one * UnityEngine.Random.value * scaleMagnitude * Mathf.Clamp01(1f - s); }, duration, options));
        tm.localScale = originalScale;
    }
    #endregion

    #region Lowlevel juice methods

    IEnumerator JuiceCoroutine(object juiceObject, JuiceFunction juice, float duration, BBJuiceOptions options)
    {
        // Juice has not been defined
        if (juice == null) {
            Debug.LogWarning ("Juice Delegate has not been defined, stopping Juice", juiceObject as UnityEngine.Object);
            yield break;
        }

        // Wait for BBJuice.Start() to be executed to enque logged juices launched before BBJuice has been initialized
        while (!started) {
            // Juices requested before Start are stored and this coroutine ends; Start replays them
            // with new coroutines, so the Coroutine returned to the caller does not track the
            // replayed juice.
            if (loggedJuices == null) {
                loggedJuices = new List<JuiceLog>();
            }

            loggedJuices.Add (new JuiceLog(juiceObject, juice, duration, options));
            yield break;
        }

        // Use default options if no options have been declared
        if (options == null) {
            // This default is applied after queuing, so a queued juice keeps a null options value
            // until Start replays it.
            options = Options;
        }

        // Stop Juices before starting new juice
        if (options.stopAllJuices) {
            // Stopping and skipping run before this juice is added to the list, so they affect
            // only earlier juices and never this one.
            StopAll(juiceObject, options.stopIdentifier);
        }

        // Skip Juices before starting new juice
        if (options.skipAllJuices) {
            SkipAll(juiceObject, options.skipIdentifier);
        }

        // Add the extra juice function call for this juice instantiation
        if (options.extraJuice != null) {
            // Adding extraJuice to the delegate means each step calls both functions with the same
            // value.
            juice += options.extraJuice;
        }

        // Skip the juice tween if no duration has been declared
        if (duration <= 0) {
            // With a zero or negative duration the end value is applied at once, untweened and
            // before callbackStart, and the instance is never added to the list, so it cannot be
            // stopped, skipped or queried.
            juice (1);

            // Comparing with Equals(null) also catches a Unity object that has been destroyed but
            // whose reference is still held.
            if (juiceObject != null && !juiceObject.Equals(null)) {

                if (options.callbackStart != null) {
                    options.callbackStart (juiceObject);
                }

                if (options.delay > 0) {
                    float delayTime = 0;
                    while (delayTime < options.delay) {
                        yield return options.wait();

                        options.timeFunction (ref delayTime, 1f);
                    }
                }

                if (options.callbackDelay != null) {
                    options.callbackDelay (juiceObject);
                }

                if (options.delayEnd > 0) {
                    float delayTime = 0;
                    while (delayTime < options.delayEnd) {
                        yield return options.wait();

                        options.timeFunction (ref delayTime, 1f);
                    }
                }

                if (options.callbackEnd != null) {
                    options.callbackEnd (juiceObject);
                }

                // Play end events
                if (options.events != null) {
                    for (int i = 0; i < options.events.Count; ++i) {
                        // On the zero-duration path every event fires in its stored order,
                        // whatever its time, and absolute times are not converted.
                        options.events [i].callback (juiceObject);
                    }
                }
            }
        } 
        else {
            float phase = 0f;
            float modifiedPhase = 0f;
            // The time function adds delta times invDuration to phase, so a duration of 2 seconds
            // at 60 frames per second advances phase by about 0.0083 each frame.
            float invDuration = 1f / duration;
            BBJuiceInstance juiceInstance = new BBJuiceInstance(juiceObject, juice, options);

            if (juices == null) {
                juices = new List<BBJuiceInstance> ();
            }
            juices.Add (juiceInstance);
            // The identifier is set after the instance is added, so StopAll and SkipAll by
            // identifier only match once this line has run.
            juiceInstance.identifier = options.identifier;

            float zero = 0, one = 1;
            bool oddPhase = false;
            int loops = 0;
            int nextEvent = -1;

            // Prepare event times and sort them
            if (options.events != null) {
                for (int i=0; i < options.events.Count; ++i)
                {
                    if (options.events [i].absolute) {
                        // Absolute event times are in seconds and become fractions of the duration
                        // here; 0.5 seconds on a 2 second juice becomes 0.25. The flag is cleared
                        // so reusing the same options does not divide again.
                        options.events [i].time /= duration;
                        options.events [i].absolute = false;
                    }

                    if (options.events [i].time > 1) {
                        Debug.Log (string.Format ("BBJuice event {0} won't be called because it falls outside the 0..1 range.", options.events [i].callback));
                    }
                }

                // Events beyond the end of the juice or without a callback are removed from the
                // shared list, so the options object is changed for every later use.
                options.events.RemoveAll (a => a.time > 1 || a.callback == null);
                options.events.Sort ((a, b) => {
                    return a.time.CompareTo (b.time);
                });

                nextEvent = 0;
            }

            // Run the first Juice at 0
            juice (options.tween(ref zero));

            // Start juice
            if (options.callbackStart != null) {
                options.callbackStart (juiceObject);
            }

            // The delay loop advances delayTime with invDuration 1, so it counts seconds (or
            // whatever unit the time function yields) rather than phase; a skip or stop issued
            // during the delay is only acted on after the whole delay has elapsed.
            if (options.delay > 0) {
                float delayTime = 0;
                while (delayTime < options.delay) {
                    yield return options.wait();

                    options.timeFunction (ref delayTime, 1f);
                }
            }

            // A juice skipped during the start delay jumps straight to the raw value 1 without
            // passing through the tween, then falls through to prepareEnd where the tweened end
            // value is applied again and end callbacks fire.
            if (juiceInstance.juiceState == BBJuiceInstance.State.Skipped) {
                juice (1);
            } else if (juiceInstance.juiceState != BBJuiceInstance.State.Stopped) {

                if (options.callbackDelay != null) {
                    options.callbackDelay (juiceObject);
                }

                // Juice
                while (phase < 1) {
                    yield return options.wait ();


                    // Stop Juice
                    if (options.cancelOn != null && options.cancelOn ()) {
                        // Cancelling jumps past prepareEnd, so callbackEnd and the remaining
                        // events never fire; only callbackStopped runs before the instance is
                        // removed.
                        goto juiceCleanup;     // Juice has been cancelled, stop this juice
                    }

                    // Pause Juicing
                    if (options.pauseOn != null && options.pauseOn()) {
                        juiceInstance.juiceState = BBJuiceInstance.State.Paused;

                        // While paused this loop yields plain frames rather than options.wait(),
                        // and phase is not advanced, so paused time does not count toward the
                        // duration.
                        while (options.pauseOn())
                        {
                            yield return null;  // Wait a frame

                            // Check whether we should break out of the pause
                            if (juiceInstance.juiceState == BBJuiceInstance.State.Stopped) {
                                goto juiceCleanup;  // Juice has ended, stop this juice
                            } else if(juiceInstance.juiceState == BBJuiceInstance.State.Skipped) {
                                goto prepareEnd;    // Juice has been passed, prepare juice end
                            }
                        }

                        // Onky reset to running when the juice object has been paused or is in the middle of pausing
                        if (juiceInstance.juiceState == BBJuiceInstance.State.Paused) {
                            juiceInstance.juiceState = BBJuiceInstance.State.Running;
                        }
                    }

                    // Cancel Juice if juice object reference has been destroyed
                    if (juiceObject == null || juiceObject.Equals(null)) {
                        // Breaking here rather than jumping skips the delayEnd callbacks but still
                        // reaches prepareEnd; callbackEnd is guarded there so it is not invoked on
                        // a destroyed Unity object.
                        break;  // Juice object has been destroyed, end juice
                    }

                    if (juiceInstance.juiceState == BBJuiceInstance.State.Running) {

                        // Step juice phase
                        options.timeFunction (ref phase, invDuration);
                        // Clamping keeps phase at exactly 1 on the last step, so the final frame
                        // lands on the target value even when the last time delta overshoots; for
                        // example 0.95 plus 0.1 becomes 1.
                        phase = Mathf.Clamp01 (phase);

                        // Fire event if applicable
                        if (nextEvent >= 0) {

                            // Fire events for this phase
                            while (nextEvent >= 0 && options.events [nextEvent].time <= phase) {
                                options.events [nextEvent].callback (juiceObject);
                                ++nextEvent;

                                // Prevent indexing outside the array
                                if (nextEvent >= options.events.Count) {
                                    // Setting nextEvent to -1 marks all events as fired; on a loop
                                    // the index is not reset, so events fire only during the first
                                    // pass.
                                    nextEvent = -1;
                                    break;
                                }
                            }
                        }

                        // Modified phase to allow for juice looping behavior
                        if (options.loopType == BBJuiceLoopType.PingPong && oddPhase) {
                            // On the odd half of a ping-pong, the phase is mirrored so the tween
                            // runs from 1 back to 0; for example phase 0.25 becomes 0.75.
                            modifiedPhase = 1f - phase;
                        }
                        else {
                            modifiedPhase = phase;
                        }

                        // Run juice function
                        juice (options.tween(ref modifiedPhase));

                        juiceInstance.juiceValue = phase;
                    }
                    else if (juiceInstance.juiceState == BBJuiceInstance.State.Stopped) {
                        goto juiceCleanup;  // Juice was stopped, stop this juice immediately
                    }
                    else if (juiceInstance.juiceState == BBJuiceInstance.State.Skipped) {
                        goto prepareEnd;    // Juice was skipped, prepare juice end
                    }

                    // Stop juice if cancel has been defined as true
                    if (options.cancelOn != null && options.cancelOn ()) {
                        goto juiceCleanup;
                    }

                    // Reaching 1 restarts the phase at 0 for Loop and PingPong; with Once the
                    // outer while ends because phase is no longer below 1.
                    if (phase >= 1f && options.loopType != BBJuiceLoopType.RunOnce)
                    {
                        if (options.loopType == BBJuiceLoopType.Loop) {
                            phase = 0;
                        }
                        else if (options.loopType == BBJuiceLoopType.PingPong) {
                            // Switch behavior back to regular updates..otherwise the decrement is running too fast
                            oddPhase = !oddPhase;
                            phase = 0;
                        }

                        // Count loops
                        if (options.loops > 0) {
                            ++loops;

                            // Break out if received desired loop count
                            if (loops >= options.loops) {
                                break;
                            }
                        }

                        if (options.callbackLoop != null) {
                            options.callbackLoop (juiceObject);
                        }

                        // Check for delayLoopFunction
                        if (options.delayLoopFunction != null) {
                            // delayLoopFunction overwrites options.delayLoop, so the new value
                            // also stays in the shared options object for later passes.
                            options.delayLoop = options.delayLoopFunction (loops);
                        }

                        if (options.delayLoop > 0) {
                            // The loop delay waits in scaled seconds, ignoring
                            // options.timeFunction, and pauses or cancels are not checked until it
                            // ends.
                            yield return new WaitForSeconds(options.delayLoop);

                            // Check if juice has been skipped in the meantime
                            if (juiceInstance.juiceState == BBJuiceInstance.State.Skipped) {
                                goto prepareEnd;
                            }
                            else if (juiceInstance.juiceState == BBJuiceInstance.State.Stopped) {
                                goto juiceCleanup;
                            }
                        }
                    }
                }

                // End Juice
                if (juiceInstance.juiceState == BBJuiceInstance.State.Running && options.callbackDelayEnd != null) {
                    options.callbackDelayEnd (juiceObject);
                }

                if (options.delayEnd > 0) {
                    yield return new WaitForSeconds(options.delayEnd);
                }

                // Wait until we have resumed before playing end
                while (juiceInstance.juiceState == BBJuiceInstance.State.Paused) {
                    yield return null;
                }
            }

prepareEnd:
            // Finish off juice on next frame
            if (juiceInstance.juiceState == BBJuiceInstance.State.Running || juiceInstance.juiceState == BBJuiceInstance.State.Skipped) {

                if (juiceInstance.juiceState == BBJuiceInstance.State.Skipped) {
                    // A skip forces the tweened end value; with PingPong this lands on 1 even if
                    // the odd half would have ended on 0.
                    juice (options.tween(ref one));

                    // Callback on all events which haven't occured yet
                    if (nextEvent >= 0 && options.events != null) {
                        for (int i = nextEvent; i < options.events.Count; ++i) {
                            // Events at or before the current phase have already fired, so only
                            // the later ones are replayed to keep each event firing once.
                            if (options.events [i].time > phase) {
                                options.events [i].callback (juiceObject);
                            }
                        }
                    }
                }

                if (options.callbackEnd != null && juiceObject != null && !juiceObject.Equals(null)) {
                    options.callbackEnd (juiceObject);
                }
            }

juiceCleanup:
            // Juice has ended
            if (options.callbackStopped != null) {
                options.callbackStopped (juiceObject);
            }

            // The instance is removed by reference, so several juices on the same object with the
            // same identifier do not remove each other.
            juices.RemoveAll (s => s == juiceInstance);
        }
    }
    #endregion

    #region Yield Instructions
    public static YieldInstruction WaitDelta()
    {
#pragma warning disable 618
        // A null yield makes the coroutine resume on the next frame.
        return null;
#pragma warning restore 618
    }
    public static YieldInstruction WaitLateDelta() { return new WaitForEndOfFrame(); }
    public static YieldInstruction WaitFixedDelta() { return new WaitForFixedUpdate(); }
    #endregion

    #region Time Delta Functions

    public static void TimeDelta(ref float timeValue, float invDuration)
    {
        // Scaled delta time makes the juice slow down or freeze with Time.timeScale; the unscaled
        // variant keeps running while the game is paused.
        timeValue += Time.deltaTime * invDuration;
    }

    public static void TimeUnscaledTimeDelta(ref float timeValue, float invDuration)
    {
        timeValue += Time.unscaledDeltaTime * invDuration;
    }

    public static void TimeFixedDelta(ref float timeValue, float invDuration)
    {
        // The fixed step suits a wait of WaitFixedDelta, where one step is taken per physics
        // update.
        timeValue += Time.fixedDeltaTime * invDuration;
    }
    #endregion

    #region tween function
    public static float TweenLinear(ref float time)
    {
        return time;
    }

    public static float TweenSmoothStep(ref float time)
    {
        return time = Mathf.SmoothStep (0f, 1f, time);
    }

    public static float TweenBackIn(ref float time)
    {
        // A zero overshoot selects the standard default value inside the two-argument overload.
        return time = TweenBackIn (time, 0f);
    }

    public static float TweenBackIn(float time, float s)
    {
        if (s == 0) {
            // Juice has had a splash of overshoot
            s = 1.70158f;
        }

        float c = 1;
        // time/=1 changes nothing; the overshoot makes the value dip below 0 early in the curve.
        float t = time/=1;
        return c*t*time*((s+1)*time - s);
    }

    public static float TweenBackOut(ref float time)
    {
        return time = TweenBackOut (time, 0f);
    }

    public static float TweenBackOut(float time, float s)
    {
        if (s == 0) {
            // Juice has had a splash of overshoot
            s = 1.70158f;
        }

        float c = 1;
        float t = time/=1;
        float a = time = (t-1);
        float b = (a*time*((s+1)*time + s) + 1);
        return c*b;
    }

    public static float TweenBackInOut(ref float time)
    {
        return time = TweenBackInOut (time, 0f);
    }

    public static float TweenBackInOut(float time, float s)
    {
        if (s == 0) {
            // Juice has had a splash of overshoot
            s = 1.70158f;
        }

        if ((time /= 0.5f) < 1f) {
            // The overshoot is scaled in each half so the in-out curve overshoots by a similar
            // amount to the single curves.
            s *= 1.525f;
            return 0.5f*(time*time*((s+1)*time - s));
        }
        time -= 2f;
        s *= 1.525f;
        return 0.5f*(time*time*((s+1)*time + s) + 2f);
    }

    public static float TweenBounceOut(ref float time)
    {
        float c = 1;
        float t = time;

        // The breakpoints split the curve into four parabolas whose peaks, 1, 0.75, 0.9375 and
        // 0.984375, are the bounces; an input of 1 gives 1.
        if (time < 0.36363637f) {
            return time = c*(7.5625f*t*t);
        } else {
            if (time < 0.72727275f) {
                float a = (time = (t - 0.54545456f));
                return time = c*(7.5625f*time*a + 0.75f);
            } else {
                if (time < 0.9090909090909091) {
                    float a = ((time = (t - 0.8181818f)));
                    return time = c*(7.5625f*time*a + 0.9375f);
                }
            }
        }

        float a1 = ((time = (t - 0.95454544f)));
        return time = c*(7.5625f*time*a1 + 0.984375f);
    }

    public static float TweenBounceIn(ref float time)
    {
        float c = 1;
        time = 1f - time;
        // Bounce-in mirrors bounce-out in both time and value.
        return time = c - TweenBounceOut(ref time);
    }

    public static float TweenBounceInOut(ref float time)
    {
        if (time < 0.5f) {
            time = time*2;
            return time = TweenBounceIn(ref time) * 0.5f;
        } else {
            time = time*2 - 1;
            return time = TweenBounceOut(ref time)*0.5f + 0.5f;
        }

    }

    public static float TweenCircIn(ref float time)
    {
        float c = 1;
        return time = -c*(Mathf.Sqrt(1f - time*time) - 1f);

    }

    public static float TweenCircOut(ref float time)
    {
        float c = 1;
        return time = c*Mathf.Sqrt(1f - (time = (time/1f) - 1f)*time);
    }

    public static float TweenCircInOut(ref float time)
    {
        if ((time = (time/0.5f)) < 1f) {
            return time = -0.5f*(Mathf.Sqrt(1f - time*time) - 1f);
        }
        time -= 2f;
        return time = 0.5f*(Mathf.Sqrt(1f - time*time) + 1f);
    }

    public static float TweenCubicIn(ref float time)
    {
        float c = 1;
        return time = c*time*time*time;
    }

    public static float TweenCubicOut(ref float time)
    {
        float c = 1;
        return time = c*((time = (time/1f) - 1f)*time*time + 1f);
    }

    public static float TweenCubicInOut(ref float time)
    {
        if ((time = (time/0.5f)) < 1f) {
            return time = 0.5f*time*time*time;
        }
        time -= 2f;
        return time = 0.5f*(time*time*time + 2f);
    }

    public static float TweenElasticIn(ref float time)
    {
        return time = TweenElasticIn(time, 0f, 0.3f);
    }

    public static float TweenElasticIn(float time, float a, float p)
    {
        float s = 0;
        // The exact ends are returned directly so the curve starts at 0 and ends at 1 despite the
        // oscillation.
        if (time == 0f) {
            return 0f;
        }
        float c = 1;
        if (time == 1f) {
            return c;
        }
        if (p == 0) {
            // Juice is elastic when it tweens
            p = 0.3f;
        }
        if (a == 0 || a < Mathf.Abs(c)) {
            a = c;
            s = p/4f;
        } else {
            s = p/(2f*Mathf.PI)*Mathf.Asin(c/a);
        }
        float c2 = a;
        float t = time-=1f;
        // For inputs inside 0..1 the exponent 10(t-1) is negative, so the oscillation grows toward
        // the end.
        return -(c2 * Mathf.Pow(2f, 10f*t) * Mathf.Sin((time*c - s)*(2f*Mathf.PI)/p));
    }

    public static float TweenElasticOut(ref float time)
    {
        return time = TweenElasticOut(time, 0f, 0.3f);
    }

    public static float TweenElasticOut(float time, float a, float p)
    {
        float s = 0;
        if (time == 0f) {
            return 0f;
        }
        float c = 1;
        if (time == 1f) {
            return c;
        }
        if (p == 0) {
            // Juice is elastic when it tweens
            p = 0.3f;
        }
        if (a == 0 || a < Mathf.Abs(c)) {
            a = c;
            s = p/4f;
        } else {
            s = p/(2f*Mathf.PI)*Mathf.Asin(c/a);
        }
        return a*Mathf.Pow(2f, -10f*time)*Mathf.Sin((time*c - s)*(2f*Mathf.PI)/p) + c;
    }

    public static float TweenElasticInOut(ref float time)
    {
        return time = TweenElasticInOut(time, 0f, 0.3f);
    }

    public static float TweenElasticInOut(float time, float a, float p)
    {
        float s = 0;
        if (time == 0f) {
            return 0f;
        }
        // After doubling, an input of 1 becomes 2, which is returned as the end value.
        if ((time = time/0.5f) == 2f) {
            return 1f;
        }
        if (p == 0) {
            // Juice is elastic when it tweens
            p = 0.3f*1.5f;
        }
        if (a == 0 || a < Mathf.Abs(1f)) {
            a = 1;
            s = p/4f;
        } else {
            s = p/(2f*Mathf.PI)*Mathf.Asin(1f/a);
        }
        if (time < 1f) {
            time -= 1f;
            return -0.5f*(a * Mathf.Pow(2f, 10f*time) * Mathf.Sin((time*1f-s)*(2f*Mathf.PI)/p));
        }
        time -= 1f;
        return a * Mathf.Pow(2f, -10f*time) * Mathf.Sin((time*1f-s)*(2f*Mathf.PI)/p) * 0.5f + 1f;
    }

    public static float TweenExpoIn(ref float time)
    {
        float c = 1;
        // 2^(10(t-1)) is about 0.001 at t = 0, so 0 is returned exactly.
        return time = (time == 0) ? 0 : c*Mathf.Pow(2f, 10f*(time/1f - 1f));
    }

    public static float TweenExpoOut(ref float time)
    {
        float c = 1;
        return time = (time == 1) ? 1 : c*(-Mathf.Pow(2f, -10f*time/1f) + 1f);
    }

    public static float TweenExpoInOut(ref float time)
    {
        // The exact ends are returned so the curve does not stop short, since the formula gives
        // about 0.0005 and 0.9995 there.
        if (time == 0 || time == 1) return time;

        if ((time /= 0.5f) < 1f) {
            return time = 0.5f*Mathf.Pow(2f, 10f*(time - 1f));
        }
        time -= 1f;
        return time = 0.5f*(-Mathf.Pow(2f, -10f*time) + 2f);
    }

    public static float TweenQuadIn(ref float time)
    {
        float c = 1;
        return time = c*time*time;
    }

    public static float TweenQuadOut(ref float time)
    {
        float c = 1;
        return time = -c*time*(time - 2f);
    }

    public static float TweenQuadInOut(ref float time)
    {
        if ((time /= 0.5f) < 1f) {
            return time = 0.5f*time*time;
        }
        --time;
        return time = -0.5f*(time*(time - 2f) - 1f);
    }

    public static float TweenQuartIn(ref float time)
    {
        float c = 1;
        return time = c*time*time*time*time;
    }

    public static float TweenQuartOut(ref float time)
    {
        float c = 1;
        return time = -c*((time = time/1f - 1f)*time*time*time - 1f);
    }

    public static float TweenQuartInOut(ref float time)
    {
        if ((time /= 0.5f) < 1f) {
            return time = 0.5f*time*time*time*time;
        }
        time -= 2f;
        return time = -0.5f*(time*time*time*time - 2f);
    }

    public static float TweenQuintIn(ref float time)
    {
        float c = 1;
        return time = c*time*time*time*time*time;
    }

    public static float TweenQuintOut(ref float time)
    {
        float c = 1;
        return time = c*((time = time/1f - 1f)*time*time*time*time + 1f);
    }

    public static float TweenQuintInOut(ref float time)
    {
        if ((time /= 0.5f) < 1f) {
            return time = 0.5f*time*time*time*time*time;
        }
        time -= 2f;
        return time = 0.5f*(time*time*time*time*time + 2f);
    }

    public static float TweenSineIn(ref float time)
    {
        float c = 1;
        return time = -c*Mathf.Cos(time/1f*(Mathf.PI/2)) + c;
    }

    public static float TweenSineOut(ref float time)
    {
        float c = 1;
        return time = c*Mathf.Sin(time/1f*(Mathf.PI/2));
    }

    public static float TweenSineInOut(ref float time)
    {
        float c = 1;
        return time = -c/2*(Mathf.Cos(Mathf.PI*time/1f) - 1);
    }
    #endregion

    #region unity

    /// <summary>
    /// Raises the application quit event.
    /// </summary>
    void OnApplicationQuit() {
        appClosing = true;
    }

    /// <summary>
    /// Raises the awake event.
    /// </summary>
    void Awake ()
    {
        // A BBJuice already stored as the instance is kept; a second component still runs but is
        // not used by the static methods.
        if (instance == null) {
            instance = this;
        }

        Validate ();

        if (juices == null) {
            juices = new List<BBJuiceInstance> ();
        }

        // Juices started before Start are queued by JuiceCoroutine while this is false.
        started = false;
    }

    /// <summary>
    /// Raises the start event.
    /// Executes Juices called before BBJuice.Start() has been called.
    /// </summary>
    void Start() {
        started = true;

        if (loggedJuices != null) {
            loggedJuices.ForEach (l => {
                // The queued juices start in the order they were requested.
                StartCoroutine(JuiceCoroutine(l.juiceObject, l.juice, l.duration, l.options));
            });

            // The list is static, so it is cleared after replaying to stop a later instance from
            // running the same juices again.
            loggedJuices.Clear ();
        }
    }
    #endregion
    
    /// <summary>
    /// State reference for the current juice on an object
    /// </summary>
    public class BBJuiceInstance {
        /// <summary>
        /// The reference to any object
        /// </summary>
        /// <value>The juice object.</value>
        public object juiceObject;

        /// <summary>
        /// Current value for the running juice
        /// </summary>
        float _juiceValue;

        /// <summary>
        /// Old value for the running juice
        /// </summary>
        float _juiceLastValue;

        /// <summary>
        /// Reference to the juice function taking place on the juiceObject
        /// </summary>
        /// <value>The juice.</value>
        public JuiceFunction juice;

        /// <summary>
        /// The juice options used for the juice
        /// </summary>
        /// <value>The options.</value>
        public BBJuiceOptions options;

        /// <summary>
        /// The juce instance's state
        /// </summary>
        State _juiceState;

        /// <summary>
        /// A string version of the <see cref="juiceObject"/> variable.
        /// </summary>
        string _juiceObjectName;

        /// <summary>
        /// Identifier for a group of Juices or browsing
        /// </summary>
        public string identifier;

        /// <summary>
        /// Juice states for the juice instance
        /// </summary>
        public enum State
        {
            Running, Paused, Stopped, Skipped
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BBJuiceInstance"/> class.
        /// </summary>
        /// <param name="juiceObject">Juice object.</param>
        /// <param name="juice">Juice.</param>
        /// <param name="options">Options.</param>
        public BBJuiceInstance(object juiceObject, JuiceFunction juice, BBJuiceOptions options)
        {
            this.juiceObject = juiceObject;
            this.juice = juice;
            this.juiceState = State.Running;
            this._juiceValue = 0;
            this._juiceLastValue = 0;
            this.options = options;
        }


        public float juiceValue {
            get {
                return _juiceValue;
            }
            set {
                // Each set keeps the previous value, so juiceLastValue trails juiceValue by one
                // frame.
                _juiceLastValue = _juiceValue;
                _juiceValue = value;
            }
        }

        public float juiceLastValue {
            get {
                return _juiceLastValue;
            }
        }

        public string juiceObjectName {
            get {
                // The name is fetched once and cached; a destroyed or non-Unity object shows as
                // ANONYMOUS.
                if (String.IsNullOrEmpty(_juiceObjectName)) {
                    var obj = juiceObject as UnityEngine.Object;
                    _juiceObjectName = (obj == null) ? "ANONYMOUS" : obj.name;
                }

                return _juiceObjectName;
            }
        }

        public State juiceState {
            get {
                return _juiceState;
            }
            set {
                _juiceState = value;
            }
        }

        /// <summary>
        /// Returns whether this current juice is juicing or not.
        /// </summary>
        /// <value><c>true</c> if this instance is juicing; otherwise, <c>false</c>.</value>
        public bool IsJuicing {
            get {
                // Stopped and Skipped instances stay in the list until their coroutine finishes,
                // but no longer count as juicing.
                return (juiceState == State.Running || juiceState == State.Paused);
            }
        }
    }

    /// <summary>
    /// Juice log.
    /// </summary>
    public class JuiceLog
    {
        public object juiceObject;
        public JuiceFunction juice;
        public float duration;
        public BBJuiceOptions options;

        public JuiceLog(object juiceObject, JuiceFunction juice, float duration, BBJuiceOptions options)
        {
            this.juiceObject = juiceObject;
            this.juice = juice;
            this.duration = duration;
            this.options = options;
        }
    }
}
