using UnityEngine;

/// <summary>
/// A part of a CrumblingPlatform that shows its crumbling and recovery. The change calls get the
/// normalized crumble value, 0 whole and 1 crumbled.
/// </summary>
public interface ICrumblable
{
	void StartCrumble();
	void Crumble(Collider collider, Vector3 velocity);
	void Recover();
	void CrumbleChange(float normalizedCrumbleTime);
	void RecoverChange(float normalizedCrumbleTime);
	void CrumbleFactorChange(float normalizedCrumbleTime);
}
