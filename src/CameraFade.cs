/*
 * Covers a camera's view with a flat colour quad drawn after rendering, and tweens that colour's
 * alpha through BBJuice to fade the view out or in. The static helpers find or add one instance
 * per camera object and mark it Managed, so its own Start does not start or clear a fade. Block
 * sets the colour at once. FadeOut and FadeIn build a start and end colour that differ only in
 * alpha and hand them to Fade, which updates fadeColor on each tween step. OnPostRender reads
 * fadeColor every frame and draws only while its alpha is above zero.
 */
using UnityEngine;

public class CameraFade : MonoBehaviour
{
	[HideInInspector][SerializeField] private Color initColour = Color.black;
	
	private Color _fadeColor;
	private Color fadeColor { get { return _fadeColor; } set { _fadeColor = value; } }
	
	public Color initColor = Color.black;
	public float initDelay = 0;
	public float initDuration = 1;
	public CameraFadeAction awakeAction;
	
	static private Material fadeMaterial = null;
	static private void CreateFadeMaterial()
	{
		if(fadeMaterial == null)
		{
			// Built once and shared by all instances. Alpha blending lets the quad's alpha decide
			// how much of the scene still shows through.
			fadeMaterial = new Material(
		        "Shader \"Custom/Colored Blended\" {" +
		        "SubShader { Pass { " +
		        "    Blend SrcAlpha OneMinusSrcAlpha " +
		        "    ZWrite Off Cull Off Fog { Mode Off } " +
		        "    BindChannels {" +
		        "      Bind \"vertex\", vertex Bind \"color\", color }" +
		        "} } }");
			fadeMaterial.hideFlags = HideFlags.HideAndDontSave;
    		fadeMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
		}
	}
	
	public static CameraFade GetFade(Component component)
	{
		// Reuses an existing component, so repeated calls on one camera share a single overlay
		// colour.
		CameraFade fade = component.gameObject.GetComponent<CameraFade>();
		if(fade == null)
		{
			fade = component.gameObject.AddComponent<CameraFade>();
		}
		return fade;
	}
	
	public static void BlockCamera(Camera camera, Color color)
	{
		CameraFade fade = GetFade(camera);
		// Managed must be set before Start runs on a new component; Start then leaves the blocked
		// colour alone.
		fade.awakeAction = CameraFadeAction.Managed;
		fade.Block(color);
	}
	
	public static Coroutine FadeCameraOut(Camera camera, Color endColor, float delay, float duration, System.Action callback, BBJuice.JuiceFunction fadeJuice)
	{
		CameraFade fade = GetFade(camera);
		fade.awakeAction = CameraFadeAction.Managed;
		return fade.FadeOut(endColor, delay, duration, callback, fadeJuice);
	}
	public static Coroutine FadeCameraOut(Camera camera, Color endColor, float delay, float duration, System.Action callback)
	{
		return FadeCameraOut(camera, endColor, delay, duration, callback, null);
	}
	public static Coroutine FadeCameraOut(Camera camera, Color endColor, float delay = 0, float duration = 1)
	{
		return FadeCameraOut(camera, endColor, delay, duration, null, null);
	}
	public static Coroutine FadeCameraIn(Camera camera, Color startColor, float delay, float duration, System.Action callback, BBJuice.JuiceFunction fadeJuice)
	{
		CameraFade fade = GetFade(camera);
		fade.awakeAction = CameraFadeAction.Managed;
		return fade.FadeIn(startColor, delay, duration, callback, fadeJuice);
	}
	public static Coroutine FadeCameraIn(Camera camera, Color endColor, float delay, float duration, System.Action callback)
	{
		return FadeCameraIn(camera, endColor, delay, duration, callback, null);
	}
	public static Coroutine FadeCameraIn(Camera camera, Color endColor, float delay, float duration)
	{
		return FadeCameraIn(camera, endColor, delay, duration, null, null);
	}
	
	void Awake()
	{
		switch(awakeAction)
		{
		case CameraFadeAction.BlockOnAwake:
			Block(initColor);
			break;
		case CameraFadeAction.FadeInOnAwake:
			// Covered with initColor from Awake, so nothing shows until Start begins the fade in.
			Block(initColor);
			break;
		case CameraFadeAction.Managed:
			// Do nothing.
			break;
		default:
			_fadeColor.a = 0;
			break;
		}
	}
	
	void Start()
	{
		switch(awakeAction)
		{
		case CameraFadeAction.FadeInOnAwake:
			FadeIn(initColor, initDelay, initDuration, null);
			break;
		case CameraFadeAction.FadeOutOnAwake:
			FadeOut(initColor, initDelay, initDuration, null);
			break;
		case CameraFadeAction.Managed:
			// Do nothing.
			break;
		default:
			_fadeColor.a = 0;
			break;
		}
	}
	
	void OnPostRender()
	{
		if(fadeColor.a > 0)
		{
			CreateFadeMaterial();
			fadeMaterial.SetPass(0);
			GL.PushMatrix();
		    // LoadOrtho maps 0..1 to the viewport, so the unit quad below fills the screen.
		    GL.LoadOrtho();
		    GL.Begin(GL.QUADS);
		    GL.Color(fadeColor);
		    GL.Vertex3(0, 0, 0);
		    GL.Vertex3(1, 0, 0);
		    GL.Vertex3(1, 1, 0);
		    GL.Vertex3(0, 1, 0);
		    GL.End();
		    GL.PopMatrix();
		}
	}
	
	public void Block(Color color)
	{
		fadeColor = color;
	}
	public Coroutine FadeOut(Color endColor, float delay, float duration, System.Action callback, BBJuice.JuiceFunction fadeJuice)
	{
		// The overlay starts transparent in endColor and ends fully at endColor. For example,
		// black at alpha 1 reaches alpha 0.5 halfway through.
		Color startColour = endColor;
		startColour.a = 0;
		return Fade(startColour, endColor, delay, duration, callback, fadeJuice);
	}
	public Coroutine FadeOut(Color endColor, float delay, float duration, System.Action callback)
	{
		return FadeOut(endColor, delay, duration, callback, null);
	}
	public Coroutine FadeIn(Color startColor, float delay, float duration, System.Action callback, BBJuice.JuiceFunction fadeJuice)
	{
		Color endColour = startColor;
		endColour.a = 0;
		return Fade(startColor, endColour, delay, duration, callback, fadeJuice);
	}
	public Coroutine FadeIn(Color startColor, float delay, float duration, System.Action callback)
	{
		return FadeIn(startColor, delay, duration, callback, null);
	}
	private Coroutine Fade(Color startColor, Color endColor, float delay, float duration, System.Action callback, BBJuice.JuiceFunction fadeJuice)
	{
		return BBJuice.Juice(gameObject, delegate(float t)
		{
			// Color.Lerp clamps t to 0..1.
			fadeColor = Color.Lerp(startColor, endColor, t);
		}, duration, BBJuice.Options.CallbackEnd(delegate(object go)
		{
			// Runs at the tween's end; a null callback is skipped.
			if(callback != null) callback();
		}).Delay(delay).Single("fade").UnscaledTime().ExtraJuice(fadeJuice));
	}
}
