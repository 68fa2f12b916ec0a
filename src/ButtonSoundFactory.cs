/*
 * Plays the configured sound prototype on every pointer click or OnClick call; only one such
 * component is allowed per object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[DisallowMultipleComponent]
public class ButtonSoundFactory : MonoBehaviour, IPointerClickHandler
{
  [SerializeField, SoundPrototype]
  private string _clickSound = "buttonClick";
    
  public void OnPointerClick(PointerEventData eventData)
  {
    SoundFactory.Prefetch(_clickSound).Play();
  }

  void OnClick()
  {
    SoundFactory.Prefetch(_clickSound).Play();
  }
}
