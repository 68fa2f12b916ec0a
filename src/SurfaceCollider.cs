/*
 * Component whose Start and Update callbacks are both empty, so it does nothing each frame.
 */
using UnityEngine;

public class SurfaceCollider : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
