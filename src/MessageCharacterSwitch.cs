/*
 * Carries the character being switched to; building one dispatches it right away, so Send simply
 * creates it.
 */
using UnityEngine;


public class MessageCharacterSwitch : Message {
    public CharacterType character;
    
    // ------------------------------------------------   

    public MessageCharacterSwitch(CharacterType character)
    { 
        this.character = character;
        // The field is set before dispatch so that listeners read the new character.
        SendMessage();
   }
   
  // ------------------------------------------------   
  // helpers
  // ------------------------------------------------   
  
  public static MessageCharacterSwitch Send(CharacterType character)
  { return new MessageCharacterSwitch(character); }   
}
