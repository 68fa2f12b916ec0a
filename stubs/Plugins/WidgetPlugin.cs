// Stand-in for the user-interface widget plug-in: its widgets, panels, popup list and helpers as plain state.
using System.Collections.Generic;
using UnityEngine;

public class UIDrawCall
{
	// Widgets draw in the transparent queue unless a panel moves them.
	public int renderQueue = 3000;
}

public class UIWidget : MonoBehaviour
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	// One side's anchor: a fraction of the target's extent along that side's axis.
	[System.Serializable]
	public class AnchorPoint
	{
		public float relative;

		public AnchorPoint(float relative)
		{
			this.relative = relative;
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint(0f);
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint(0f);
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	public UIDrawCall drawCall = new UIDrawCall();
}

public class UISprite : UIWidget
{
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIPanel : MonoBehaviour
{
}

public class UIButton : MonoBehaviour
{
}

public class UIInput : MonoBehaviour
{
	public string value = "";
}

public class UISlider : MonoBehaviour
{
	float _value = 1f;

	public float value
	{
		get { return _value; }
		set { _value = Mathf.Clamp01(value); }
	}
}

public class UIRoot : MonoBehaviour
{
	// Every enabled root, in the order they were enabled.
	public static List<UIRoot> list = new List<UIRoot>();

	// Height of the virtual screen the root scales its content to.
	public int activeHeight = 720;

	static UIRoot()
	{
		Engine.Resetting += () => list.Clear();
	}

	void OnEnable()
	{
		list.Add(this);
	}

	void OnDisable()
	{
		list.Remove(this);
	}
}

public class UIPopupList : MonoBehaviour
{
	// The list raising onChange, valid only while its callbacks run.
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	string _value;

	public string value
	{
		get { return _value; }
		set
		{
			if (_value == value)
				return;
			_value = value;
			if (_value == null)
				return;
			UIPopupList previous = current;
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = previous;
			}
		}
	}

	public void Clear()
	{
		items.Clear();
	}
}

public class EventDelegate
{
	public delegate void Callback();

	readonly Callback _callback;

	EventDelegate(Callback callback)
	{
		_callback = callback;
	}

	// Adds the callback unless the same one is already in the list.
	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		if (list == null || callback == null)
			return null;
		foreach (EventDelegate d in list)
		{
			if (d._callback == callback)
				return d;
		}
		EventDelegate added = new EventDelegate(callback);
		list.Add(added);
		return added;
	}

	internal static void Execute(List<EventDelegate> list)
	{
		if (list == null)
			return;
		// A copy, so callbacks may change the list while it runs.
		foreach (EventDelegate d in list.ToArray())
			d._callback();
	}
}

public static class Localization
{
	const string PrefsKey = "Language";

	static string _language;

	// Languages that have text; the host may replace them.
	public static string[] knownLanguages = new string[] { "English" };

	static Localization()
	{
		Engine.Resetting += () => _language = null;
	}

	// The chosen language, kept in the player's preferences; only known languages are taken.
	public static string language
	{
		get
		{
			if (_language == null)
			{
				string fallback = knownLanguages != null && knownLanguages.Length > 0 ? knownLanguages[0] : "";
				_language = PlayerPrefs.GetString(PrefsKey, fallback);
			}
			return _language;
		}
		set
		{
			if (value == null || knownLanguages == null || System.Array.IndexOf(knownLanguages, value) < 0)
				return;
			_language = value;
			PlayerPrefs.SetString(PrefsKey, value);
		}
	}
}

public static class NGUITools
{
	// Clones the prefab under the parent with an identity local transform and the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null)
			go.SetActive(state);
	}
}
