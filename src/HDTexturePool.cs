/*
 * Holds named HD textures. GetTexture returns the first non-null entry with a matching name, or
 * null, and RemoveTexture drops every match. On enable, each TextureHD in the scene whose texture
 * name matches an entry receives that texture through ForceUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HDTexturePool : MonoBehaviour
{
	public List<Texture2D> pool;

	public Texture2D GetTexture(string name)
	{
		for (int i = 0; i < this.pool.Count; i++)
		{
			if (this.pool[i] != null && this.pool[i].name == name)
			{
				return this.pool[i];
			}
		}
		return null;
	}

	public void RemoveTexture(string name)
	{
		for (int i = 0; i < this.pool.Count; i++)
		{
			if (this.pool[i] != null && this.pool[i].name == name)
			{
				// Stepping back after a removal checks the entry that moved into its place.
				this.pool.Remove(this.pool[i]);
				i--;
			}
		}
	}

	private void OnEnable()
	{
		TextureHD[] textureHDArray = UnityEngine.Object.FindObjectsOfType<TextureHD>();
		for (int i = 0; i < textureHDArray.Length; i++)
		{
			// TextureHD accepts only its first ForceUpdate, so when names repeat, the earliest
			// entry in the pool wins.
			for (int j = 0; j < this.pool.Count; j++)
			{
				if (this.pool[j] != null && this.pool[j].name == textureHDArray[i].GetTextureName())
				{
					textureHDArray[i].ForceUpdate(this.pool[j]);
				}
			}
		}
	}
}
