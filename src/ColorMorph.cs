using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu(@"Rigging/ColorMorph")]
public class ColorMorph : MonoBehaviour {

	#region Inspector

	public bool 				demo		= true;
	public bool 				showUI		= true;

	[HideInInspector] public ColorMorphData colorMorphData;

	public List<ColorMorphLayer>	layers;
	public Mesh						sharedMesh;


	[System.Serializable]
	public class ColorValue {
		[SerializeField]
		private float			_currentValue	= 0;
		public float			currentValue {
			get {
				return _currentValue;
			}
			set {
				float	oldValue	= _currentValue;
				// Values are held in 0..1; a set that lands on the same clamped value does not
				// mark the value dirty.
				_currentValue = Mathf.Clamp(value, 0, 1);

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
		public void ColorApplied() {
			_dirty = false;
		}
	}

	[System.Serializable]
	public class ColorMorphLayer {
		public string 					name;
		public bool						enabled = true;
		public ColorMorphData			colorMorphData;
		public List<ColorValue>			values;
		public ColorMorphBlendMode		blendMode;

		/// <summary>
		/// Keeps one ColorValue per target so indices line up with colorMorphData.targets; values
		/// without data are left untouched.
		/// </summary>
		public void Validate() {
			// If the values and closed form data exist and are the same size, then they are fine
			if (values != null && colorMorphData != null && colorMorphData.targets != null && values.Count == colorMorphData.targets.Count) {
				return;
			}
			
			// If there is no closed form data, nothing needs to be done
			if (colorMorphData == null || colorMorphData.targets == null) {
				return;
			}
			
			// If there are no values, create a new list
			if (values == null) {
				values = new List<ColorValue>();
			}
			
			// If there are more values than there is data, remove the unneeded values
			if (values.Count > colorMorphData.targets.Count) {
				// Extra values beyond the target count are dropped, losing their slider positions.
				values.RemoveRange(colorMorphData.targets.Count, values.Count - colorMorphData.targets.Count);
			}
			else {
				// If there is more data than values, add new values
				while (values.Count < colorMorphData.targets.Count) {
					values.Add(new ColorValue());
				}
			}

			// Now make sure no item is null
			for (int i=0; i<values.Count; i++) {
				if (values[i] == null) {
					values[i] = new ColorValue();
				}
			}
		}

		/// <summary>
		/// True only if at least one value changed and the layer is enabled.
		/// </summary>
		public bool dirty {
			get {
				// Go through values to see if any is dirty
				return values.Find(v => v.dirty) != null && enabled;
			}
		}
	}
	#endregion


	/// <summary>
	/// Per-vertex colours copied from the unmodified shared mesh; every frame starts from these so
	/// layer blends never accumulate.
	/// </summary>
	private Color[]					baseColors;
	private Color[]					colors;

	private Mesh					mesh;

	private bool					_dirty;

	[Range(0, 1)] public float		baseColorValue = 1;
	
	#region Sketch

	void OnEnable() {
		_dirty = true;

		// Release the instance made by an earlier enable before a new one replaces it
		if (mesh != null) {
			Destroy(mesh);
		}

		SkinnedMeshRenderer	skin	= GetComponent<SkinnedMeshRenderer>();

		if (skin != null) {
			// Initialize mesh
			if (sharedMesh == null) {
				sharedMesh = skin.sharedMesh;
			}

			// Create an instance of the shared mesh for this object only
			mesh		= (Mesh)Instantiate(sharedMesh);
			mesh.name	= "ColorMorphShape -" + sharedMesh.name;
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
		colors			= mesh.colors;

		// The original colours come from sharedMesh, so the base stays fixed however often the
		// instance is rewritten.
		baseColors		= sharedMesh.colors;
		Validate();
	}

	/// <summary>
	/// Disabling stops Update, so no colour work is done while the renderer is off screen.
	/// </summary>
	void OnBecameInvisible() {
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
			for (int l=0; l<layers.Count; l++) {
				GUILayout.BeginVertical("box", GUILayout.Width(100));
				for (int i=0; i<layers[l].values.Count; i++) {
					GUILayout.BeginHorizontal();
					GUILayout.Label(layers[l].colorMorphData.targets[i].name, GUILayout.Width(100));
					layers[l].values[i].currentValue	= GUILayout.HorizontalSlider(layers[l].values[i].currentValue, 0, 1, GUILayout.Width(100));
					GUILayout.EndHorizontal();
				}
				GUILayout.EndVertical();
			}
			GUILayout.EndHorizontal();
		}
	}
		
	void Update () {
		if (demo && Input.GetKeyDown(KeyCode.F2)) {
			showUI	= !showUI;
		}

		UpdateColors();
	}

	#endregion

	/// <summary>
	/// Sets up color morphing from a 'base' (white) to the layers, by blending the layer combine mode with the shape.
	/// </summary>
	public void UpdateColors() {

		// Set base values
		for (int i=0; i<colors.Length; i++) {
			// The base is rebuilt every frame, yet the mesh is only written when something is
			// dirty, so this work is dropped on clean frames.
			colors[i] = baseColors[i] * baseColorValue;
		}

		// Check if anything is dirty
		for (int l=0; l<layers.Count; l++) {
			// A layer counts as dirty only while enabled, so slider moves on a disabled layer do
			// not trigger a rewrite.
			_dirty	|= layers[l].dirty;
		}

		if (_dirty) {

			// Process layers
			for (int l=0; l<layers.Count; l++) {
				// Layers are applied in list order; Add and Multiply do not commute, so reordering
				// layers changes the result.
				UpdateColors(layers[l]);
			}
		
			// Writing colours back uploads the whole array to the mesh instance, not to the shared
			// asset.
			mesh.colors		= colors;
		}
		_dirty = false;
	}

	private void UpdateColors(ColorMorphLayer layer) {
		// Go through main data
		for (int i=0; i<layer.values.Count; i++) {
			if (layer.enabled && layer.values[i].currentValue != 0) {

				if (layer.blendMode == ColorMorphBlendMode.Add) {
					foreach (var data in layer.colorMorphData.targets[i].data) {
						// Add blends can push channels above 1, since nothing clamps the sum.
						colors[data.index]	+= data.color * layer.values[i].currentValue; 
					}
				}
				else if (layer.blendMode == ColorMorphBlendMode.Multiply) {
					foreach (var data in layer.colorMorphData.targets[i].data) {
						// Lerp from white means a value of 0 leaves the colour unchanged and 1
						// multiplies by the full target colour; at 0.5 a target of (1,0,0)
						// multiplies by (1,0.5,0.5).
						colors[data.index] *= bbMath.Lerp(Color.white, data.color, layer.values[i].currentValue);
					}
				}
				
			}
			// Cleared even when the value is zero or the layer is disabled, so a zero value never
			// rewrites the mesh on its own.
			layer.values[i].ColorApplied();
		}
	}

	void OnValidate() {
		// Any inspector edit forces a full rewrite on the next update.
		_dirty = true;

		// Move the single data reference into a new layer
		if (colorMorphData != null) {
			ColorMorphLayer		layer	= new ColorMorphLayer();
			layer.name				= "Background";
			layer.colorMorphData	= colorMorphData;
			layers.Add(layer);
			colorMorphData			= null;
		}
	}

	/// <summary>
	/// Validate to fix missing references;
	/// </summary>
	public void Validate() {
		layers.ForEach(l => l.Validate());
	}

	/// <summary>
	/// Change a shape on the mesh for a layer
	/// </summary>
	public void SetMorph(string layerName, string morphName, float value) {
		// Find the layer
		ColorMorphLayer		layer	= layers.Find(l => l.name == layerName);
		if (layer == null) {
			Debug.Log(string.Format("Layer '{0}' doesn't exist in '{1}'", layerName, name));
			return;
		}

		// Find the mesh in the shape data
		int morphIndex = layer.colorMorphData.targets.FindIndex(d => d.name == morphName);
		// Missing layer or morph names are logged and ignored rather than thrown.
		if (morphIndex < 0) {
			Debug.Log(string.Format("Morph '{0}' doesn't exist in '{1}.{2}'", morphName, layerName, name));
			return;
		}

		// Morph exists, so do the stuff
		_dirty							= true;
		// The value setter clamps to 0..1 and marks it dirty; UpdateColors then applies it at once
		// rather than waiting for Update.
		layer.values[morphIndex].currentValue	= value;
		UpdateColors();
	}
}
