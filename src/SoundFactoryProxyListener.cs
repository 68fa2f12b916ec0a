/*
 * Enabled proxies register in a shared static list. ProxyWorldPosition takes a point's offset from
 * the nearest proxy and places it at the same offset from the real listener, so sounds near a
 * proxy are heard as if the listener stood there. SoundFactoryInstance.SetPosition sends its
 * points through it. With no real listener or no proxies, points pass through unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundFactoryProxyListener : MonoBehaviour
{
	public static List<SoundFactoryProxyListener> Listeners {get; private set;}
	
	public static bool UseProxyListeners
	{
		get
		{
			return Listeners != null && Listeners.Count > 0;
		}
	}
	
	public static Vector3 ProxyWorldPosition(Vector3 worldPosition)
	{
		var realListener = SoundFactory.Listener;
		if(realListener == null || !UseProxyListeners)
			return worldPosition;
		var proxy = NearestListener(worldPosition);
		
		// Draws the mapping for 10 seconds in the scene view. Cyan runs from the listener to the
		// mapped point, and magenta runs from the source point to its proxy.
		Debug.DrawLine(realListener.transform.position, realListener.transform.TransformPoint(proxy.transform.InverseTransformPoint(worldPosition)), Color.cyan, 10f);
		Debug.DrawLine(worldPosition, proxy.transform.position, Color.magenta, 10f);
		
		// Example with unrotated, unscaled transforms: a proxy at (10,0,0) and a point at (12,0,0)
		// give a local offset of (2,0,0). With the listener at the origin, the result is (2,0,0).
		return realListener.transform.TransformPoint(proxy.transform.InverseTransformPoint(worldPosition));
	}
	
	public static SoundFactoryProxyListener NearestListener(Vector3 position)
	{
		if(Listeners == null || Listeners.Count == 0)
			return null;
		
		SoundFactoryProxyListener nearestProxy = null;
		float currentDistanceSqr;
		float distanceSqr = Mathf.Infinity;
		for (int i = 0; i < Listeners.Count; i++)
		{
			// Squared distance keeps the same order without a square root. The strict comparison
			// keeps the earlier proxy on a tie.
			currentDistanceSqr = (Listeners[i].transform.position - position).sqrMagnitude;
			if(currentDistanceSqr < distanceSqr)
			{
				distanceSqr = currentDistanceSqr;
				nearestProxy = Listeners[i];
			}
		}
		return nearestProxy;
	}
	
	void OnEnable()
	{
		if(Listeners == null)
			Listeners = new List<SoundFactoryProxyListener>();
		
		if(!Listeners.Contains(this))
			Listeners.Add(this);
	}
	
	void OnDisable()
	{
		if(Listeners != null)
			Listeners.RemoveAll(delegate(SoundFactoryProxyListener l) {
				return l == this;
			});
	}
}
