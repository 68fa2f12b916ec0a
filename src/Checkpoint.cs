/*
 * Records itself as the respawn checkpoint on player-tagged characters that enter its trigger, and
 * tracks the characters registered through AddCharacter and RemoveCharacter. A newly added
 * character sets the animator's active flag if it is the first or fires hit otherwise, and also
 * plays a sound. Every change rebuilds a stack of totem heads, one per registered character.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Checkpoint : MonoBehaviour
{
    [SerializeField]
    private Transform _origin;
    public Transform origin
    {
        get { return _origin; }
        protected set { _origin = value; }
    }


    [SerializeField]
    private Transform _totemOrigin;
    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private string _playerTag = "Player";
    [SerializeField]
    private string _totemObject = "TotemHead";
    [SerializeField]
    private float _totemOffset = 0.3f;

    private List<JBCharacter> characters;
    private List<GameObject> totems;

    /// <summary>
    /// Creates a bare checkpoint at the given transform's position; AddComponent runs Awake at
    /// once, and with no origin assigned it falls back to the new object's own transform, which the
    /// position change then moves too.
    /// </summary>
    public static Checkpoint AddInert(Transform transform)
    {
        GameObject obj = new GameObject(transform.name + "_AutoCheckpoint");
        Checkpoint cp = obj.AddComponent<Checkpoint>();
        obj.transform.position = transform.position;

        return cp;
    }

    void Awake()
    {
        if (_origin == null)
        {
            _origin = transform;
        }
    }

    void OnTriggerEnter(Collider collider)
    {
        if (collider.CompareTag(_playerTag))
        {
            JBCharacter character = null;
            if (JBCharacter.GetCharacter(collider, out character))
                character.SetCheckpoint(this);
        }
    }

    public void AddCharacter(JBCharacter character)
    {
        if (characters == null)
        {
            characters = new List<JBCharacter>();
        }

        if (!characters.Contains(character))
        {
            if (_animator != null)
            {
                if (characters.Count == 0)
                {
                    _animator.SetBool("active", true);
                }
                else
                {
                    _animator.SetTrigger("hit");
                }

                SoundFactory.Prefetch("progressFlower").Play().SetPosition(transform.position);
            }
            characters.Add(character);
        }

        // Rebuilds even when the character was already registered.
        UpdateTotem();
    }

    public void RemoveCharacter(JBCharacter character)
    {
        if (characters == null)
            return;

        characters.RemoveAll((c) => c == character);

        if (_animator != null && characters.Count == 0)
        {
            _animator.SetBool("active", false);
        }

        UpdateTotem();
    }

    private void UpdateTotem()
    {
        if (_totemOrigin != null)
        {
            if (totems == null)
            {
                totems = new List<GameObject>();
            }

            // Destroyed totems are dropped first so only live ones are recycled, and the whole
            // stack is then respawned rather than patched.
            totems.RemoveAll(t => t == null);
            totems.ForEach(t =>
                ObjectFactory.Recycle(t)
            );
            totems.Clear();

            for (int i = 0; i < characters.Count; i++)
            {
                // Each head sits _totemOffset above the previous one, so with the 0.3 default the
                // third character's head is at local height 0.6.
                totems.Add(ObjectFactory.Prefetch(_totemObject)
                    .Parent(_totemOrigin).LocalPosition(Vector3.up * i * _totemOffset).LocalScale(Vector3.one)
                    .Spawn().Action<CheckpointTotem>(t =>
                    {
                        t.offset = i;
                        t.characterType = characters[i].type;
                    }));
            }
        }
    }
}
