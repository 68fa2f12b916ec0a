/*
 * Plays one sound from whichever of several transforms is nearest the listener. Assigning
 * SoundPrototype removes any previous handle, prefetches a new one from SoundFactory bound to this
 * transform, and starts it looping or once depending on loop. Start makes that assignment when
 * playOnStart is set. Each frame, Update picks the nearest point and moves the handle there, or
 * fades the handle out when the point list is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiPointSoundSource : MonoBehaviour 
{
    public          List<Transform> points = new List<Transform>();

    [SerializeField, SoundPrototype]
    private         string      _soundPrototype;

    public          string      SoundPrototype
    {
        get
        {
            return _soundPrototype;
        }
        set
        {
            // The old handle is removed first, so each component keeps only one live sound.
            if (Handle != null)
            {
                Handle.Remove();
                Handle = null;
            }

            _soundPrototype     = value;
            Handle              = SoundFactory.Prefetch(_soundPrototype).SetTransform(transform);

            // loop is read only at assignment time, so changing it later doesn't affect the
            // running handle.
            if (loop)
            {
                Handle.PlayLoop();
            }
            else
            {
                Handle.Play();
            }
        }
    }
    public          Transform           CurrentPoint
    {
        get;
        private set;
    }

    public          SoundFactoryHandle  Handle
    {
        get;
        private set;
    }

    public          bool                loop;
    public          bool                playOnStart;

    void  Start()
    {
        if (playOnStart)
        {
            // Assigning the serialized value to itself runs the setter, which creates the handle
            // and starts playback.
            SoundPrototype  = _soundPrototype;
        }
    }

    // Update is called once per frame
    void Update () 
    {
        if ((points != null) && (points.Count > 0))
        {
            CurrentPoint = null;
            Vector3 listener        = SoundFactory.Listener.transform.position;
            // Squared distances give the same ordering as real distances without square roots.
            float nearestDistanceSQ    = float.PositiveInfinity;
            float distanceSQ        = 0;

            for (int i = 0; i < points.Count; i++)
            {
                distanceSQ = (points[i].position - listener).sqrMagnitude;
                if (distanceSQ < nearestDistanceSQ)
                {
                    nearestDistanceSQ  = distanceSQ;
                    CurrentPoint = points[i];
                }
            }

            if ((CurrentPoint != null) && (Handle != null))
            {
                Handle.SetPosition(CurrentPoint.position, false);
            }
        }
        else
        {
            if (Handle != null)
            {
                // This runs every frame for as long as the list stays empty.
                Handle.Fade(0, 0.1f, false);
            }
        }
    }
}
