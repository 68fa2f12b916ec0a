/*
 * Binds this transform to one point of a Verlet rope. As master it pins the point to the transform
 * with zero mass; otherwise it follows the point after each rope update and can aim its up axis at
 * another point.
 */
using UnityEngine;
using System.Collections;

public class AttachToVerlet : MonoBehaviour
{
	public VerletStaticRope rope;
	public bool master;
	public int point;
	public int upPoint = -1;
	bool targetMaster;

	IEnumerator Start()
	{
		targetMaster = master;
		yield return null;
		rope.points[point].mass = master ? 0 : rope.mass;
	}
	
	void OnEnable()
	{
		if(rope != null)
		{
			rope.onUpdate += UpdatePosition;
		}
		else
		{
			enabled = false;
		}
	}

	void OnDisable()
	{
		if(rope != null)
		{
			rope.onUpdate -= UpdatePosition;
		}
	}

	void FixedUpdate()
	{
		if(rope == null)
		{
			return;
		}
		// Press changes are queued and only applied here, in the physics step.
		if(master != targetMaster)
		{
			master = targetMaster;
			rope.points[point].mass = master ? 0 : rope.mass;
		}
		if(master)
		{
			rope.points[point].pos = transform.position;
		}
	}

	void OnPress(bool pressed)
	{
		targetMaster = pressed;
	}

	void UpdatePosition()
	{
		if(rope == null)
		{
			return;
		}
		if(upPoint >= 0)
		{
			transform.up = rope.points[upPoint].pos - rope.points[point].pos;
		}

		if(master == false)
		{
			transform.position = rope.points[point].pos;
		}
	}
}
