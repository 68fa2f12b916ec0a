using UnityEngine;

[AddComponentMenu(@"Rigging/Flex")]
public class Flex : MonoBehaviour {
	#region Inspector
	public bool 				demo		= true;
	public bool 				showUI		= true;
	public FlexData				flexData;
	public FlexValue[]			values;
	public Mesh					sharedMesh;

	[System.Serializable]
	public class FlexValue {
		public float			minValue;
		public float			maxValue	= 1;

		[SerializeField]
		private float			_currentValue;
		public float			currentValue {
			get {
				return _currentValue;
			}
			set {
				float	oldValue	= _currentValue;
				// Clamped to the per-shape min and max, not to 0..1.
				_currentValue = Mathf.Clamp(value, minValue, maxValue);

				dirty		= dirty || _currentValue != oldValue;
			}
		}

		[SerializeField]
		private bool			_dirty;
		public bool				dirty {
			get {
				return _dirty;
			}
			set {
				_dirty = value;
			}
		}

		public FlexValue() {
			minValue = 0;
			maxValue = 1;
		}
		public FlexValue(float min, float max) {
			minValue = min;
			maxValue = max;
		}

		public void ShapeApplied() {
			_dirty = false;
		}
	}
	#endregion

	/// <summary>
	/// Positions from the shared mesh; each frame restarts from these so deltas are not compounded.
	/// </summary>
	private Vector3[]			baseVertices;
	private Vector3[]			vertices;
	private Mesh				mesh;

	#region Unity methods
	void OnEnable() {
		SkinnedMeshRenderer	skin	= GetComponent<SkinnedMeshRenderer>();

		// Release the instance made by a previous enable before making a new one
		if (mesh != null) {
			Destroy(mesh);
			mesh = null;
		}

		if (skin != null) {
			// Initialize mesh
			if (sharedMesh == null) {
				sharedMesh = skin.sharedMesh;
			}

			// Create an instance of the shared mesh for this object only
			mesh		= (Mesh)Instantiate(sharedMesh);
			mesh.name	= "ShapeKey-" + sharedMesh.name;
			mesh.MarkDynamic();

			// Put that instance on the skin mesh renderer, or the mesh filter
			skin.sharedMesh	= mesh;
		}
		else {
			MeshFilter			filter	= GetComponent<MeshFilter>();

			if (sharedMesh == null) {
				if (filter != null) {
					sharedMesh	= filter.sharedMesh;
				}
				else {
					// No mesh to work with - disable
					enabled	= false;
					return;
				}
			}
						
			// Create an instance of the shared mesh for this object only
			mesh			= filter.mesh	= (Mesh)Instantiate(sharedMesh);
			mesh.name		= "ShapeKey-" + sharedMesh.name;
		}

		// Initialize local sharedMesh
		vertices			= mesh.vertices;
		baseVertices		= sharedMesh.vertices;
		Validate();

		// The new instance starts from the base shape, so every shape must be applied again
		if (values != null) {
			for (int i=0; i<values.Length; i++) {
				if (values[i] != null) {
					values[i].dirty	= true;
				}
			}
		}
	}

	void OnBecameInvisible() {
		// Pause when off screen
		enabled = false;
	}

	void OnBecameVisible() {
		enabled = true;
	}

	void OnGUI() {
		if (demo && showUI) {
			// Show UI to fiddle with morphs
			GUILayout.BeginHorizontal(GUILayout.Width(Screen.width));
			GUILayout.FlexibleSpace();
			GUILayout.BeginVertical("box", GUILayout.Width(100));
			for (int i=0; i<values.Length; i++) {
				GUILayout.BeginHorizontal();
				GUILayout.Label(flexData.shapes[i].name, GUILayout.Width(100));
				// The slider range is fixed at 0..1, so the demo UI cannot reach values outside it
				// even when min and max allow.
				values[i].currentValue	= GUILayout.HorizontalSlider(values[i].currentValue, 0, 1, GUILayout.Width(100));
				GUILayout.EndHorizontal();
			}
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
		}
	}
		
	void Update () {
		if (demo && Input.GetKeyDown(KeyCode.F2)) {
			showUI	= !showUI;
		}

		UpdateShapes();
	}
	#endregion

	public void UpdateShapes() {
		// Set base values
		for (int i=0; i<vertices.Length; i++) {
			vertices[i].x	= baseVertices[i].x;
			vertices[i].y	= baseVertices[i].y;
			vertices[i].z	= baseVertices[i].z;
		}

		bool		dirty	= false;
		for (int i=0; i<values.Length; i++) {
			dirty	|= values[i].dirty;
		}

		// The mesh is only rewritten when some value changed; otherwise the base copy above is
		// left unused.
		if (dirty) {
			for (int i=0; i<values.Length; i++) {
				if (values[i].currentValue != 0) {
					foreach(var delta in flexData.shapes[i].deltas) {
						// Each delta is scaled linearly by the value; a delta x of 0.2 at value
						// 0.5 moves the vertex 0.1.
						vertices[delta.index].x = vertices[delta.index].x + delta.x * values[i].currentValue; 
						vertices[delta.index].y = vertices[delta.index].y + delta.y * values[i].currentValue; 
						vertices[delta.index].z = vertices[delta.index].z + delta.z * values[i].currentValue; 
					}
				}
				// Cleared for every shape, including zero-valued ones, once the pass is done.
				values[i].ShapeApplied();
			}
		
			mesh.vertices		= vertices;
		}
	}

	/// <summary>
	/// Validate to fix missing references;
	/// </summary>
	public void Validate() {
		// If there is shape data and it is already the right size, do nothing.
		if (values != null && flexData != null && flexData.shapes != null && values.Length == flexData.shapes.Length) {
			return;
		}

		// If there is no shape data, there's nothing to validate
		if (flexData == null || flexData.shapes == null) {
			return;
		}
		
		// Resize
		values				= bbArrayUtility<FlexValue>.Resized(values, flexData.shapes.Length);
		for (int i=0; i<values.Length; i++) {
			if (values[i] == null) {
				values[i]	= new FlexValue(flexData.shapes[i].min, flexData.shapes[i].max);
			}
		}
	}
}
