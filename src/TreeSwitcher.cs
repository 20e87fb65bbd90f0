using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Put on each tree of a forest. Switch(true) fades the tree to see-through, so the units in a
/// forest the player has entered can be seen; Switch(false) gives it back its solid look.
/// </summary>
public class TreeSwitcher : MonoBehaviour
{
	private const float FadedAlpha = 0.35f;
	private const string FadedShaderName = "Transparent/VertexLit";

	private class SolidLook
	{
		public Renderer renderer;
		public Shader shader;
		public Color color;
	}

	private List<SolidLook> _solidLooks;
	private bool _faded;

	void Awake()
	{
		_solidLooks = new List<SolidLook>();
		foreach (Renderer treeRenderer in GetComponentsInChildren<Renderer>())
		{
			_solidLooks.Add(new SolidLook
			{
				renderer = treeRenderer,
				shader = treeRenderer.material.shader,
				color = treeRenderer.material.color
			});
		}
	}

	public void Switch(bool faded)
	{
		if (faded == _faded)
		{
			return;
		}
		_faded = faded;

		foreach (SolidLook look in _solidLooks)
		{
			if (faded)
			{
				Color color = look.color;
				color.a = FadedAlpha;
				look.renderer.material.shader = Shader.Find(FadedShaderName);
				look.renderer.material.color = color;
			}
			else
			{
				look.renderer.material.shader = look.shader;
				look.renderer.material.color = look.color;
			}
		}
	}
}
