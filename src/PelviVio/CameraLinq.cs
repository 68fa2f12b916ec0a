/*
 * Extension methods that cast a physics ray from a camera through a screen point, limited to the
 * depth between the near and far clip planes. Each overload forwards to the matching
 * Physics.Raycast, adding a layer mask, hit data, or both.
 */
using UnityEngine;

namespace PelviVio
{
	public static class CameraLinq
	{
		public static bool RayCast(this Camera camera, Vector3 screenPosition)
		{
			return Physics.Raycast(camera.ScreenPointToRay(screenPosition), GetCameraRayDistance(camera));
		}

		public static bool RayCast(this Camera camera, Vector3 screenPosition, int layerMask)
		{
			return Physics.Raycast(camera.ScreenPointToRay(screenPosition), GetCameraRayDistance(camera), layerMask);
		}

		public static bool RayCast(this Camera camera, Vector3 screenPosition, out RaycastHit hitInfo)
		{
			return Physics.Raycast(camera.ScreenPointToRay(screenPosition), out hitInfo, GetCameraRayDistance(camera));
		}

		public static bool RayCast(this Camera camera, Vector3 screenPosition, out RaycastHit hitInfo, int layerMask)
		{
			return Physics.Raycast(camera.ScreenPointToRay(screenPosition), out hitInfo, GetCameraRayDistance(camera), layerMask);
		}

		private static float GetCameraRayDistance(Camera camera)
		{
			// Far minus near: a camera with near 0.3 and far 1000 casts a ray 999.7 units long.
			return -camera.nearClipPlane + camera.farClipPlane;
		}
	}
}
