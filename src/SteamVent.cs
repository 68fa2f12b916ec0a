/*
 * Drives a paired steam vent that switches between open, closed and jetting according to the rigid
 * bodies on it. Trigger callbacks keep a list of bodies of mass at least 1, heaviest first.
 * Assigning primaryBody compares its heaviest body with the linked vent's: the vent with the
 * lighter load, or no load, jets and the other closes, while equal loads or no loads open both.
 * Jetting waits _otherVentDelay in a single "setJet" BBJuice job before SetAsJetImmediate, and
 * each state enables its matching particle, jet and force components.
 */
using System.Collections.Generic;
using UnityEngine;
 
public class SteamVent : MonoBehaviour
{
	public enum State
	{
		Unknown,
		Open = 10,
		Closed = 20,
		/// <summary>
		/// Jetting marks the delay before Jet takes effect.
		/// </summary>
		Jetting = 5,
		Jet = 30
	}

	[SerializeField]
	[Range(0f, 2000f)]
	private float _force = 5f;

	[SerializeField]
	[Range(-30f, 30f)]
	private float _angle;

	[SerializeField]
	[Range(3f, 10f)]
	private float _distance = 3f;

	[SerializeField]
	[InspectorNote("Relationship", "")]
	private SteamVent _otherVent;

	[SerializeField]
	private float _otherVentDelay = 0.5f;

	[InspectorNote("References", "Here be dragons")]
	[SerializeField]
	private ParticleSource _openVent;

	[SerializeField]
	private ParticleSource _closedVent;

	[SerializeField]
	private SteamJet _jetVent;

	[SerializeField]
	private TriggeredForce _jetForce;

	[SerializeField]
	private CapsuleCollider _capsule;

	[SerializeField]
	private bool _debug;

	private State _state;

	private List<Rigidbody> _localBodies = new List<Rigidbody>();

	private Rigidbody _primaryBody;

	public Rigidbody primaryBody
	{
		// The getter falls back to the first non-null entry of _localBodies, which is the heaviest
		// since the list is kept sorted.
		get
		{
			if (_primaryBody == null)
			{
				_primaryBody = _localBodies.Find((Rigidbody l) => l != null);
			}
			return _primaryBody;
		}
		// Conditions below read the getter, so assigning null can be refilled from _localBodies
		// before the comparison. An unlinked vent just goes to jetting.
		set
		{
			_primaryBody = value;
			if (_otherVent != null)
			{
				if (primaryBody != null && _otherVent.primaryBody != null && _otherVent.primaryBody.mass > primaryBody.mass)
				{
					_otherVent.CloseVent();
					SetAsJet();
				}
				else if (primaryBody != null && _otherVent.primaryBody != null && _otherVent.primaryBody.mass < primaryBody.mass)
				{
					_otherVent.SetAsJet();
					CloseVent();
				}
				else if (primaryBody != null && _otherVent.primaryBody == null)
				{
					_otherVent.SetAsJet();
					CloseVent();
				}
				else if (primaryBody == null && _otherVent.primaryBody != null)
				{
					_otherVent.CloseVent();
					SetAsJet();
				}
				else
				{
					_otherVent.OpenVent();
					OpenVent();
				}
			}
			else
			{
				SetAsJet();
			}
		}
	}

	private void Start()
	{
		if (_otherVent == null)
		{
			SetAsJetImmediate();
		}
		else
		{
			OpenVent();
		}
		Validate();
	}

	private void OnTriggerStay(Collider other)
	{
		Rigidbody body = other.attachedRigidbody;
		// Bodies lighter than 1 are neither weighed nor pushed.
		if (!(body == null) && !(body.mass < 1f))
		{
			// Only a solid collider of a new body is added. The list is purged of destroyed bodies
			// and re-sorted, and primaryBody is reassigned only when the heaviest changes, because
			// each assignment re-runs the pairing logic.
			if (!other.isTrigger && !_localBodies.Contains(body))
			{
				_localBodies.RemoveAll((Rigidbody l) => l == null);
				_localBodies.Add(body);
				_localBodies.Sort(SortRigidbodiesByMass);
				if (_primaryBody == null || primaryBody != _localBodies[0])
				{
					primaryBody = _localBodies[0];
				}
			}
			else if (_state == State.Jet && !body.isKinematic)
			{
				body = other.attachedRigidbody;
				// Bodies already listed, or touching through a trigger collider, are pushed along
				// the vent's up axis on each stay callback while in Jet; kinematic bodies are
				// skipped.
				body.AddForce(base.transform.up * _force);
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		Rigidbody body = other.attachedRigidbody;
		if (body != null)
		{
			_localBodies.RemoveAll((Rigidbody b) => b == body);
			// Reassigning here re-evaluates the pairing even when the leaving body was not the
			// primary one.
			primaryBody = ((_localBodies.Count <= 0) ? null : _localBodies[0]);
		}
	}

	private void Update()
	{
		Collider bodyCollider = primaryBody != null ? primaryBody.GetComponentInChildren<Collider>() : null;
		// A primary body with no enabled child collider, or whose object is inactive, is removed
		// here, and the next heaviest, or null, takes its place.
		if (primaryBody != null && (bodyCollider == null || !bodyCollider.enabled || !primaryBody.gameObject.activeInHierarchy))
		{
			_localBodies.RemoveAll((Rigidbody b) => b == primaryBody);
			primaryBody = ((_localBodies.Count <= 0) ? null : _localBodies[0]);
		}
		if (_jetForce != null)
		{
			// Copied every frame so that changes to _force reach the force component.
			_jetForce.Force = _force;
		}
	}

	private void SetAsJetImmediate()
	{
		// Cancels any pending delayed jet so that its callback cannot fire again afterwards.
		BBJuice.StopAll(this, "setJet");
		_openVent.enabled = false;
		_jetVent.enabled = true;
		_closedVent.enabled = false;
		_jetForce.enabled = true;
		GetComponent<Rigidbody>().WakeUp();
		_state = State.Jet;
		if (_debug)
		{
			Debug.Log("Jet Immediate");
		}
	}

	private void SetAsJet()
	{
		if (_debug)
		{
			Debug.Log("Jet");
		}
		// Skips when already jetting or when a setJet job is running, so repeated assignments
		// during the delay do not restart the timer.
		if (_state != State.Jet && _state != State.Jetting && !BBJuice.IsJuicing(this, "setJet"))
		{
			_state = State.Jetting;
			BBJuice.Juice(this, delegate
			{
			}, _otherVentDelay, BBJuice.Options.Single("setJet").CallbackEnd(delegate
			{
				SetAsJetImmediate();
			}));
		}
	}

	private void CloseVent()
	{
		if (_debug)
		{
			Debug.Log("Close Jet");
		}
		if (_state != State.Closed)
		{
			_openVent.enabled = false;
			_jetVent.enabled = false;
			_closedVent.enabled = true;
			_jetForce.enabled = false;
			GetComponent<Rigidbody>().WakeUp();
			if (_localBodies != null)
			{
				// Closing forgets every body; OnTriggerStay adds them back and weighs them again.
				_localBodies.Clear();
			}
			// Assigned to the field, not the property, so closing does not re-run the pairing
			// logic.
			_primaryBody = null;
			_state = State.Closed;
			BBJuice.StopAll(this, "setJet");
		}
	}

	private void OpenVent()
	{
		if (_debug)
		{
			Debug.Log("Open Jet");
		}
		if (_state != State.Open)
		{
			_openVent.enabled = true;
			_jetVent.enabled = false;
			_closedVent.enabled = false;
			_jetForce.enabled = false;
			GetComponent<Rigidbody>().WakeUp();
			_state = State.Open;
			BBJuice.StopAll(this, "setJet");
		}
	}

	private void Validate()
	{
		// Sizes the trigger capsule to _distance with its base at the vent, so a distance of 3
		// gives height 3 centred at y 1.5, then tilts it by -_angle around z.
		_capsule.height = _distance;
		_capsule.center = new Vector3(0f, _distance * 0.5f, 0f);
		_jetVent.Length = _distance;
		_capsule.transform.localEulerAngles = new Vector3(0f, 0f, 0f - _angle);
	}

	public static int SortRigidbodiesByMass(Rigidbody a, Rigidbody b)
	{
		// Sorts descending by mass, so index 0 is the heaviest.
		return b.mass.CompareTo(a.mass);
	}
}
