/*
 * Shapes a waterfall from its height, width, depth and blendPoint. It bends the stream's path and
 * cross-section, moves the splash emitter to the bottom, stretches a looping audio line across the
 * splash, sets the spray lifetime to the fall time, and sizes the collider. UpdateWaterfall runs
 * only from Start, so changes to these values after Start have no effect.
 */
using UnityEngine;
using System;
using ZENRITOR;

public class Waterfall : MonoBehaviour
{
	[InspectorNote("References", "Here be dragons")]
	public Stream stream;
	public ParticleSource splashes;
	public ParticleSource spray;
	public BoxCollider boxCollider;

	[InspectorNote("Dimensions", "")]
	public float height = 6f;
	public float width = 3f;
	public float depth = 2f;
	[Range(0, 1)]
	public float blendPoint = 0.5f;

	private SoundFactoryAudioLine _audioLine;

	#region Unity Messages

	void Start() {
		_audioLine = gameObject.AddComponent<SoundFactoryAudioLine>();
		_audioLine.loop = true;
		_audioLine.SoundPrototype = "waterfallLoop";
		UpdateWaterfall ();
	}

	#endregion

	private void UpdateWaterfall() {			
		if (stream != null) {
			var path = stream.Path; {
				stream.uvScale.x = width * 0.5f;
				path[0].position.z = depth;
				path [path.Count - 1].position.y = -height;
				// The path needs at least three points. The second-to-last point sits between the
				// bottom point and the third-to-last point according to blendPoint. Example: 0.5,
				// with height 6 and the earlier point at y 0, gives y -3.
				path [path.Count - 2].position.y = Mathf.Lerp(path [path.Count - 1].position.y, path [path.Count - 3].position.y, blendPoint);
			} stream.Path = path;

			var profile = stream.Profile; {
				float halfWidth = width * 0.5f;
				// The profile needs at least five points. The outer pair marks the full half-width
				// and the inner pair sits 0.2 inside it; the middle point is left unchanged.
				profile[0].x = halfWidth - 0.2f;
				profile[1].x = halfWidth;
				profile[3].x = -halfWidth;
				profile[4].x = -(halfWidth - 0.2f);
				
			} stream.Profile = profile;
		}

		if (splashes != null) {
			Vector3 position = splashes.transform.localPosition;
			position.y = -height;

			splashes.transform.localPosition = position;

			splashes.size.x = width + 0.5f;
		}

		if (_audioLine != null && splashes != null) {
			_audioLine.worldPoint1 = splashes.transform.position - transform.right * width * 0.5f;
			_audioLine.worldPoint2 = splashes.transform.position + transform.right * width * 0.5f;
		}

		if (spray != null) {
			// Spray lives at least as long as a fall of height from rest, sqrt(2h/g). Example:
			// height 6 with gravity 9.81 gives about 1.1 seconds.
			spray.startLifetime.minValue = Mathf.Sqrt(2f * height / Mathf.Abs(Physics.gravity.y));
			spray.size.x = width;
		}

        if (boxCollider != null) {
            boxCollider.size = new Vector3(width, height, boxCollider.size.z);
			// Centring at minus half the height makes the box span from the top down to -height.
			boxCollider.center = new Vector3 (0f, height * -0.5f, boxCollider.center.z);
        }
    }
}
