/*
 * Draws a beam along the object's local up axis that stops at the first collider on the masked
 * layers, and reshapes its line and trigger box to that length every physics step. The beam type
 * decides behaviour. Setting it swaps the material, gives a Red beam a Hazard component and
 * destroys the Hazard for any other type. A Rainbow beam gives buffable bodies a zero-gravity buff
 * while they are inside the box and pulls them toward the beam line. Awake builds the line
 * renderer, box and kinematic rigidbody, and the material setter needs that line renderer to
 * exist.
 */
using UnityEngine;
using System.Collections.Generic;

public class Laser : MonoBehaviour {
	[SerializeField]
	private DropletType _beamType;
	public LayerMask mask;
	public float beamHeat = 80;
	
	private LineRenderer _line;
	private BoxCollider _box;
	private Hazard _hazard;
	
	private Vector3 _targetPosition;
	
	private List<ZeroGravityBuff> _zeroGBuff;
	
	/// <summary>
	/// Returns null for Red and otherwise makes a new named GameObject. AddComponent runs Awake at
	/// once, so the line renderer exists before the beamType setter assigns its material.
	/// </summary>
	public static Laser Create(DropletType dropletType) {
		if(dropletType == DropletType.Red)
			return null;
		
		GameObject obj = new GameObject(string.Format ("Beam - {0}", dropletType.ToString()));
		
		Laser laser = obj.AddComponent<Laser>();
		
		laser.beamType = dropletType;
		
		return laser;
	}
	
	public DropletType beamType {
		get {
			return _beamType;
		}
		set {
			_beamType = value;
			// The material key is the type name plus "Beam", so Rainbow fetches "RainbowBeam".
			material = MaterialFactory.Fetch(_beamType.ToString() + "Beam");
			
			if(_box != null)
				_box.isTrigger = true;
			
			// Only a Red beam keeps a Hazard. It is added once as a non-collision laser hazard,
			// and any other type destroys an existing one.
			if(_beamType != DropletType.Red) {
				Destroy (_hazard);
			}else if(_hazard == null) {
				_hazard = gameObject.AddComponent<Hazard>();
				_hazard.IsCollision = false;
				_hazard.Type = HazardType.Laser;
			}
		}
	}
	
	public Material material {
		get {
			return _line.material;
		}set {
			_line.material = value;
		}
	}
	
	[SerializeField]
	private float _width;
	
	public float width {
		get {
			return _width;
		}
		set {
			_width = value;
			if(_line != null) {
				_line.SetWidth (_width, _width);
			}
		}
	}
	
	void Awake () {
		_line = gameObject.AddComponent<LineRenderer>();
		_line.useWorldSpace = false;
		// Four points run along local up: base, base plus width, tip minus width and tip.
		// FixedUpdate moves the last three each step, while point 0 stays at the origin.
		_line.SetVertexCount(4);
		_line.SetPosition(0, Vector3.zero);
		_line.SetPosition(1, Vector3.zero);
		_line.SetPosition(2, Vector3.zero);
		_line.SetPosition(3, Vector3.zero);
		
		material = material;
		
		_box = gameObject.AddComponent<BoxCollider>();
		
		// The kinematic rigidbody lets the trigger box get trigger callbacks while the beam is
		// placed through its transform.
		gameObject.AddComponent<Rigidbody>();
		GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Interpolate;
		GetComponent<Rigidbody>().isKinematic = true;
		
		_zeroGBuff = new List<ZeroGravityBuff>();
	}
	
	void Start () {
		// Re-applies the serialized type, because a value set in the inspector never went through
		// the setter that loads the material and hazard.
		beamType = _beamType;
	}
	
	void FixedUpdate () {
		RaycastHit hit;
		// The ray reaches 1000 units, and with no hit the beam is drawn at that full length.
		Physics.Raycast(transform.position, transform.up, out hit, 1000f, mask);
		
		float length = 1000f;
		
		if(hit.collider != null) {
			length = (hit.point - transform.position).magnitude;
			// The hit collider gets OnBeamContact on every physics step the beam touches it, and
			// no error is raised if nothing handles the message.
			hit.collider.SendMessage("OnBeamContact", this, SendMessageOptions.DontRequireReceiver);
		}
		
		_targetPosition = transform.TransformPoint (Vector3.up * length);
		
		// With width 0.5 and length 10, the points sit at 0.5, 9.5 and 10 along local up.
		_line.SetPosition(1, Vector3.up * width);
		_line.SetPosition(2, Vector3.up * (length - width));
		_line.SetPosition(3, Vector3.up * length);
		
		if(_box != null) {
			// The box is centred halfway along the beam and is as long as it, so length 10 gives
			// centre 5 and size 0.2 by 10. The Vector2 values leave depth at zero.
			_box.center = Vector2.up * length * 0.5f;
			_box.size = new Vector2(0.2f, length);
		}
	}
	
	void OnTriggerEnter(Collider collider) {
		BuffableBehaviour buffable;
		if(_beamType == DropletType.Rainbow && BuffableBehaviour.Get(collider, out buffable)) {
			// Each applied buff is stored so OnTriggerExit can find the one that belongs to this
			// target.
			_zeroGBuff.Add(ZeroGravityBuff.ApplyBuff(buffable));
		}
	}
	
	void OnTriggerStay(Collider collider) {
		BuffableBehaviour buffable;
		if(_beamType == DropletType.Rainbow && BuffableBehaviour.Get(collider, out buffable)) {
			// Each step blends the body's position toward a point on the beam line with factor
			// 0.05, and its velocity toward the beam's up direction with the same factor.
			Vector3 middle = bbMath.LinePointIntersection(transform.position, _targetPosition, buffable.transform.position);
			buffable.transform.position = bbMath.Lerp (buffable.transform.position, middle, 0.05f);
			buffable.GetComponent<Rigidbody>().velocity = bbMath.Lerp (buffable.GetComponent<Rigidbody>().velocity, transform.up, 0.05f);
		}
	}
	void OnTriggerExit(Collider collider) {
		BuffableBehaviour buffable;
		if(_beamType == DropletType.Rainbow && BuffableBehaviour.Get(collider, out buffable)) {
			// Every stored buff whose target is this body is removed from it.
			for(int i = 0; i < _zeroGBuff.Count; i++) {
				if(_zeroGBuff[i].Target == buffable)
					buffable.RemoveBuff(_zeroGBuff[i]);
			}
		}
	}
	
	public void Destroy() {
		Destroy (gameObject);
	}
}
