/*
 * Fades fog by writing vertex alpha on a per-instance copy of a shared mesh, driven by a
 * fractional visible level. Setting VisibleLevel reruns UpdateMesh, which clones the mesh on first
 * use and clamps the level. Every field below the whole part of the level is cleared, the field at
 * the whole part is partly faded, and the rest stay opaque. Each frame, LateUpdate also copies a
 * parent canvas group's alpha into the renderer's property block.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FogOfWar : MonoBehaviour
{
	[SerializeField] List<FogField> fogFields;
	[SerializeField] Mesh _sharedMesh;
	MeshFilter _filter;
	Mesh _mesh;
	[SerializeField] CanvasGroup _panel;
	Renderer _renderer;
	MaterialPropertyBlock _block;
	int _alphaHash;
	float _alpha = 1f;

	[SerializeField] float _visibleLevel = -1f;
	public float VisibleLevel
	{
		get
		{
			return _visibleLevel;
		}
		set
		{
			_visibleLevel = value;
			UpdateMesh();
		}
	}
	int VisibleLevelIndex
	{
		get
		{
			return Mathf.FloorToInt(_visibleLevel);
		}
	}

	void Awake()
	{
		_alphaHash = Shader.PropertyToID("_Alpha");
		_renderer = GetComponent<Renderer>();

		if (_panel == null)
		{
			_panel = GetComponentInParent<CanvasGroup>();
		}
	}

	void Start()
	{
		UpdateAlpha();
		UpdateMesh();
	}

	void OnDestroy()
	{
		// The mesh is the clone made in UpdateMesh, so it is destroyed along with this component.
		Destroy(_mesh);
	}

	void LateUpdate()
	{
		UpdateAlpha();
	}

	void UpdateAlpha()
	{
		if (_panel != null)
		{
			// Created on first use and reused on later frames.
			if (_block == null)
			{
				_block = new MaterialPropertyBlock();
			}

			_alpha = _panel.alpha;

			_renderer.GetPropertyBlock(_block);
			_block.AddFloat(_alphaHash, _alpha);
			_renderer.SetPropertyBlock(_block);
		}
	}

	Color[] colors;

	void UpdateMesh()
	{
		if (_filter == null || _mesh == null)
		{
			if (_mesh != null)
			{
				Destroy(_mesh);
			}
			_filter = GetComponent<MeshFilter>();
			_mesh = Instantiate(_sharedMesh);
			_mesh.MarkDynamic();
			_filter.mesh = _mesh;
		}
		if (colors == null)
		{
			// Colors start white, and only alpha changes afterwards, so the array is kept between
			// calls.
			colors = new Color[_mesh.vertexCount];
			for (int i = 0; i < colors.Length; i++)
			{
				colors[i] = Color.white;
			}
		}

		// The level is kept between -1 and the number of fields, and -1 leaves all fog opaque.
		_visibleLevel = Mathf.Clamp(_visibleLevel, -1f, fogFields.Count);

		int visibleLevelIndex = Mathf.FloorToInt(_visibleLevel);
		for (int i = 0; i < colors.Length; i++)
		{
			colors[i].a = 1f;
		}
		if (visibleLevelIndex >= 0)
		{
			for (int i = 0; i < visibleLevelIndex; i++)
			{
				for (int k = 0; k < fogFields[i].vertices.Count; k++)
				{
					if (fogFields[i].vertices[k] > colors.Length)
					{
						Debug.Log(string.Format("{0} > {1}", fogFields[i].vertices[k], colors.Length));
					}
					colors[fogFields[i].vertices[k]].a = 0;
				}
			}
			// A level equal to the field count has no partly faded field.
			if (visibleLevelIndex < fogFields.Count)
			{
				// For example, a level of 2.25 clears fields 0 and 1 and gives field 2 an alpha of
				// 0.75.
				float a = 1f - (_visibleLevel - visibleLevelIndex);
				for (int k = 0; k < fogFields[visibleLevelIndex].vertices.Count; k++)
				{
					colors[fogFields[visibleLevelIndex].vertices[k]].a = a;
				}
			}
		}
		_mesh.colors = colors;
		_filter.mesh = _mesh;
	}

	[Serializable]
	public class FogField
	{
		public int level;
		public List<int> vertices;

		public FogField(int level, params int[] vertices)
		{
			this.level = level;
			this.vertices = new List<int>(vertices);
		}
	}
}
