/*
 * Stores rail knots in the object's local space and builds a Catmull-Rom polyline from them. The
 * world-space accessors convert points through the transform on every read and write, while
 * LocalKnots gives the stored array directly. Every edit sets the dirty flag; Refresh rebuilds the
 * cached spline and clears it, and OnDrawGizmos calls Refresh when the flag is set before drawing.
 */
using UnityEngine;

[AddComponentMenu("BoundinBox Toolkit/Controllers/RailController")]
public class RailController : MonoBehaviour {
	// -- //
	[SerializeField]
	[HideInInspector]
	private Vector3[] knots;
	/// <summary>
	/// Cached curve in local space; the Spline getter converts it to world space on each read.
	/// </summary>
	private Vector3[] spline;
	public bool closed;
	public int stepCount = 4;
	private bool dirty = true;
	// -- //
	private void Start() {
	}
	private void Update() {
	}
	private void OnDrawGizmos() {
		if (null == this.knots) {
			return;
		}
		if (this.dirty) {
			this.Refresh();
		}
		Gizmos.color = new Color(1, 0.5f, 0.5f, 1);
		Vector3[] points = this.Spline;
		for (int i = 1, c = points.Length; i < c; ++i) {
			Gizmos.DrawLine(points[i - 1], points[i]);
		}
	}
	private void OnDrawGizmosSelected() {
		if (null == this.knots) {
			return;
		}
		// Marking dirty while the object is selected makes the next OnDrawGizmos rebuild, which
		// picks up inspector changes to closed or stepCount, since those fields set no flag
		// themselves.
		this.dirty = true;
		Gizmos.color = Color.white;
		Vector3[] points = this.Knots;
		for (int i = 1, c = points.Length; i < c; ++i) {
			Gizmos.DrawLine(points[i - 1], points[i]);
		}
	}
	private void Reset() {
		this.dirty = true;
	}
	// -- //
	public bool Dirty => this.dirty;
	// -- //
	public int KnotCount => (null != this.knots ? this.knots.Length : 0);
	// -- //
	public Vector3[] Knots {
		get { return bbGeometryUtility.TransformedPoint(this.knots, this.transform); }
		set {
			this.knots = bbGeometryUtility.TransformedPoint(value, this.transform, true);
			this.dirty = true;
		}
	}
	public Vector3[] LocalKnots {
		// Returns the stored array itself, so changing its elements in place does not set the
		// dirty flag.
		get { return this.knots; }
		set {
			this.knots = value;
			this.dirty = true;
		}
	}
	public Vector3[] Spline {
		get { return bbGeometryUtility.TransformedPoint(this.spline, this.transform); }
	}
	// -- //
	public void AddKnot(Vector3 argPosition) {
		this.knots = bbArrayUtility<Vector3>.Appended(this.knots, this.transform.InverseTransformPoint(argPosition));
		this.dirty = true;
	}
	public void AddKnot(Ray argRay) {
		// Horizontal plane through world y = 0; a ray parallel to it or pointing away from it adds
		// no knot.
		Plane plane = new Plane(Vector3.up, 0);
		float distance = 0;
		if (plane.Raycast(argRay, out distance)) {
			this.AddKnot(argRay.GetPoint(distance));
		}
	}
	public void DeleteKnot(int argIndex) {
		// A negative index is ignored rather than passed on.
		if (argIndex >= 0) {
			this.knots = bbArrayUtility<Vector3>.Deleted(this.knots, argIndex, 1);
			this.dirty = true;
		}
	}
	public void InsertKnot(int argIndex, Vector3 argPosition) {
		this.knots = bbArrayUtility<Vector3>.Inserted(this.knots, argIndex, this.transform.InverseTransformPoint(argPosition));
		this.dirty = true;
	}
	public void InsertKnot(int argIndex, Ray argRay) {
		Plane plane = new Plane(Vector3.up, 0);
		float distance = 0;
		if (plane.Raycast(argRay, out distance)) {
			this.InsertKnot(argIndex, argRay.GetPoint(distance));
		}
	}
	public Vector3 Knot(int argIndex) {
		return this.transform.TransformPoint(this.knots[argIndex]);
	}
	public void Refresh() {
		// Rebuilds from the local knots, so the curve follows the transform without being rebuilt
		// when the object moves.
		this.spline = bbPolyLineUtility.CatmullRomSpline(this.knots, this.stepCount, this.closed);
		this.dirty = false;
	}
	public void SetKnot(int argIndex, Vector3 argPosition) {
		this.knots[argIndex] = this.transform.InverseTransformPoint(argPosition);
		this.dirty = true;
	}
	public void SetKnotCount(int argCount) {
		this.knots = bbArrayUtility<Vector3>.Resized(this.knots, argCount);
		this.dirty = true;
	}
}
