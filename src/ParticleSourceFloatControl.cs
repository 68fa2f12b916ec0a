/*
 * Serializable number setting that produces a constant, a random value between two constants, a
 * curve sample, or a random value between two curve samples, depending on controlType. Implicit
 * conversions let a plain float stand in for a constant control, and let the control be read as a
 * float sampled at its time property.
 */
using System;
using UnityEngine;

[Serializable]
public class ParticleSourceFloatControl
{
	public ParticleSourceFloatControl(float minValue, float maxValue, ParticleSourceNumberControlType controlType)
	{
		this.minValue = minValue;
		this.maxValue = maxValue;
		this.controlType = controlType;
	}
	
	public float time { get; set; }
	
	public float Evaluate(float time)
	{
		switch(controlType)
		{
		case ParticleSourceNumberControlType.Constant:
			return minValue;
		case ParticleSourceNumberControlType.RandomBetweenConstants:
			return UnityEngine.Random.Range(minValue, maxValue);
		case ParticleSourceNumberControlType.Curve:
			// The curve modes need minCurve assigned, and the random-curve mode also needs
			// maxCurve.
			return minCurve.Evaluate(time);
		case ParticleSourceNumberControlType.RandomBetweenCurves:
			return UnityEngine.Random.Range(minCurve.Evaluate(time), maxCurve.Evaluate(time));
		default:
			return minValue;
		}
	}
	
	public float MaxValue
	{
		get
		{
			// Only the two constants are considered; the curves are ignored. For example, minValue
			// 3 and maxValue 1 give 3.
			return Mathf.Max(minValue, maxValue);
		}
	}
	
	public ParticleSourceNumberControlType controlType;
	
	public AnimationCurve minCurve;
	public AnimationCurve maxCurve;
	
	public float minValue = 1.0f;
	public float maxValue = 1.0f;
	

	#region Conversion
	
	public static implicit operator ParticleSourceFloatControl(float f)
	{
		return new ParticleSourceFloatControl(f, f, ParticleSourceNumberControlType.Constant);
	}
	
	public static implicit operator float(ParticleSourceFloatControl f)
	{
		// Samples at the stored time property, so each conversion in a random mode draws a new
		// value.
		return f.Evaluate(f.time);
	}
	#endregion
}
