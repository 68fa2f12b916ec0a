using UnityEngine;
using System.Collections.Generic;
using System;

namespace ZENRITOR
{
	[RequireComponent(typeof(Camera))]
	public class CameraController : MonoBehaviour
	{
		[SerializeField] private Transform _followTarget;
		/// <summary>
		/// The follow point pulled back along the view axis by the current dolly, which is where
		/// the camera sits before smoothing.
		/// </summary>
		public Vector3 TargetPosition { get { return _targPosition - transform.forward * _dolly; } }
		private Vector3 _targPosition = Vector3.zero;
		private Vector3 _targPositionPrev = Vector3.zero;
		public float FollowDolly { get { return _followDolly; } set { _followDolly = value; } }
		public float Dolly { get { return _dolly; } }
		public bool useOverrideDolly { get; set; }
		public float overrideDolly { get; set; }
		public float overrideSmoothPosition { get; set; }
		public float overrideSmoothDolly { get; set; }
		public Vector2 DriftRange
		{
			// The override zoom turns off drift, so the follow target stays centred while it is
			// active.
			get { return useOverrideDolly ? Vector2.zero : _driftRange; }
		}
		public bool disableTracking { get; set; }
		private Vector3 _targDrift = Vector3.zero;
		private Vector3 _targLead = Vector3.zero;
		[SerializeField] private float _dollyMin = 20;
		[SerializeField] private float _dollyMax = 100;
		private float _dollyLimit = 0;
		[SerializeField] private float _followDolly = 40;
		[SerializeField] private Vector2 _driftRange = new Vector3(1, 1); // Controls the range of camera offset from root position (full width and height).
		[SerializeField] private Vector2 _driftLead = new Vector3(2, 2); // The amount the camera leads based on the drift range.
		[SerializeField] private Vector2 _padding = new Vector2(2, 1);
		[SerializeField] private float _smoothingDolly = 8;
		[SerializeField] private float _smoothingPosition = 4;
		[SerializeField] private float _panMaxSpeed = 40f;
		[SerializeField] private float _panSnapDist = 0.1f;
		[SerializeField] private float _panDamping = 0.6f;
		private float _dolly;
		private float _smoothedDolly;
		private Vector3 _smoothedTargPosition;
		private Bounds _targBounds;
		public Transform FollowTarget
		{
			get { return _followTarget; }
			set
			{
				_followTarget = value;
				if(_followTarget != null)
				{
					_targPosition = _followTarget.position;
					_targPositionPrev = _followTarget.position;
					_targDrift = _targPosition;
				}
				// Keeps the follow target out of the POI list; a non-empty list switches
				// FixedUpdate to framing mode.
				_poiList.RemoveAll(p => p == _followTarget);
			}
		}
		[SerializeField] private List<Transform> _poiList = new List<Transform>();
		public float Zoom { get; set; }
		public Bounds WorldBounds { get; set; }
		public float maxBoundsDistance
		{
			get
			{
				Vector3 boundsMin = WorldBounds.min;
				Vector3 boundsMax = WorldBounds.max;
				// The 4 units of slack widen and heighten the bounds before comparing which side
				// is longer.
				float limitBoundsWidth = boundsMax.x - boundsMin.x + 4f;
				float limitBoundsheight = boundsMax.y - boundsMin.y + 4f;
				float maxHeight = 0;
				if(limitBoundsWidth < limitBoundsheight)
				{
					maxHeight = limitBoundsWidth / GetComponent<Camera>().aspect;
				}
				else
				{
					maxHeight = (boundsMax.y - boundsMin.y);
				}
				
				
				// Distance at which a vertical field of view spans maxHeight: half height over tan
				// of half the FOV. With FOV 60 and a height of 20 this is 10 / 0.577, about 17.3.
				return maxHeight * 0.5f / Mathf.Tan(GetComponent<Camera>().fieldOfView * 0.5f * Mathf.Deg2Rad);
				
			}
		}
		public void PoiAdd(Transform poi)
		{
			// Duplicates and the follow target are refused, so each POI counts once in the framing
			// bounds.
			if(!_poiList.Contains(poi) && poi != _followTarget)
			{
				_poiList.Add(poi);
			}
		}
		public void PoiRemove(Transform poi)
		{
			_poiList.Remove(poi);
		}
		public void PoiClearAll()
		{
			_poiList.Clear();
		}
		public void PoiRemove(List<Transform> poi)
		{
			poi.ForEach(p => 
			{
				_poiList.RemoveAll(l => l == p);
			});
		}
		public bool HasPoi()
		{
			return _poiList != null && _poiList.Count > 0;
		}
		public void ResetLead()
		{
			_targLead = Vector3.zero;
		}
		public void ResetVerticalLead()
		{
			_targLead.y = 0;
		}
		private Camera _camera;
		private Transform _transform;
		void Start()
		{
			_camera = GetComponent<Camera>();
			_transform = transform;
			if(_followTarget != null)
			{
				_targPosition = _followTarget.position;
				_targPositionPrev = _followTarget.position;
			}
			_dolly = _followDolly;
			_targDrift = _targPosition;
			_smoothedDolly = _dolly;
			_smoothedTargPosition = _targPosition;
		}
		
		
	
		/// <summary>
		/// Targets are updated even when tracking is disabled, but the camera transform is left in
		/// place.
		/// </summary>
		void FixedUpdate()
		{
			if(_poiList.Count > 0)
			{
				UpdateMultiPoi();
			}
			else
			{
				UpdateFollow();
			}
			
			if(disableTracking)
			{
				return; // Dont update if disabled.
			}
			
			
			// The upper zoom limit is recomputed every step because WorldBounds can change at
			// runtime.
			_dollyLimit = maxBoundsDistance;
			if(useOverrideDolly)
			{
				_dolly = overrideDolly;
			}
			else
			{
				// Calculate the clampped camera dollies based on zoom/height distance commands.
				_dolly = Mathf.Clamp(_poiList.Count > 0 ? _dolly + Zoom : _dolly, _dollyMin, _dollyMax);
			}
			// Smoothly update the final dolly to create a zoom-in/zoom-out effect.
			_smoothedDolly = Mathf.Clamp(Smoothed(_dolly, _smoothedDolly), _dollyMin, _dollyLimit);
			
			// Calculate the world partial screen height/width in world units around the camera position (dolly).
			float camHeight = _smoothedDolly * Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
			// camHeight and camWidth are half-extents, which is why the bounds shrink by twice
			// each below.
			float camWidth = camHeight * _camera.aspect;

			
			// Calculate the new world bounds that the camera position can roam.
			_targBounds = WorldBounds;
			// Shrinking by the view size keeps the whole view inside WorldBounds, not just its
			// centre.
			_targBounds.Expand(new Vector3(-camWidth * (2), -camHeight * (2), 0));
			
			// Ensure the bounds never goes inside-out. Clamp to 0.
			Vector3 newBoundsSize = _targBounds.size;
			newBoundsSize.x = Mathf.Max(0, newBoundsSize.x);
			newBoundsSize.y = Mathf.Max(0, newBoundsSize.y);
			newBoundsSize.z = Mathf.Max(0, newBoundsSize.z);
			_targBounds.size = newBoundsSize;
			
			// Constrain rootPosition to the camera limit bounds.
			// This allows the dynamic bounds that change with the smoothed dolly to expand and contract as expected.
			Constrain(ref _targPosition, _targBounds);
			
			// Smoothly interpolate between the last smoothed position and the target position.
			// This creates a smooth speed-up/smooth slow-down effect when the player quickly changes directions.
			_smoothedTargPosition = SmoothedPan(_targPosition, _smoothedTargPosition);
			
			// Constrain the smoothed position to the world bounds.
			// It is possible that the smoothed position is outside the min/max bounds after only constraining above.
			// This occurs as the bounds around the camera become bigger and smaller during zooming.
			Vector3 newPosition = _smoothedTargPosition;
			// A second clamp is needed because the smoothed position can drift outside bounds that
			// shrank while zooming.
			Constrain(ref newPosition, _targBounds);
			
			// The camera is backed off along its own forward axis, so this assumes it faces along
			// world Z.
			_transform.position = newPosition + _transform.forward * (-_smoothedDolly);
		}
		
		// Constrains the 'point' to the area defined by 'bounds'.
		private void Constrain(ref Vector3 point, Bounds bounds)
		{
			Vector3 max = bounds.max;
			if(point.x > max.x)
			{
				point.x = max.x;
			}
			if(point.y > max.y)
			{
				point.y = max.y;
			}
			if(point.z > max.z)
			{
				point.z = max.z;
			}
			Vector3 min = bounds.min;
			if(point.x < min.x)
			{
				point.x = min.x;
			}
			if(point.y < min.y)
			{
				point.y = min.y;
			}
			if(point.z < min.z)
			{
				point.z = min.z;
			}
		}
		
		private void UpdateFollow()
		{
			if(_followTarget != null)
			{
				// Calculate the velocity of the target.
				Vector3 velocity = _targPositionPrev - _targPosition;
				// Apply the target root drift and lead.
				ConstrainToRange(ref _targDrift, ref _targLead, _followTarget.position, DriftRange, _driftLead, velocity);
				// The previous position is saved before the new one is computed, so next step's
				// velocity uses one step of motion.
				_targPositionPrev = _targPosition;
				_targPosition = _targDrift + _targLead;
			}
			
			// Constrain the zoom and update the camera height from the root position.
			if(Zoom + _followDolly > _dollyMax)
			{
				// Zooming out stops at the maximum dolly, but never turns into a zoom in.
				Zoom = Mathf.Max(_dollyMax - _followDolly, 0);
			}
			if(Zoom + _followDolly < _dollyMin)
			{
				// Zooming in stops at the minimum dolly.
				Zoom = _dollyMin - _followDolly;
			}
			
			_dolly = _followDolly + Zoom;
		}
		
		private void UpdateMultiPoi()
		{
			Vector3 start = Vector3.zero;
			
			if(_followTarget != null)
			{
				start = _followTarget.position;
			}
			else if(_poiList != null && _poiList.Count > 0)
			{
				// With no follow target the first POI seeds the bounds; starting at the origin
				// would drag the frame toward zero.
				start = _poiList[0].position;
			}
			Bounds bounds = new Bounds(start, Vector3.zero);
			if(_poiList != null)
			{
				foreach(Transform poi in _poiList)
				{
					// Destroyed POIs are skipped, not removed, so they remain in the list.
					if(poi != null)
					{
						bounds.Encapsulate(poi.position);
					}
				}
			}
			
			float targFOV = _camera.fieldOfView * 0.5f * Mathf.Deg2Rad;
			float xSize = bounds.size.x * 0.5f + _padding.x;
			float ySize = bounds.size.y * 0.5f + _padding.y;
			
			// Wider than the screen aspect means width decides the distance; otherwise height
			// does, so both fit with padding.
			if((xSize / ySize) > _camera.aspect)
			{
				_dolly = xSize / (Mathf.Tan(targFOV) * _camera.aspect);
			}
			else
			{
				_dolly = ySize / Mathf.Tan(targFOV);
			}
			_targPosition = bounds.center;
		}
		
		// Debug line drawer.
		private void DebugDraw(float xMin, float yMin, float xMax, float yMax, Color col)
		{
			Vector3 tl = new Vector3(xMin, yMin, 0);
			Vector3 tr = new Vector3(xMax, yMin, 0);
			Vector3 br = new Vector3(xMax, yMax, 0);
			Vector3 bl = new Vector3(xMin, yMax, 0);
			
			Debug.DrawLine(tl, tr, col);
			Debug.DrawLine(tr, br, col);
			Debug.DrawLine(br, bl, col);
			Debug.DrawLine(bl, tl, col);
		}
		private void DebugDraw(Vector3 point, float size, Color col)
		{
			DebugDraw(point.x - size, point.y - size, point.x + size, point.y + size, col);
		}
		private void DebugDraw(Bounds bounds, Color col)
		{
			Vector3 min = bounds.min;
			Vector3 max = bounds.max;
			Vector3 frontTopLeft     = new Vector3(min.x, max.y, max.z);
			Vector3 frontTopRight    = new Vector3(max.x, max.y, max.z);
			Vector3 frontBottomRight = new Vector3(max.x, max.y, min.z);
			Vector3 frontBottomLeft  = new Vector3(min.x, max.y, min.z);
			
			Vector3 rearTopLeft      = new Vector3(min.x, min.y, max.z);
			Vector3 rearTopRight     = new Vector3(max.x, min.y, max.z);
			Vector3 rearBottomRight  = new Vector3(max.x, min.y, min.z);
			Vector3 rearBottomLeft   = new Vector3(min.x, min.y, min.z);
			
			Debug.DrawLine(frontTopLeft,     frontTopRight,    col);
			Debug.DrawLine(frontTopRight,    frontBottomRight, col);
			Debug.DrawLine(frontBottomRight, frontBottomLeft,  col);
			Debug.DrawLine(frontBottomLeft,  frontTopLeft,     col);
			
			Debug.DrawLine(rearTopLeft,     rearTopRight,    col);
			Debug.DrawLine(rearTopRight,    rearBottomRight, col);
			Debug.DrawLine(rearBottomRight, rearBottomLeft,  col);
			Debug.DrawLine(rearBottomLeft,  rearTopLeft,     col);
			
			Debug.DrawLine(frontTopLeft,     rearTopLeft,     col);
			Debug.DrawLine(frontTopRight,    rearTopRight,    col);
			Debug.DrawLine(frontBottomRight, rearBottomRight, col);
			Debug.DrawLine(frontBottomLeft,  rearBottomLeft,  col);
		}
		
		/// <summary>
		/// Keeps the drift point within range of origin and sets a lead that pushes the camera
		/// ahead when the point hits an edge.
		/// </summary>
		private void ConstrainToRange(ref Vector3 posValue, ref Vector3 leadValue, Vector3 origin, Vector2 range, Vector2 lead, Vector3 velocity)
		{
			// We need to map directionality to -1 to 1 for finding out direction height from the midpoint.
			Vector3 value = posValue - origin;
			
			// Normalize the current value to 0-1.
			Vector2 normValue = new Vector2((value.x / range.x + 1) * 0.5f, (value.y / range.y + 1) * 0.5f);
			// Lead on one axis only ramps up while the other axis sits at its limit.
			bool hLimit = (normValue.x >= 1 || normValue.x <= 0);
			bool vLimit = (normValue.y >= 1 || normValue.y <= 0);

			
			Watch.Value("Camera Norm", normValue);
			
			// Check out x direction.
			if(normValue.x >= 1)
			{
				posValue.x = origin.x + range.x;
				leadValue.x = -lead.x;
			}
			else if(normValue.x >= 0.5f && vLimit)
			{
				// Lead scales linearly from 0 at the centre to -lead at the edge. At normValue
				// 0.75, lead.x 2 gives -1.
				leadValue.x = -lead.x * ((normValue.x - 0.5f) / 0.5f);
			}
			else if(normValue.x <= 0)
			{
				posValue.x = origin.x - range.x;
				leadValue.x = lead.x;
			}
			else if(normValue.x <= 0.5f && vLimit)
			{
				leadValue.x = lead.x * ((0.5f - normValue.x) / 0.5f);
			}
			
			if(normValue.y >= 1)
			{
				posValue.y = origin.y + range.y;
				leadValue.y = -lead.y;
			}
			else if(normValue.y >= 0.5f && hLimit)
			{
				leadValue.y = -lead.y * ((normValue.y - 0.5f) / 0.5f);
			}
			else if(normValue.y <= 0)
			{
				posValue.y = origin.y - range.y;
				leadValue.y = lead.y;
			}
			else if(normValue.y <= 0.5f && hLimit)
			{
				leadValue.y = lead.y * ((0.5f - normValue.y) / 0.5f);
			}
			
			// Drift and lead are kept in the 2D plane.
			posValue.z = 0;
			leadValue.z = 0;
		}
		
		private float Smoothed(float targetValue, float currentValue)
		{
			float delta = targetValue - currentValue;
			if(Mathf.Abs(delta) > 0.001f)
			{
				if(useOverrideDolly)
				{
					// The per-step fraction is rate times fixedDeltaTime; above 1 it overshoots.
					// At rate 8 and 0.02 s, it closes 16% of the gap per step.
					return currentValue + delta * overrideSmoothDolly * Time.fixedDeltaTime;
				}
				else
				{
					return currentValue + delta * (_smoothingDolly * Time.fixedDeltaTime);
				}
			}
			// Within the threshold the value snaps to the target so the easing ends.
			return targetValue;
		}
		private Vector3 Smoothed(Vector3 targetValue, Vector3 currentValue)
		{
			Vector3 delta = targetValue - currentValue;
			if(delta.sqrMagnitude > 0.001f)
			{
				if(useOverrideDolly)
				{
					return currentValue + delta * overrideSmoothPosition * Time.fixedDeltaTime;
				}
				else
				{
					return currentValue + delta * (_smoothingPosition * Time.fixedDeltaTime);
				}
			}
			return targetValue;
		}
		private Vector3 SmoothedPan(Vector3 targetValue, Vector3 currentValue)
		{
			Vector3 delta = targetValue - currentValue;
			// Limit pan speed to the max.
			float deltaMag = delta.magnitude;
			if(deltaMag > _panSnapDist)
			{
				// Damping covers a fixed share of the gap per step and the speed cap bounds it. At
				// 0.6 with a 1 unit gap and 0.02 s, speed is 30, which is under the cap of 40.
				float speed = (deltaMag / (Time.fixedDeltaTime)) * _panDamping;
				if(speed > _panMaxSpeed)
				{
					speed = _panMaxSpeed;
				}
				return currentValue + delta * (speed / deltaMag) * Time.fixedDeltaTime;
			}
			// Gaps under the snap distance close at once.
			return targetValue;
		}
	}
}
