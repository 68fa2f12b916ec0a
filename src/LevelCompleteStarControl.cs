/*
 * Shows up to stars.Length star images with a scale pop and a sound each, and clears them all on
 * enable.
 */
using UnityEngine;
using System.Collections;

public class LevelCompleteStarControl : MonoBehaviour
{
	[SerializeField]
	private GameObject[] stars;

	void OnEnable()
	{
		Clear();
    }
    public void Clear()
	{
		for(int i = 0; i < stars.Length; i++)
		{
			stars[i].SetActive(false);
		}
	}
	public Coroutine SetControl(int numberOfStars)
	{
		return StartCoroutine(ShowStarsCoro(numberOfStars));
	}

	IEnumerator ShowStarsCoro(int numberOfStars)
	{
		for (int i = 0; i < numberOfStars; i++)
		{
			// Yielding each nested Coroutine shows stars 0..numberOfStars-1 one after another,
			// 0.34s apart.
			yield return ShowStar(i);
		}
	}

	public Coroutine ShowStar(int star)
	{
		return StartCoroutine(ShowStarCoro(star));
	}

	IEnumerator ShowStarCoro(int star)
	{
		// An index out of range shows nothing and returns without waiting.
		if(star >= 0 && star < stars.Length)
		{
			stars[star].SetActive(true);
			BBJuice.ScaleFrom(stars[star], Vector3.one * 0.2f, 0.5f, BBJuice.Options.TweenElasticOut());
			SoundFactory.Prefetch("mushroomBounce").SetPitchByLength(0.5f).Play();

			yield return new WaitForSeconds(0.34f);
		}
	}
}
