/*
 * Spins this transform around an axis at speed degrees per second, in one of two modes. Absolute
 * sets the rotation each frame from Time.time plus an offset. Accumulative keeps adding
 * Time.deltaTime × speed. The playing flag is stored as the doUpdate delegate, so Play, Pause and
 * Stop only swap which update runs. Awake can randomise the speed and the starting phase, then
 * records the rotation that Stop restores.
 */
using UnityEngine;
using Random = UnityEngine.Random;

[AddComponentMenu("DorreFen Toolkit/GameObject/Motion/Spin")]
public class SpinMotion : MonoBehaviour {

    [System.Serializable]
    public class RandomSpeed
    {
        public bool enabled;
        public float minSpeed = 1f;
        public float maxSpeed = 5f;

        public float Value
        {
            // A new random value is drawn on each read. Awake reads it once.
            get { return Random.Range(minSpeed, maxSpeed); }
        }
    }

    public Vector3 axis = Vector3.up;
    public float speed = 1f;
    public Space space;
    public bool randomOffset;
    public RandomSpeed randomSpeed;
    public bool playOnAwake = true;
    public SpinType spinType;

    float offset;
    /// <summary>
    /// Setting true picks the update method from spinType at that moment, so Play after changing
    /// spinType switches modes.
    /// </summary>
    bool playing { get { return doUpdate != null; } set { if (value == true) doUpdate = (spinType == SpinType.Absolute) ? UpdateAbsolute : (System.Action)UpdateAccumulative; else doUpdate = null; } }
    System.Action doUpdate;
    Quaternion originalRotation;

    void Awake()
    {
        offset = 0f;
        if (randomSpeed.enabled)
            speed = randomSpeed.Value;
        if (randomOffset)
        {
            switch (spinType)
            {
                case SpinType.Absolute:
                    // Shifts the time base by up to 1000 seconds, so objects with the same
                    // settings spin out of phase.
                    offset = Random.value * 1000f;
                    break;
                case SpinType.Accumulative:
                    // Accumulative mode has no time base, so a random starting angle of up to 1000
                    // × speed degrees is applied directly.
                    if (space == Space.Self)
                        transform.localRotation = Quaternion.AngleAxis(Random.value * 1000f * speed, axis);
                    else
                        transform.rotation = Quaternion.AngleAxis(Random.value * 1000f * speed, axis);
                    break;
            }
        }

        // Captured after any random start, so Stop returns to the randomised pose.
        originalRotation = transform.localRotation;
        if (playOnAwake)
            playing = true;
    }

    void OnEnable()
    {
        if (playing == true)
            Play();
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    public void Play()
    {
        playing = true;
    }

    public void Stop()
    {
        transform.rotation = originalRotation;
        playing = false;
    }

    public void Pause()
    {
        playing = false;
    }

    void UpdateAccumulative()
    {
        transform.Rotate(axis, Time.deltaTime * speed, space);
    }

    void UpdateAbsolute()
    {
        if (space == Space.Self)
            transform.localRotation = Quaternion.AngleAxis((Time.time + offset) * speed, axis);
        else if (space == Space.World)
            transform.rotation = Quaternion.AngleAxis((Time.time + offset) * speed, axis);
    }

    void Update()
    {
        if (doUpdate != null)
            doUpdate();
    }

}
