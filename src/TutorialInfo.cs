using UnityEngine;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

// Class encapsulating a single tutorial that can be shown when a character
// collides with a trigger
[System.Serializable]
public class TutorialInfo
{
	public enum TutorialSide {Bottom, Right, Left}
	public enum CloseAction
	{
		Nothing = 0,
		// Ground
		MoveLeft = 100, MoveRight,
		// Air
		FlyUp = 200, FlyDown,
		// World
		Context = 300, SwitchCharacter,
		// Climbing
		VerticalJump = 400, LeapLeft, LeapRight, DoubleJump,
		// Ladder
		ClimbUp = 500, ClimbDown
	}
	
	#region TutorialAction class
	
	[System.Serializable]
	public class TutorialAction
	{
		public CloseAction action;
		public bool completed;
		
		public TutorialAction(CloseAction action)
		{
			this.action = action;
			this.completed = false;
		}
	}
	#endregion
	
	#region TutorialInfo exported members
	
	// The name of the tutorial, used to identify it when it is shown
	public string tutorialName;
	
	// The text description of the tutorial, displayed inside the Tutorial UI
	// component.
	public string description;
	
	// The side on to place the text description, Bottom, Left, or Right. Left is not
	// recommend because it blocks the character view
	public TutorialSide side = TutorialSide.Bottom;
	
	// The animation played inside the Tutorial UI component
	public string animation;

	// The user interaction that needs to happen to close this tutorial
	public List<TutorialAction> userActions;
	
	// The character that needs to be visible to show this tutorial, otherwise it will
	// not be shown
	public CharacterType type;
	
	// If true, only one user action among those listed needs to be completed
	public bool any = false;
	
	// If true, tutorial actions must be completed in the given order
	public bool inOrder = false;
	
	#endregion
	

	#region TutorialInfo private members

	private TutorialPanel _panel;
	private Transform _target;
	
	#endregion

	/// <summary>
	/// Found lazily and cached. It takes the first CharacterToggle whose character matches `type`.
	/// If none exists it stays null and the scene is searched again on the next read.
	/// </summary>
	public Transform target { get {
		if (_target == null)
		{
			List<CharacterToggle> characters = new List<CharacterToggle>(GameObject.FindObjectsOfType<CharacterToggle>());
			var character = characters.Find((CharacterToggle t) => {return t.character.type == type;});
			if (character != null)
			{
				// Default to the inactive sprite, because it is easier to find
				_target = character.inactiveSprite.transform;
			}
		}
		
		return _target;	
	}}

	/// <summary>
	/// Records one player action and returns true once every listed action is completed. With
	/// `any`, one matching action completes them all.
	/// </summary>
	public bool PerformAction(CloseAction action)
	{
		if (any && userActions.Find((TutorialAction a) => {return a.action == action;}) != null)
		{
			userActions.ForEach((TutorialAction ua) => {ua.completed = true;});
		}
		if (userActions != null && userActions.Count > 0)
		{
			// In order, only the first unfinished action can be marked. Any other action is
			// ignored, and an action of 0 completes that first step whatever it is.
			if (inOrder)
			{
				for (int i = 0; i < userActions.Count; i++)
				{
					if (!userActions[i].completed)
					{
						if (userActions[i].action == action || action == 0)
							userActions[i].completed = true;
						break;
					}
				}
			}
			else
			{
				userActions.ForEach((TutorialAction ua) => {if (ua.action == action) ua.completed = true;});
			}
		}
		
		// A null list counts as finished, so such a tutorial closes on the first action.
		return userActions == null || userActions.TrueForAll((TutorialAction ua) => {return ua.completed;});
	}
	
	/// <summary>
	/// Clears all completion flags so the same tutorial can be shown again from the start.
	/// </summary>
	public void Show(TutorialPanel panel)
	{
		_panel = panel;
		userActions.ForEach((TutorialAction ua) => {ua.completed = false;});
		this.Start();
	}
	
	public void Stop()
	{
		// Ends juice tweens tagged "tutorial" on the panel before stopping its animation.
		BBJuice.StopAll(_panel, "tutorial");
		if (_panel != null)
			_panel.StopAnimation();
	}
	
	private void Start()
	{
		_panel.SetAnimation(animation);
	}
}
