/*
 * Aims a camera at the weighted average of a set of target transforms, smoothed over recent
 * frames. The camera looks from fixed bearing and declination angles and sits dollyMin away.
 * Targets are added at most once per transform and removed by transform. The update runs in
 * FixedUpdate when useFixedUpdate is set and otherwise in Update; that flag is not serialized and
 * starts false.
 */
using System;
using UnityEngine;

[AddComponentMenu("BoundinBox Toolkit/Camera/WeightedFollowCamera")]
public class WeightedFollowCamera : MonoBehaviour
{
    /*
     * Inspector
     */

    /**
     *
     * North = 0
     * East = 90
     * South = 180
     * West = -90
     *
     **/
    public float bearingAngle = 0;

    /**
     *
     * Between 20 and 80
     *
     **/
    public float declinationAngle = 40;

    public float dollyMin = 10;

    public CameraTarget[] targets;


    [Serializable]
    public class CameraTarget
    {
        public Transform transform;
        public float weight = 1f;

        public CameraTarget(Transform transform, float weight)
        {
            this.transform = transform;
            this.weight = weight;
        }
    }

    public int cameraSmoothing = 5; // Uses slow averaging, Number of old positions to average


    public void Recenter()
    {
        this.TranslateCamera();
    }

    public void TargetAdd(Transform target, float weight)
    {
        // A transform already in the list is left alone, and its weight is not updated.
        if (bbArrayUtility<CameraTarget>.FindIndex(this.targets, delegate (CameraTarget item)
        {
            return item.transform == target;
        }) >= 0)
        {
            return;
        }

        this.targets = bbArrayUtility<CameraTarget>.Appended(this.targets, new CameraTarget(target, weight));
    }

    public void TargetRemove(Transform target)
    {
        // Removes every entry for that transform.
        this.targets = bbArrayUtility<CameraTarget>.RemovedAll(this.targets, delegate (CameraTarget item)
        {
            return item.transform == target;
        });
    }


    void FixedUpdate()
    {
        if (this.useFixedUpdate)
        {
            TranslateCamera();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!this.useFixedUpdate)
        {
            TranslateCamera();
        }
    }

    private void TranslateCamera()
    {
        if (this.targets.Length < 1)
        {
            return;
        }

        Vector3 orbitPosition = new Vector3(0, 0, 0);
        float orbitPositionWeight = 0;
        foreach (CameraTarget target in this.targets)
        {
            // Weighted average: A at (0,0,0) with weight 1 and B at (10,0,0) with weight 3 give
            // (30,0,0) / 4 = (7.5,0,0).
            orbitPosition += target.transform.position * target.weight;
            orbitPositionWeight += target.weight;
        }
        // If the weights total zero, the unscaled sum is used as the sample.
        if (orbitPositionWeight != 0)
        {
            orbitPosition *= 1f / orbitPositionWeight;
        }

        // The smoothed result goes into the orbitPosition field; the local variable of the same
        // name only holds this frame's raw sample.
        this.orbitPositionValues = bbStatsUtility.AppendedAverage(out this.orbitPosition, this.orbitPositionValues, orbitPosition, this.cameraSmoothing);

        Quaternion cameraPitch = Quaternion.Euler(this.declinationAngle, this.bearingAngle, 0);
        Vector3 cameraDirection = cameraPitch * -Vector3.forward;

        this.transform.rotation = cameraPitch;

        // The camera is placed dollyMin back along the view direction.
        Vector3 cameraPosition = this.orbitPosition + (cameraDirection * this.dollyMin);
        this.transform.position = cameraPosition;
        return;
    }

    [NonSerialized]
    public bool useFixedUpdate;

    [NonSerialized]
    private Vector3[] orbitPositionValues;

    [NonSerialized]
    private Vector3 orbitPosition = new Vector3();
}
