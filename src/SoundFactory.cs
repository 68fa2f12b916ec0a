using UnityEngine ;
using System.Collections.Generic ;
using System ;

/// <summary>
/// For use with the SoundFactory system, derives from UnityEvent - allowing you to attach a
/// delegate to hear about new sounds (and do legacy things with them).  If you enabled.
/// </summary>
[Serializable]
public class SoundFactoryEvent : UnityEngine.Events.UnityEvent <AudioClip> {} ;


/// <summary>
/// Sound factory - manage sounds including pre-fetch, enforcing limits on number of playing
/// clips, clip priorities and attenuation priorities.  
/// </summary>
[Symbol ("BB_SOUNDFACTORY")]
[AddComponentMenu ("DorreFen Toolkit/Factories/Sound Factory")]
public class SoundFactory : MonoBehaviour 
{
    // Cached active audio listener
    static AudioListener listener = null ;

    /// <summary>
    /// The prototypes configured on this factory
    /// </summary>
    public List<SoundFactoryPrototype> factoryPrototypes ;

    /// <summary>
    /// The channels configured on this factory
    /// </summary>
    public List<SoundFactoryChannel> channels ;

    /// <summary>
    /// The default audio source prefab used to spawn sounds
    /// </summary>
    public AudioSource defaultSourcePrefab ;

    /// <summary>
    /// Event raised with the clip of each newly spawned sound
    /// </summary>
    [SerializeField]
    SoundFactoryEvent _soundFactoryEvent ;

    /// <summary>
    /// The prototypes of this factory by name
    /// </summary>
    Dictionary <string,SoundFactoryPrototype> prototypes ;

    /// <summary>
    /// Gets the active audio listener
    /// </summary>
    static public AudioListener Listener {
        // Searched again only when the cached listener is gone or disabled; the first enabled
        // listener found wins.
        get {

            // Sanity checks
            if ( listener == null || ! listener.enabled ) 
            {
                // Note: cannot replace this call to FindObjects because it can be called before the static 
                // constructors (awake, enable and start - etc).
                AudioListener [] listeners = FindObjectsOfType (typeof(AudioListener)) as AudioListener[];

                foreach ( AudioListener l in listeners ) 
                {
                    if ( ! l.enabled ) continue ;

                    listener = l ;
                    break ;	
                }
            }

            return listener ;
        }
    }

    /// <summary>
    /// Returns whether the global sound is muted
    /// </summary>
    static public bool Mute
    {
        get
        {
            // Mute is kept in PlayerPrefs, 1 meaning muted, so it survives restarts.
            return PlayerPrefs.GetInt ("soundMuted",0) == 1 ;
        }

        set
        {
            PlayerPrefs.SetInt ("soundMuted",value ? 1 : 0) ;

            // Unmuting sets the global listener volume to 1, not to any earlier value.
            if ( value ) AudioListener.volume = 0.0f ;
            else AudioListener.volume = 1.0f ;
        }
    }

    /// <summary>
    /// Helper function - manually add a factory 
    /// </summary>
    /// <param name="soundFactory">Sound factory.</param>
    static public void AddFactory ( SoundFactory soundFactory ) 
    {
        // Created lazily; Contains stops the same factory being added twice.
        if ( soundFactories == null ) soundFactories = new List<SoundFactory> () ;
        if ( ! soundFactories.Contains (soundFactory) ) soundFactories.Add (soundFactory) ;
    }

    /// <summary>
    /// Flag to determine whether we are closing the app. Reason for this being we don't want to null
    /// things like the channel caches and so forth which could result in failure when Unity shutting
    /// down Game Objects.
    /// </summary>
    static public bool AppClosing = false ;

    /// <summary>
    /// An indicator of all the sound factories (usually just one).
    /// </summary>
    static public List<SoundFactory> soundFactories ;

    /// <summary>
    /// Gets the project default sound prefab
    /// </summary>
    static public SoundFactory Resource 
    {
        get {
            return Resources.Load ("SoundFactory", typeof (SoundFactory)) as SoundFactory ;
        }
    }
    /// <summary>
    /// Validate that we at least have a sound factory
    /// </summary>
    static public bool Validate () {

        // Quick out
        if ( AppClosing ) return false ;

        // Remove invalid sound factories
        if ( soundFactories != null ) {
            // Destroyed factories compare equal to null and are removed here first, so the count
            // only counts live factories.
            soundFactories.RemoveAll ( s => s == null ) ;

            if ( soundFactories.Count > 0 ) return true ;
        }

        SoundFactory prefab = Resource ;

        // Instantiating calls OnEnable on the copy, which also adds itself; AddFactory does not
        // add the same one twice.
        if ( prefab != null ) AddFactory ( Instantiate ( prefab ) ) ;

        // Otherwise, create - but don't connect this to the factory
        // We only do this if we have nothing to connect ourselves to
        if ( prefab == null ) {
            GameObject soundFactoryObject = new GameObject ("SoundFactory (Dynamic)") ;
            prefab = soundFactoryObject.AddComponent<SoundFactory> () ;
            AddFactory ( prefab ) ;
        }

        if ( soundFactories == null || soundFactories.Count == 0 ) 
            return false ;

        return true ;
    }

    /// <summary>
    /// The dirty flag indicating whether to rebuild the cache
    /// </summary>
    static bool dirty ;

    // --------------------------------------------
    /// <summary>
    /// Static dynamic factory
    /// </summary>
    static SoundFactory dynamicFactory ;

    // -------------------------------------------
    // Accessor for the dynamic factory
    // 
    static public SoundFactory DynamicFactory
    {

        get {
            if ( dynamicFactory == null ) 
            {
                GameObject go = new GameObject ("SoundFactory (Dynamic)", typeof (SoundFactory)) ;
                dynamicFactory = go.GetComponent <SoundFactory> () ;
            }

            return dynamicFactory ;
        }
    }

    /// <summary>
    /// Status of the last spawn request, passed on to the returned handle
    /// </summary>
    static string lastStatus = string.Empty ;

    /// <summary>
    /// The prototypes.
    /// </summary>
    static Dictionary <string,SoundFactoryPrototype> _prototypes ;

    /// <summary>
    /// Caches a set of Prototypes - as a single list from the whole sound factory.
    /// </summary>
    static public Dictionary <string,SoundFactoryPrototype> Prototypes {

        // Rebuilt when dirty. Assumes soundFactories is not null. On a name clash between
        // factories the earlier factory wins and an error is logged.
        get {

            // Cache the prototypes if necessary
            if ( _prototypes == null || dirty ) 
            {
                // Use existing dictionary
                if ( _prototypes != null ) _prototypes.Clear () ; 
                // Create new one
                else _prototypes = new Dictionary <string, SoundFactoryPrototype> () ;
                // Remove invalid ones
                soundFactories.RemoveAll ( o => o == null ) ;

                for ( int j = 0 ; j < soundFactories.Count ; j++ ) 
                {
                    // Each factory's prototypes dictionary is filled in its OnEnable; a factory
                    // that was disabled has it set to null.
                    foreach ( var pair in soundFactories[j].prototypes )
                    {
                        if ( _prototypes.ContainsKey ( pair.Key ) ) 
                            Debug.LogError ( string.Format ("Duplicate sound prototype found {0}" , pair.Key)) ;
                        else 
                            _prototypes.Add ( pair.Key , pair.Value ) ;
                    }
                }

                // Cleared only after a full rebuild, so a failed rebuild leaves the cache dirty.
                dirty = false ;
            }

            return _prototypes ;
        }
    }

    // ----------------------------------------------
    // Our channels
    //
    static List <SoundFactoryChannel> _channels ;

    // --------------------------------------------------
    // Channels
    //
    static public List<SoundFactoryChannel> Channels {

        get {

            // Built once and never refreshed by the dirty flag; it is rebuilt only while empty.
            if ( _channels == null || _channels.Count == 0 ) 
            {
                _channels = new List<SoundFactoryChannel> () ;

                if ( soundFactories != null ) 
                {
                    soundFactories.RemoveAll ( o => o == null ) ;

                    for ( int j = 0 ; j < soundFactories.Count ; j++ )
                        foreach ( var channel in soundFactories[j].channels ) _channels.Add ( channel ) ;
                }
            }

            return _channels ; 
        }
    }

    /// <summary>
    /// Sets the volume for a specific channel.
    /// </summary>
    /// <param name="name">Sound factory channel name.</param>
    /// <param name="volume">Adjusted volume.</param>
    static public void SetVolume ( string name , float volume ) {

        // Every channel with this name gets the volume, so channels sharing a name in several
        // factories change together.
        List<SoundFactoryChannel> channels = SoundFactory.Channels.FindAll ( c => c.name == name ) ;

        if ( channels != null && channels.Count > 0 )
            channels.ForEach ( c => c.volume = volume ) ;
        else
            Debug.LogWarning ( string.Format ("{0} does not exist [{0}:{1}]" , name , volume)) ;
    }

    /// <summary>
    /// Returns the volume of a specified channel.
    /// </summary>
    /// <returns>The volume.</returns>
    /// <param name="name">Channel name.</param>
    static public float GetVolume ( string name ) {

        SoundFactoryChannel channel = SoundFactory.Channels.Find ( c => c.name == name ) ;

        if ( channel != null ) return channel.volume ;

        // An unknown channel reads as 0, the same as a muted one.
        return 0.0f ;
    }

    /// <summary>
    /// Gets the prototype matching a specific sound prototype.
    /// </summary>
    /// <returns>The prototype.</returns>
    /// <param name="name">Name.</param>
    static public SoundFactoryPrototype GetPrototype (string name) {

        Dictionary<string,SoundFactoryPrototype> prototypes = SoundFactory.Prototypes ;

        // Null when the name is unknown or maps to null.
        if ( prototypes.ContainsKey (name) && prototypes[name] != null  ) 
            return prototypes[name] ;

        return null ;
    }
	
    // -------------------------------------------------
    //
    // Channels configuration added by default if no
    // channels are configured already
    //
    void Reset ()
    {
        // Runs on inspector Reset and replaces any existing channels with the two defaults.
        channels = new List<SoundFactoryChannel> (2) ;

        // Add SFX and Music by default 
        channels.Add ( new SoundFactoryChannel ("SoundFX", "soundfx", 1.0f)) ;
        channels.Add ( new SoundFactoryChannel ("Music"  , "music" , 1.0f)) ;
    }

    // ------------------------------------
    // Quit and tag appclosing so we don't
    // do certain things later.
    // 
    void OnApplicationQuit ()
    {
        AppClosing = true ;
    }

    // -------------------------------------------------
    //
    // On Enable - this is called when the scene is 
    // loaded as well any time that the prototypes
    // are modified
    // 
    void OnEnable ()
    {
        // Add myself to the factory list - mainly so that if the sound script has
        // recreated me then I can be used
        AddFactory ( this ) ;

        // Set mute flag, tell listener to update in case mixer was not saved correctly (meta data missing)
        Mute = Mute ;

        // Cache the pitch and volume values
        for ( int i = 0 ; i < channels.Count ; i++ )
            channels[i].Initialize (this) ;

        // Create the prototype cache
        prototypes = new Dictionary <string, SoundFactoryPrototype> () ;

        // Add the prototypes
        foreach ( SoundFactoryPrototype p in factoryPrototypes ) 
        {
            if ( prototypes.ContainsKey ( p.name ) ) 
                Debug.LogError ( string.Format ("Duplicate Factory Prototype found: {0}" , p.name )) ;
            else 
            {	
                // Remembers the owning factory; SpawnBase uses it for the default prefab and the
                // event.
                p.factory = this ;
                prototypes.Add ( p.name , p ) ;
            }
        }

        // Reset the cache of prototypes because new prototypes may have been loaded with this
        // SoundFactory - we need to recache them
        dirty = true ;
    }

    // ------------------------------
    // OnDisable
    void OnDisable () 
    {
        // Dirty makes the Prototypes cache drop this factory's sounds on the next read.
        if ( soundFactories != null ) 
            soundFactories.RemoveAll ( s => s == this ) ;

        // Force a cache of the prototypes so we can use sounds that remain in the soundFactories list.
        dirty = true ;

        // Fire off the cache restore so we don't force a recache when shutting down
        prototypes = null ;
    }

    /// <summary>
    /// Unity Update - actually, in the processing of initialization of this object, 
    /// it will call a static refresh for the pitch 
    /// </summary>
    void Update () 
    {
        // Every enabled factory calls this each frame, so with several factories it runs more than
        // once per frame.
        SoundFactoryInstance.UpdateTimeScale () ;
    }

    /// <summary>
    /// Plays the loop SoundPrototype with the given soundPrototype name
    /// </summary>
    /// <returns>The loop.</returns>
    /// <param name="name">Name.</param>
    [Obsolete ("SoundFactory.PlayLoop is obsolete, use SoundFactory.Prefetch(\"\").PlayLoop ()")]
    static public SoundFactoryHandle PlayLoop (string name) {

        return Prefetch ( name ) ;
    }

    /// <summary>
    /// Prefetches the soundPrototype with the given name
    /// </summary>
    /// <returns>The new shot.</returns>
    /// <param name="name">Name.</param>
    [Obsolete ("SoundFactory.Prefetch is obsolete, use SoundFactory.Prefetch(\"\").Play ()")]
    static public SoundFactoryHandle PlayOneShot (string name) {

        return Prefetch ( name ) ;
    }

    /// <summary>
    /// Prefetch the Sound Prototype with the given name, returns a handle that can be used to 
    /// manipulate the prototype functions if necessary.
    /// </summary>
    /// <param name="name">Name of the sound prototype to be prefetched.</param>
    static public SoundFactoryHandle Prefetch ( string name ) {
        return Prefetch ( name , (AudioSource) null ) ;
    }

    /// <summary>
    /// Prefetches a sound for the given clip using the project's default prefab.
    /// </summary>
    /// <returns>The prefetch.</returns>
    /// <param name="clip">Clip.</param>
    static public SoundFactoryHandle Prefetch ( AudioClip clip ) {
        return Prefetch ( clip , (AudioSource) null ) ;
    }

    /// <summary>
    /// Prefetch the Sound Prototype with the given name, returns a handle that can be used to 
    /// manipulate the prototype functions if necessary. Simultaneously set the prefab sounds
    /// transform.
    /// </summary>
    /// <param name="name">Name of the sound prototype to be prefetched.</param>
    static public SoundFactoryHandle Prefetch ( string name , AudioSource sourcePrototype) 
    {
        SoundFactoryInstance si = SpawnBase (name, sourcePrototype) ;

        // lastStatus is the static set by the SpawnBase call just before, so this handle gets that
        // call's result.
        return new SoundFactoryHandle (si,lastStatus,name).SetPositionToListener () ;
    }

    /// <summary>
    /// Prefetch a sound for the given clip, returns a handle that can be used to 
    /// manipulate the sound if necessary. Simultaneously set the prefab sounds
    /// transform.
    /// </summary>
    /// <param name="clip">Clip to be prefetched.</param>
    static public SoundFactoryHandle Prefetch ( AudioClip clip , AudioSource sourcePrototype) 
    {
        SoundFactoryInstance si = SpawnBase (clip, sourcePrototype) ;

        // clip is dereferenced for the name, so a null clip throws.
        return new SoundFactoryHandle (si,lastStatus,clip.name).SetPositionToListener () ;
    }

    /// <summary>
    /// Spawn a sound for the given clip, returns the sound instance or null if it
    /// could not be played.
    /// </summary>
    /// <param name="clip">Clip to be spawned.</param>
    static public SoundFactoryInstance SpawnBase ( AudioClip clip , AudioSource sourcePrototype) 
    {
        // The result of Validate is not checked; spawning carries on even when no factory exists.
        Validate () ;
        // Generate the clip
        GameObject go ;
        AudioSource source ;

        // We allow the user to pass in the sound prototype
        if ( sourcePrototype != null )  {
            // The prefab path is expected to spawn an object with an AudioSource; if it has none,
            // source.gameObject throws.
            source = ObjectFactory.Prefetch (sourcePrototype).Spawn ().GetComponent<AudioSource> () ;
            go = source.gameObject ;
            go.name = string.Format ("{0} - {1}" , sourcePrototype.name , clip.name) ;
        }
        else 
        {
            // Use default prefab instrad of dynamica
            if ( DynamicFactory.defaultSourcePrefab != null ) 
            {
                source = ObjectFactory.Prefetch (dynamicFactory.defaultSourcePrefab).Spawn ().GetComponent<AudioSource> () ;
                go = source.gameObject ;
                go.name = string.Format ("{0} - {1}" , dynamicFactory.defaultSourcePrefab.name , clip.name) ;
            }
            else 
            {
                // Bare bones dynamic - it won't last
                go = new GameObject ( string.Format ("SpawnedAudio - {0}" , clip.name ) ) ;
                source = go.AddComponent<AudioSource> () ;
            }
        }
        // Manipulate the spawned clip
        go.transform.position = Listener.transform.position ;

        // Clip, volume and pitch are reset because pooled sources keep settings from their last
        // use.
        source.clip = clip ;

        source.volume = 1.0f ;
        source.pitch = 1.0f ;
        source.loop = false ;

        SoundFactoryInstance si = SoundFactoryInstance.GetInstance ( go ) ;
        si.Initialize () ;
        
        // Default it to FX 
        if ( Channels.Count > 0 ) si.Channel = Channels[0] ;

        // Guards a zero pitch, which would make the sound play forever; when time is stopped, zero
        // is allowed.
        if ( source.pitch == 0.0f && Time.timeScale > 0.0f )
        {
            source.Stop () ;
            ObjectFactory.Recycle (go) ;

            Debug.LogWarning ("Sound Factory: Zero Pitch Sound, Recycling (infinite play time)") ;

            return null ;
        }

        // Return the handle to the sound instance in order to communicate further
        return si ;
    }

    /// <summary>
    /// Spawn the Sound Prototype with the given name, returns a handle that can be used to 
    /// manipulate the prototype functions if necessary.
    /// </summary>
    /// <param name="name">Name of the sound prototype to be prefetched.</param>
    static public SoundFactoryInstance SpawnBase ( string name , AudioSource sourcePrototype ) {

        // Checks run in order: prototype, owning factory, time spacing, then concurrency. The
        // first failure sets lastStatus and returns null without spawning.
        Validate () ;

        // Fetch the prototype from the factory
        SoundFactoryPrototype prototype = GetPrototype ( name ) ;

        if ( prototype == null ) {

            lastStatus = string.Format("SF_NO_PROTOTYPE") ;

            return null ;
        }

        SoundFactory factory = prototype.factory ;

        if ( factory == null ) {

                lastStatus = string.Format("SF_NO_FACTORIES") ;

                return null ;
        }

        // Refuses a spawn within minTimeDifference seconds of the last one, e.g. with 0.2 and a
        // last spawn at 10.0, nothing plays before 10.2. Zero turns the check off.
        if ( prototype.minTimeDifference > 0.0f && prototype.lastSpawnTime > Time.time - prototype.minTimeDifference ) 
        {
            lastStatus = string.Format ("SF_OVERSPAWN_TIME") ;
            return null ;
        }

        // maxConcurrent of 0 means no limit; at the limit, e.g. 3 of 3 playing, the request is
        // refused.
        if ( prototype.maxConcurrent > 0 && prototype.instances != null && prototype.maxConcurrent <= prototype.instances.Count )
        {
            lastStatus = string.Format("SF_MAX_CONCURRENT") ;
            return null ;
        }

        // Generate the clip
        GameObject go = null ;
        // Source order: the prefab passed in, then the prototype's prefab, then the factory
        // default, then a bare new GameObject.
        AudioSource source = null ;

        // Update the last spawn time even if we don't play the sound for some reason
        // bcause the decision based on the rule happened BEFORE the clip was selected
        prototype.lastSpawnTime = Time.time ;

        // We allow the user to pass in the sound prototype
        if ( sourcePrototype != null ) 
        {
            source = ObjectFactory.Prefetch (sourcePrototype).Spawn ().GetComponent<AudioSource> () ;

            if ( source != null ) {
                go = source.gameObject ;
                go.name = string.Format ("{0} - {1}" , sourcePrototype.name , name) ;
            }
        }
        // Otherwise pull from the prototype sound factory
        else if ( prototype.PrefabSource ) 
        {
            source = ObjectFactory.Prefetch (prototype.PrefabSource).Spawn ().GetComponent<AudioSource> () ;

            if ( source != null ) {
                go = source.gameObject ;
                go.name = string.Format ("{0} - {1}" , prototype.PrefabSource.name , name) ;
            }
        }
        // Use default prefab instrad of dynamica
        else if ( factory.defaultSourcePrefab != null ) 
        {
            source = ObjectFactory.Prefetch (factory.defaultSourcePrefab).Spawn ().GetComponent<AudioSource> () ;

            if ( source != null ) {
                go = source.gameObject ;
                go.name = string.Format ("{0} - {1}" , factory.defaultSourcePrefab.name , name) ;
            }
        }
        // THIS IS NOT A GOOD IDEA, we want the source for the sound factory to be created as an object on the stage.
        else 
        {
            // Bare bones dynamic - it won't last
            go = new GameObject ( string.Format ("SpawnedAudio - {0}" , name ) ) ;
            source = go.AddComponent<AudioSource> () ;
        }

        // We must have a game object at this point, otherwise we're in trouble
        if ( source == null ) return null ;

        // The clip is chosen only after all checks pass; the spawn time was recorded before the
        // source was made.
        source.clip = prototype.GetClip () ;
        source.priority = prototype.priority ;

        // Send a notification to the event if it was attached to the sound script
        if ( factory._soundFactoryEvent != null ) factory._soundFactoryEvent.Invoke (source.clip) ;

        // Settings are taken from the prototype, so pooled sources never keep the last prototype's
        // setup.
        SoundFactoryInstance si = SoundFactoryInstance.GetInstance ( go ) ;
        si.Initialize () ;
        si.prototype = prototype ;
        si.managed = true ;                     // Sound Factory is managing this instance
        si.Channel = prototype.Channel ;
        si.useTimeScale = prototype.useTimeScale ;

        // Doing this before we set the 'valid' volume/pitch controls was a design decision
        // the main point being that the user shouldn't have to know that a pitch of 0 or a
        // volume of 0 isn't valid, and should be re-asking for a new value not getting -1 back
        si.audioMixerGroup = 
                            ( prototype.customAudioGroup == null ? prototype.Channel.audioMixerGroup : prototype.customAudioGroup ) ;


        // Initial default settings
        si.Pitch = 1.0f ;
        // Each control is given a fresh Initialize per spawn, since the control objects are shared
        // with the prototype.
        si.Volume = 1.0f ;
        si.VolumeControl = prototype.volumeControl ;
        si.VolumeControl.Initialize () ;
        si.PitchControl = prototype.pitchControl ;
        si.PitchControl.Initialize () ;
        si.SpreadControl  = prototype.spreadControl ;
        si.SpreadControl.Initialize () ;
        si.PanControl  = prototype.panControl ;
        si.PanControl.Initialize () ;

        // If source.pitch of zero gets past this point the sound would play forever,
        // so it is stopped and recycled here.
        if ( source.pitch == 0.0f && Time.timeScale > 0.0f )
        {
            source.Stop () ;
            ObjectFactory.Recycle (go) ;

            lastStatus = string.Format("SF_ZERO_PITCH") ;

            return null ;
        }

        // Set only on success, so a handle's status tells which check stopped it.
        lastStatus = string.Format("SF_SPAWNED") ;

        // Return the handle to the sound instance in order to communicate further
        return si ;
    }
}
