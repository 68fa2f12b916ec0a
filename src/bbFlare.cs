/*
 * Describes a lens flare as a list of blobs, each tied to materials, and keeps a static index from
 * material to blob. On enable the index is rebuilt from this flare's blobs, and on disable those
 * blobs are cleared from it. For each flare layer it tracks a visibility from 0 to 1. Visibility
 * fades toward 0 while the path from the flare to that layer's renderer position is blocked, and
 * toward 1 while it is clear. It also runs in edit mode.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class bbFlare : MonoBehaviour {
	[System.Serializable]
	public class FlareBlob {
		[SerializeField]
		private string _name;
		
		public new string name {
			get {
				return _name;
			}
			set {
				_name = value;
			}
		}
		
		public bool enabled = true;
		
		public float coreSize = 1f;
		
		public bool useColor = true;
		public Color color = Color.white;
		
		public float size = 1f;
		
		public bool useSizeCurve = false;
		public AnimationCurve sizeCurve = null;
		
		public float aspect = 1f;
		
		public bool useAspectCurve = false;
		public AnimationCurve aspectCurve = null;
		
		public float brightness = 1f;
		
		public bool useBrightnessCurve = false;
		public AnimationCurve brightnessCurve = null;
		
		public float angle = 0f;
		
		public float position = 0f;
		
		public bool useRotation = false;
		public bool useLossyScale = false;
		
		public Material[] materials;
		
		/// <summary>
		/// Not serialized, so Validate sets it again each time the flare is enabled.
		/// </summary>
		[System.NonSerialized]
		public bbFlare parent;
		
		public FlareBlob() {
			name = "Blob";
			enabled = true;
			
			coreSize = 1f;
			
			useColor = true;
			color = Color.white;
			
			size = 1f;
			
			useSizeCurve = false;
			sizeCurve = null;
			
			aspect = 1f;
			
			useAspectCurve = false;
			aspectCurve = null;
			
			brightness = 1f;
			
			useBrightnessCurve = false;
			brightnessCurve = null;
			
			angle = 0f;
			position = 0f;
			
			useRotation = false;
			useLossyScale = false;
		}
	}

	/// <summary>
	/// Shared by all flares and keyed by material, so a blob is listed under every material it
	/// names.
	/// </summary>
	public static Dictionary<Material, List<FlareBlob>> flares = new Dictionary<Material, List<FlareBlob>>();

	public List<FlareBlob> blobs;
	
	public Color color = Color.white;
	public float brightness = 1f;
	public float size = 1f;
	
	public Color FlareColor {
		get {
			return color;
		}
		set {
			color = value;
		}
	}
	public float Size {
		get { return size; }
		set { size = value; }
	}

	public LayerMask blockLayer = 0;
	public List<Collider> ignoreColliders = new List<Collider>();

	public float fadeTime = 0.1f;
	private Dictionary<bbFlareLayer, float> occlusion = new Dictionary<bbFlareLayer, float>();

	/// <summary>
	/// With ignored colliders, every hit along the segment is checked and any hit that is not
	/// ignored blocks. Without them, one linecast on the block layers decides.
	/// </summary>
	public void Occlude(bbFlareLayer layer, Vector3 rendererPosition) {
		bool occlude = false;

		if (ignoreColliders.Count > 0) {
			Vector3 vectorToRenderer = rendererPosition - transform.position;
			float distanceToRenderer = vectorToRenderer.magnitude;
			vectorToRenderer /= distanceToRenderer;

			List<RaycastHit> hits = new List<RaycastHit>(Physics.RaycastAll(transform.position, vectorToRenderer, distanceToRenderer, blockLayer));
			hits.Sort((a, b) => {
				return b.distance.CompareTo(a.distance);
			});

			for (int i = 0; i < hits.Count; i++) {
				if (ignoreColliders.Contains(hits[i].collider))
					continue;

				occlude = true;
				break;
			}
		} else {
			occlude = Physics.Linecast(transform.position, rendererPosition, blockLayer);
		}

		Occlude(layer, occlude);
	}

	/// <summary>
	/// The first call for a layer only records it as fully visible. Later calls move the value by
	/// deltaTime over fadeTime, so a 0.1 second fade goes from 1 to 0 in 0.1 seconds.
	/// </summary>
	public void Occlude(bbFlareLayer layer, bool occlude) {
		if (occlusion.ContainsKey(layer)) {
			float value = occlusion[layer];
			occlusion[layer] = Mathf.MoveTowards(value, occlude ? 0f : 1f, Time.deltaTime / fadeTime);
		} else {
			occlusion.Add(layer, 1f);
		}
	}

	/// <summary>
	/// An unknown layer is registered as fully visible and reports 1.
	/// </summary>
	public float Occlusion(bbFlareLayer layer) {
		if (occlusion.ContainsKey(layer))
			return occlusion[layer];

		occlusion.Add(layer, 1f);
		return 1f;
	}

	#region Flare Editor Compatibility

	/// <summary>
	/// A newly added or reset component gets one default blob.
	/// </summary>
	void Reset() {
		if(blobs == null) {
			blobs = new List<FlareBlob>();
		}
		
		if(blobs.Count == 0) {
			blobs.Add (new FlareBlob());
		}
	}
	
	void Validate() {
		if(flares == null) {
			flares = new Dictionary<Material, List<FlareBlob>>();
		}
		
		// First removes this flare's blobs from every material list so that running again does not
		// index them twice. Then it adds each blob under each of its materials and sets the blob's
		// parent to this flare.
		foreach(var flare in flares) {
			blobs.ForEach(b => {
				flare.Value.RemoveAll(f => f == b);
			});
		}
		
		if(blobs != null) {
			foreach(var blob in blobs) {
				foreach(var material in blob.materials) {
					if(flares.ContainsKey(material)) {
						flares[material].Add(blob);
					} else {
						flares.Add(material, new List<FlareBlob>() { blob });
					}
				}
				blob.parent = this;
			}
		}
	}

	void OnEnable() {
		Validate();
	}
	/// <summary>
	/// Removes this flare's blobs from every list but leaves their material keys in place, even
	/// when a list ends up empty.
	/// </summary>
	void OnDisable() {
		if(flares != null) {
			foreach(var flare in flares) {
				blobs.ForEach(b => {
					flare.Value.RemoveAll(f => f == b);
				});
			}
		}
	}

	#endregion
}
