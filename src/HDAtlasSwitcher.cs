/*
 * In HD mode, points the sprite at the atlas on a scene object found by name, then resizes it. The
 * size is doubled first if makePixelPerfect is set, then multiplied by ratio and rounded, and the
 * object's scale is set uniformly to gameObjectScale.
 */
using UnityEngine;

public class HDAtlasSwitcher : MonoBehaviour
{
	public bool makePixelPerfect;

	private UISprite sprite;

	public float ratio = 1f;

	public float gameObjectScale = 1f;

	public string atlasContenerName = "AtlasSwitcher";

	private void Awake()
	{
		if (this.sprite == null && AMTools.isHD)
		{
			this.sprite = base.GetComponent<UISprite>();
			this.sprite.atlas = GameObject.Find(this.atlasContenerName).GetComponent<UIAtlas>();
		}
		if (AMTools.isHD)
		{
			if (this.makePixelPerfect)
			{
				this.sprite.width = this.sprite.width * 2;
				this.sprite.height = this.sprite.height * 2;
			}
			// With makePixelPerfect set and a ratio of 0.75, a width of 50 becomes 100 and then
			// 75.
			this.sprite.width = Mathf.RoundToInt(this.sprite.width * this.ratio);
			this.sprite.height = Mathf.RoundToInt(this.sprite.height * this.ratio);
			base.transform.localScale = new Vector3(this.gameObjectScale, this.gameObjectScale, this.gameObjectScale);
		}
	}
}
