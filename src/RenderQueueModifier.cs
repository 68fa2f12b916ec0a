/*
 * Keeps every child renderer's material render queue one above (FRONT) or one below (BACK) the
 * target widget's draw-call queue. The queue is rechecked each frame and written only when it
 * changes.
 */
using UnityEngine;

public class RenderQueueModifier : MonoBehaviour
{
	public UIWidget m_target;
	public RenderType m_type;

	private Renderer[] _renderers;
	private int _lastQueue;
	public enum RenderType
	{
		FRONT,
		BACK
	}
	void Start()
	{
		_renderers = GetComponentsInChildren<Renderer>();
		_lastQueue = -1;
	}
	void OnDisable()
	{
		// Resetting forces the queue to be rewritten on the next enable.
		_lastQueue = -1;
	}
	void OnEnable()
	{
		UpdateQueue();
	}
	void Update()
	{
		UpdateQueue();
	}
	private void UpdateQueue()
	{
		if (m_target == null || m_target.drawCall == null || _renderers == null)
			return;
		int newQueue = m_target.drawCall.renderQueue;
		newQueue += (m_type == RenderType.FRONT ? 1 : -1);
		if (_lastQueue != newQueue)
		{
			_lastQueue = newQueue;
			foreach (var r in _renderers)
				r.material.renderQueue = _lastQueue;
		}
	}
}
