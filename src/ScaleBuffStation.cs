/*
 * A buff station that gives targets a scale buff of 0.5 and sets the animator's "active" flag to
 * the opposite of pickup visibility.
 */
using UnityEngine;

public class ScaleBuffStation : BuffStation {
	
	private float _scale = 0.5f;
	[SerializeField]
	private Animator _animator;
	
	protected override void ApplyBuff (BuffableBehaviour target)
	{
		target.AddBuff(new ScaleBuff(this, _scale));
	}
	
	protected override void ShowPickup (bool show)
	{
		base.ShowPickup (show);
		_animator.SetBool("active", !show);
	}
	
}
