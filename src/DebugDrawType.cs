/*
 * Lists debug shape kinds, solid and wire forms of box and sphere.
 */
using UnityEngine;

public enum DebugDrawType
{
	Box = 0,
	WireBox = 1,
	Sphere = 2,
	WireSphere = 3
}
