// The engine's and plug-ins' part for the menu's controls, as the host plays them: clicks that call a
// method wired in the scene, the keyboard typing into a focused field, and names for cloned slots.
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// A click calls a method on a component, as a listener wired in the scene would; a copy made by
/// Instantiate calls the copy of the target.
public class ClickCall : MonoBehaviour, IPointerClickHandler
{
	public Component target;
	public string method;
	public Object argument;

	public void OnPointerClick(PointerEventData eventData)
	{
		MethodInfo m = null;
		foreach (MethodInfo candidate in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
		{
			if (candidate.Name == method && candidate.GetParameters().Length == (argument != null ? 1 : 0))
			{
				m = candidate;
			}
		}
		m.Invoke(target, argument != null ? new object[] { argument } : null);
	}
}

/// A clicked field takes the keyboard: letters and digits go into a text field (one key a frame),
/// backspace takes one off; left and right arrows move a slider or step through a popup list.
public class KeyboardField : MonoBehaviour, IPointerClickHandler
{
	static KeyboardField focused;

	/// What the control's own change event calls, e.g. the widget plug-in's onChange.
	public Component changeTarget;
	public string changeMethod;

	public void OnPointerClick(PointerEventData eventData)
	{
		focused = this;
	}

	void Update()
	{
		if (focused != this)
		{
			return;
		}
		InputField field = GetComponent<InputField>();
		UIInput input = GetComponent<UIInput>();
		if (field != null || input != null)
		{
			string text = field != null ? field.text : input.value;
			for (KeyCode k = KeyCode.Alpha0; k <= KeyCode.Z; k++)
			{
				if ((k <= KeyCode.Alpha9 || k >= KeyCode.A) && Input.GetKeyDown(k))
				{
					text += (char)k;
				}
			}
			if (Input.GetKeyDown(KeyCode.Backspace) && text.Length > 0)
			{
				text = text.Substring(0, text.Length - 1);
			}
			if (field != null) field.text = text;
			else input.value = text;
		}
		int step = (Input.GetKeyDown(KeyCode.RightArrow) ? 1 : 0) - (Input.GetKeyDown(KeyCode.LeftArrow) ? 1 : 0);
		if (step == 0)
		{
			return;
		}
		Slider slider = GetComponent<Slider>();
		UISlider uiSlider = GetComponent<UISlider>();
		UIPopupList list = GetComponent<UIPopupList>();
		if (slider != null) slider.value += step * 0.1f * (slider.maxValue - slider.minValue);
		if (uiSlider != null) uiSlider.value += step * 0.1f;
		if (list != null && list.items.Count > 0) list.value = list.items[(list.items.IndexOf(list.value) + step + list.items.Count) % list.items.Count];
		if (changeTarget != null) changeTarget.SendMessage(changeMethod);
	}
}

/// Names a cloned slot's part by its slot (profile slots from 0, levels from 1), e.g. "NewProfileButton{0}".
public class SlotName : MonoBehaviour
{
	public string format;

	void Start()
	{
		ProfileWidget widget = GetComponentInParent<ProfileWidget>();
		name = string.Format(format, widget != null ? widget.ProfileNumber : LevelManager.GetLevelIndex(GetComponentInParent<LevelButton>().level) + 1);
	}
}
