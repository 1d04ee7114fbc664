/*
 * Swaps a UITexture's texture for its HD version. Awake records the current texture name, and
 * Start, in HD mode, takes the matching texture from an HDTexturePool if there is one, otherwise
 * loading path + "HD/" + name from Resources. hdUpdated makes the swap happen only once, whether
 * through Start or through the pool's ForceUpdate. On destroy, it can remove its name from the
 * pool and unload the texture.
 */
using System;
using UnityEngine;

public class TextureHD : MonoBehaviour
{
	public string path = "UITexture";

	private UITexture texture;

	public Texture2D texture2D;

	private string textureName;

	public bool removeOnDestroy;

	private bool hdUpdated;

	private void Awake()
	{
		this.texture = GetComponent<UITexture>();
		if (this.texture.mainTexture != null)
		{
			this.textureName = this.texture.mainTexture.name;
		}
	}

	private void Start()
	{
		if (AMTools.isHD && !this.hdUpdated)
		{
			HDTexturePool pool = UnityEngine.Object.FindObjectOfType<HDTexturePool>();
			if (pool != null)
			{
				this.texture2D = pool.GetTexture(this.GetTextureName());
			}
			if (this.texture2D == null)
			{
				// With the default path and a texture named "Logo", this loads "UITextureHD/Logo".
				this.texture2D = Resources.Load(this.path + "HD/" + this.GetTextureName()) as Texture2D;
				Debug.LogError("Textures retrieved from resources");
			}
			else
			{
				Debug.LogError("Texture retrieved from pool");
			}
			this.texture.mainTexture = this.texture2D;
			this.hdUpdated = true;
		}
	}

	public string GetTextureName()
	{
		// Falls back to the live texture's name when none was recorded at Awake.
		if (this.textureName == null)
		{
			return this.texture.mainTexture.name;
		}
		return this.textureName;
	}

	public void ForceUpdate(Texture2D hd)
	{
		if (!this.hdUpdated)
		{
			this.texture.mainTexture = hd;
			this.hdUpdated = true;
		}
	}

	private void OnDestroy()
	{
		if (this.removeOnDestroy)
		{
			HDTexturePool pool = UnityEngine.Object.FindObjectOfType<HDTexturePool>();
			if (pool != null)
			{
				pool.RemoveTexture(this.GetTextureName());
			}
			// Only a widget that owns its texture unloads it; a shared one stays for the others.
			Resources.UnloadAsset(this.texture2D);
		}
		// A full garbage collection runs on every destroy, whether or not removeOnDestroy is set.
		GC.Collect();
	}
}
