/*
 * Plays a sound through SoundFactory at a chosen lifecycle event, keeping one handle per spawner.
 * Activate builds and starts the sound and applies the start fade. OnDisable applies the disable
 * fade when _syncEnabled is set. Both fades act on the shared _handle, and they drop it when
 * destroyOnSilence is set.
 */
using System;
using UnityEngine;

public class SoundFactorySpawner : MonoBehaviour {

	[Serializable]
	public class FadeSettings 
	{
		[SerializeField]
		protected float fadeTime;
		[SerializeField]
		protected bool destroyOnSilence;
		[SerializeField]
		[Range( 0.0F, 1.0F )]
		protected float fadeToVolume		= 1.0F;
		
		public void Fade( SoundFactorySpawner spawner )
		{
			// Does nothing without a live handle. A positive fade time fades the sound, while a
			// zero time with destroyOnSilence removes it at once.
			if( spawner._handle == null )
				return;

			if( this.fadeTime > 0.0F )
				spawner._handle.Fade( this.fadeToVolume, this.fadeTime, this.destroyOnSilence );
			else if( this.destroyOnSilence )
				spawner._handle.Remove();

			// Dropping the reference makes later fades skip this sound.
			if( this.destroyOnSilence )
				spawner._handle = null;
		}
		
	}

	[SoundPrototype]
	[SerializeField]
	protected string _audioName;

	[SerializeField]
	protected SoundFactorySpawnType _spawnType;

	[Range( 0.0F, 1.0F )]
	[SerializeField]
	protected float _volume;

	[Range( 0.0F, 3.0F )]
	[SerializeField]
	protected float _pitch				= 1.0F;

	[SerializeField]
	protected bool _randomPosition;

	[InspectorNote("Relationship")]
	[SerializeField]
	protected bool _parentToThis 		= true;

	[SerializeField]
	protected bool _positionToThis		= true;

	[SerializeField]
	protected bool _syncEnabled			= true;

	[SerializeField]
	protected FadeSettings _disableFade;

	[InspectorNote("Loops")]
	[SerializeField]
	protected bool _playLoop;

	[SerializeField]
	protected int _loops;

	[InspectorNote("Fading")]
	[SerializeField]
	protected FadeSettings _startFade;

	private SoundFactoryHandle _handle;
	
	
	void Awake() 
	{
		if( this._spawnType == SoundFactorySpawnType.Awake )
			this.Activate();
	}
	
	void OnEnable() 
	{
		if( this._spawnType == SoundFactorySpawnType.Enable )
			this.Activate();
	}


	void OnDisable()
	{
		if( this._syncEnabled )
			this._disableFade.Fade(this);
	}
	
	void Start() 
	{
		if( this._spawnType == SoundFactorySpawnType.Start )
			this.Activate();
	}
	
	public void Activate() 
	{
		// Any sound this spawner still holds is removed first, so calling Activate again replaces
		// the sound rather than layering another.
		if( this._handle != null && this._handle.Valid() )
			this._handle.Remove();
			
		this._handle = SoundFactory.Prefetch( this._audioName );

		if( this._positionToThis )
			this._handle.SetPosition( transform.position, false );

		if( this._parentToThis )
			this._handle.SetTransform( transform );

		// Plays _loops times when looping is set, otherwise plays once. Volume and pitch are
		// applied after playback starts.
		if( this._playLoop )
			this._handle.PlayLoop( this._loops );
		else
			this._handle.Play();

		if( this._randomPosition)
			this._handle.RandomPosition();

		this._handle.SetVolume( this._volume );
		this._handle.SetPitch( this._pitch );

		this._startFade.Fade(this);
	}
	
}
