using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script used to provide very fast hit detection on a non rectangular UI Image.
/// 
/// It's based on the Point-In-Polygon-Algorithm in combination with manually created Poly-Shapes.
/// This script is supposed to be used on UI Images that have an image with a transparent
/// background as it's source image.
/// 
/// This implementation is optimized for performance, the only drawback it has is that is doesn't
/// scale with the Image it is attached to, therefor if you intend to use this script in a Container
/// with a ContentSize-Fitter for example you'l have to disable it, otherwise it will not scale
/// with the parents' RectTransform.
/// </summary>
public class PolygonHitTest : MonoBehaviour, ICanvasRaycastFilter
{
	/// <summary>
	/// Vertices are fractions of the rect size, not pixels.
	/// </summary>
	public List<Vector2> points;

	private RectTransform _rect;
	public RectTransform rect { get { return CacheRect(); } }

	RectTransform CacheRect()
	{
		if (_rect == null)
		{
			_rect = GetComponent<RectTransform>();
		}
		return _rect;
	}

	/// <summary>
	/// Example: (0.5,0.25) on a 200x100 rect becomes (100,25).
	/// </summary>
	public List<Vector2> ScaledPoints
	{
		get
		{
			return points.ConvertAll(v => (Vector2)Scale(v));
		}
	}

	void OnValidate()
	{
	}

	/// <param name="polygon"></param>  //List of 2D-Vertices (Local space)
	/// <param name="point"></param>    //Test if point is in Polygon (Local space)
	/// <returns></returns>
	public static bool PointInPolygon(List<Vector2> polygon, Vector2 point)
	{
		bool result = false;

		Vector3 vertex, lastVertex;
		float a, b;

		for(int i = 0, j = polygon.Count - 1; i < polygon.Count; i++)
		{
			vertex = polygon[i];
			lastVertex = polygon[j];

			if (point.y < lastVertex.y)
			{
				if (vertex.y <= point.y)
				{
					a = (point.y - vertex.y) * (lastVertex.x - vertex.x);
					b = (point.x - vertex.x) * (lastVertex.y - vertex.y);
					if (a > b)
					{
						result = !result;
					}
				}
			}
			else if (point.y < vertex.y)
			{
				a = (point.y - vertex.y) * (lastVertex.x - vertex.x);
				b = (point.x - vertex.x) * (lastVertex.y - vertex.y);
				if (a < b)
				{
					result = !result;
				}
			}

			j = i;
		}

		return result;
	}

	public bool IsRaycastLocationValid(Vector2 testPoint, Camera eventCamera)
	{
		// Local camera doesn't have camera so it aborts and returns true.
		if (eventCamera == null) { return true; }

		Debug.Log("=============================" + name);

		// Convert testPoint to local position:
		Vector2 localPosition = transform.InverseTransformPoint(testPoint);
		// Overwrites the value from the line above with the rect-local point for this camera.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(GetComponent<RectTransform>(), testPoint, eventCamera, out localPosition);

		bool result = PointInPolygon(ScaledPoints, localPosition);

		if (result)
		{
			this.hit = localPosition;
		}
		else
		{
			this.hit = null;
		}

		return result;
	}

	private Vector3? hit;

	public Vector3 Scale(Vector2 vector)
	{
		return new Vector3(vector.x * rect.rect.width, vector.y * rect.rect.height);
	}

	public Vector3 InverseScale(Vector3 vector)
	{
		return new Vector3(vector.x / rect.rect.width, vector.y / rect.rect.height);
	}
}
