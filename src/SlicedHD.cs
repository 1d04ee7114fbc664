using System.Runtime.CompilerServices;
using UnityEngine;

public class SlicedHD : MonoBehaviour
{
	public SlicedHD.Side side;

	public SlicedHD()
	{
	}

	private void Awake()
	{
		if (AMTools.isHD)
		{
			UISprite component = base.GetComponent<UISprite>();
			// Any value except Both and Horizontal doubles only the height.
			if (this.side == SlicedHD.Side.Both)
			{
				component.width = component.width * 2;
				component.height = component.height * 2;
			}
			else if (this.side == SlicedHD.Side.Horizontal)
			{
				component.width = component.width * 2;
			}
			else
			{
				component.height = component.height * 2;
			}
		}
	}

	public enum Side
	{
		Both,
		Horizontal,
		Vertical
	}
}
