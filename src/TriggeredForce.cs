/*
 * While enabled, pushes the rigidbody of each non-trigger, non-kinematic collider staying in this
 * trigger along this object's up axis, scaled by Force, on every stay callback. Enabling or
 * disabling wakes this object's own rigidbody and, when _controlColliders is set, turns its
 * collider on or off along with the component.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class TriggeredForce : MonoBehaviour
{
    #region Members

    [SerializeField] private float _force = 0;

    Rigidbody _rigidbody;
    Collider _collider;

    [SerializeField] private bool _controlColliders = true;

    #endregion

    #region Properties

    public float Force
    {
        get
        {
            return _force;
        }
        set
        {
            _force = value;
        }
    }

    #endregion

    #region Messages

    void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();
        _collider = GetComponent<Collider>();
    }

    void OnEnable()
    {
        _rigidbody.WakeUp();
        if (_controlColliders)
            _collider.enabled = true;
    }

    void OnDisable()
    {
        _rigidbody.WakeUp();
        if (_controlColliders)
            _collider.enabled = false;
    }

    // Applying a constant force for as long as the triggered state is true. Could be exploited to build impulse, but... d'oh.
    void OnTriggerStay(Collider other)
    {
        if (other.isTrigger)
            return;

        Rigidbody rb = other.attachedRigidbody;
        if(rb == null)
        {
            return;
        }

        if (!rb.isKinematic)
        {
            // AddForce uses its default continuous mode, so the push adds up over each physics
            // step while the body stays inside.
            rb.AddForce(transform.up * _force);
        }
    }

    #endregion
}
