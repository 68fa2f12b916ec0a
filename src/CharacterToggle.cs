/*
 * Shows one character as a toggle. The setter loads its active and inactive sprites, and Activate
 * and Deactivate swap them by CanvasGroup alpha. Update animates a powered-up badge, and
 * OnSetCharacter hands the character to PlayerControl.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CharacterToggle : MonoBehaviour 
{
	public Image activeSprite;
	public Image inactiveSprite;

	public Image poweredUp;

	private CanvasGroup _activeGroup;
	private CanvasGroup _inactiveGroup;

	private JBCharacter _character;
	public JBCharacter character
	{
		get
		{
			return _character;
		}
		set
		{
			_character = value;
			// Sprite names come from the lowercased type; for example, type Foo gives
			// char_foo_active.
			activeSprite.sprite = SpriteFactory.GetSprite(string.Format("char_{0}_active", character.type.ToString().ToLower()));
			inactiveSprite.sprite = SpriteFactory.GetSprite(string.Format("char_{0}_inactive", character.type.ToString().ToLower()));

			levelExiter.ForEach(l => l.SetActive(LevelController.Instance.ConnectedToExit(_character.type)));
		}
	}

	public void OnSetCharacter()
	{
		PlayerControl.Instance.SetToCharacter(character);
	}

	public List<GameObject> levelExiter;

	void OnEnable()
	{
		activeSprite.gameObject.SetActive(true);
		activeSprite.enabled = true;
		// Groups are cached here, so Activate and Deactivate need OnEnable to have run first.
		_activeGroup = activeSprite.GetComponentInParent<CanvasGroup>();
		inactiveSprite.gameObject.SetActive(true);
		inactiveSprite.enabled = true;
		_inactiveGroup = inactiveSprite.GetComponentInParent<CanvasGroup>();

		poweredUp.enabled = character != null && character.PoweredUp;
	}

	public void ActivateCharacter()
	{
		SetAlpha(_activeGroup, 1);
		SetAlpha(_inactiveGroup, 0);
	}
	public void DeactivateCharacter()
	{
		SetAlpha(_activeGroup, 0);
		SetAlpha(_inactiveGroup, 1);
	}
	private void SetAlpha(CanvasGroup group, float alpha)
	{
		group.alpha = alpha;
	}

	JBCharacter GetCharacter()
	{
		return character;
	}

	void Update()
	{
		// Needs character to be set before the first Update.
		ShowPoweredUp(character.PoweredUp);
	}

	void ShowPoweredUp(bool isPoweredUp)
	{
		if(poweredUp.enabled == isPoweredUp)
		{
			return;
		}
		// Enabling first makes the grow visible. When hiding, the image stays enabled until the
		// shrink ends, so repeated false calls return early in the meantime.
		if(isPoweredUp)
		{
			poweredUp.enabled = true;
		}
		poweredUp.gameObject.ScaleTo(isPoweredUp ? Vector3.one : Vector3.zero, 1, BBJuice.Options.TweenElasticOut().CallbackEnd(o => poweredUp.enabled = isPoweredUp));
	}
}
