/*
 * Collects the settings for one juice run as a fluent builder. Every setter writes one or more
 * fields and returns the same instance, so calls chain, as in new
 * BBJuiceOptions().Delay(0.5f).TweenQuadIn().Loop(3). The constructor fills in defaults that the
 * setters then overwrite. The exceptions are the callback and extra-juice setters, which add to
 * multicast delegates, and the named easing setters, which append to the tween chain instead of
 * replacing it. Combined setters such as Single and UseFixedUpdate just repeat the single-field
 * setters, so for plain fields the last call in a chain wins.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class BBJuiceOptions {
    /// <summary>
    /// The two DelayLoop overloads store delayLoop and delayLoopFunction side by side, so setting
    /// one leaves the other untouched.
    /// </summary>
    public float delay, delayEnd, delayLoop;
    public BBJuiceDelayLoopFunction delayLoopFunction;
    public float time;
    public BBJuiceLoopType loopType;
    /// <summary>
    /// Callback fields start null and their setters only extend them with +=, so one chain can
    /// register several handlers per callback. The constructor never assigns callbackDelayEnd, so
    /// it stays null until CallbackDelayEnd is called.
    /// </summary>
    public BBJuice.JuiceCallback callbackDelay;
    public BBJuice.JuiceCallback callbackStart;
    public BBJuice.JuiceCallback callbackDelayEnd;
    public BBJuice.JuiceCallback callbackEnd;
    public BBJuice.JuiceCallback callbackStopped;
    public BBJuice.JuiceCallback callbackLoop;

    public BBJuice.JuiceBoolFunction pauseOn, cancelOn;
    public BBJuice.JuiceTween tween;
    public BBJuice.JuiceTime timeFunction;  
    public BBJuice.JuiceFunction extraJuice;
    public BBJuice.JuiceWait wait;  
    public Space space;

    /// <summary>
    /// Stop() and Skip() without an argument leave stopIdentifier and skipIdentifier at their
    /// earlier value, null by default, and set only the matching all-juices flag.
    /// </summary>
    public string identifier;
    public bool stopAllJuices;
    public string skipIdentifier;
    public bool skipAllJuices;
    public string stopIdentifier;

    public AnimationCurve curve;    
    /// <summary>
    /// Stays null until the first EventRelative or EventAbsolute call creates the list.
    /// </summary>
    public List<BBJuiceEvent> events;
    /// <summary>
    /// Only Loop(int), PingPong(int) and RunOnce change this count, so Loop() or PingPong() alone
    /// keep -1 or an earlier count.
    /// </summary>
    public int loops;

        public BBJuiceOptions() {
        delay = 0;
        delayEnd = 0;
        delayLoop = 0;
        time = 0;
        loops = -1;

        loopType = BBJuiceLoopType.RunOnce;
        callbackDelay = null;
        callbackEnd = null;
        callbackStopped = null;
        callbackStart = null;
        callbackLoop = null;
        // The default tween is a delegate holding TweenLinear alone. The named easing setters
        // append to it, so linear stays the first entry of any chain built without ClearTween or
        // Tween.
        tween = new BBJuice.JuiceTween(BBJuice.TweenLinear);
        stopAllJuices = false;
        stopIdentifier = null;
        skipAllJuices = false;
        skipIdentifier = null;
        pauseOn = null;
        cancelOn = null;
        space = Space.World;
        // Both timing choices default to ordinary per-frame delta. Wrapping WaitDelta in a
        // JuiceWait here targets the same method that WaitDelta() later assigns as a method group.
        timeFunction = BBJuice.DefaultTimeDelta;
        wait = new BBJuice.JuiceWait(BBJuice.WaitDelta);
        extraJuice = null;
    }       


    public BBJuiceOptions Delay(float delay) {
        this.delay = delay;     
        return this;
    }   

    public BBJuiceOptions DelayEnd(float delayEnd) {
        this.delayEnd = delayEnd;       
        return this;
    }   

    public BBJuiceOptions DelayLoop(float delayLoop) {
        this.delayLoop = delayLoop;     
        return this;
    }   
    
    public BBJuiceOptions DelayLoop(BBJuiceDelayLoopFunction delayLoopFunction) {
        this.delayLoopFunction = delayLoopFunction;     
        return this;
    }
    
    public BBJuiceOptions CallbackDelay(BBJuice.JuiceCallback callback) {
        // Using += on a null delegate yields the handler itself, so the first registration needs
        // no null check. Passing the same handler twice adds it twice, and it then runs twice.
        callbackDelay += callback;      
        return this;
    }   

    public BBJuiceOptions CallbackLoop(BBJuice.JuiceCallback callback) {
        callbackLoop += callback;       
        return this;
    }   

    public BBJuiceOptions CallbackEnd(BBJuice.JuiceCallback callback) {
        callbackEnd += callback;        
        return this;
    }   

    public BBJuiceOptions CallbackDelayEnd(BBJuice.JuiceCallback callback) {
        callbackDelayEnd += callback;       
        return this;
    }   

    public BBJuiceOptions CallbackStart(BBJuice.JuiceCallback callback) {
        callbackStart += callback;      
        return this;
    }   

    public BBJuiceOptions CallbackStopped(BBJuice.JuiceCallback callback) {
        callbackStopped += callback;        
        return this;
    }   

    /// <summary>
    /// Combines the same way as the callbacks, so several extra functions can accumulate.
    /// </summary>
    public BBJuiceOptions ExtraJuice(BBJuice.JuiceFunction juice) {
        extraJuice += juice;        
        return this;
    }   

    /// <summary>
    /// Creates the list lazily and appends in call order without sorting. The false flag is the
    /// only difference from EventAbsolute, which passes true.
    /// </summary>
    public BBJuiceOptions EventRelative(float eventTime, BBJuice.JuiceCallback callback) {
        if (events == null) {
            events = new List<BBJuiceEvent>();
        }
        events.Add(new BBJuiceEvent (eventTime, callback, false));
        return this;
    }   

    public BBJuiceOptions EventAbsolute(float eventTime, BBJuice.JuiceCallback callback) {
        if (events == null) {
            events = new List<BBJuiceEvent>();
        }
        events.Add(new BBJuiceEvent (eventTime, callback, true));
        return this;
    }   

    public BBJuiceOptions Identifier(string identifier) {
        this.identifier = identifier;       
        return this;
    }   

    /// <summary>
    /// Sets only the flag. Any stopIdentifier from an earlier Stop(string) or Single call stays in
    /// place.
    /// </summary>
    public BBJuiceOptions Stop() {
        stopAllJuices = true;       
        return this;
    }   

    public BBJuiceOptions Stop(string identifier) {
        stopAllJuices = true;       
        stopIdentifier = identifier;        
        return this;
    }   


    /// <summary>
    /// Uses one string as both identifier and stopIdentifier, which equals calling Identifier(id)
    /// followed by Stop(id).
    /// </summary>
    public BBJuiceOptions Single(string identifier) {
        this.identifier = identifier;       
        stopAllJuices = true;       
        stopIdentifier = identifier;        
        return this;
    }   

    /// <summary>
    /// Mirrors Stop(): it sets only the flag and keeps any earlier skipIdentifier.
    /// </summary>
    public BBJuiceOptions Skip() {
        skipAllJuices = true;       
        return this;
    }   

    public BBJuiceOptions Skip(string identifier) {
        skipAllJuices = true;       
        skipIdentifier = identifier;        
        return this;
    }   

    /// <summary>
    /// Plain assignment, unlike the callbacks, so only the last predicate passed to CancelOn or
    /// PauseOn is kept.
    /// </summary>
    public BBJuiceOptions CancelOn(BBJuice.JuiceBoolFunction cancelOn) {
        this.cancelOn = cancelOn;       
        return this;
    }   

    public BBJuiceOptions PauseOn(BBJuice.JuiceBoolFunction pauseOn) {
        this.pauseOn = pauseOn;     
        return this;
    }   
    
    /// <summary>
    /// Changes only the loop type. The loop count stays whatever it was, -1 from the constructor
    /// unless set earlier.
    /// </summary>
    public BBJuiceOptions Loop() {
        loopType = BBJuiceLoopType.Loop;        
        return this;
    }   

    public BBJuiceOptions PingPong() {
        loopType = BBJuiceLoopType.PingPong;        
        return this;
    }   

    public BBJuiceOptions Loop(int loops) {
        loopType = BBJuiceLoopType.Loop;        
        this.loops = loops;     
        return this;
    }   

    public BBJuiceOptions PingPong(int loops) {
        loopType = BBJuiceLoopType.PingPong;        
        this.loops = loops;     
        return this;
    }   

    /// <summary>
    /// Also sets loops to 0, whereas the constructor pairs the same RunOnce type with -1.
    /// </summary>
    public BBJuiceOptions RunOnce() {
        loopType = BBJuiceLoopType.RunOnce;     
        loops = 0;      
        return this;
    }   

    /// <summary>
    /// Restores the constructor's linear-only tween and drops every easing appended since.
    /// </summary>
    public BBJuiceOptions ClearTween() {
        tween = new BBJuice.JuiceTween(BBJuice.TweenLinear);        
        return this;
    }   
    
    /// <summary>
    /// Replaces the whole chain with the given delegate, which may itself be multicast.
    /// </summary>
    public BBJuiceOptions Tween(BBJuice.JuiceTween tween) {
        this.tween = tween;     
        return this;
    }   

    /// <summary>
    /// Appends rather than replaces. On a fresh instance, TweenQuadIn leaves a two-entry delegate,
    /// linear then quad. Invoking it runs each entry in order on the same ref argument and returns
    /// the float from the last entry.
    /// </summary>
    public BBJuiceOptions TweenLinear() {
        tween += BBJuice.TweenLinear;
        return this;
    }   

    public BBJuiceOptions TweenSmoothStep() {
        tween += BBJuice.TweenSmoothStep;
        return this;
    }   

    public BBJuiceOptions TweenBackIn() {
        tween += BBJuice.TweenBackIn;
        return this;
    }   
    public BBJuiceOptions TweenBackOut() {
        tween += BBJuice.TweenBackOut;
        return this;
    }   
    public BBJuiceOptions TweenBackInOut() {
        tween += BBJuice.TweenBackInOut;
        return this;
    }   
    public BBJuiceOptions TweenBounceOut() {
        tween += BBJuice.TweenBounceOut;
        return this;
    }   
    public BBJuiceOptions TweenBounceIn() {
        tween += BBJuice.TweenBounceIn;
        return this;
    }   
    public BBJuiceOptions TweenBounceInOut() {
        tween += BBJuice.TweenBounceInOut;
        return this;
    }   
    public BBJuiceOptions TweenCircIn() {
        tween += BBJuice.TweenCircIn;
        return this;
    }   
    public BBJuiceOptions TweenCircOut() {
        tween += BBJuice.TweenCircOut;
        return this;
    }   
    public BBJuiceOptions TweenCircInOut() {
        tween += BBJuice.TweenCircInOut;
        return this;
    }   
    public BBJuiceOptions TweenCubicIn() {
        tween += BBJuice.TweenCubicIn;
        return this;
    }   
    public BBJuiceOptions TweenCubicOut() {
        tween += BBJuice.TweenCubicOut;
        return this;
    }   
    public BBJuiceOptions TweenCubicInOut() {
        tween += BBJuice.TweenCubicInOut;
        return this;
    }   
    public BBJuiceOptions TweenElasticIn() {
        tween += BBJuice.TweenElasticIn;
        return this;
    }   
    public BBJuiceOptions TweenElasticOut() {
        tween += BBJuice.TweenElasticOut;
        return this;
    }   
    public BBJuiceOptions TweenElasticInOut() {
        tween += BBJuice.TweenElasticInOut;
        return this;
    }   
    public BBJuiceOptions TweenExpoIn() {
        tween += BBJuice.TweenExpoIn;
        return this;
    }   
    public BBJuiceOptions TweenExpoOut() {
        tween += BBJuice.TweenExpoOut;
        return this;
    }   
    public BBJuiceOptions TweenExpoInOut() {
        tween += BBJuice.TweenExpoInOut;
        return this;
    }   
    public BBJuiceOptions TweenQuadIn() {
        tween += BBJuice.TweenQuadIn;
        return this;
    }   
    public BBJuiceOptions TweenQuadOut() {
        tween += BBJuice.TweenQuadOut;
        return this;
    }   
    public BBJuiceOptions TweenQuadInOut() {
        tween += BBJuice.TweenQuadInOut;
        return this;
    }   
    public BBJuiceOptions TweenQuartIn() {
        tween += BBJuice.TweenQuartIn;
        return this;
    }   
    public BBJuiceOptions TweenQuartOut() {
        tween += BBJuice.TweenQuartOut;
        return this;
    }   
    public BBJuiceOptions TweenQuartInOut() {
        tween += BBJuice.TweenQuartInOut;
        return this;
    }   
    public BBJuiceOptions TweenQuintIn() {
        tween += BBJuice.TweenQuintIn;
        return this;
    }   
    public BBJuiceOptions TweenQuintOut() {
        tween += BBJuice.TweenQuintOut;
        return this;
    }   
    public BBJuiceOptions TweenQuintInOut() {
        tween += BBJuice.TweenQuintInOut;
        return this;
    }   
    public BBJuiceOptions TweenSineIn() {
        tween += BBJuice.TweenSineIn;
        return this;
    }   
    public BBJuiceOptions TweenSineOut() {
        tween += BBJuice.TweenSineOut;
        return this;
    }   
    public BBJuiceOptions TweenSineInOut() {
        tween += BBJuice.TweenSineInOut;
        return this;
    }   
    /// <summary>
    /// Appends TweenCurve and stores the curve. Because TweenCurve reads the field when it is
    /// invoked, a second call replaces the curve for every appended TweenCurve entry.
    /// </summary>
    public BBJuiceOptions TweenAnimationCurve(AnimationCurve curve) {
        tween += TweenCurve;
        this.curve = curve;
        return this;
    }   
    /// <summary>
    /// Resolves the name through BBJuice.GetCurve and then reuses the AnimationCurve overload, so
    /// it appends in the same way.
    /// </summary>
    public BBJuiceOptions TweenAnimationCurve(string curveName) {
        TweenAnimationCurve(BBJuice.GetCurve(curveName));
        return this;
    }   
    /// <summary>
    /// Replaces the whole chain with the BBJuice.GetTween result, unlike the append-style easing
    /// setters.
    /// </summary>
    public BBJuiceOptions Tween(BBTweenType tweenType) {
        tween = BBJuice.GetTween(tweenType);
        return this;
    }   

    /// <summary>
    /// Maps the alpha through the stored curve. Its ref float signature lets it be combined into
    /// tween. If curve is null when invoked, Evaluate throws a NullReferenceException.
    /// </summary>
    float TweenCurve(ref float alphaValue) {
        return curve.Evaluate(alphaValue);      
    }   

    /// <summary>
    /// The space defaults to World. UseLocalSpace maps to Unity's Space.Self and UseWorldSpace to
    /// Space.World.
    /// </summary>
    public BBJuiceOptions UseSpace(Space space) {
        this.space = space;     
        return this;
    }   
    
    public BBJuiceOptions UseLocalSpace() {
        space = Space.Self;     
        return this;
    }   
    
    public BBJuiceOptions UseWorldSpace() {
        space = Space.World;        
        return this;
    }   
    
    /// <summary>
    /// These wait setters change only wait and never timeFunction; the Use* combinations set both.
    /// </summary>
    public BBJuiceOptions WaitDelta() {
        wait = BBJuice.WaitDelta;       
        return this;
    }   
    public BBJuiceOptions WaitLateDelta() {
        wait = BBJuice.WaitLateDelta;       
        return this;
    }   
    public BBJuiceOptions WaitFixedDelta() {
        wait = BBJuice.WaitFixedDelta;      
        return this;
    }   

    /// <summary>
    /// These time setters change only timeFunction, so the wait choice made earlier in the chain
    /// stays.
    /// </summary>
    public BBJuiceOptions DeltaTime() {
        timeFunction = BBJuice.TimeDelta;       
        return this;
    }   
    
    public BBJuiceOptions FixedTime() {
        timeFunction = BBJuice.TimeFixedDelta;      
        return this;
    }   
    
    public BBJuiceOptions UnscaledTime() {
        timeFunction = BBJuice.TimeUnscaledTimeDelta;       
        return this;
    }   
    
    /// <summary>
    /// The two calls touch separate fields, so their order does not matter.
    /// </summary>
    public BBJuiceOptions UseFixedUpdate() {
        FixedTime();        
        WaitFixedDelta();       
        return this;
    }   

    public BBJuiceOptions UseDeltaTimeUpdate() {
        DeltaTime();        
        WaitDelta();        
        return this;
    }   

    /// <summary>
    /// Pairs unscaled time with the ordinary WaitDelta wait, since no unscaled wait setter exists
    /// here.
    /// </summary>
    public BBJuiceOptions UseUnscaledTimeUpdate() {
        UnscaledTime();     
        WaitDelta();        
        return this;
    }   

    /// <summary>
    /// Keeps regular delta time and changes only the wait, to the late variant.
    /// </summary>
    public BBJuiceOptions UseLateUpdate() {
        DeltaTime();        
        WaitLateDelta();        
        return this;
    }   

    /// <summary>
    /// The signature DelayLoop(BBJuiceDelayLoopFunction) accepts: an int loop count in and a float
    /// out.
    /// </summary>
    public delegate float BBJuiceDelayLoopFunction(int loopCount);
}
