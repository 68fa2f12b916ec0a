// Stand-in for the engine's Animator: keeps parameters, layer weights and the last played state.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
	}

	public class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, float> velocities = new Dictionary<string, float>();
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
		string state;

		public float speed { get; set; } = 1f;

		public void SetFloat(string name, float value)
		{
			floats[name] = value;
			velocities[name] = 0f;
		}

		// Moves toward value as a critically damped spring that settles in about dampTime seconds.
		public void SetFloat(string name, float value, float dampTime, float deltaTime)
		{
			if (dampTime <= 0f)
			{
				SetFloat(name, value);
				return;
			}
			float current = GetFloat(name), velocity;
			velocities.TryGetValue(name, out velocity);
			float omega = 2f / dampTime;
			float x = omega * deltaTime;
			float decay = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
			float change = current - value;
			float temp = (velocity + omega * change) * deltaTime;
			velocities[name] = (velocity - omega * temp) * decay;
			floats[name] = value + (change + temp) * decay;
		}

		public float GetFloat(string name)
		{
			float value;
			floats.TryGetValue(name, out value);
			return value;
		}

		public void SetBool(string name, bool value) { bools[name] = value; }

		// Without a state machine to consume it, a trigger stays set.
		public void SetTrigger(string name) { bools[name] = true; }

		// The base layer always weighs 1; other layers start at 0.
		public void SetLayerWeight(int layerIndex, float weight)
		{
			if (layerIndex > 0)
				layerWeights[layerIndex] = weight;
		}

		public float GetLayerWeight(int layerIndex)
		{
			if (layerIndex == 0)
				return 1f;
			float value;
			layerWeights.TryGetValue(layerIndex, out value);
			return value;
		}

		// States change at once when played, so there is never a transition under way.
		public bool IsInTransition(int layerIndex) { return false; }

		public void Play(string stateName) { state = stateName; }

		// CRC-32 of the UTF-8 bytes.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return (int)~crc;
		}
	}
}
