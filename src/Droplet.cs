/*
 * Creates a Laser for each LightSource whose collider enters this droplet's trigger, re-aims it
 * from the origin transform every physics step, and destroys it when that source leaves. In
 * directional mode the beam runs along origin.forward, flipped to face away from the light; in
 * point mode it points from the light through the origin. The droplet type chooses the beam width,
 * the Laser kind and a material named after the type.
 */
using UnityEngine;

using System.Collections.Generic;


public class Droplet : MonoBehaviour 
{
	[NamedToggle("Directional", "Point", true)]
	[SerializeField]
	private bool _directional = true;
	[SerializeField]
	private DropletType _type = DropletType.Red;

	public LayerMask mask;

	[SerializeField]
	private Renderer 				_graphic;
	[SerializeField]
	private Transform 				origin;
	[SerializeField]
	private Vector3 				direction = Vector3.zero;

	/// <summary>
	/// One laser per light source: added on enter, destroyed and removed on exit.
	/// </summary>
	private Dictionary<LightSource, Laser> _localLightSources;

	private float _width;

	void OnEnable()
	{
		// Only Rainbow and Red set a width; any other type keeps the previous value, which is zero
		// on the first enable.
		if (_type == DropletType.Rainbow) 
		{
			_width = 1.0F;
		}
		else if (_type == DropletType.Red)
		{
			_width = 0.2f;
		}

		Validate();
	}

	void Start()
	{
		// The material key is the type name plus "Droplet", e.g. Red gives "RedDroplet".
		_graphic.material = MaterialFactory.Fetch(_type.ToString() + "Droplet");
	}

	void OnTriggerEnter(Collider collider) 
	{
		LightSource lightSource = LightSource.Get(collider);

		if (lightSource != null)
		{
			if (_localLightSources == null)
			{
				_localLightSources = new Dictionary<LightSource, Laser>();
			}

			// A repeat entry from the same source is ignored, and a null from Laser.Create is not
			// stored, so a later entry tries again.
			if (!_localLightSources.ContainsKey(lightSource)) 
			{
				Laser laser = Laser.Create(_type);

				if (laser != null)
				{
					_localLightSources.Add(lightSource, laser);
					laser.transform.parent = origin;
				}
			}
		}
	}

	void OnTriggerExit(Collider collider) 
	{
		LightSource lightSource = LightSource.Get(collider);

		if (lightSource != null)
		{
			if (_localLightSources != null && _localLightSources.ContainsKey(lightSource)) 
			{
				_localLightSources[lightSource].Destroy();
				_localLightSources.Remove(lightSource);
			}
		}
	}

	void FixedUpdate() 
	{
		if (_localLightSources != null) 
		{
			foreach (KeyValuePair<LightSource, Laser> kvp in _localLightSources) 
			{
				kvp.Value.mask = mask;
				kvp.Value.width = _width;

				kvp.Value.transform.position = origin.position;

				if (_directional) 
				{
					Plane p = new Plane(origin.forward, origin.position);

					// The sign of the light's signed distance to the plane through the origin
					// picks the side. E.g. a light 3 units in front gives +3, so the beam points
					// along -forward and starts 0.1 units behind the origin.
					kvp.Value.transform.forward = origin.forward * -Mathf.Sign(p.GetDistanceToPoint(kvp.Key.transform.position));
					kvp.Value.transform.position = origin.position + origin.forward * -Mathf.Sign(p.GetDistanceToPoint(kvp.Key.transform.position)) * 0.1f;
				}
				else
				{
					kvp.Value.transform.forward = origin.position - kvp.Key.transform.position;
				}
			}
		}
	}

	void Validate()
	{
		if (origin == null) 
		{
			Debug.Log(origin);
		}

		// Applies the serialized direction as world Euler angles on origin each time the droplet
		// is enabled.
		origin.eulerAngles = direction;
	}

	void OnDrawGizmos()
	{
		Gizmos.DrawLine(origin.position + origin.forward * 0.2F, origin.position - origin.forward * 0.2F);
	}
}
