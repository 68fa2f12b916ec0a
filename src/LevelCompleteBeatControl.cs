/*
 * Reveals collected B, E, A, T letters from a bitmask, with a sound and a pause per letter.
 * SetControl returns the Coroutine so a caller can yield on it until the reveal ends.
 */
using UnityEngine;
using System.Collections;

public class LevelCompleteBeatControl : MonoBehaviour
{
	[SerializeField]
	private GameObject beatB;
	[SerializeField]
	private GameObject beatE;
	[SerializeField]
	private GameObject beatA;
	[SerializeField]
	private GameObject beatT;

	[SerializeField]
	private GameObject[] beats;

	public Coroutine SetControl(int beatMask)
	{
		return StartCoroutine(ShowBeats(beatMask));
	}

	IEnumerator ShowBeats(int beatMask)
	{
		// -1 only logs a warning. All of its bits are set, so every letter still lights.
		if(beatMask == -1)
		{
			Debug.LogWarning("Something went wrong");
		}
		// Bits 1, 2, 4 and 8 light B, E, A and T. The sound and the 0.34s wait happen for each
		// letter, lit or not.
		if ((beatMask & 1) != 0)
			beatB.SetActive(true);
		SoundFactory.Prefetch("beatBlockCollect").Play();
		yield return new WaitForSeconds(0.34f);

		if ((beatMask & 2) != 0)
			beatE.SetActive(true);
		SoundFactory.Prefetch("beatBlockCollect").Play();
		yield return new WaitForSeconds(0.34f);


		if ((beatMask & 4) != 0)
			beatA.SetActive(true);
		SoundFactory.Prefetch("beatBlockCollect").Play();
		yield return new WaitForSeconds(0.34f);


		if ((beatMask & 8) != 0)
			beatT.SetActive(true);
		SoundFactory.Prefetch("beatBlockCollect").Play();
		yield return new WaitForSeconds(0.34f);

		// Bit i lights beats[i], and only lit entries play a sound and wait. For mask 5, B and A
		// light after four 0.34s steps (1.36s), then beats[0] and beats[2] add 0.68s.
		for (int i = 0; i < beats.Length; i++)
		{
			if ((beatMask & (1 << i)) != 0)
			{
                beats[i].SetActive(true);
                SoundFactory.Prefetch("beatBlockCollect").Play();
                yield return new WaitForSeconds(0.34f);
            }
		}
	}

	/// <summary>
	/// Hides all four letters and every beats entry, ready for the next reveal.
	/// </summary>
	public void Clear()
	{
		beatB.SetActive(false);
		beatE.SetActive(false);
		beatA.SetActive(false);
		beatT.SetActive(false);
		for (int i = 0; i < beats.Length; i++)
			beats[i].SetActive(false);
	}

	void Show(GameObject beat)
	{
		BBJuice.ScaleFrom(beat, Vector3.one * 0.2f, 0.5f, BBJuice.Options.TweenElasticOut());
	}
}
