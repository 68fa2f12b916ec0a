/*
 * Base class for effectors that plug into a VerletStructure on the same object. When the component
 * is reset or first added in the editor, it registers itself once in that structure's modifier
 * list. Subclasses override the empty hooks to set up, update, late-update and draw.
 */
using UnityEngine;

public class VerletEffector : MonoBehaviour {
	
	protected virtual void OnEnable () { }
	protected virtual void Reset ()
	{
		VerletStructure verlet = GetComponent<VerletStructure>();
		if (verlet.modifiers.FindIndex(m => m != null && m.effector == this) < 0)
		{
			VerletStructure.VerletModifier modifier = new VerletStructure.VerletModifier();
			modifier.effector = this;
			verlet.modifiers.Add(modifier);
		}
	}
	
	public virtual VerletAffectComponent AffectsComponents { get { return VerletAffectComponent.Both; } }
	
	public virtual void InitializeEffector (VerletStructure verlet, VerletStructure.VerletModifier modifier) { }
	public virtual void UpdateEffector (VerletStructure verlet, VerletStructure.VerletModifier modifier) { }
	public virtual void LateUpdateEffector (VerletStructure verlet, VerletStructure.VerletModifier modifier) { }

	public virtual void OnDrawGizmosEffector (VerletStructure verlet, VerletStructure.VerletModifier modifier) { }
}
