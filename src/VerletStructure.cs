/*
 * Runs a Verlet point-and-joint solver, in edit mode too, on a structure built only from the
 * stored initialPoints and initialJoints. Modifiers attach effectors that run at initialization,
 * before the position step and after it, so effectors can steer forces and positions ahead of the
 * joint passes. Start initializes. FixedUpdate integrates when realtime is set, and each step ends
 * by notifying IVerletTracker components found under this object and invoking onUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class VerletStructure : MonoBehaviour
{
    public delegate void UpdatePoints();

    public delegate void ResolveJoint(VerletJoint joint, VerletStructure verlet);

    [Serializable]
    public class VerletPoint
    {
        public Vector3           pos;
        public Vector3           lastPos;
        public Vector3           force;
        public float             mass;
        
        /// <summary>
        /// Copies a stored point into world space with no velocity, since lastPos equals pos.
        /// </summary>
        public VerletPoint(VerletPoint point, Matrix4x4 matrix)
        {
            pos      = lastPos = matrix.MultiplyPoint(point.pos);
            mass     = point.mass;
            force    = point.force;
        }
        
        public VerletPoint(Vector3 position)
        {
            pos     = lastPos = position;
            mass    = 1f;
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
        /// Rest length is measured from the already-mapped points, not taken from the stored joint.
        /// </summary>
        public VerletJoint(VerletJoint joint, VerletStructure verlet)
        {
            index1      = joint.index1;
            index2      = joint.index2;
            length      = (verlet.points[index2].pos - verlet.points[index1].pos).magnitude;
        }

        public VerletJoint(VerletJoint joint)
        {
            index1      = joint.index1;
            index2      = joint.index2;
            length      = joint.length;
        }

        public VerletJoint(int point1, int point2, VerletStructure verlet)
        {
            this.index1    = point1;
            this.index2    = point2;
            this.length    = (verlet.points[index2].pos - verlet.points[index1].pos).magnitude;
        }

        public bool ImmovableJoint(VerletStructure verlet)
        {
            return verlet.points[index1].mass <= 0 && verlet.points[index2].mass <= 0;
        }
        
        /// <summary>
        /// Same mass-weighted correction as the rope solver: each end moves by its own mass times
        /// the shared difference, so a zero-mass end stays put and its partner takes the whole
        /// correction.
        /// </summary>
        public void Resolve(VerletStructure verlet)
        {
            // Don't resolve if both points are immovable
            if (ImmovableJoint(verlet))
                return;

            var   deltaJoint = verlet.points[index2].pos - verlet.points[index1].pos;
            var   distance   = deltaJoint.magnitude;
            float difference = distance > 0f ? (distance - length) / (distance * (verlet.points[index1].mass + verlet.points[index2].mass)) : 0f;
            
            verlet.points[index1].pos += verlet.points[index1].mass * deltaJoint * difference;
            verlet.points[index2].pos -= verlet.points[index2].mass * deltaJoint * difference;

            if (onResolveJoint != null)
                onResolveJoint(this, verlet);
        }

        public VerletPoint GetP1(VerletStructure verlet)
        {
            return verlet.points[index1];
        }
        
        public VerletPoint GetP2(VerletStructure verlet)
        {
            return verlet.points[index2];
        }

        /// <summary>
        /// Keeps indices inside the point list. With 5 points an index of 7 becomes 4 and −2
        /// becomes 0.
        /// </summary>
        public void OnValidate(List<VerletPoint> points)
        {
            index1 = Mathf.Clamp(index1, 0, points.Count - 1);
            index2 = Mathf.Clamp(index2, 0, points.Count - 1);
        }
    }

    /// <summary>
    /// Pairs an effector with the joint and point indices it acts on. Each hook does nothing when
    /// no effector is set.
    /// </summary>
    [Serializable]
    public class VerletModifier
    {
        public VerletEffector    effector;

        public List<int>         joints;
        public List<int>         points;

        public VerletModifier() { }

        public void Initialize(VerletStructure verlet)
        {
            if (effector != null)
                effector.InitializeEffector(verlet, this);
        }
        
        public void Update(VerletStructure verlet)
        {
            if (effector != null)
                effector.UpdateEffector(verlet, this);
        }
        
        public void LateUpdate(VerletStructure verlet)
        {
            if (effector != null)
                effector.LateUpdateEffector(verlet, this);
        }
    }
    
    public bool                    initialized = false;

    [InspectorNote("Structure", "")]
    public List<VerletPoint>       initialPoints;
    public List<VerletJoint>       initialJoints;
    public bool                    useInitialStructure = false;
    [SerializeField] private bool  _debugInitialStructure = false;
    /// <summary>
    /// Read-only view of the serialized flag.
    /// </summary>
    public bool                    DebugInitialStructure { get { return _debugInitialStructure; } }
    
    [InspectorNote("Modifiers", "")]
    public List<VerletModifier>    modifiers;
    
    public bool                    realtime = false;
    [SerializeField] private bool  _debugSolution = false;


    [InspectorNote("References", "Here be dragons")]
    public List<VerletPoint>       points;
    public List<VerletJoint>       joints;

    public UpdatePoints            onUpdate;

    public bool                    simulateInEditor = true;
    [InspectorNote("Solver", "")]
    public int                     iterations       = 5;

    [Range(0, 60), InspectorNote("Forces", "")]
    public float                   internalFriction = 1f;
    
    public Vector3                 gravity          = new Vector3(0f, -9.81f, 0f);

    /// <summary>
    /// Filled by GetTrackers and refilled whenever it is found empty.
    /// </summary>
    List<IVerletTracker>           _trackers        = new List<IVerletTracker>();
    
    private void Start()
    {
        Initialize();
    }
    
    void GetTrackers()
    {
        MonoBehaviour[] behaviours = GetComponentsInChildren<MonoBehaviour>(true);
        
        _trackers.Clear();
        for (int i = 0; i < behaviours.Length; i++)
        {
            var tracker = behaviours[i] as IVerletTracker;

            if (tracker != null)
                _trackers.Add(tracker);
        }
    }

    /// <summary>
    /// Points are built only when useInitialStructure is set; otherwise the lists stay null and
    /// Integrate returns early every call.
    /// </summary>
    void Initialize()
    {
        joints = null;
        points = null;

        if (useInitialStructure)
        {
            if (initialPoints != null && initialPoints.Count > 0)
            {
                if (points == null)
                    points = new List<VerletPoint>();
            
                points.AddRange(
                    initialPoints.ConvertAll(p => new VerletPoint(p, transform.localToWorldMatrix))
                    );
            }
        
            if (initialJoints != null && initialJoints.Count > 0)
            {
                if (joints == null)
                    joints = new List<VerletJoint>();

                joints.AddRange(
                    initialJoints.ConvertAll(j => new VerletJoint(j, this))
                    );
            }
        }
        
        // Joint callbacks are cleared before the effectors initialize, so callbacks set during
        // their initialization are kept.
        if (modifiers != null && modifiers.Count > 0)
        {
            if (joints != null)
                joints.ForEach(j => j.onResolveJoint = null);
            modifiers.ForEach(e => e.Initialize(this));
        }

        GetTrackers();

        initialized = true;
    }

    void FixedUpdate()
    {
        if (realtime)
            Integrate(Time.fixedDeltaTime);
    }
    
    public void Integrate(float deltaTime)
    {
        if (!initialized)
            Initialize();

        if (joints == null || joints.Count == 0 || points == null || points.Count == 0)
            return;

        // Update forces
        if (gravity.sqrMagnitude > 0f)
        {
            foreach (VerletPoint point in points)
                point.force = gravity;
        }

        // Apply effectors before updating positions
        if (modifiers != null && modifiers.Count > 0)
        {
            // Effectors run before the position step, so forces they set feed into this step's
            // integration.
            modifiers.ForEach(e => e.Update(this));
        }
        
        // Update points
        for (int i = 0; i < points.Count; i++)
        {
            if (points[i].mass <= 0f)
            {
                points[i].lastPos = points[i].pos;
            }
            else
            {
                Vector3 lastPos = points[i].pos;
                Vector3 velocity = points[i].pos - points[i].lastPos;
                
                // Apply friction
                if (internalFriction > 0f)
                    velocity -= velocity * Mathf.Clamp01(internalFriction * deltaTime);

                // Apply forces
                points[i].pos += velocity + points[i].force * deltaTime * deltaTime;
                points[i].lastPos = lastPos;
            }
        }

        // Apply effectors after updating positions
        if (modifiers != null && modifiers.Count > 0)
        {
            // This hook runs after integration but before the joint passes, so positions an
            // effector changes are still relaxed against the joints.
            modifiers.ForEach(e => e.LateUpdate(this));
        }

        // Resolve joints to satisfy constraints
        for (int iteration = 0; iteration < iterations; iteration++)
        {
            for (int i = 0; i < joints.Count; i++)
            {
                joints[i].Resolve(this);
            }
        }

        // Trackers see the state only after all joint passes are done.
        UpdateTrackers();

        if (onUpdate != null)
            onUpdate();
    }

    /// <summary>
    /// Destroys each tracker whose RemoveAfterBake returns true, refetching the list first if it is
    /// empty.
    /// </summary>
    void DestroyTrackers()
    {
        if (_trackers == null || _trackers.Count == 0)
            GetTrackers();

        for (int i = 0; i < _trackers.Count; i++)
        {
            if (_trackers[i].RemoveAfterBake())
                DestroyImmediate(_trackers[i] as MonoBehaviour);
        }
    }

    /// <summary>
    /// Disables each tracker whose RemoveAfterBake returns true, refetching the list first if it is
    /// empty.
    /// </summary>
    void DisableTrackers()
    {
        if (_trackers == null || _trackers.Count == 0)
            GetTrackers();

        for (int i = 0; i < _trackers.Count; i++)
        {
            if (_trackers[i].RemoveAfterBake())
                (_trackers[i] as MonoBehaviour).enabled = false;
        }
    }

    /// <summary>
    /// Hands this structure to every tracker.
    /// </summary>
    void UpdateTrackers()
    {
        if (_trackers == null || _trackers.Count == 0)
            GetTrackers();
        
        for (int i = 0; i < _trackers.Count; i++)
        {
            _trackers[i].UpdateVerlet(this);
        }
    }
}
