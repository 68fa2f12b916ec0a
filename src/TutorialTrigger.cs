using UnityEngine;
using System;
using System.Collections.Generic;

/// Basic trigger that will show a tutorial text panel when any character collides with it.
[RequireComponent(typeof(BoxCollider), typeof(Rigidbody))]
public class TutorialTrigger : MonoBehaviour, ITutoriable
{
	public TutorialInfo Info { get { return info; } }

#region Exported members

	/// The tutorial that will be shown when a character collides with this trigger.
    [SerializeField] protected TutorialInfo info;

    /// If not empty only these characters will trigger this.
    [SerializeField] protected List<CharacterType> allowedCharacters;
	
    /// If true, the tutorial will disable itself after initially being shown
    [Label("Auto-Disable after Shown", "")]
    [SerializeField] protected bool autoDisable = true;
#endregion

    // Sets default parameters
    private void Reset()
    {
        this.GetComponent<Rigidbody>().isKinematic = true;
        this.GetComponent<BoxCollider>().isTrigger = true;
    }

    /// Setups the rigidbody and collider to be kinematic and trigger, respectively.
    protected virtual void Start()
    {
        // Repeated at Start so the object still works as a trigger if the collider settings were
        // changed after Reset.
        this.GetComponent<Rigidbody>().isKinematic = true;
        this.GetComponent<BoxCollider>().isTrigger = true;
    }
	
    /// Sends the message to show the tutorial contained in this trigger.
    protected virtual void OnTriggerStay(Collider other)
    {
        // No tutorial during the level intro, while disabled, or when no tutorial name is set.
        if(!this.enabled || (LevelController.Instance != null && LevelController.Instance.InIntro) || string.IsNullOrEmpty(info.tutorialName))
            return;

        JBCharacter character;
        if(JBCharacter.GetCharacter(other, out character))
        {
            // A null or empty list lets every character trigger it. OnTriggerStay runs each
            // physics step, so the message repeats until OnShown disables the trigger.
            if (allowedCharacters == null || allowedCharacters.Count == 0 || allowedCharacters.Contains(character.type))
            {
                MessageShowTutorial.Send(this.info, this);
            }
        }
    }

    public virtual void OnShown()
    {
        if (this.autoDisable)
            this.enabled = false;
    }
}
