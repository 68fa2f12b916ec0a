/*
 * Sends its configured signal and string argument to every started Hsm through a uGUI pointer
 * click, a mouse click released over the collider, or a direct Broadcast call.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ZalmeLio
{
	public class EventSignalBroadcast : MonoBehaviour , IPointerClickHandler
	{
		#region variables
		
		[SerializeField]
		[EventSignal]
		int _signal = 0;

		[SerializeField]
		string _eventArg = string.Empty;

		public string eventArg
		{
			set{_eventArg = value;}
			get{return _eventArg;}
		}
		#endregion variables

		#region UnityMethods
		void Start ()
		{
			
		}
		#endregion UnityMethods

		#region Methods
		public void Broadcast ()
		{
			if(!enabled)return;
			
			// Signal 0 is registered as "None" in EventSignal, so it is reported and dropped.
			if(_signal == 0)
			{
				Debug.LogError(string.Format("{0} attempted to post an undefined signal.", name));
				return;
			}
			
			Hsm.Broadcast(_signal, _eventArg);
		}
		#endregion Methods

		#region UGUIMethods
		void OnClick()
		{
			Broadcast();
		}

		public void OnPointerClick (PointerEventData eventData)
		{
			Broadcast();
		}
		#endregion UGUIMethods

		#region OnMouseMethods
		void OnMouseUpAsButton ()
		{
			Broadcast();
		}
		#endregion OnMouseMethods

	}
}
