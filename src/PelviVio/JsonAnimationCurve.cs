/*
 * Keeps a Unity AnimationCurve in a serializable wrapper and turns it into and out of a JsonObject
 * holding a "keys" array of JsonKeyframe entries. Implicit conversions in both directions copy the
 * keys into a new curve, so the wrapper and the caller never share one curve instance.
 */
using System;
using UnityEngine;

namespace PelviVio
{
	[Serializable]
	public class JsonAnimationCurve : IJsonSerializable
	{
		[SerializeField]
		private AnimationCurve m_Value;

		/// <summary>
		/// Built through the implicit AnimationCurve conversion below, so it holds its own copy of
		/// the linear 0-to-1 keys.
		/// </summary>
		public static readonly JsonAnimationCurve DefaultLinear = AnimationCurve.Linear(0f, 0f, 1f, 1f);

		public static readonly JsonAnimationCurve DefaultEase = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

		public JsonAnimationCurve()
		{
			m_Value = new AnimationCurve();
		}

		public JsonAnimationCurve(params Keyframe[] keys)
		{
			m_Value = new AnimationCurve(keys);
		}

		public void FromJsonObject(JsonObject obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}
			// Reads "keys" through the JsonObject array getter, which falls back to
			// JsonKeyframe.DefaultArray when the key is missing or unreadable. Each entry is then
			// cast back to a Keyframe.
			m_Value.keys = Array.ConvertAll(obj.Get<JsonKeyframe>("keys", JsonKeyframe.DefaultArray), delegate(JsonKeyframe jk)
			{
				return (Keyframe)jk;
			});
		}

		public JsonObject ToJsonObject()
		{
			JsonArray jsonArray = new JsonArray(m_Value.keys.Length);
			foreach (Keyframe element in m_Value.keys)
			{
				jsonArray.Add((JsonKeyframe)element);
			}
			return new JsonObject
			{
				{
					"keys",
					jsonArray
				}
			};
		}

		public static implicit operator AnimationCurve(JsonAnimationCurve animationCurve)
		{
			// Builds a fresh curve from the keys, so edits to the returned curve do not reach this
			// wrapper.
			return new AnimationCurve(animationCurve.m_Value.keys);
		}

		public static implicit operator JsonAnimationCurve(AnimationCurve animationCurve)
		{
			return new JsonAnimationCurve
			{
				m_Value = new AnimationCurve(animationCurve.keys)
			};
		}
	}
}
