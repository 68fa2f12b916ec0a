/*
 * Firefly whose white-light flag colours material slot 2 white or black and makes its light source
 * negative when not white.
 */
using UnityEngine;

public class Firefly : JBCharacter
{
	[InspectorNote("Firefly", "")]
	public Renderer 	fireflyRenderer;
	public LightSource	lightSource;

	[SerializeField]
	private bool 		_whiteLight;

	public bool whiteLight
	{ get { return _whiteLight; } set { _whiteLight = value; ValidateWhiteLight(); } }

	protected override void OnEnable ()
	{
		base.OnEnable ();
		ValidateWhiteLight();
	}

	private void ValidateWhiteLight()
	{
		if(Application.isPlaying)
		{
			// Renderer.materials returns an array, so the edited array is assigned back. Slot
			// index 2 must exist.
			Material[] m = fireflyRenderer.materials;
			m[2].color = whiteLight ? Color.white : Color.black;
			lightSource.negativeSource = !whiteLight;
			fireflyRenderer.materials = m;
		}
	}

	void OnValidate()
	{
		whiteLight = _whiteLight;
	}
}
