/*
 * Holds one serializable context entry that pairs a character with a context object and the button
 * that shows it.
 */
using UnityEngine;

[System.Serializable]
public class ContextItem {
    public bool enabled;
    public ContextType type;
    public JBCharacter character;
    public ContextObject contextObject;
    public ContextButton button;

    /// <summary>
    /// Ignores enabled, type and button, so entries with the same object and character match.
    /// </summary>
    public bool IsEqual(ContextItem otherItem) {
        return otherItem != null && contextObject == otherItem.contextObject && character == otherItem.character;
    }

    public JBCharacter ContextCharacter {
        get {
            if(contextObject != null) {
                return contextObject.GetComponentInParent<JBCharacter>();
            }
            return null;
        }
    }
}
