/*
 * While enabled, listens for character switch messages and deactivates every listed object when
 * the new character equals the configured type; nothing here reactivates them.
 */
using UnityEngine;

using System.Collections.Generic;

public class DisableOnCharacterSwitch : MonoBehaviour
{
  public CharacterType type;
  public List<GameObject> gameObjects;
  
  void OnEnable()
  {
    Messenger.AddListener<MessageCharacterSwitch>(HandleCharacterSwitch);
  }

  void OnDisable()
  {
    Messenger.RemoveListener<MessageCharacterSwitch>(HandleCharacterSwitch);
  }
  
  private void HandleCharacterSwitch(MessageCharacterSwitch message) {
    if (message.character == type) {
      gameObjects.ForEach(go => go.SetActive(false));
    }
  }
}
