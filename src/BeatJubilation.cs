/*
 * Plays a one-shot celebration when enabled. Blocks pop in one after another, and each landing
 * emits particles and shakes an oblique projection. Then the whole group grows, spins and zooms
 * away before the component disables itself, and disabling hides the blocks again.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class BeatJubilation : MonoBehaviour
{
  [SerializeField]
  private List<GameObject> _beatBlocks;
  
  [SerializeField]
  private List<ParticleSystem> _beatParticles;
  
  [SerializeField]
  private AnimationCurve _beatAnimation;
  
  [SerializeField]
  private ObliqueProjection _oblique;

  private void Awake()
  {
    // Starting disabled means the effect runs only when something enables the component.
    enabled = false;

    _beatParticles.ForEach(p => {
        p.Clear(true);
        p.enableEmission = false;
      });
  }

  private void OnEnable()
  {
    _beatBlocks.ForEach(b => b.SetActive(false));

    _beatParticles.ForEach(p => {
        p.Clear(true);
        p.enableEmission = false;
      });

    StartCoroutine(ShowBeatBlocks());
  }

  private void OnDisable()
  {
    _beatBlocks.ForEach(b => b.SetActive(false));
  }

  private IEnumerator ShowBeatBlocks()
  {
    _beatParticles.ForEach(p => {
        p.randomSeed = (uint)Random.Range(int.MinValue, int.MaxValue);
        p.loop = false;
        p.Stop(true);
        p.enableEmission = false;
      });

    transform.localScale    = Vector3.one;
    transform.localRotation = Quaternion.identity;

    _beatBlocks.ForEach(b => b.SetActive(true));
    _beatBlocks.ForEach(b => b.transform.localScale = Vector3.zero);

    yield return new WaitForSeconds(0.5f);

    // Counts the blocks whose pop-in tween has not finished; each end callback decrements it, and
    // the loop below polls until it reaches zero.
    int wait = 0;
    for (int i = 0; i < _beatBlocks.Count; ++i)
    {
      ++wait;
      Animate(i, () => --wait);
    }

    while (wait > 0f)
    {
      yield return null;
    }

    yield return BBJuice.ScaleTo(gameObject, Vector3.one * 1.2f, 1f, BBJuice.Options.TweenAnimationCurve(_beatAnimation));
    // This call is not awaited, so the 160 degree spin runs alongside the zoom to 60 times size.
    BBJuice.RotateTo(gameObject, Vector3.forward * 160f, 1f, BBJuice.Options.TweenQuadIn());
    yield return BBJuice.ScaleTo(gameObject, Vector3.one * 60f, 1f, BBJuice.Options.TweenQuadIn());

    _beatBlocks.ForEach(b => b.SetActive(false));

    enabled = false;
  }

  private void Animate(int index, System.Action callback)
  {
    // The start is staggered by 0.25 s per index: block 2 starts 0.5 s in and reaches 0.43 scale
    // at 0.75 s.
    BBJuice.ScaleTo(_beatBlocks[index], Vector3.one * 0.43f, 0.25f, BBJuice.Options.TweenQuadIn().Delay(0.25f * index).CallbackEnd(o => {
        if (callback != null)
        {
          callback();
        }

        Shake(index);
      }));
  }

  private void Shake(int index)
  {
    // Shake reuses the block's index into the particle list, so that list needs at least as many
    // systems as there are blocks.
    _beatParticles[index].Emit(30);

    BBJuice.Juice(_oblique, t => {
        _oblique.offset = Vector2.one * 0.5f + Random.insideUnitCircle * 0.05f * (1 - t);
        _oblique.ApplyProjection();
      }, 0.15f, BBJuice.Options.Single("shake").CallbackEnd(o => _oblique.ResetProjection()));
  }
}
