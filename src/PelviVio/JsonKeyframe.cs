using System;
using UnityEngine;

namespace PelviVio
{
	/// <summary>
	/// Wraps a Keyframe so it can be stored as {"time":..,"value":..,"inTangent":..,"outTangent":..}.
	/// Missing entries read as 0.
	/// </summary>
	[Serializable]
	public struct JsonKeyframe : IJsonSerializable
	{
		/// <summary>
		/// What a curve gets when its keys are missing or unreadable: no keys at all.
		/// </summary>
		public static readonly JsonKeyframe[] DefaultArray = new JsonKeyframe[0];

		[SerializeField]
		private Keyframe m_Value;

		public JsonKeyframe(Keyframe keyframe)
		{
			m_Value = keyframe;
		}

		public void FromJsonObject(JsonObject obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}
			m_Value = new Keyframe(obj.Get("time", 0f), obj.Get("value", 0f), obj.Get("inTangent", 0f), obj.Get("outTangent", 0f));
		}

		public JsonObject ToJsonObject()
		{
			return new JsonObject
			{
				{ "time", m_Value.time },
				{ "value", m_Value.value },
				{ "inTangent", m_Value.inTangent },
				{ "outTangent", m_Value.outTangent }
			};
		}

		public static implicit operator Keyframe(JsonKeyframe jsonKeyframe)
		{
			return jsonKeyframe.m_Value;
		}

		public static implicit operator JsonKeyframe(Keyframe keyframe)
		{
			return new JsonKeyframe(keyframe);
		}
	}
}
