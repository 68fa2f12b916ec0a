/*
 * Drives a screen-space button that follows a character's context origin and forwards presses to
 * that character. SetContext links the button and its ContextItem both ways and must run before
 * Update or a press, since both read the item and origin it stores.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

[RequireComponent(typeof(Button))]
public class ContextButton : MonoBehaviour, IPointerDownHandler
{
	public RectTransform widget;
	public Image sprite;

	private ContextItem contextItem;
	private Transform _contextOrigin;

	public void OnPointerDown(PointerEventData eventData)
	{
		contextItem.character.ContextAction(contextItem);
	}
	
	void Update()
	{
		widget.anchorMax =
		widget.anchorMin = GameController.Instance.gameCamera.WorldToViewportPoint(_contextOrigin.position);
		RaycastUI(Input.mousePosition);
	}

	public static bool RaycastUI (Vector3 screenPosition)
	{
		EventSystem eventSystemCurrent = EventSystem.current;
		PointerEventData eventDataCurrent = new PointerEventData(eventSystemCurrent);
		eventDataCurrent.position = screenPosition;

		var touchResults = new List<RaycastResult>();
		eventSystemCurrent.RaycastAll(eventDataCurrent, touchResults);

		// Keeps only hits on Selectable components, so the result is true when an interactive UI
		// control lies under the point.
		touchResults.RemoveAll(res => res.gameObject.GetComponent<Selectable>() == null);

		return touchResults.Count > 0;
	}

	public ContextItem SetContext (ContextItem contextItem)
	{
		contextItem.button = this;
		this.contextItem = contextItem;
		_contextOrigin = contextItem.character.contextButtonOrigin;
		return contextItem;
	}

	void OnDrawGizmos()
	{
		if (contextItem != null && contextItem.character != null)
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawRay(contextItem.character.contextButtonOrigin.position, Vector3.up);
			Gizmos.DrawSphere(contextItem.character.contextButtonOrigin.position + Vector3.up, 0.25f);
		}
	}
}
