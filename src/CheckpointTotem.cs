/*
 * Spinning totem head showing a character's sprite: it scales up elastically on spawn, and its Y
 * angle grows by speed plus offset degrees per second, so index 2 turns at 92 degrees per second.
 */
using System.Collections.Generic;
using UnityEngine;

public class CheckpointTotem : MonoBehaviour, ISpawnable
{
    public float offset;
    public float speed = 90f;

    public SpriteRenderer characterTotem;
    public List<Sprite> characterSprites;

    private CharacterType _characterType;
    public CharacterType characterType
    {
        get
        {
            return _characterType;
        }

        set
        {
            _characterType = value;
            // Picks the first sprite whose name contains the type name, ignoring case, or null
            // when none does.
            characterTotem.sprite = characterSprites.Find(s => s.name.ToLower().Contains(
                characterType.ToString().ToLower()));
        }
    }

    public void OnSpawn()
    {
        BBJuice.ScaleFrom(gameObject, Vector3.zero, 0.2f, BBJuice.Options.TweenElasticOut().Single("spawn"));
    }

    public void OnRecycle()
    {
        BBJuice.StopAll(gameObject, "spawn");
    }

    void Update()
    {
        transform.localEulerAngles = Vector3.up * Time.time * (speed + offset);
    }
}
