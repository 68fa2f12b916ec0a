/*
 * Turns target GameObjects on or off and enables or disables target behaviours in response to
 * trigger and collision events, each event having its own TriggerEffect. Every event goes through
 * Test, which does nothing unless all dependant GameObjects are active and the effect is not None.
 * Test then applies SetTargets when the incoming colliders pass the filters. Colliders in contact
 * are kept in one list for triggers and another for collisions. With _requiresAllIncomingTargets,
 * the whole contact list is tested against _incomingObjects; otherwise only the collider of the
 * current event is tested.
 */
using UnityEngine;
using System.Collections.Generic;

/// Using the trigger to manage gameobject active state. Stop trigger homework!
public class TriggerGameObjectActive : MonoBehaviour
{
    /// <summary>
    /// None leaves targets untouched; Toggle flips each target's current state.
    /// </summary>
    public enum TriggerEffect
    {
        None,
        Activate,
        Deactivate,
        Toggle
    }

    #region Members

    [SerializeField] protected List<GameObject> targets = null;
    [SerializeField] protected List<Behaviour> targetBehaviours = null;

    [SerializeField]
    [InspectorNote("Triggers", "")]
    protected TriggerEffect onTriggerEnter = TriggerEffect.None;
    [SerializeField] protected TriggerEffect onTriggerExit = TriggerEffect.None;
    [SerializeField] protected TriggerEffect onTriggerStay = TriggerEffect.None;
    [SerializeField]
    [InspectorNote("Collisions", "")]
    protected TriggerEffect onCollisionEnter = TriggerEffect.None;
    [SerializeField] protected TriggerEffect onCollisionExit = TriggerEffect.None;
    [SerializeField] protected TriggerEffect onCollisionStay = TriggerEffect.None;

    [SerializeField] [InspectorNote("Dependants", "")] private List<GameObject> _dependantGameObjects = new List<GameObject>();

    [Tags]
    [SerializeField]
    [InspectorNote("Filters", "")]
    protected string exclusiveTag = null;

    /// <summary>
    /// When non-empty, only these colliders pass the single test, and only if they have a
    /// rigidbody; in the all-targets mode every one of them must also be in contact.
    /// </summary>
    [SerializeField]
    private List<Collider> _incomingObjects = new List<Collider>();
    /// <summary>
    /// When non-empty, this filter alone decides, and the tag, static, trigger and incoming-object
    /// checks are skipped.
    /// </summary>
    [SerializeField] private List<CharacterType> _allowedCharacters = new List<CharacterType>();
    [SerializeField] private bool _requiresAllIncomingTargets = false;
    [SerializeField] private bool _ignoreIncomingTriggers = true;
    [SerializeField] private bool _ignoreIncomingStatic = false;
    [SerializeField]
    [InspectorNote("Debug", "")]
    private bool _debug = false;

    #endregion

    #region Members Hidden

    List<Collider> _collisionColliders = new List<Collider>();
    List<Collider> _triggerColliders = new List<Collider>();

    #endregion

    #region Messages

    void OnDisable()
    {
        // Exits are replayed on a copy because OnTriggerExit removes entries from
        // _triggerColliders while the loop runs; each replayed exit applies the onTriggerExit
        // effect.
        new List<Collider>(_triggerColliders).ForEach(c =>
        {
            OnTriggerExit(c);
        });
    }

    // Trigger callbacks
    void OnTriggerEnter(Collider other)
    {
        // Each contact is recorded once, so repeated enters add no duplicates.
        if(!_triggerColliders.Contains(other))
        {
            _triggerColliders.Add(other);
        }
        if(_requiresAllIncomingTargets)
        {
            Test(_triggerColliders, onTriggerEnter);
        }
        else
        {
            Test(other, onTriggerEnter);
        }
    }
    void OnTriggerStay(Collider other)
    {
        if(_requiresAllIncomingTargets)
        {
            Test(_triggerColliders, onTriggerStay);
        }
        else
        {
            Test(other, onTriggerStay);
        }
    }
    void OnTriggerExit(Collider other)
    {
        // Removing before the test means the all-targets test sees only colliders still inside.
        // Example: _incomingObjects {A, B} are both inside and A leaves; the list now holds only
        // B, the test fails, and the exit effect does not fire.
        _triggerColliders.RemoveAll(c => c == other);
        if(_requiresAllIncomingTargets)
        {
            Test(_triggerColliders, onTriggerExit);
        }
        else
        {
            Test(other, onTriggerExit);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if(!_collisionColliders.Contains(collision.collider))
        {
            _collisionColliders.Add(collision.collider);
        }
        if(_requiresAllIncomingTargets)
        {
            Test(_collisionColliders, onCollisionEnter);
        }
        else
        {
            Test(collision.collider, onCollisionEnter);
        }
    }
    void OnCollisionStay(Collision collision)
    {
        if(_requiresAllIncomingTargets)
        {
            Test(_collisionColliders, onCollisionStay);
        }
        else
        {
            Test(collision.collider, onCollisionStay);
        }
    }
    void OnCollisionExit(Collision collision)
    {
        _collisionColliders.RemoveAll(c => c == collision.collider);
        if(_requiresAllIncomingTargets)
        {
            Test(_collisionColliders, onCollisionExit);
        }
        else
        {
            Test(collision.collider, onCollisionExit);
        }
    }

    #endregion

    #region Methods

    bool TestDependants()
    {
        // True if there are no dependants or all of them are active
        return _dependantGameObjects == null || _dependantGameObjects.Count == 0 || _dependantGameObjects.TrueForAll(d => d.activeInHierarchy);
    }

    void Test(Collider collider, TriggerEffect effect)
    {
        if (!TestDependants())
            return;

        if (effect == TriggerEffect.None)
            return;

        if(TestIncoming(collider))
        {
            SetTargets(effect);
        }
        else if (_debug)
        {
            // This branch only logs; it never changes targets.
            if (!collider.CompareTag(exclusiveTag))
                Debug.Log(string.Format("'{0}' tag is '{1}' expected '{2}'.", collider.name, collider.tag, exclusiveTag));

            if (_incomingObjects.Contains(collider))
                Debug.Log(string.Format("'{0}' incoming object not in the list.", collider.name));

            if (collider.attachedRigidbody == null)
                Debug.Log(string.Format("'{0}' isn't attached to a rigidbody.", collider.name));

        }
    }

    void Test(List<Collider> colliders, TriggerEffect effect)
    {
        if (!TestDependants())
            return;

        if (effect == TriggerEffect.None)
            return;

        if(TestIncoming(colliders))
        {
            SetTargets(effect);
        }
        else if (_debug)
        {
            if (!this.GetComponent<Collider>().CompareTag(exclusiveTag))
                Debug.Log(string.Format("'{0}' tag is '{1}' expected '{2}'.", this.GetComponent<Collider>().name, this.GetComponent<Collider>().tag, exclusiveTag));

            if (_incomingObjects.Contains(this.GetComponent<Collider>()))
                Debug.Log(string.Format("'{0}' incoming object not in the list.", this.GetComponent<Collider>().name));

            if (this.GetComponent<Collider>().attachedRigidbody == null)
                Debug.Log(string.Format("'{0}' isn't attached to a rigidbody.", this.GetComponent<Collider>().name));
        }
    }

    /// <summary>
    /// Activate and Deactivate change only targets not already in that state, and null entries are
    /// skipped. Example: with Toggle, one active and one inactive object swap states, and applying
    /// Toggle again restores them.
    /// </summary>
    void SetTargets(TriggerEffect effect)
    {
        // Set game objects
        for (int i = 0; i < targets.Count; ++i)
        {
            // Ignore gameobject if none is set (by editor, prefab missing or group deleted)
            if (targets[i] == null)
                continue;

            if (effect == TriggerEffect.Activate && !targets[i].activeSelf)
            {
                targets[i].SetActive(true);
            }
            else if (effect == TriggerEffect.Deactivate && targets[i].activeSelf)
            {
                targets[i].SetActive(false);
            }
            else if (effect == TriggerEffect.Toggle)
            {
                targets[i].SetActive(!targets[i].activeSelf);
            }
        }

        // Set behaviours
        for (int i = 0; i < targetBehaviours.Count; ++i)
        {
            // Ignore gameobject if none is set (by editor, prefab missing or group deleted)
            if (targetBehaviours[i] == null)
                continue;

            // Determine active state of gameobject and enable/disable, as needed.
            if (effect == TriggerEffect.Activate && !targetBehaviours[i].enabled)
            {
                targetBehaviours[i].enabled = true;
            }
            else if (effect == TriggerEffect.Deactivate && targetBehaviours[i].enabled)
            {
                targetBehaviours[i].enabled = false;
            }
            else if (effect == TriggerEffect.Toggle)
            {
                targetBehaviours[i].enabled = !targetBehaviours[i].enabled;
            }
        }
    }

    bool TestIncoming(Collider incoming)
    {
        // A missing collider never passes.
        if (incoming == null)
            return false;

        // Valid types are given priority over other filters.
        if(_allowedCharacters.Count > 0)
        {
            JBCharacter character = null;
            if(JBCharacter.GetCharacter(incoming.attachedRigidbody, out character))
            {
                return _allowedCharacters.Contains(character.type);
            }
            // A collider whose rigidbody carries no character is rejected.
            return false;
        }

        // Every condition must hold. A null, empty or "Untagged" exclusiveTag turns the tag check
        // off. _ignoreIncomingStatic rejects colliders without a rigidbody, and
        // _ignoreIncomingTriggers rejects trigger colliders. A non-empty _incomingObjects requires
        // membership plus a rigidbody.
        return  (exclusiveTag == "Untagged" || string.IsNullOrEmpty(exclusiveTag) || incoming.CompareTag(exclusiveTag))
            &&  (!_ignoreIncomingStatic || incoming.attachedRigidbody != null)
            &&  (!_ignoreIncomingTriggers || !incoming.isTrigger)
            &&  (_incomingObjects.Count == 0 || (_incomingObjects.Contains(incoming) && incoming.attachedRigidbody != null));
    }
    /// <summary>
    /// Passes only if each entry of _incomingObjects is in the contact list and passes the single
    /// test; other colliders in contact are ignored. With an empty _incomingObjects it returns true
    /// whatever is in contact, even an empty list, so exit effects still fire when the last
    /// collider leaves.
    /// </summary>
    bool TestIncoming(List<Collider> incoming)
    {
        for (int i = 0; i < _incomingObjects.Count; ++i)
        {
            if(incoming.Contains(_incomingObjects[i]))
            {
                if (!TestIncoming(_incomingObjects[i]))
                    return false;
            }
            else
            {
                return false;
            }
        }

        return true;
    }

	#endregion
}
