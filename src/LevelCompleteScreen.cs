/*
 * Plays the end-of-level sequence in order: labels, a first star, the banana count-up, a star for
 * all bananas, the beat reveal, and a star for all four beats. Star slots fill in order, so the
 * third beat star lands in slot 1 or 2 depending on the banana star.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class LevelCompleteScreen : MonoBehaviour
{
	[SerializeField] Camera _gameCamera;
	
	[SerializeField] Text levelNumberLabel;
	[SerializeField] Text bananaCountLabel;
	[SerializeField] Text totalBananasLabel;

	[SerializeField]
	LevelCompleteBeatControl beatControl;
	[SerializeField]
	LevelCompleteStarControl starControl;

	public void Initialize(int levelNumber, int beatMask, int bananaCount, int totalBananas, int starCount)
    {
		StartCoroutine(EndOfLevel(levelNumber, beatMask, bananaCount, totalBananas, starCount));
    }

	IEnumerator EndOfLevel(int levelNumber, int beatMask, int bananaCount, int totalBananas, int starCount)
	{
		// levelNumber is shown one higher; level 0 displays as "1".
		levelNumberLabel.text = (levelNumber + 1).ToString();

		bananaCountLabel.text = "0";
		totalBananasLabel.text = totalBananas.ToString();
		//Show beats and any stars collected

		beatControl.Clear();
		starControl.Clear();

		SoundFactory.Prefetch("menuSlide").SetPitchByLength(0.5f).Play();

		yield return new WaitForSeconds(0.25f);

		int stars = 0;
		yield return starControl.ShowStar(stars);

		yield return new WaitForSeconds(0.125f);

		//count up
		//i is kind of a magic number, but it'll show increments in groups of bananas so people don't die waiting 
		int step = 1;
		// For 50 bananas, step is 2, so the label shows 0, 2 … 48 and then 50. For 20 or fewer,
		// step is 1; for 0, the loop is skipped.
		if (bananaCount > 20)
		{
			step = bananaCount / 20;
		}

		for (int i = 0; i < bananaCount; i += step)
		{
			// A float yield isn't a wait instruction, so Unity resumes on the next frame.
			yield return 0.1f;
			bananaCountLabel.text = i.ToString();
			SoundFactory.Prefetch("bananaCollect").Play();
		}

		yield return 0.1f;
		bananaCountLabel.text = bananaCount.ToString();

		SoundFactory.Prefetch("bananaCollect").Play();

		if (bananaCount == totalBananas)
		{
			stars++;
			yield return starControl.ShowStar(stars);
			yield return new WaitForSeconds(0.125f);
		}

		yield return beatControl.SetControl(beatMask);

		// Only a mask of exactly 15 (B, E, A, T and no other bits) earns this star. -1 does not
		// match.
		if (beatMask == 15)
		{
			stars++;
			yield return starControl.ShowStar(stars);
			yield return new WaitForSeconds(0.125f);
		}
	}

	public void ContinueClicked()
	{
		LevelManager.GotoNextLevel();
	}
}
