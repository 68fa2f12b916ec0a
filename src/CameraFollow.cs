/*
 * Moves the camera to keep a group of transforms in view, keeping the groups on a stack and
 * tracking only the group on top. Each tracked frame, from LateUpdate or FixedUpdate depending on
 * useFixedUpdate, TrackTarget averages the top group's positions, works out a z offset that fits
 * the group (or uses a lone character's own camera distance), and lerps toward that point,
 * catching up faster once the target leaves the x/y margins. MoveCamera then optionally shifts the
 * camera so the corners of its view on the z = 0 plane stay inside the level's camera bounds.
 * PushTarget and PopTarget keep _character in step with the top group, and _character switches on
 * the look-ahead offset, the per-character distance and the margin tests.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class CameraFollow : MonoBehaviour
{
    public bool follow = true;

	public float xMargin = 1f;		// Distance in the x axis the player can move before the camera follows.
	/// <summary>
	/// Divides how far the target is past the x margin in TestMarginX; with 1, a target 0.5 beyond
	/// the margin gives a blend factor of 0.5.
	/// </summary>
	public float xPadding = 1f;
	
	public float yMargin = 1f;		// Distance in the y axis the player can move before the camera follows.		
	public float yPadding = 1f;

	/// <summary>
	/// Each axis rate is multiplied by Time.deltaTime to form the lerp factor; the margin tests
	/// only adjust x and y.
	/// </summary>
	public Vector3 smooth = new Vector3(20f, 20f, 18f);		// How smoothly the camera catches up with it's target movement in the x and y axis.

	/// <summary>
	/// Returned unchanged by distance when there are no targets, while every other branch there
	/// returns a negated value.
	/// </summary>
	public float defaultDistance;			// Distance from target in the z axis.
	/// <summary>
	/// PushTarget overwrites this with the absolute camera distance of a lone JBCharacter target.
	/// </summary>
	public float minDistance = 10f;
	public float maxDistance = 100f;

	public float pitch;

    public bool constrainToLevelBounds;

	/// <summary>
	/// Reset and recounted to the size of the current group on every read of targetPosition.
	/// </summary>
	private int _targetCount;

	/// <summary>
	/// Each entry is one group of transforms; only the top one is tracked. Stays null until
	/// PushTarget is first called.
	/// </summary>
	private Stack<List<Transform>> _targets;

    /// <summary>
    /// Set by PushTarget and PopTarget from the top group when it holds exactly one transform; with
    /// any other group size they set it to null.
    /// </summary>
    private JBCharacter _character;

    /// <summary>
    /// Look-ahead added along x for a lone character, scaled by its directionX.
    /// </summary>
    public float trackingDistance = 5f;
    public float trackingDamping = 5f;

    /// <summary>
    /// Added to the fitted or per-character distance before clamping between minDistance and the
    /// maximum.
    /// </summary>
    public float zoomDistance;

    public bool useFixedUpdate = false;

    [SerializeField]
    private bool _debug;

    public List<Transform> target
    {
        get
        {
            // With no group to show, the player's character is pushed as a new group, but only
            // once the stack exists; before the first PushTarget a new empty list is returned and
            // nothing is stored.
            if (_targets == null || _targets.Count == 0)
            {
                if (Singleton<PlayerControl>.Instance.character != null && _targets != null)
                {
                    _targets.Push(new List<Transform>(new Transform[] {
						Singleton<PlayerControl>.Instance.character.transform
					}));
                }
                else
                {
                    return new List<Transform>();
                }
            }
            return _targets.Peek();
        }
    }

    public Vector3 targetPosition
    {
        get
        {
            List<Transform> list = target;
            Vector3 v = Vector3.zero;
            _targetCount = 0;
            // The result is the mean position; for two targets at x = 0 and x = 4 it is x = 2.
            for (int i = 0; i < list.Count; i++)
            {
                v += list[i].position;
                _targetCount++;
            }
            if (list.Count == 0)
            {
                return v;
            }
            if (_character == null || list.Count > 1)
            {
                return v / list.Count;
            }
            else if (list.Count > 0)
            {
                // A lone character at x = 3 with directionX 1 and trackingDistance 5 gives an aim
                // point of x = 8.
                return v / list.Count + (Vector3.right * _character.controller.directionX * trackingDistance);
            }
            return v;
        }
    }

    public void ClearTargets()
    {
        _targets.Clear();
    }

    /// <summary>
    /// The array is copied into a new list, so the caller's array can change later without
    /// affecting the stored group.
    /// </summary>
    public void PushTarget(params Transform[] target)
    {
        if (_targets == null)
        {
            _targets = new Stack<List<Transform>>();
        }
        if (target != null)
        {
            _targets.Push(new List<Transform>(target));

			if(target.Length == 1){
				_character = target[0].GetComponent<JBCharacter>();
				if(_character != null){
					minDistance = Mathf.Abs(_character.cameraDistance);
				}
			}else
			{
				_character = null;
			}
        }
    }

    /// <summary>
    /// Pushes a new group made of the current group plus any transforms not already in it, so a
    /// later PopTarget returns to the previous group; if every transform is already present,
    /// nothing is pushed.
    /// </summary>
    public void AppendTarget(params Transform[] transform)
    {
        // convert the current target list to generic list
        List<Transform> mainTargets = target.ConvertAll(t => t);
        // and convert the append target array to generic list
        List<Transform> appendTargets = new List<Transform>(transform);
        // remove already existing targets (exists in append)
        mainTargets.ForEach((t) => appendTargets.RemoveAll((a) => a == t));
        
        if (appendTargets.Count > 0)
        {
            Debug.Log("!");
            // append new unique targets
            mainTargets.AddRange(appendTargets);
            
            // set new targets
            PushTarget(mainTargets.ToArray());
        }
    }

    public List<Transform> PopTarget()
    {
        if (_targets == null)
        {
            _character = null;
            return null;
        }
        // After removing the top group, _character is recomputed from the group now on top.
        List<Transform> lastTarget = _targets.Pop();
        if (_targets.Count > 0 && _targets.Peek() != null && _targets.Peek().Count == 1)
        {
            _character = _targets.Peek()[0].GetComponent<JBCharacter>();
        }
        else
        {
            _character = null;
        }
        return lastTarget;
    }

    /// <summary>
    /// Gives the distance at which the level's camera bounds fill the view. Example: bounds 20 wide
    /// and 10 tall give horiz 24 and vert 14, so bestFit is the unpadded height 10; with a 60°
    /// fieldOfView, 10 * 0.5 / tan(30°) ≈ 8.66.
    /// </summary>
    public float maxBoundsDistance
    {
        get
        {
            Vector3 min = LevelController.Instance.cameraBounds.min;
            Vector3 max = LevelController.Instance.cameraBounds.max;
            float horiz = max.x - min.x + 4f;
            float vert = max.y - min.y + 4f;
            float bestFit = 0;
            if (horiz < vert)
            {
                bestFit = horiz / GetComponent<Camera>().aspect;
            }
            else
            {
                bestFit = max.y - min.y;
            }
            return bestFit * 0.5f / Mathf.Tan(GetComponent<Camera>().fieldOfView * 0.5f * Mathf.Deg2Rad);
        }
    }

    public float distance
    {
        get
        {
            // When a LevelController exists, the largest allowed distance is the smaller of
            // maxDistance and the distance that fits the whole level.
            float maxDistance = LevelController.Instance != null ? Mathf.Min(Mathf.Abs(this.maxDistance), this.maxBoundsDistance) : Mathf.Abs(this.maxDistance);
            if (_character != null)
            {
                // For example, cameraDistance -15, zoomDistance 0, minDistance 10 and maximum 100
                // give -15.
                return -Mathf.Abs(Mathf.Clamp(Mathf.Abs(_character.cameraDistance) + this.zoomDistance, Mathf.Abs(minDistance), maxDistance));
            }


            List<Transform> targest = target;
            if (targest.Count == 0)
            {
                return this.defaultDistance;
            }

            // Positions are converted to camera-local space, so the group's extents are measured
            // along the camera's own axes, with 3 units of padding on each side.
            List<Vector3> positions = targest.ConvertAll<Vector3>(t => transform.InverseTransformPoint(t.position));
            Vector3 max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
            Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            for (int i = 0; i < positions.Count; i++)
            {
                max = Vector3.Max(max, positions[i]);
                min = Vector3.Min(min, positions[i]);
            }
            float horiz = max.x - min.x + 6f;
            float vert = max.y - min.y + 6f;
            float bestFit = 0;
            // Width governs when the padded group is wider than it is tall: extents 10 by 2 give
            // horiz 16; at aspect 16/9 bestFit is 9 and with a 60° fov the distance is about 7.8,
            // which a minDistance of 10 raises to -10.
            if (horiz > vert)
            {
                bestFit = horiz / GetComponent<Camera>().aspect;
            }
            else
            {
                bestFit = (max.y - min.y);
            }

            float nearest = bestFit * 0.5f / Mathf.Tan(GetComponent<Camera>().fieldOfView * 0.5f * Mathf.Deg2Rad);
            nearest += zoomDistance;
            // The local maxDistance already includes the bounds fit when a level is present. When
            // the group cannot fit and another group lies beneath it, the top group is dropped and
            // the one beneath is re-pushed to refresh _character, then the distance is recomputed.
            if ((nearest - zoomDistance) > maxDistance && _targets.Count > 1)
            {
                PopTarget();
                PushTarget(PopTarget().ToArray());
                return -Mathf.Abs(distance);
            }
            return -Mathf.Abs(Mathf.Clamp(Mathf.Abs(nearest), Mathf.Abs(minDistance), maxDistance));
        }
    }

    /// <summary>
    /// Returns a signed distance to the nearer edge of [min, max], negative inside and positive
    /// outside: with min -1 and max 1, value 0.5 gives -0.5 and value 1.5 gives 0.5.
    /// </summary>
    private float MinDistance(float value, float min, float max)
    {
        if (value > min && value < max)
        {
            return -Mathf.Min(Mathf.Abs(min - value), Mathf.Abs(max - value));
        }
        return Mathf.Min(Mathf.Abs(min - value), Mathf.Abs(max - value));
    }

    private float TestMarginX()
    {
        // Gives 0 while the target is inside the band xMargin around the camera's x, and rises to
        // 1 once it is xPadding beyond the band.
        return Mathf.Clamp01(MinDistance(targetPosition.x, transform.position.x - xMargin, transform.position.x + xMargin) / xPadding);
    }

    private float TestMarginY()
    {
        // aimY is where the target's y would be if the camera sat exactly at its goal, because the
        // goal is the target position plus forward times distance.
        float aimY = transform.position.y - transform.forward.y * distance;
        return Mathf.Clamp01(MinDistance(targetPosition.y, aimY - yMargin, aimY + yMargin) / yPadding);
    }

    private void TrackTarget()
    {
        // While the tracked character is dead, the camera stops moving.
        if (_character != null && _character.dead)
        {
            return;
        }

        if (follow)
        {
            Vector3 newPosition = transform.position;

            // The pitch is set before the offset is computed, so that TransformDirection below
            // uses the current pitch.
            transform.eulerAngles = new Vector3(pitch, 0, 0);

            float x = 1;
            float y = 1;

            // Without a single character both factors stay 1, so x and y blend with factor 1 and
            // no margin applies.
            if (_character != null)
            {
                x = TestMarginX();
                y = TestMarginY();
            }
            if(_debug)
            {
                Watch.Value("TestMarginX", x);
                Watch.Value("TestMarginY", y);
            }
            Vector3 targetPos = targetPosition;
            Vector3 offset = transform.TransformDirection(Vector3.forward).normalized * distance;
            Watch.Value("Distance", distance);

            newPosition.x = Mathf.Lerp(newPosition.x, targetPos.x + offset.x, bbMath.Lerp(smooth.x * Time.deltaTime, 1, x));
            newPosition.y = Mathf.Lerp(newPosition.y, targetPos.y + offset.y, bbMath.Lerp(smooth.y * Time.deltaTime, 1, y));
            // z follows the parent's z rather than the target's, so this line needs a parent
            // transform.
            newPosition.z = Mathf.Lerp(newPosition.z, transform.parent.position.z + offset.z, smooth.z * Time.deltaTime);

            MoveCamera(newPosition);
        }
    }

    /// <summary>
    /// Finds the view rectangle on the z = 0 plane and moves the camera back by how far it passes
    /// the level bounds. When both sides on one axis pass the bounds, the two shifts are averaged:
    /// a view from -12 to 12 inside bounds of ±10 gets +2 and -2, which cancel out, leaving the
    /// view centred.
    /// </summary>
    private void ConstrainCamera()
    {
        if (!constrainToLevelBounds || LevelController.Instance == null)
        {
            return;
        }

        List<Vector3> corners = new List<Vector3>(GetCorners());
        Vector3 min = LevelController.Instance.cameraBounds.min;
        Vector3 max = LevelController.Instance.cameraBounds.max;
        Vector3 minV = corners[0];
        Vector3 maxV = corners[0];
        corners.ForEach((c) =>
        {
            minV = Vector3.Min(minV, c);
            maxV = Vector3.Max(maxV, c);
        });
        Vector3 constrainShift = Vector3.zero;
        int constrains = 0;
        // Bind LEFT RIGHT
        if (minV.x < min.x)
        {
            // Example: minV.x = -12 with min.x = -10 makes constrainShift.x -2, and subtracting it
            // moves the camera 2 units right.
            constrainShift.x -= min.x - minV.x;
            constrains++;
        }
        if (maxV.x > max.x)
        {
            constrainShift.x -= max.x - maxV.x;
            constrains++;
        }
        if (constrains > 0)
        {
            constrainShift.x /= constrains;
        }
        // Bind TOP BOTTOM
        constrains = 0;
        if (minV.y < min.y)
        {
            constrainShift.y -= min.y - minV.y;
            constrains++;
        }
        if (maxV.y > max.y)
        {
            constrainShift.y -= max.y - maxV.y;
            constrains++;
        }
        if (constrains > 0)
        {
            constrainShift.y /= constrains;
        }
        transform.position -= constrainShift;
    }

    private Vector3[] GetCorners()
    {
        Vector3[] position = new Vector3[4];
        // The corners come out bottom-left, bottom-right, top-right and top-left, taken where the
        // viewport rays meet the z = 0 plane.
        Plane plane = new Plane(Vector3.forward, Vector3.zero);
        float distance;
        Ray ray = GetComponent<Camera>().ViewportPointToRay(new Vector3(0, 0, 0));
        plane.Raycast(ray, out distance);
        position[0] = ray.GetPoint(distance);
        ray =  GetComponent<Camera>().ViewportPointToRay(new Vector3(1, 0, 0));
        plane.Raycast(ray, out distance);
        position[1] = ray.GetPoint(distance);
        ray =  GetComponent<Camera>().ViewportPointToRay(new Vector3(1, 1, 0));
        plane.Raycast(ray, out distance);
        position[2] = ray.GetPoint(distance);
        ray =  GetComponent<Camera>().ViewportPointToRay(new Vector3(0, 1, 0));
        plane.Raycast(ray, out distance);
        position[3] = ray.GetPoint(distance);

        return position;
    }

    /// <summary>
    /// Every move goes through here, so the bounds constraint is applied after each new position.
    /// </summary>
    public void MoveCamera(Vector3 position)
    {
        transform.position = position;
        ConstrainCamera();
    }

    void FixedUpdate()
    {
        // Tracking runs here only when useFixedUpdate is set, and LateUpdate handles the opposite
        // case, so just one of the two loops moves the camera.
        if (!useFixedUpdate || target == null)
        {
            return;
        }
        TrackTarget();
    }

    void LateUpdate()
    {
        if(useFixedUpdate || target == null)
        {
            return;
        }
        TrackTarget();
    }

    void OnDrawGizmos()
    {
        if (!enabled)
        {
            return;
        }
        // The global random seed is saved and restored; seeding with each target's instance ID
        // keeps its line's endpoint fixed from one redraw to the next.
        int seed = UnityEngine.Random.seed;
        Gizmos.color = Color.yellow;
        foreach (Transform t in target)
        {
            UnityEngine.Random.seed = t.GetInstanceID();
            Gizmos.DrawLine(t.position, transform.position + UnityEngine.Random.onUnitSphere);
            Gizmos.DrawWireSphere(t.position, 0.2f);
        }
        UnityEngine.Random.seed = seed;
        Gizmos.DrawWireSphere(targetPosition, 0.5f);
        Vector3[] corners = GetCorners();
        Gizmos.color = Color.blue;
        for(int i = 0; i < corners.Length; i++)
        {
            Gizmos.DrawWireSphere(corners[i], 0.1f);
            // The modulo joins the last corner back to the first, closing the rectangle.
            Gizmos.DrawLine(corners[i], corners[(i + 1) % corners.Length]);
        }
    }
}
