using UnityEngine;

/// <summary>
/// A change a MutatorStack applies to a GameObject and can take back. Precache returns false when
/// the change cannot be made, and the mutator is then not added.
/// </summary>
public interface IMutator
{
	bool Precache(GameObject targetGo);
	void ApplyChanges(GameObject targetGo);
	void RevertChanges(GameObject targetGo);
}
