/*
 * Produces one control value per sound, such as a pitch or volume modifier. Initialize binds one
 * of four evaluators from controlType. UpdateValue then calls that evaluator with a
 * SoundFactoryInstance. The curve modes read the sound's normalizedTime, and the random modes
 * blend min to max by the sound's randomValue. Initialize must run before UpdateValue. Until it
 * does, UpdateValue returns false with minValue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SoundFactoryControl
{
	public SoundFactoryControl(float minValue, float maxValue, SoundFactoryControlType controlType)
	{
		this.minValue = minValue;
		this.maxValue = maxValue;
		this.controlType = controlType;
	}
	
	public void Initialize()
	{
		// None has no case, so an evaluator bound earlier stays in place; UpdateValue still
		// rejects it through its controlType check.
		switch(controlType)
		{
		case SoundFactoryControlType.Constant:
			updateAction = UpdateConstant;
			break;
		case SoundFactoryControlType.Curve:
			updateAction = UpdateCurve;
			break;
		case SoundFactoryControlType.RandomBetweenConstants:
			updateAction = UpdateBetweenConstants;
			break;
		case SoundFactoryControlType.RandomBetweenCurves:
			updateAction = UpdateBetweenCurves;
			break;
		}
	}
	
	public float minValue = 1.0f;
	public float maxValue = 1.0f;
	
	public AnimationCurve minCurve;
	public AnimationCurve maxCurve;
	
	private List<SoundFactoryInstance> instances;
	
	public SoundFactoryControlType controlType;
	
	public delegate float UpdateAction(SoundFactoryInstance instance); // Value from 0 - 1
	private UpdateAction updateAction;
	
	private float UpdateBetweenCurves(SoundFactoryInstance instance)
	{
		// Example: at normalizedTime 0.5, if minCurve gives 0.8 and maxCurve gives 1.2, a
		// randomValue of 0.25 yields 0.9.
		return Mathf.Lerp(minCurve.Evaluate(instance.normalizedTime), maxCurve.Evaluate(instance.normalizedTime), instance.randomValue);
	}
	
	private float UpdateBetweenConstants(SoundFactoryInstance instance)
	{
		// Example: min 0.8, max 1.2 and randomValue 0.5 give 1.0. randomValue is drawn per sound
		// in its Initialize, so each sound gets its own fixed point in this range.
		return Mathf.Lerp(minValue, maxValue, instance.randomValue);
	}
	
	private float UpdateConstant(SoundFactoryInstance instance)
	{
		return minValue;
	}
	
	private float UpdateCurve(SoundFactoryInstance instance)
	{	
		return minCurve.Evaluate(instance.normalizedTime);
	}
	
	public bool UpdateValue(SoundFactoryInstance instance, out float value)
	{
		// A false result tells callers to leave their current modifier untouched.
		if(updateAction != null && controlType != SoundFactoryControlType.None)
		{
			value = updateAction(instance);
			return true;
		}
		value = minValue;
		return false;
	}
	
	private void OnValidate()
	{
		// Rebinds the evaluator only while playing, so a controlType edited at runtime takes
		// effect.
		if(Application.isPlaying)
			Initialize();
	}
}
