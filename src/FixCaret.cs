/*
 * Moves the input field's caret child to a set pivot offset after the component is enabled or
 * selected, retrying each frame until the caret object exists.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(InputField))]
public class FixCaret : MonoBehaviour, ISelectHandler
{
	bool _dirty;
	public Vector2 offset = new Vector2(0.5f, 0.9f);

	void OnEnable()
	{
		_dirty = true;
	}

	public void OnSelect(BaseEventData eventData)
	{
		_dirty = true;
	}

	void UpdateCaret()
	{
		// The caret child may not exist yet on enable or select; the early return keeps the flag
		// set so Update retries.
		var caretTransform = ((RectTransform)transform.Find(gameObject.name + " Input Caret"));

		if (caretTransform == null) { return; }

		caretTransform.pivot = offset;

		_dirty = false;
	}

	void Update()
	{
		if (_dirty)
		{
			UpdateCaret();
		}
	}
}
