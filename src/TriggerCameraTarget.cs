/*
 * Feeds a set of points of interest to GameController's camera follow while an active character of
 * an accepted type stays in this trigger and every dependency holds. Dependencies are GameObjects
 * that must be active in the hierarchy and behaviours implementing IDependable that must report
 * IsDependable. When dependencies fail, or the component is disabled, a BBJuice timer named
 * "dependablesGone" removes the points after a delay. A later valid stay cancels that timer, and
 * so does an exit by the current character. Only the character recorded in current clears the
 * points at once when it exits.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;

public class TriggerCameraTarget : MonoBehaviour {

    #region Members

    [SerializeField] protected List<Transform> points = null;

    [SerializeField] protected List<CharacterType> validCharacters = null;

    [InspectorNote("Dependable Behaviours", "Only accepts behaviours that use the IDependable behaviour")]
    [SerializeField] protected List<GameObject> dependants = null;
    [SerializeField] [Header("Only accepts behaviours that use the IDependable behaviour")] protected List<Behaviour> dependableBehaviours = null;

    [SerializeField] protected float delayDependentDelay = 1f;

    JBCharacter current = null;

    List<IDependable> _dependables = null;

    #endregion

    #region Properties

    public List<Behaviour> DependableBehavours
    {
        get
        {
            return dependableBehaviours;
        }
    }

    #endregion

    #region Messages

    void OnDisable()
    {
        DelayedClear(0.5f, true);
    }

    void Awake()
    {
        BuildDependables();
    }

    void BuildDependables()
    {
        // The 'as' cast turns behaviours lacking IDependable into null entries, which Dependable
        // treats as satisfied and the selected gizmo draws in red.
        _dependables = dependableBehaviours.ConvertAll<IDependable>(b =>
        {
            return b as IDependable;
        });
    }

    #endregion

    #region Methods

    /// <summary>
    /// True when neither list has entries; otherwise every non-null dependant must be active in the
    /// hierarchy and every non-null IDependable must return IsDependable.
    /// </summary>
    bool Dependable()
    {
        bool dependantTest = dependants != null && dependants.Count > 0;
        bool dependableTest = _dependables != null && _dependables.Count > 0;

        if (dependantTest && !dependableTest)
        {
            return dependants.TrueForAll(d => d == null || d.activeInHierarchy);
        }
        else if (!dependantTest && dependableTest)
        {
            return _dependables.TrueForAll(d => d == null || d.IsDependable());
        }
        else if (dependantTest && dependableTest)
        {
            return dependants.TrueForAll(d => d == null || d.activeInHierarchy) && _dependables.TrueForAll(d => d == null || d.IsDependable());
        }

        return true;
    }

    void OnTriggerStay(Collider other)
    {
        // Trigger colliders and colliders without a rigidbody never count.
        if (other.attachedRigidbody == null || other.isTrigger || !enabled)
            return;

        if (!Dependable())
        {
            DelayedClear(delayDependentDelay, false);
            return;
        }

        // Found a rigidbody, capturing points
        JBCharacter character;
        if (other.attachedRigidbody != null && JBCharacter.GetCharacter(other.attachedRigidbody, out character))
        {
            // An empty validCharacters list accepts any character type.
            if (validCharacters.Count == 0 || validCharacters.Contains(character.type))
            {
                // Ensure the character is active
                if (character.IsActive)
                {
                    // Clear any old points
                    GameController.Instance.cameraFollow.PoiRemove(points);

                    // Cancels a pending delayed clear so that the points added next are not
                    // removed by it.
                    BBJuice.StopAll(this, "dependablesGone");

                    // Add new points
                    points.ForEach(p =>
                    {
                        GameController.Instance.cameraFollow.PoiAdd(p);
                    });

                    // Update parent
                    current = character;
                }
            }
        }

    }

    /// <summary>
    /// The timer tween does nothing per step; its end callback removes the points once the delay
    /// has passed. It starts only if the camera has points and no "dependablesGone" tween is
    /// running, so repeated failing stays keep the first timer rather than restart it. Passing
    /// force stops the running timer first so the new delay applies, as OnDisable does with 0.5.
    /// </summary>
    void DelayedClear(float delay, bool force)
    {
        if (force)
        {
            BBJuice.StopAll(this, "dependablesGone");
        }

        if (GameController.Instance != null && GameController.Instance.cameraFollow.HasPoi() && !BBJuice.IsJuicing(this, "dependablesGone"))
        {
            BBJuice.Juice(this, t =>
            {
                ;
            }, delay, BBJuice.Options.CallbackEnd(o =>
            {
                GameController.Instance.cameraFollow.PoiRemove(points);
            }).Single("dependablesGone"));
        }
    }

    void OnTriggerExit(Collider other)
    {
        JBCharacter character;
        if (other.attachedRigidbody != null && JBCharacter.GetCharacter(other.attachedRigidbody, out character))
        {
            // Exits by other characters leave the points in place.
            if (character == current)
            {
                // Clear any old points
                if (GameController.Instance != null)
                {
                    GameController.Instance.cameraFollow.PoiRemove(points);
                    BBJuice.StopAll(this, "dependablesGone");
                }

                current = null;
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        // Link to dependants
        if (dependants != null)
        {
            Gizmos.color = new Color(1, 0.75f, 0.2f, 0.2f);
            foreach (var d in dependants)
            {
                Gizmos.DrawLine(d.transform.position, transform.position);
            }
        }
        if (_dependables != null)
        {
            for (int i = 0; i < dependableBehaviours.Count; ++i)
            {
                if (_dependables[i] == null)
                {
                    Gizmos.color = new Color(1, 0.1f, 0.1f, 1f);
                }
                else
                {
                    Gizmos.color = new Color(0.25f, 0.75f, 1, 0.7f);
                }

                // Index i matches _dependables because ConvertAll keeps order and count.
                Gizmos.DrawLine(dependableBehaviours[i].transform.position, transform.position);
            }
        }
    }

    void OnValidate()
    {
        // Rebuilds the cast list after inspector edits so the selected gizmo colours stay current.
        BuildDependables();
    }

    void OnDrawGizmos()
    {
        Gizmos.color = new Color(0, 1, 0.2f, 0.2f);
        foreach (var p in points)
        {
            if (p != null)
                Gizmos.DrawLine(p.position, transform.position);
        }

        // Draw bounds on self
        Gizmos.matrix = transform.localToWorldMatrix;

        // With the gizmo matrix set to this transform, the collider's local center and size are
        // drawn following its position, rotation and scale.
        BoxCollider box = GetComponent<Collider>() as BoxCollider;
        if (box != null)
        {
            Gizmos.DrawCube(box.center, box.size);
            Gizmos.DrawWireCube(box.center, box.size);
        }
    }

    #endregion

}
