/*
 * Copies nine-slice borders from an SD atlas into the UIAtlas on the same object, doubling them,
 * each time the component is enabled, including in edit mode. OnValidate reruns the copy after any
 * inspector change, so ticking RecalculateNow just triggers a pass and is then cleared.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AtlasHD : MonoBehaviour
{
	public UIAtlas sdAtlas;

	private UIAtlas hdAtlas;

	public bool RecalculateNow;

	private void OnEnable()
	{
		Debug.Log("Enabling AtlasHD");
		// Without an SD atlas nothing is copied, and sprites absent from the HD atlas are skipped.
		if (this.sdAtlas != null)
		{
			Debug.Log("Recalculing HD borders");
			this.hdAtlas = base.GetComponent<UIAtlas>();
			BetterList<string> listOfSprites = this.sdAtlas.GetListOfSprites();
			for (int i = 0; i < listOfSprites.size; i++)
			{
				string spriteName = listOfSprites[i];
				if (this.hdAtlas.GetSprite(spriteName) != null)
				{
					// A border of 0 stays 0 and one of 2 or more doubles, so 3 becomes 6; any
					// other value, such as 1 or a negative, is set to 1.
					this.hdAtlas.GetSprite(spriteName).borderBottom = (this.sdAtlas.GetSprite(spriteName).borderBottom > 1 || this.sdAtlas.GetSprite(spriteName).borderBottom == 0 ? this.sdAtlas.GetSprite(spriteName).borderBottom * 2 : 1);
					this.hdAtlas.GetSprite(spriteName).borderTop = (this.sdAtlas.GetSprite(spriteName).borderTop > 1 || this.sdAtlas.GetSprite(spriteName).borderTop == 0 ? this.sdAtlas.GetSprite(spriteName).borderTop * 2 : 1);
					this.hdAtlas.GetSprite(spriteName).borderLeft = (this.sdAtlas.GetSprite(spriteName).borderLeft > 1 || this.sdAtlas.GetSprite(spriteName).borderLeft == 0 ? this.sdAtlas.GetSprite(spriteName).borderLeft * 2 : 1);
					this.hdAtlas.GetSprite(spriteName).borderRight = (this.sdAtlas.GetSprite(spriteName).borderRight > 1 || this.sdAtlas.GetSprite(spriteName).borderRight == 0 ? this.sdAtlas.GetSprite(spriteName).borderRight * 2 : 1);
				}
			}
		}
	}

	private void OnValidate()
	{
		this.OnEnable();
		this.RecalculateNow = false;
	}
}
