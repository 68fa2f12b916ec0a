using UnityEngine;

public class RandomRotation : MonoBehaviour {
	[SerializeField]
	private float _quantize = 0;
	[SerializeField]
	private Vector3 _axis = Vector3.up;

	/// <summary>
	/// Returns -1, 0 or 1, so a zero axis component leaves that angle at 0.
	/// </summary>
	public static float Sign(float value)
	{
		return value == 0 ? 0 : value / Mathf.Abs(value);
	}
	
	public float RandomValue {
		get {
			if(_quantize > 0) {
				// With quantize set, rounds the scaled value to a whole number, giving a
				// result that is a multiple of 1/quantize.
				return Mathf.Round(Random.Range(-180f, 180f) * _quantize) / _quantize;
			}
			return Random.Range(-180f, 180f);
		}
	}
	
	void Start()
	{
		transform.localEulerAngles = new Vector3(
			RandomValue * Sign(_axis.x), 
			RandomValue * Sign(_axis.y), 
			RandomValue * Sign(_axis.z));
	}
}
