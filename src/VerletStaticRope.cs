/*
 * Simulates a rope or small structure as Verlet point masses joined by fixed-length joints. Points
 * come either from evenly splitting the line between startPoint and endPoint, or from stored
 * initial points mapped into world space. Each Integrate call loads gravity into every point, pins
 * the attached ends, advances positions with friction damping, and relaxes every joint for a set
 * number of passes. It then pushes the result to IVerletDependant components and onUpdate. Start
 * either runs live, with FixedUpdate driving Integrate, or bakes once and then destroys or
 * disables the component. A mass of zero or less marks a point as fixed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VerletStaticRope : MonoBehaviour
{
    /// <summary>
    /// Invoked at the end of every Integrate, after dependants have been updated.
    /// </summary>
    public delegate void UpdatePoints();

    /// <summary>
    /// Signature for a per-joint callback that runs after that joint is relaxed.
    /// </summary>
    public delegate void ResolveJoint(VerletJoint joint, VerletStaticRope rope);
    
    [Serializable]
    public class VerletPoint
    {
        /// <summary>
        /// Velocity is never stored; it is implied by pos minus lastPos from the previous step.
        /// </summary>
        public Vector3 pos;
        public Vector3 lastPos;
        public Vector3 force;
        /// <summary>
        /// Zero or less pins the point. Otherwise it scales how much of a joint correction the
        /// point takes.
        /// </summary>
        public float mass;

        /// <summary>
        /// Places a stored point into world space with lastPos equal to pos, so it starts at rest.
        /// </summary>
        public VerletPoint(VerletPoint point, Matrix4x4 matrix)
        {
            pos = lastPos = matrix.MultiplyPoint(point.pos);
            mass = point.mass;
            force = point.force;
        }

        public VerletPoint(Vector3 position)
        {
            pos = lastPos = position;
            mass = 1f;
        }
    }

    [Serializable]
    public class VerletJoint
    {
        public int index1;
        public int index2;
        public float length;
        public ResolveJoint onResolveJoint;

        /// <summary>
        /// Keeps the indices but measures the rest length from the rope's current points, so both
        /// indices must already exist in rope.points.
        /// </summary>
        public VerletJoint(VerletJoint joint, VerletStaticRope rope)
        {
            index1      = joint.index1;
            index2      = joint.index2;
            length      = (rope.points[index2].pos - rope.points[index1].pos).magnitude;
        }

        public VerletJoint(VerletJoint joint)
        {
            index1      = joint.index1;
            index2      = joint.index2;
            length      = joint.length;
        }

        /// <summary>
        /// Rest length comes from the points' current separation, so those points must be placed
        /// first.
        /// </summary>
        public VerletJoint(int point1, int point2, VerletStaticRope rope)
        {
            this.index1 = point1;
            this.index2 = point2;
            this.length = (rope.points[index2].pos - rope.points[index1].pos).magnitude;
        }

        public bool ImmovableJoint(VerletStaticRope rope)
        {
            return rope.points[index1].mass <= 0 && rope.points[index2].mass <= 0;
        }

        /// <summary>
        /// Moves both ends along the joint by a share set by their masses. With masses 1 and 1,
        /// rest length 1 and ends 2 apart on x, difference = 1 / (2 × 2) = 0.25, so each end moves
        /// 0.5 and they finish 1 apart. With masses 0 and 1, difference = 0.5 and only the second
        /// end moves, by the full 1. The heavier end moves further.
        /// </summary>
        public void Resolve(VerletStaticRope rope)
        {
            // Don't resolve if both points are immovable
            if (ImmovableJoint(rope))
                return;

            var deltaJoint = rope.points[index2].pos - rope.points[index1].pos;
            var distance = deltaJoint.magnitude;
            // Coincident points get no correction, which also avoids dividing by zero.
            float difference = distance > 0f ? (distance - length) / (distance * (rope.points[index1].mass + rope.points[index2].mass)) : 0f;

            rope.points[index1].pos += rope.points[index1].mass * deltaJoint * difference;
            rope.points[index2].pos -= rope.points[index2].mass * deltaJoint * difference;

            if (onResolveJoint != null)
                onResolveJoint(this, rope);
        }

        public VerletPoint GetP1(VerletStaticRope rope)
        {
            return rope.points[index1];
        }

        public VerletPoint GetP2(VerletStaticRope rope)
        {
            return rope.points[index2];
        }
    }

    [Serializable]
    public class VerletModifier
    {
        public VerletEffector    effector;

        public List<int>         joints;
        public List<int>         points;

        public VerletModifier() { }
    }

    /// <summary>
    /// Integrate builds the structure lazily whenever this is false.
    /// </summary>
    public bool                    initialized = false;
    public bool                    attachAnchorsToThis = false;

    [InspectorNote("Structure", "")]
    public List<VerletPoint>       initialPoints;
    public List<VerletJoint>       initialJoints;
    public bool                    useInitialStructure = false;
    
    [InspectorNote("Modifiers", "")]
    public List<VerletModifier>    modifiers;

    [InspectorNote("Points", "")]
    public Transform               startPoint;
    public Transform               endPoint;
    public bool                    attachedToEnd = false;
    /// <summary>
    /// When positive, it overrides each procedural joint's rest length with length / segments.
    /// </summary>
    public float                   length = 0f;
    
    public bool                    realtime = false;

    /// <summary>
    /// Rebuilt from scratch by every Initialize.
    /// </summary>
    [InspectorNote("References", "Here be dragons")]
    public List<VerletPoint>       points;
    public List<VerletJoint>       joints;

    public bool                    destroyOnBuild = false;
    public UpdatePoints            onUpdate;

    List<IVerletDependant>         dependants = new List<IVerletDependant>();

    public bool                    simulateInEditor = true;
    public bool                    attachedToStart = true;
    
    /// <summary>
    /// A procedural rope gets segments + 1 points and segments joints.
    /// </summary>
    public int                     segments = 10;
    [Range(0.01f, 10f)]
    public float                   mass     = 1f;
    
    [InspectorNote("Solver", "")]
    public int                     iterations = 5;

    [Range(0, 60), Header("Forces")]
    public float                   internalFriction = 1f;
    
    public Vector3                 gravity = new Vector3(0f, -9.81f, 0f);

    /// <summary>
    /// Realtime ropes initialize and then simulate in FixedUpdate. Otherwise Bake pushes the
    /// current points to dependants once.
    /// </summary>
    void Start()
    {
        if (realtime)
            Initialize();
        else
            Bake();
    }
    
    /// <summary>
    /// Searches this object and all children, inactive ones included, for behaviours that implement
    /// IVerletDependant.
    /// </summary>
    void GetDependants()
    {
        MonoBehaviour[] behaviours = GetComponentsInChildren<MonoBehaviour>(true);
        
        dependants.Clear();
        for (int i = 0; i < behaviours.Length; i++)
        {
            var dependant = behaviours[i] as IVerletDependant;

            if (dependant != null)
                dependants.Add(dependant);
        }
    }
    
    /// <summary>
    /// Clears both lists first. The procedural path needs both transforms and useInitialStructure
    /// off. If no path applies, the lists stay null and Integrate returns early.
    /// </summary>
    void Initialize()
    {
        joints = null;
        points = null;

        if (!useInitialStructure && startPoint != null && endPoint != null)
        {
            // Start (0,0,0), end (0,-5,0) and 10 segments give a step of (0,-0.5,0), which yields
            // 11 points.
            var segmentDistance = (endPoint.position - startPoint.position) / segments;

            joints = new List<VerletJoint>(segments);
            points = new List<VerletPoint>(segments + 1);

            points.Add(new VerletPoint(startPoint.position));
            points[0].mass = attachedToStart ? 0f : mass;

            for (int i = 0; i < segments; i++)
            {
                points.Add(
                    new VerletPoint(
                        points[i].pos + segmentDistance
                        )
                    );

                points[i + 1].mass = 1f;
                // The rest length equals the step distance, since the new point was just placed
                // one step away.
                joints.Add(new VerletJoint(i, i+1, this));

                if (length > 0f)
                    joints[i].length = length / segments;
            }

            if (attachedToEnd)
                points[points.Count - 1].mass = 0f;
        }
        // Can't generate procedural rope -> Use initial structure
        else if (useInitialStructure)
        {
            if (initialPoints != null && initialPoints.Count > 0)
            {
                if (points == null)
                    points = new List<VerletPoint>();

                // Stored points are mapped with the transform as it is at initialization, so later
                // moves of this object do not shift them.
                points.AddRange(
                    initialPoints.ConvertAll(p => new VerletPoint(p, transform.localToWorldMatrix))
                    );
            }

            if (initialJoints != null && initialJoints.Count > 0)
            {
                if (joints == null)
                    joints = new List<VerletJoint>();

                // Joints are built after the points so their rest lengths come from the mapped
                // positions, which means scale changes them.
                joints.AddRange(
                    initialJoints.ConvertAll(j => new VerletJoint(j, this))
                    );
            }
        }

        if (modifiers.Count > 0 && joints != null)
        {
            // Drops any joint callbacks whenever modifiers are present.
            joints.ForEach(j => j.onResolveJoint = null);
        }

        GetDependants();

        initialized = true;
    }

    /// <summary>
    /// Hands the current point state to dependants once. Afterwards it either destroys this
    /// component and the dependants that ask for removal, or disables this component and the
    /// dependants that ask to be disabled.
    /// </summary>
    public void Bake()
    {
        GetDependants();
        UpdateDependants();

        if (destroyOnBuild)
        {
            // This component is destroyed before the dependants, which DestroyDependants finds
            // from the cached list.
            DestroyImmediate(this);
            DestroyDependants();
            return;
        }
        else
        {
            this.enabled = false;
            DisableDependants();
        }
    }
    
    void FixedUpdate()
    {
        if (realtime)
            Integrate(Time.fixedDeltaTime);
    }
    
    /// <summary>
    /// Force is used as an acceleration: new pos = pos + velocity × (1 − friction share) + force ×
    /// dt², with no division by mass.
    /// </summary>
    public void Integrate(float deltaTime)
    {
        if (!initialized)
            Initialize();

        if (joints == null || joints.Count == 0 || points == null || points.Count == 0)
            return;

        // Update forces
        foreach (VerletPoint point in points)
            point.force = gravity;

        // Attach points to objects
        if (attachedToStart && startPoint != null)
            points[0].pos = startPoint.position;

        if (attachedToEnd && endPoint != null)
            points[points.Count - 1].pos = endPoint.position;

        // Update points
        for (int i = 0; i < points.Count; i++)
        {
            // Fixed points keep lastPos equal to pos, so they carry no velocity into the next
            // step.
            if (points[i].mass <= 0f)
            {
                points[i].lastPos = points[i].pos;
            }
            else
            {
                Vector3 lastPos = points[i].pos;
                Vector3 velocity = points[i].pos - points[i].lastPos;

                // Apply friction
                velocity -= velocity * Mathf.Clamp01(internalFriction * deltaTime);

                // Apply forces
                points[i].pos += velocity + points[i].force * deltaTime * deltaTime;
                points[i].lastPos = lastPos;
            }
        }

        // Resolve joints to satisfy constraints
        for (int iteration = 0; iteration < iterations; iteration++)
        {
            // Joints are relaxed in list order, and each one sees the corrections made before it
            // in the same pass. More iterations bring the lengths closer to their rest values.
            for (int i = 0; i < joints.Count; i++)
            {
                joints[i].Resolve(this);
            }
        }
        
        UpdateDependants();

        if (onUpdate != null)
            onUpdate();
    }

    /// <summary>
    /// Refetches the dependants if none are cached, then destroys each one whose RemoveAfterBake
    /// returns true.
    /// </summary>
    void DestroyDependants()
    {
        if (dependants == null || dependants.Count == 0)
            GetDependants();
        
        for (int i = 0; i < dependants.Count; i++)
        {
            if (dependants[i].RemoveAfterBake())
                DestroyImmediate(dependants[i] as MonoBehaviour);
        }
    }

    /// <summary>
    /// Disables each dependant whose DisableAfterBake returns true, refetching the list first if it
    /// is empty.
    /// </summary>
    void DisableDependants()
    {
        if (dependants == null || dependants.Count == 0)
            GetDependants();
        
        for (int i = 0; i < dependants.Count; i++)
        {
            if (dependants[i].DisableAfterBake())
                (dependants[i] as MonoBehaviour).enabled = false;
        }
    }

    /// <summary>
    /// Passes this rope to every dependant. An empty cache triggers a fresh search first.
    /// </summary>
    void UpdateDependants()
    {
        if (dependants == null || dependants.Count == 0)
            GetDependants();
        
        for (int i = 0; i < dependants.Count; i++)
        {
            dependants[i].UpdateVerlet(this);
        }
    }
}
