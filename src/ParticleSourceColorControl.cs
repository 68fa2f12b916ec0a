/*
 * Serializable color setting that produces a constant, a random blend of two colors, a gradient
 * sample, or a random blend of two gradient samples, depending on controlType. Implicit
 * conversions let a plain Color stand in for a constant control, and let the control be read as a
 * Color sampled at its time property.
 */
using System;
using UnityEngine;

[Serializable]
public class ParticleSourceColorControl
{
	public ParticleSourceColorControl(Color minValue, Color maxValue, ParticleSourceColorControlType controlType)
	{
		this.minValue = minValue;
		this.maxValue = maxValue;
		this.controlType = controlType;
	}
	
	public float time { get; set; }
	
	public Color Evaluate(float time)
	{
		switch(controlType)
		{
		case ParticleSourceColorControlType.Constant:
			return minValue;
		case ParticleSourceColorControlType.RandomBetweenConstants:
			// A new random fraction is drawn on every call, so repeated evaluations give different
			// colors.
			return Color.Lerp(minValue, maxValue, UnityEngine.Random.value);
		case ParticleSourceColorControlType.Gradient:
			// The gradient modes need minGradient assigned, and the random-gradient mode also
			// needs maxGradient.
			return minGradient.Evaluate(time);
		case ParticleSourceColorControlType.RandomBetweenGradients:
			return Color.Lerp(minGradient.Evaluate(time), maxGradient.Evaluate(time), UnityEngine.Random.value);
		default:
			return minValue;
		}
	}
	
	public ParticleSourceColorControlType controlType;
	
	public Gradient minGradient;
	public Gradient maxGradient;
	
	public Color minValue = Color.white;
	public Color maxValue = Color.black;
	

	#region Conversion
	
	public static implicit operator ParticleSourceColorControl(Color c)
	{
		return new ParticleSourceColorControl(c, c, ParticleSourceColorControlType.Constant);
	}
	
	public static implicit operator Color(ParticleSourceColorControl c)
	{
		// Samples at the stored time property, so each conversion in a random mode draws a new
		// color.
		return c.Evaluate(c.time);
	}
	#endregion
}
