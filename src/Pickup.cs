/*
 * Pickup that a character collects by touching it or through a direct call, tracked in a static
 * list of enabled pickups. Collecting asks the character to accept it, records that character as
 * owner and disables the colliders and context object. It then shrinks the graphic while pulling
 * it to the owner, plays a sound and reports to the game controller. If the pickup is returnable,
 * a return by the same owner restores the graphic's saved position and scale and re-enables the
 * colliders.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class Pickup : MonoBehaviour {
	[SerializeField]
	private bool _returnable = true;

	public static List<Pickup> AllPickups
	{
		get
		{
			if (_allPickups == null)
			{
				_allPickups = new List<Pickup>();
			}
			
			// Destroyed pickups compare equal to null in Unity, so each read prunes them before
			// returning the list.
			_allPickups.RemoveAll(p => p == null);
			return _allPickups;
		}
	}
	
	private static List<Pickup> _allPickups = new List<Pickup>();
	
	/// <summary>
	/// Accepts either the Pickup itself or any component on the same object; it returns false when
	/// nothing is found or the component is null.
	/// </summary>
	public static bool Get(Component component, out Pickup pickup)
	{
		pickup = component as Pickup;

		if (component != null && pickup == null)
		{
			pickup = component.GetComponent<Pickup>();
		}
		
		return pickup != null;
	}

	[SerializeField]
	private PickupItem _type;
	public PickupItem type
	{
		get { return _type; }
		set { _type = value; }
	}

	[SerializeField]
	private bool _pickupOnTrigger = true;

	[SerializeField]
	private bool _persistent;

	[SerializeField]
	private GameObject _graphic;

	[SerializeField]
	[SoundPrototype]
	private string _collectSound=string.Empty;

	[SerializeField]
	private Collider[] _colliders;

	[SerializeField]
	private ContextObject _contextObject;

	void OnTriggerEnter(Collider other)
	{
		if (_pickupOnTrigger)
		{
			CollectPickup(other.attachedRigidbody);
		}
	}

	private Vector3 _originalScale;
	private Vector3 _originalPosition;

	void Awake()
	{
		_originalScale = _graphic.transform.localScale;
		_originalPosition = _graphic.transform.localPosition;

		// A persistent pickup already beaten for this level in the current profile starts hidden
		// and is reported as collected at once.
		if (_persistent && ProfileController<Profiles, Profile>.CurrentProfile.HasBeat(Application.loadedLevelName, _type))
		{
			gameObject.SetActive(false);
			GameController.Instance.Collected(type);
		}
	}

	void OnEnable()
	{
		AllPickups.RemoveAll(p => p == null);

		if (!AllPickups.Contains(this))
		{
			AllPickups.Add(this);
		}
	}
	
	void OnDisable()
	{
		if (AllPickups != null)
		{
			AllPickups.RemoveAll(p => p == this || p == null);
		}
	}

	private JBCharacter _owner;
	public void CollectPickup(Component target)
	{
		// A pickup that has an owner ignores further touches until ReturnPickup clears the owner.
		if (_owner != null)
			return;

		JBCharacter character = null;
		if (JBCharacter.GetCharacter(target, out character) && character.ApplyPickup(this))
		{
			_owner = character;
			SetColliders(false);

			if (_graphic != null && _owner != null)
			{
				BBJuice.ScaleTo(_graphic, Vector3.zero, 0.1f, BBJuice.Options.CallbackEnd(o => {
						_graphic.SetActive(false);
					}).CancelOn(() => _graphic == null));
				BBJuice.Juice(_graphic, (t) => {
						_graphic.transform.position = bbMath.Lerp(_graphic.transform.position, _owner.transform.position, t);
					}, 0.1f, BBJuice.Options.CancelOn(() => _graphic == null)
				);
			}

			if( !string.IsNullOrEmpty( _collectSound ) ) SoundFactory.Prefetch( _collectSound ).SetPosition( transform.position ).Play();

			GameController.Instance.Collected(type);
		}
	}

	public void ReturnPickup(JBCharacter character)
	{
		if (character == _owner && _returnable)
		{
			_owner = null;
			_graphic.SetActive(true);
			_graphic.transform.localPosition = _originalPosition;
			_graphic.transform.localScale = _originalScale;

			SetColliders(true);
		}
	}

	private void SetColliders(bool enabled)
	{
		if (_contextObject != null)
		{
			_contextObject.enabled = enabled;
		}

		for (int i = 0; i < _colliders.Length; ++i)
		{
			_colliders[i].enabled = enabled;
		}
	}
}
