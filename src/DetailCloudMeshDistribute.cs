/*
 * Fills instanceData with points on targetMesh's surface, using one of two methods picked by
 * _distributionMethod. Method 0 (GetMeshSamples) draws triangles weighted by area and random
 * barycentric points in them. Method 1 (GetUVSamples) draws points in UV space, either uniformly
 * or from texture pixels above an alpha cutoff, then finds the triangles whose UVs contain them.
 * Both hand every point to AddSample, which interpolates position, UVs and normal and applies the
 * angle limit and forced direction. Random is reseeded from seed plus an index, so equal settings
 * give equal results.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Serialization;

[ExecuteInEditMode]
public class DetailCloudMeshDistribute : DetailCloud
{
		/// <summary>
		/// FormerlySerializedAs keeps values saved under the old field names.
		/// </summary>
		[FormerlySerializedAs ("maxTri")]
		[SerializeField] int _maxTri = 100000;
		/// <summary>
		/// When set, instanceCount is multiplied by the rounded total returned from weight
		/// normalization.
		/// </summary>
		[SerializeField] bool _countOverArea;
		/// <summary>
		/// In UV mode, a sample that falls inside several triangles' UVs is added once per triangle
		/// instead of once for a random one.
		/// </summary>
		[SerializeField] bool _useAllSampledFaces;
		[FormerlySerializedAs ("useForcedDirection")]
		[SerializeField] [InspectorNote ("Force Direction")] bool _useForcedDirection;
		[FormerlySerializedAs ("forcedDirection")]
		[SerializeField] Vector3 _forcedDirection;
		[FormerlySerializedAs ("forcedDirectionWeight")]
		[Range (0, 1)][SerializeField] float _forcedDirectionWeight = 1.0f;
		[FormerlySerializedAs ("useAngleLimit")]
		[SerializeField] [InspectorNote ("Angle Limits")] bool _useAngleLimit;
		[FormerlySerializedAs ("angleLimitVector")]
		[SerializeField] Vector3 _angleLimitVector = Vector3.up;
		[FormerlySerializedAs ("angleLimit")]
		[Range (10, 180)] public float angleLimit = 90.0f;
		/// <summary>
		/// 0 selects GetMeshSamples and 1 selects GetUVSamples; any other value samples nothing.
		/// </summary>
		[SerializeField][InspectorNote ("Method")][PopupList(new [] {"Mesh", "UV"})] int _distributionMethod = 1;

		[InspectorNote ("Sample Texture")]
		[SerializeField] Texture2D _sampleTexture;
		[Range(0.04f, 1.0f)]
		[SerializeField] float _sampleTextureCutoff = 0.5f;
		/// <summary>
		/// CPU-readable copy of _sampleTexture, rebuilt on each calculation.
		/// </summary>
		Texture2D _readableSampleTexture;

		/// <summary>
		/// Adds this class's placement settings to the base hash, each shifted by a different
		/// amount.
		/// </summary>
		public override int GetHashCode ()
		{
				return base.GetHashCode () ^
					(_useForcedDirection.GetHashCode () << 1) ^
					(_forcedDirection.GetHashCode () << 2) ^
					(_forcedDirectionWeight.GetHashCode () << 3) ^
					(_useAngleLimit.GetHashCode () << 4) ^
					(_angleLimitVector.GetHashCode () << 5) ^
					(angleLimit.GetHashCode () << 6) ^
					(_maxTri.GetHashCode () << 7) ^
					(_distributionMethod.GetHashCode () << 8);
		}

		/// <summary>
		/// UV-space sampling; results are appended to instanceData through AddSample.
		/// </summary>
		void GetUVSamples ()
		{
				//gather data
				Vector3[] vertices = targetMesh.sharedMesh.vertices;
				Vector2[] uvs = targetMesh.sharedMesh.uv;
				Vector2[] uv2s = targetMesh.sharedMesh.uv2;
				Vector3[] normals = targetMesh.sharedMesh.normals;
				int[] tris = targetMesh.sharedMesh.triangles;

				// init uv2 array if needed
				if (uv2s == null || 
				    uv2s.Length != vertices.Length)
				{
						uv2s = new Vector2[vertices.Length];
						for (int i=0; i<uv2s.Length; i++)
						{
								uv2s [i] = Vector3.zero;
						}
				}
				if (instanceData == null)
				{
						instanceData = new List<DetailCloudInstanceData> ();
				}
				instanceData.Clear ();

				int chosen;
				Vector3 dir;
				float angleLimitRad = angleLimit * Mathf.Deg2Rad;
				Vector3 edge0, edge1;
				// The cross product length is twice the triangle area. For example, edges (1,0,0)
				// and (0,1,0) give 1 for an area of 0.5, so weights stay proportional to area.
				float[] triangleWeights = new float[Mathf.Min (_maxTri, tris.Length / 3)];
				for (int t = 0; t < triangleWeights.Length; t++)
				{
						edge0 = vertices [tris [t * 3 + 1]] - vertices [tris [t * 3]];
						edge1 = vertices [tris [t * 3 + 2]] - vertices [tris [t * 3 + 1]];
						dir = Vector3.Cross (edge0, edge1);
						triangleWeights [t] = dir.magnitude;
						//check if we exceed the angle limit
						dir = targetMesh.transform.TransformDirection (dir.normalized);
						// For angleLimit 90 and limit vector up, a wall normal gives acos(0) =
						// 90°, which is kept; a face pointing down gives 180° and gets weight 0.
						if (_useAngleLimit && Mathf.Acos (Vector3.Dot (dir, _angleLimitVector)) > angleLimitRad)
						{
								//face can be ignored
								triangleWeights [t] = 0;
						}
				}

				//normalize weights
				float normalizedArea = bbMath.NormalizeNumberWeights (ref triangleWeights);

				// sample data
				int uvSamplesRequired = instanceCount;
				if (_countOverArea)
				{
						uvSamplesRequired *= Mathf.RoundToInt (normalizedArea);
				}

				Vector2[] uvSamples;
				float[] alphaSamples;
				// Blitting through a temporary RenderTexture and reading it back gives pixels even
				// when the source asset is not readable. The previous copy is destroyed first, so
				// texture edits are picked up.
				if (_sampleTexture != null)
				{
						uvSamples = new Vector2[uvSamplesRequired];
						alphaSamples = new float[uvSamplesRequired];
						//prepare a readable texture
						if (_readableSampleTexture != null)
						{
								DestroyImmediate (_readableSampleTexture);
								_readableSampleTexture = null;
						}
						if (_readableSampleTexture == null)
						{
								RenderTexture tempTexture = RenderTexture.GetTemporary (_sampleTexture.width, _sampleTexture.height);
								Graphics.Blit (_sampleTexture, tempTexture);
								_readableSampleTexture = new Texture2D (_sampleTexture.width, _sampleTexture.height, TextureFormat.ARGB32, false);
								RenderTexture.active = tempTexture;
								_readableSampleTexture.ReadPixels (new Rect (0, 0, _sampleTexture.width, _sampleTexture.height), 0, 0);
								RenderTexture.ReleaseTemporary(tempTexture);
						}
						int i=0;
						int safetyCount;
						//sample all pixels from input texture that are in valid range
						Color[] pixels = _readableSampleTexture.GetPixels ();
						List<int> indices = new List<int> (pixels.Length);
						Color sample;
						for (int p=0; p<pixels.Length; p++)
						{
								sample = pixels [p];
								// Collects the indices of all pixels whose alpha reaches the
								// cutoff; only these can become samples.
								if (sample.a >= _sampleTextureCutoff)
								{
										indices.Add (p);
								}
						}
						// With no pixel above the cutoff, no samples are taken and the sampling
						// loop below does not run.
						if (indices.Count == 0)
						{
								uvSamplesRequired = 0;
						}
						safetyCount = uvSamplesRequired * 5;
						int indicesListIndex = 0;
						int tw = _readableSampleTexture.width;
						int th = _readableSampleTexture.height;
						float texelX = 1.0f / tw;
						float texelY = 1.0f / th;
						while (i < uvSamplesRequired)
						{
								UnityEngine.Random.seed = seed + i;
								//shuffle indices to avoid patterns
								if (indicesListIndex == 0)
								{
										for (int s = indices.Count - 1; s > 0; s--)
										{
												int r = UnityEngine.Random.Range (0, s + 1);
												int tmp = indices [s];
												indices [s] = indices [r];
												indices [r] = tmp;
										}
								}
								// indices is not empty here, as an empty list leaves no samples required.
								alphaSamples [i] = Mathf.InverseLerp (_sampleTextureCutoff, 1, pixels [indices[indicesListIndex]].a);
								// transform texture space coordinate to UVspace
								uvSamples [i] = new Vector2 (indices [indicesListIndex] % tw * texelX, indices[indicesListIndex] / tw * texelY);
								uvSamples [i].x *= (1.0f - texelX);
								uvSamples [i].y *= (1.0f - texelY);
								//jiggel
								uvSamples [i].x += texelX * 0.5f * UnityEngine.Random.Range(-0.5f, 0.5f);
								uvSamples [i].y += texelY * 0.5f * UnityEngine.Random.Range(-0.5f, 0.5f);
								//increment pixel index
								indicesListIndex = ((indicesListIndex + 1) % indices.Count);

								i++;
								if ((safetyCount -= 1) < 0)
								{
										break;
								}
						}
				}
				else
				{
						// Without a texture, UVs are uniform over the 0..1 square and every alpha
						// is 1.
						uvSamples = new Vector2[uvSamplesRequired];
						alphaSamples = new float[uvSamplesRequired];
						for (int i=0; i<uvSamplesRequired; i++)
						{
								UnityEngine.Random.seed = seed + i + 1;
								uvSamples [i] = new Vector2 (UnityEngine.Random.value, UnityEngine.Random.value);
								alphaSamples [i] = 1.0f;
						}
				}

				//find triangles for samples
				List<Vector3> results = new List<Vector3> (uvSamplesRequired);
				List<int> triResults = new List<int> (uvSamplesRequired);
				int nResults;
				Vector3 pos;
				int triID;
				for (int i=0; i<uvSamplesRequired; i++)
				{
						UnityEngine.Random.seed = seed + i;
						// A UV point outside every triangle's UVs yields no instance, so fewer
						// than uvSamplesRequired instances may result.
						nResults = GetTriangleFromUVPoint (tris, uvs, uvSamples [i], triResults, results);
						if (nResults == 0)
						{
								//"GetTriangleFromUVPoint missed sample"
								continue;
						}
						if (_useAllSampledFaces)
						{
								for (int r=0; r < results.Count; r++)
								{
										AddSample (results [r], 
										           triResults [r], 
										           alphaSamples [i], 
										           seed + i, 
										           vertices, 
										           uvs, 
										           uv2s, 
										           normals,
										           tris);
								}
						}
						else
						{
								// With overlapping UVs, one of the matching triangles is picked at
								// random.
								chosen = UnityEngine.Random.Range (0, triResults.Count);
								pos = results [chosen];
								triID = triResults [chosen];
								AddSample (pos, 
									           triID, 
									           alphaSamples [i], 
									           seed + i, 
									           vertices, 
									           uvs, 
									           uv2s, 
									           normals,
									           tris);
						}
				}
		}

		/// <summary>
		/// Tests every triangle in the full index list and collects those whose UVs contain the
		/// sample. Each stored triangle value is the offset of its first index in triangles, a
		/// multiple of 3, which is the form AddSample expects. Returns the number of matches.
		/// </summary>
		int GetTriangleFromUVPoint (int[] triangles, Vector2[] uv, Vector2 sample, List<int> triangleResults, List<Vector3> baryResults)
		{
				triangleResults.Clear ();
				baryResults.Clear ();
				//loop through all triangles
				Vector3 bary;
				for (int t=0; t<triangles.Length; t += 3)
				{
						// calculate the barys for every triangle
						bary = 
							GetBaryCoord (sample, uv [triangles [t]], uv [triangles [t + 1]], uv [triangles [t + 2]]);
						if (TestBary (bary))
						{
								triangleResults.Add (t);
								baryResults.Add (bary);
						}
				}
				return triangleResults.Count;
		}
		
		Vector3 GetBaryCoord (Vector2 sample, Vector2 v1, Vector2 v2, Vector2 v3)
		{
				return bbGeometryUtility.BarycentricFromPoint (sample, v1, v2, v3);
		}
		
		/// <summary>
		/// The point is inside or on the triangle when the weights sum to about 1 and each lies in
		/// 0..1. For example, (0.2,0.3,0.5) passes and (-0.1,0.6,0.5) fails.
		/// </summary>
		bool TestBary (Vector3 bary)
		{
				return (Mathf.Approximately (bary [0] + bary [1] + bary [2], 1.0f) &&
				bary [0] <= 1.0f && bary [0] >= 0.0f &&
				bary [1] <= 1.0f && bary [1] >= 0.0f &&
				bary [2] <= 1.0f && bary [2] >= 0.0f);
		}
		
		/// <summary>
		/// Mesh-space sampling: draws area-weighted triangles and random barycentric points until
		/// enough instances exist or the attempt budget runs out.
		/// </summary>
		void GetMeshSamples ()
		{
				UnityEngine.Random.seed = seed;

				//gather some data
				Vector3[] vertices = targetMesh.sharedMesh.vertices;
				Vector2[] uvs = targetMesh.sharedMesh.uv;
				Vector2[] uv2s = targetMesh.sharedMesh.uv2;
				Vector3[] normals = targetMesh.sharedMesh.normals;
				int[] tris = targetMesh.sharedMesh.triangles;

				// init uv2 array if needed
				if (uv2s == null || 
				    uv2s.Length != vertices.Length)
				{
						uv2s = new Vector2[vertices.Length];
						for (int i=0; i<uv2s.Length; i++)
						{
								uv2s [i] = Vector3.zero;
						}
				}

				Vector3 bary, pos;
				float u;
				if (instanceData == null)
				{
						instanceData = new List<DetailCloudInstanceData> ();
				}
				instanceData.Clear ();
				int tri;
				float angleLimitRad = angleLimit * Mathf.Deg2Rad;
				
				float randomBary;
				float alpha = 1.0f;
				
				int triID = -1;
				Vector3 edge0, edge1;
				Vector3 dir;
				Vector2 uvSample;
				float[] triangleWeights = new float[Mathf.Min (_maxTri, tris.Length / 3)];
				for (triID = 0; triID < triangleWeights.Length; triID++)
				{
						edge0 = vertices [tris [triID * 3 + 1]] - vertices [tris [triID * 3]];
						edge1 = vertices [tris [triID * 3 + 2]] - vertices [tris [triID * 3 + 1]];
						dir = Vector3.Cross (edge0, edge1);
						triangleWeights [triID] = dir.magnitude;
						//check if we exceed the angle limit
						dir = targetMesh.transform.TransformDirection (dir.normalized);
						if (_useAngleLimit && Mathf.Acos (Vector3.Dot (dir, _angleLimitVector)) > angleLimitRad)
						{
								//face can be ignored
								triangleWeights [triID] = 0;
						}
				}

				//normalize weights
				float normalizedArea = bbMath.NormalizeNumberWeights (ref triangleWeights);

				int samplesRequired = instanceCount;
				if (_countOverArea)
				{
						samplesRequired *= Mathf.RoundToInt (normalizedArea);
				}
				
				// Allows at most 100 attempts per required instance, because texture and angle
				// rejections do not add instances.
				int raySafetyCount = samplesRequired * 100;

				//prepare a readable texture
				if (_sampleTexture != null)
				{
						if (_readableSampleTexture != null)
						{
								DestroyImmediate (_readableSampleTexture);
						}
						RenderTexture tempTexture = RenderTexture.GetTemporary (_sampleTexture.width, _sampleTexture.height);
						Graphics.Blit (_sampleTexture, tempTexture);
						_readableSampleTexture = new Texture2D (_sampleTexture.width, _sampleTexture.height, TextureFormat.ARGB32, false);
						RenderTexture.active = tempTexture;
						_readableSampleTexture.ReadPixels (new Rect (0, 0, _sampleTexture.width, _sampleTexture.height), 0, 0);
						RenderTexture.ReleaseTemporary(tempTexture);
				}
				
				u = 1.0f;
				triID = -1;
				while (instanceData.Count < samplesRequired && raySafetyCount > 0)
				{
						// Here triID counts attempts, not triangles; each attempt reseeds with
						// seed plus that count.
						triID ++;
						raySafetyCount --;
						UnityEngine.Random.seed = seed + triID;
						randomBary = u = UnityEngine.Random.value;
						randomBary += bary.y = UnityEngine.Random.value;
						randomBary += bary.z = UnityEngine.Random.value;
						// Three random values divided by their sum give weights adding to 1. For
						// example, 0.6, 0.3 and 0.3 (sum 1.2) give (0.5, 0.25, 0.25).
						bary.x = u / randomBary;
						bary.y /= randomBary; 
						bary.z /= randomBary; 
						//get a random triangle. exclude ignored (used face area as weight)
						tri = bbMath.WeightedRandomNumber (triangleWeights) * 3;
						
						// transform barycentric UV to 2d UV space
						uvSample = uvs [tris [tri]] * bary.x + uvs [tris [tri + 1]] * bary.y + uvs [tris [tri + 2]] * bary.z;
						if (_sampleTexture != null)
						{
								Color col = _readableSampleTexture.GetPixelBilinear (uvSample.x, uvSample.y);
								// Below the cutoff the attempt is spent without adding an
								// instance; above it, the raw texel alpha is stored.
								if (col.a < _sampleTextureCutoff)
								{
										continue;
								}
								else
								{
										alpha = col.a;
								}
						}
						else
						{
								alpha = 1.0f;
						}
						AddSample (bary, 
						           tri, 
						           alpha, 
						           seed + triID, 
						           vertices, 
						           uvs, 
						           uv2s, 
						           normals,
						           tris);
				}
		}

		/// <summary>
		/// Builds one instance from a triangle offset and barycentric weights. Position and normal
		/// are interpolated in mesh space and taken to world space through targetMesh. Position
		/// then moves into this object's local space, and UV and UV2 are interpolated the same way.
		/// The seed argument is stored per instance in place of the field.
		/// </summary>
		void AddSample (Vector3 bary, int tri, float alpha, int seed, Vector3[] verts, Vector2[] uvs, Vector2[] uv2s, Vector3[] norms, int[] tris)
		{
				float angleLimitRad = angleLimit * Mathf.Deg2Rad;
				
				Vector3 pos = targetMesh.transform.TransformPoint (verts [tris [tri]] * bary.x + verts [tris [tri + 1]] * bary.y + verts [tris [tri + 2]] * bary.z);
				pos = transform.InverseTransformPoint (pos);
				
				Vector2 uvSample, uv2Sample;
				uvSample = uvs [tris [tri]] * bary.x + uvs [tris [tri + 1]] * bary.y + uvs [tris [tri + 2]] * bary.z;
				uv2Sample = uv2s [tris [tri]] * bary.x + uv2s [tris [tri + 1]] * bary.y + uv2s [tris [tri + 2]] * bary.z;
				
				// interpolate normal
				Vector3 dir = targetMesh.transform.TransformDirection (norms [tris [tri]] * bary.x + norms [tris [tri + 1]] * bary.y + norms [tris [tri + 2]] * bary.z);
				
				//check if we exceed the angle limit
				if (_useAngleLimit && Mathf.Acos (Vector3.Dot (dir, _angleLimitVector)) > angleLimitRad)
				{
						//face is ignored
						return;
				}
				
				// A zero forced direction is ignored; weight 1 gives the normalized forced
				// direction in this object's local space.
				if (_useForcedDirection && !Mathf.Approximately (_forcedDirection.sqrMagnitude, 0))
				{
						dir = Vector3.Lerp(dir, transform.InverseTransformDirection (_forcedDirection).normalized, _forcedDirectionWeight);
				}
				else
				{
						dir = transform.InverseTransformDirection (dir);
				}
				
				//add instance data
				instanceData.Add (new DetailCloudInstanceData (pos, 
				                                              dir, 
				                                              seed, 
				                                              uvSample, 
				                                              uv2Sample, 
				                                              alpha));
		}

		protected override void CalculateDetailsLocal ()
		{
				// Inactive objects are not recalculated and keep their previous instanceData.
				if (!gameObject.activeInHierarchy)
				{
						return;
				}
				if (targetMesh == null)
				{
						targetMesh = GetComponent<MeshFilter> ();
				}
				// Without a mesh holding at least one triangle, the old data and hash are kept and
				// listeners are not called.
				if (targetMesh == null || targetMesh.sharedMesh == null || targetMesh.sharedMesh.triangles.Length < 3)
				{
						return;
				}
				if (_distributionMethod == 0)
				{
						GetMeshSamples ();
				}
				else if (_distributionMethod == 1)
				{
						GetUVSamples ();
				}
				hash = GetHashCode ();
				// notify listeners
				if (buildDetailMesh != null)
				{
						buildDetailMesh ();
				}
		}

		/// <summary>
		/// Unity calls this when the component is added or reset; the search includes this
		/// GameObject before its parents.
		/// </summary>
		void Reset ()
		{
				targetMesh = GetComponentInParent <MeshFilter> ();
		}
}
