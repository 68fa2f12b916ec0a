/*
 * Plays a short banana burst each time the component is enabled. After 0.5 s it emits five single
 * particles 0.25 s apart, then disables itself so the next enable replays it.
 */
using UnityEngine;

using System.Collections;

public class BananaJubilation : MonoBehaviour
{
  [SerializeField]
  private ParticleSystem _bananaParticles;
  
  private void Awake()
  {
    // Starting disabled means the burst runs only when it is enabled from elsewhere.
    enabled = false;
    
    _bananaParticles.Clear(true);
    _bananaParticles.enableEmission = false;
  }
  
  private void OnEnable()
  {
    _bananaParticles.Clear(true);
    _bananaParticles.enableEmission = false;
    
    StartCoroutine(ShowBananaEffect());
  }

  private IEnumerator ShowBananaEffect() {
    _bananaParticles.randomSeed = (uint)Random.Range(int.MinValue, int.MaxValue);
    _bananaParticles.loop = false;
    _bananaParticles.Stop(true);
    _bananaParticles.enableEmission = false;
    transform.localScale    = Vector3.one;
    transform.localRotation = Quaternion.identity;

    yield return new WaitForSeconds(0.5f);

    for (int i = 0; i < 5; ++i)
    {
      _bananaParticles.Emit(1);
      yield return new WaitForSeconds(0.25f);
    }

    enabled = false;
  }
}
