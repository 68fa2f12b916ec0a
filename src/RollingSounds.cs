/// <summary>
/// Rolling sounds.
/// </summary>
using System;
using UnityEngine;

public class RollingSounds : MonoBehaviour 
{
#pragma warning disable 0414
    /// <summary>
    /// Warning 0414 (private field assigned but its value never used) is silenced for the
    /// serialized fields in this class.
    /// </summary>
    [SerializeField]
    private LayerMask       _groundedMask;

    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float           _hitVolume = 1.0f;

    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float           _rollVolume = 1.0f;

    [InspectorNote("Sounds", "")]
    [SoundPrototype][SerializeField] 
    private string          _hitGround;
    
    [SoundPrototype][SerializeField] 
    private string          _rollGround;
    
    
    /// <summary>
    /// The ground collider currently in contact; roll audio follows only this one, and leaving it
    /// stops the loop.
    /// </summary>
    private Collider            _grounded;
    /// <summary>
    /// Handle to the looping roll sound, null when none is playing; OnDisable and OnCollisionExit
    /// remove it.
    /// </summary>
    private SoundFactoryHandle  _rollHandle;
    
	private void OnEnable() 
	{

	}

    private void OnDisable()
    {
        _grounded = null;

        if (_rollHandle != null)
        {
            _rollHandle.Remove();
            _rollHandle = null;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!enabled)
            return;

        foreach (var contact in collision.contacts)
        {
            // Layer test: the bit for the contact's layer must be set in the mask, so layer 8
            // checks mask bit 256. Only the first matching contact counts.
            if ((1 << contact.otherCollider.gameObject.layer & _groundedMask.value) != 0)
            {
                _grounded = contact.otherCollider;

                // Hit volume scales with impact speed against 15, so a relative speed of 7.5 plays
                // at half _hitVolume, and faster impacts exceed _hitVolume.
                if (!string.IsNullOrEmpty(_hitGround))
                    SoundFactory.Prefetch(_hitGround).Play().SetPosition(contact.point, false).SetVolume(_hitVolume * (collision.relativeVelocity.magnitude / 15));
                break;
            }
        }
    }

    private void OnCollisionStay(Collision collision)
    {
        if (!enabled)
            return;

        foreach (var contact in collision.contacts)
        {
            // OnDisable clears _grounded while contact may persist, so Stay can pick up a ground
            // collider again.
            if (_grounded == null && (1 << contact.otherCollider.gameObject.layer & _groundedMask.value) != 0)
                _grounded = contact.otherCollider;

            if (contact.otherCollider == _grounded)
            {
                // With a live loop, the volume follows the rigidbody's spin speed times
                // _rollVolume. Otherwise a new loop starts silent, attached to this transform, and
                // gets its volume on the next contact.
                if (_rollHandle != null && _rollHandle.Valid() && contact.thisCollider.attachedRigidbody != null)
                    _rollHandle.SetVolume(_rollVolume * contact.thisCollider.attachedRigidbody.angularVelocity.magnitude).SetPosition(contact.point, false);

                else if (!string.IsNullOrEmpty(_rollGround))
                    _rollHandle = SoundFactory.Prefetch(_rollGround).SetTransform(transform, Vector3.zero).SetVolume(0.0f).PlayLoop();
            }
        }
    }

    private void OnCollisionExit(Collision collision)
    {
        // Only leaving the tracked ground stops the roll; exits from other colliders are ignored.
        if (collision.collider == _grounded)
        {
            _grounded = null;

            if (_rollHandle != null)
            {
                _rollHandle.Remove();
                _rollHandle = null;
            }
        }
    }
}
