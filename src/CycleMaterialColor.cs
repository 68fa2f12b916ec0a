/*
 * Pulses a renderer's _Color between color1 and color2, tinted by baseColor, through a property
 * block so the shared material is left unchanged.
 */
using UnityEngine;

public class CycleMaterialColor: MonoBehaviour
{
	public Color baseColor = Color.white;
	public Color color1 = Color.white;
	public Color color2 = Color.grey;
	public float speed = 1f;

	private float offset = 1f;

	private static int? id = null;
	private MaterialPropertyBlock block = null;

	void Start()
	{
		// A random phase between 0 and 4 keeps several instances from pulsing in step.
		offset = Random.value * 4f;
		if (!id.HasValue)
		{
			id = Shader.PropertyToID("_Color");
		}
		if (block == null)
		{
			block = new MaterialPropertyBlock();
		}
	}

	void Update()
	{
		if (block == null)
		{
			block = new MaterialPropertyBlock();
		}

		if (id.HasValue)
		{
			GetComponent<Renderer>().GetPropertyBlock(block);

			// The sine is remapped from -1..1 to 0..1 to serve as the blend weight.
			block.AddColor(id.Value, baseColor * bbMath.Lerp(color1, color2, Mathf.Sin(Time.time + offset) * 0.5f + 0.5f));

			GetComponent<Renderer>().SetPropertyBlock(block);
		}
	}
}
