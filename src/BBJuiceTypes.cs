/*
 * Holds data for juice events, which fire at a phase or, when absolute, at a time in seconds, and
 * for named animation curves.
 */
using System;
using UnityEngine;

public class BBJuiceEvent {
	public float time;
	public BBJuice.JuiceCallback callback;
	public bool absolute;

	public BBJuiceEvent(float time, BBJuice.JuiceCallback callback, bool seconds){
		this.time = time;
		this.callback = callback;
		absolute = seconds;
	}
}

[Serializable]
public class BBCurve {
	public string name;
	[Curve(0, 1, 1, -1)]
	public AnimationCurve curve;
}
