/*
 * A chained builder that collects a parent, a position, a rotation, a scale and prespawn callbacks
 * for spawning an ObjectFactoryInstance. Each setter stores its value together with the space it
 * applies in, then returns the same object. Any part the caller never sets keeps
 * ObjectFactorySpace.None, with position zero, rotation identity and scale one.
 */
using System;
using UnityEngine;

/// <summary>
/// Spawn options.
/// </summary>
public class ObjectFactorySpawnOptions {
	public Transform parent;
	public ObjectFactorySpace positionSpace;
	public Vector3 position;
	public ObjectFactorySpace rotationSpace;
	public Quaternion rotation;
	public ObjectFactorySpace scaleSpace;
	public Vector3 scale;
	/// <summary>
	/// Multicast delegate that Prespawn appends to, so several callbacks can pile up on one options
	/// object.
	/// </summary>
	public Action<ObjectFactoryInstance> prespawn;
	// -- //
	public ObjectFactorySpawnOptions() {
		this.positionSpace = ObjectFactorySpace.None;
		this.position = Vector3.zero;
		this.scaleSpace = ObjectFactorySpace.None;
		this.scale = Vector3.one;
		this.rotationSpace = ObjectFactorySpace.None;
		this.rotation = Quaternion.identity;
	}
	public ObjectFactorySpawnOptions Parent(Transform parent) {
		this.parent = parent;
		return this;
	}
	public ObjectFactorySpawnOptions LocalPosition(Vector3 position) {
		this.position = position;
		this.positionSpace = ObjectFactorySpace.Local;
		return this;
	}
	public ObjectFactorySpawnOptions LocalRotation(Quaternion rotation) {
		this.rotation = rotation;
		this.rotationSpace = ObjectFactorySpace.Local;
		return this;
	}
	public ObjectFactorySpawnOptions LocalScale(Vector3 scale) {
		this.scale = scale;
		this.scaleSpace = ObjectFactorySpace.Local;
		return this;
	}
	public ObjectFactorySpawnOptions Position(Vector3 position) {
		this.position = position;
		this.positionSpace = ObjectFactorySpace.World;
		return this;
	}
	public ObjectFactorySpawnOptions Rotation(Quaternion rotation) {
		this.rotation = rotation;
		this.rotationSpace = ObjectFactorySpace.World;
		return this;
	}
	/// <summary>
	/// Forwards to LocalScale, so scaleSpace only ever holds None or Local.
	/// </summary>
	public ObjectFactorySpawnOptions Scale(Vector3 scale) {
		return this.LocalScale(scale);
	}
	/// <summary>
	/// Each setter overwrites the earlier value, so calling this after Position or Rotation
	/// replaces them. Position and rotation end up in World space and scale in Local.
	/// </summary>
	public ObjectFactorySpawnOptions Identity() {
		this.Rotation(Quaternion.identity);
		this.Position(Vector3.zero);
		this.Scale(Vector3.one);
		return this;
	}
	public ObjectFactorySpawnOptions LocalIdentity() {
		this.LocalRotation(Quaternion.identity);
		this.LocalPosition(Vector3.zero);
		this.LocalScale(Vector3.one);
		return this;
	}
	public ObjectFactorySpawnOptions Prespawn(Action<ObjectFactoryInstance> prespawnCallback) {
		// Adding to a null delegate yields just the new callback, so no initial value is needed.
		this.prespawn += prespawnCallback;
		return this;
	}
}
