/*
 * Holds named SD textures using the same lookup and removal as the HD pool: first non-null match
 * or null, and removal of every match. On enable, it still hands matching entries to each
 * TextureHD in the scene through ForceUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SDTexturePool : MonoBehaviour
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

	/// <summary>
	/// Removal steps back after each match, so the entry moved into its place is checked too.
	/// </summary>
	public void RemoveTexture(string name)
	{
		for (int i = 0; i < this.pool.Count; i++)
		{
			if (this.pool[i] != null && this.pool[i].name == name)
			{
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
			// Entries whose names match no TextureHD are never handed out here, and a TextureHD
			// that has already switched ignores further ForceUpdate calls.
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
