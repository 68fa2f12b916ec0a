/*
 * Drives a platform through five states held in an Hsm built in Awake: active, crumble, crumbling,
 * inactive and recovering. Each state has exactly one outgoing transition, so the signals must
 * arrive in that order. A collision that passes the force, direction, tag and mass filters posts
 * Crumble. After _crumbleDelay a 0–1 crumble value animates up to 1, then the collider and graphic
 * go off and linked reactor platforms are crumbled. Recovery animates the value back to 0. Every
 * change of that value goes to a material property and to each ICrumblable found under the object
 * in Start, so those children follow every phase.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using ZalmeLio;

using PelviVio;

public class CrumblingPlatform : MonoBehaviour, IDependable
{
	[SerializeField]
	private bool _destroyCrumbleInitiator = true;
	[SerializeField]
	private float _maximumMass;
	/// <summary>
	/// When set, a collider counts only if DestroyAfterCrumble.Get finds a component for it, and
	/// that component is what TryDestroy may destroy.
	/// </summary>
	[SerializeField]
	private bool _onlyDestroyByInitiator;
	[SerializeField]
	private bool _onlyCrumbleFromTop;


	[SerializeField]
	[InspectorNote("Crumble Parameters", "")]
		private PlatformCrumbleType _crumbleType = PlatformCrumbleType.CrumbleOnEnter;
	[SerializeField]
	private float _crumbleDelay = 1.0F;
	[SerializeField]
	private float _crumbleDuration = 1.0F;
	/// <summary>
	/// Compared with the collision's relative speed, and only for CrumbleOnEnter; exit events
	/// ignore it.
	/// </summary>
	[SerializeField]
	private float _minForce;

	[InspectorNote("Recovery Parameters", "")]
	[SerializeField]
	private PlatformRecoverType _recoverType = PlatformRecoverType.RecoverTimed;
	[SerializeField]
	private float _inactiveTime = 1.0F;
	[SerializeField]
	private float _recoverDuration = 1.0F;

	[SerializeField]
	[InspectorNote("Collapse Triggers", "")]
	private List<MonoBehaviour> _toggleBehavioursWhenCollapsed;

	[SerializeField]
	[InspectorNote("Reactor Platforms", "")]
	private float _reactorDelay = 0.1f;
	[SerializeField]
	private List<CrumblingPlatform> _reactorPlatforms;

	[InspectorNote("Base Parameters", "")]
		[Tags]
		[SerializeField]
		private string _colliderTag = "Player";
	[SerializeField]
	private Renderer _graphic;
	[SerializeField]
	private string _rendererProperty = "_Cutoff";

	[SerializeField]
	private float _maxCrumbleValue = 1.0F;
	[SerializeField]
	private float _minCrumbleValue;

	private MaterialPropertyBlock _block;
	private float _crumbleValue;
	/// <summary>
	/// Each time it is set, the mapped value is written to the renderer's property block and sent
	/// to every crumblable. A child gets CrumbleChange or RecoverChange depending on which phase is
	/// running, and CrumbleFactorChange every time.
	/// </summary>
	private float crumbleValue
	{
		get
		{
			return _crumbleValue;
		}

		set
		{
			_crumbleValue = value;

			if (_graphic != null)
			{
				// The block is created once and seeded from the renderer's current properties, so
				// other per-renderer values survive when it is written back.
				if (_block == null)
				{
					_block = new MaterialPropertyBlock();
					_graphic.GetPropertyBlock(_block);
				}

				// Maps the 0–1 value into the min–max range, e.g. min 0, max 2 and value 0.25 give
				// 0.5.
				_block.AddFloat(_rendererProperty, bbMath.Lerp(_minCrumbleValue, _maxCrumbleValue, _crumbleValue));
				_graphic.SetPropertyBlock(_block);
			}

			// The list is null until Start runs, so a value set earlier, such as from Awake, only
			// updates the graphic.
			if (crumblables != null)
			{
				for (int i = 0; i < crumblables.Count; ++i)
				{
					if (_crumbling.Active)
					{
						crumblables[i].CrumbleChange(_crumbleValue);
					}

					if (_recovering.Active)
					{
						crumblables[i].RecoverChange(_crumbleValue);
					}

					crumblables[i].CrumbleFactorChange(_crumbleValue);
				}
			}
		}
	}

	private Hsm hsm;
	private List<ICrumblable> crumblables;
	private Collider _instigator;
	private Vector3 _strikeVelocity;
	/// <summary>
	/// Kept so the crumbleValue setter can tell which phase is running.
	/// </summary>
	private IState _crumbling;
	private IState _recovering;

	/// <summary>
	/// A missing collider or graphic counts as fine, but a disabled one does not. With a collider
	/// present, this is false from InactiveEnter until ActiveEnter turns it back on.
	/// </summary>
	public bool IsDependable()
	{
		return (GetComponent<Collider>() == null || GetComponent<Collider>().enabled) && (_graphic == null || _graphic.enabled);
	}

	void Awake()
	{
		hsm = new Hsm("CrumblingPlatform");

		IState root = hsm.Root;

		IState active = root.CreateState("active", ActiveEnter);
		IState crumble = root.CreateState("crumble", CrumbleEnter);
		_crumbling = root.CreateState("crumbling", CrumblingEnter);
		IState inactive = root.CreateState("inactive", InactiveEnter);
		_recovering = root.CreateState("recovering", RecoveringEnter);

		active.CreateTransition(CrumblingPlatformSignal.Crumble, crumble);
		crumble.CreateTransition(CrumblingPlatformSignal.Crumbling, _crumbling);
		_crumbling.CreateTransition(CrumblingPlatformSignal.Inactive, inactive);
		inactive.CreateTransition(CrumblingPlatformSignal.Recover, _recovering);
		_recovering.CreateTransition(CrumblingPlatformSignal.Active, active);

		// A Renderer on this same object replaces the serialized _graphic.
		if (GetComponent<Renderer>() != null)
		{
			_graphic = GetComponent<Renderer>();
		}

		hsm.Start();
	}

	void Start()
	{
		// Inactive children are included (true), so disabled crumblables are still notified; the
		// list is built only here.
		crumblables = new List<ICrumblable>();
		MonoBehaviour[] coms = GetComponentsInChildren<MonoBehaviour>(true);

		for (int i = 0; i < coms.Length; ++i)
		{
			ICrumblable c = coms[i] as ICrumblable;

			if (c != null)
			{
				crumblables.Add(c);
			}
		}
	}

	void TryDestroy(Collision collision, DestroyAfterCrumble destroyCrumble)
	{
		// With _onlyDestroyByInitiator off the lookup never runs, so destroyCrumble is null and
		// nothing is destroyed.
		if (!_destroyCrumbleInitiator || destroyCrumble == null)
			return;

		destroyCrumble.DoDestroy(collision);
	}

	void TryCrumble(Collision collision)
	{
		DestroyAfterCrumble destroyCrumble = null;

		// Exit events carry no contacts; the collider itself then stands for one contact.
		for (int i = 0; i < Mathf.Max(collision.contacts.Length, 1); ++i)
		{
			if (!_onlyDestroyByInitiator || DestroyAfterCrumble.Get(collision.collider, out destroyCrumble))
			{
				// Skips contacts at or below the platform's pivot height; for a contactless exit
				// event the other collider's position is used instead. E.g. with the pivot at y 2,
				// a contact at 2.0 is skipped and one at 2.1 passes.
				if (_onlyCrumbleFromTop && ((collision.contacts.Length > 0 ? collision.contacts[i].point.y : collision.collider.transform.position.y) <= transform.position.y))
					continue;

				if (string.IsNullOrEmpty(_colliderTag) || collision.collider.CompareTag(_colliderTag))
				{
					// A collider with no rigidbody always passes the mass check.
					if (collision.collider.attachedRigidbody == null || _maximumMass <= 0 || collision.collider.attachedRigidbody.mass > _maximumMass)
					{
						Crumble();

						TryDestroy(collision, destroyCrumble);

						// One qualifying contact is enough, so Crumble is posted once per
						// collision.
						break;
					}
				}
			}
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		if (_crumbleType == PlatformCrumbleType.CrumbleOnEnter)
		{
			// The relative speed must be strictly above _minForce, so with the default 0 any
			// moving impact counts.
			if (collision.relativeVelocity.magnitude > _minForce)
			{
				TryCrumble(collision);
			}
		}
	}

	void OnCollisionExit(Collision collision)
	{
		if (_crumbleType == PlatformCrumbleType.CrumbleOnExit)
		{
			TryCrumble(collision);
		}
	}

	public void ResetCrumble()
	{
		hsm.Stop();
		hsm.Start();
	}

	public void Crumble()
	{
		// Only the active state has a Crumble transition in the graph built by Awake.
		hsm.Post(CrumblingPlatformSignal.Crumble);
	}
	void ActiveEnter()
	{
		if (GetComponent<Collider>() != null)
		{
			GetComponent<Collider>().enabled = true;
		}

		if (_graphic != null)
		{
			_graphic.enabled = true;
		}

		ShowCrumble(0, 0, null);
	}

	void CrumbleEnter()
	{
		// The platform stays solid and unchanged for _crumbleDelay before StartCrumble posts
		// Crumbling.
		RetroRoutine.Delay(this, _crumbleDelay).ContinueWith(StartCrumble);
	}

	void CrumblingEnter()
	{
		// Animates from the current value to 1 over _crumbleDuration. Only when that finishes does
		// the platform go inactive, hide its graphic and schedule the reactors.
		ShowCrumble(_crumbleDuration, 1.0F, () =>
		            {
			hsm.Post(CrumblingPlatformSignal.Inactive);


			if (_graphic != null)
			{
				_graphic.enabled = false;
			}


			BBJuice.NextThink(_reactorDelay, () =>
			                  {
				// Each reactor posts its own Crumble after _reactorDelay, so a chain advances one
				// delay per link.
				_reactorPlatforms.ForEach(r => r.Crumble());
			});
		});
	}

	void InactiveEnter()
	{

		GetComponent<Collider>().enabled = false;

		ShowCrumble(0, 1.0F, null);

		crumblables.ForEach(c => c.Crumble(null, Vector3.down));

		// This flips each behaviour rather than setting it, so every collapse inverts its enabled
		// state; nothing in the recovery path flips it back.
		_toggleBehavioursWhenCollapsed.ForEach(t => t.enabled = !t.enabled);

		if (_recoverType == PlatformRecoverType.RecoverTimed)
		{
			// Any other recover type schedules nothing here, so the platform stays inactive until
			// ResetCrumble restarts the Hsm.
			RetroRoutine.Delay(BBJuice.Instance, _inactiveTime).ContinueWith(StartRecover);
		}
		else if (_recoverType == PlatformRecoverType.Disable)
		{
			gameObject.SetActive(false);
		}
	}

	void RecoveringEnter()
	{
		// The graphic is shown again before the value animates back to 0, while the collider stays
		// off until the active state.
		crumblables.ForEach(c => c.Recover());

		if (_graphic != null)
		{
			_graphic.enabled = true;
		}

		ShowCrumble(_recoverDuration, 0.0F, () =>
		            {
			hsm.Post(CrumblingPlatformSignal.Active);
		});
	}

	IEnumerator StartCrumble(RetroRoutine routine)
	{
		hsm.Post(CrumblingPlatformSignal.Crumbling);

		crumblables.ForEach(c => c.StartCrumble());

		yield break;
	}

	IEnumerator StartRecover(RetroRoutine routine)
	{
		hsm.Post(CrumblingPlatformSignal.Recover);

		yield break;
	}

	/// <summary>
	/// A positive time animates from the current value to target and runs callback at the end; zero
	/// or less sets target at once and calls back synchronously.
	/// </summary>
	void ShowCrumble(float time, float target, Action callback)
	{
		if (time > 0)
		{
			// start is captured once, so each step interpolates from the value at call time and
			// not from the value it just wrote.
			float start = crumbleValue;

			BBJuice.Juice(this, t => crumbleValue = bbMath.Lerp(start, target, t), time, 
			              BBJuice.Options.CallbackEnd(o => {	if (callback != null) callback(); }).Single("crumble"));
		}
		else
		{
			crumbleValue = target;

			if (callback != null) callback();
		}
	}

	/// <summary>
	/// Draws an editor line from this platform to each reactor it will crumble.
	/// </summary>
	void OnDrawGizmos()
	{
		if (_reactorPlatforms != null && _reactorPlatforms.Count > 0)
		{
			_reactorPlatforms.ForEach(r => Gizmos.DrawLine(r.transform.position, transform.position));
		}
	}
}
