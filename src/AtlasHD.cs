using System.Runtime.CompilerServices;
using UnityEngine;

[ExecuteInEditMode]
public class AtlasHD : MonoBehaviour
{
	public UIAtlas sdAtlas;

	private UIAtlas hdAtlas;

	public bool RecalculateNow;

	public AtlasHD()
	{
	}

	private void OnEnable()
	{
		Debug.Log("Enabling AtlasHD");
		if (this.sdAtlas != null)
		{
			Debug.Log("Recalculing HD borders");
			this.hdAtlas = base.GetComponent<UIAtlas>();
			BetterList<string> listOfSprites = this.sdAtlas.GetListOfSprites();
			for (int i = 0; i < listOfSprites.size; i++)
			{
				string str = listOfSprites[i];
				if (this.hdAtlas.GetSprite(str) != null)
				{
					// Each HD border is twice its SD value, e.g. 5 becomes 10, and 0 stays 0. A
					// border of exactly 1 stays 1. Negative SD borders are set to 1.
					this.hdAtlas.GetSprite(str).borderBottom = (this.sdAtlas.GetSprite(str).borderBottom > 1 || this.sdAtlas.GetSprite(str).borderBottom == 0 ? this.sdAtlas.GetSprite(str).borderBottom * 2 : 1);
					this.hdAtlas.GetSprite(str).borderTop = (this.sdAtlas.GetSprite(str).borderTop > 1 || this.sdAtlas.GetSprite(str).borderTop == 0 ? this.sdAtlas.GetSprite(str).borderTop * 2 : 1);
					this.hdAtlas.GetSprite(str).borderLeft = (this.sdAtlas.GetSprite(str).borderLeft > 1 || this.sdAtlas.GetSprite(str).borderLeft == 0 ? this.sdAtlas.GetSprite(str).borderLeft * 2 : 1);
					this.hdAtlas.GetSprite(str).borderRight = (this.sdAtlas.GetSprite(str).borderRight > 1 || this.sdAtlas.GetSprite(str).borderRight == 0 ? this.sdAtlas.GetSprite(str).borderRight * 2 : 1);
				}
			}
		}
	}

	/// <summary>
	/// Runs on inspector edits, so the RecalculateNow tick box acts as a button that recalculates
	/// and clears itself.
	/// </summary>
	private void OnValidate()
	{
		this.OnEnable();
		this.RecalculateNow = false;
	}
}
