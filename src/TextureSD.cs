/*
 * Records a UITexture's texture name at Awake and, when removeOnDestroy is set, removes every
 * entry with that name from the SDTexturePool on destroy. A full garbage collection is forced on
 * every destroy.
 */
using System;
using UnityEngine;

public class TextureSD : MonoBehaviour
{
	private UITexture texture;

	private string textureName;

	public bool removeOnDestroy;

	private bool sdUpdated;

	private void Awake()
	{
		this.texture = GetComponent<UITexture>();
		if (this.texture.mainTexture != null)
		{
			this.textureName = this.texture.mainTexture.name;
		}
	}

	public string GetTextureName()
	{
		// Uses the live texture's name if no texture was assigned at Awake.
		if (this.textureName == null)
		{
			return this.texture.mainTexture.name;
		}
		return this.textureName;
	}

	private void OnDestroy()
	{
		if (this.removeOnDestroy)
		{
			SDTexturePool pool = UnityEngine.Object.FindObjectOfType<SDTexturePool>();
			if (pool != null)
			{
				pool.RemoveTexture(this.GetTextureName());
			}
		}
		GC.Collect();
	}
}
