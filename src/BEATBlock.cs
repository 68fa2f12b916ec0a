/*
 * Animates a pickup's graphic with a drifting wobble and periodic stretch bumps, staggered by the
 * pickup's letter type. Start sets the first bump one to four letterInterval steps ahead for B, E,
 * A and T. After that, each bump schedules the next one restartInterval later.
 */
using UnityEngine;

[RequireComponent(typeof(Pickup))]
public class BEATBlock : MonoBehaviour 
{
    public float letterInterval = 0.5f;
    public float restartInterval = 5f;
    public GameObject graphic;

    private float seed;

    private float _bumpTime;
	private void Start() 
    {
        switch( GetComponent<Pickup>().type ) {
            case PickupItem.BeatBlock_B: _bumpTime = 1 * letterInterval; break;
            case PickupItem.BeatBlock_E: _bumpTime = 2 * letterInterval; break;
            case PickupItem.BeatBlock_A: _bumpTime = 3 * letterInterval; break;
            case PickupItem.BeatBlock_T: _bumpTime = 4 * letterInterval; break;
        }

        // Other pickup types leave the offset at 0, so they bump on the first Update after Start.
        _bumpTime += Time.time;
        seed = Random.Range(0, 100f);
	}

	private void Update() 
    {
        if( Time.time > _bumpTime ) {
            Bump();
        }

        // Two Perlin samples with swapped arguments give separate x and y offsets of roughly
        // -1..1, scaled to ±0.2; the random seed keeps blocks from drifting in step.
        graphic.transform.localPosition = new Vector3( Mathf.PerlinNoise(Time.time * 0.5f, seed) * 2.0f - 1.0f, Mathf.PerlinNoise(seed, Time.time * 0.5f)* 2.0f - 1.0f) * 0.2f;
	}

    void Bump()
    {
        BBJuice.ScaleFrom( graphic, new Vector3( 0.25f, 2.0f, 0.25f), 1f, BBJuice.Options.TweenElasticOut() );
        _bumpTime = Time.time + restartInterval;
    }

}
