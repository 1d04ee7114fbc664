/*
 * In HD mode, doubles the UIGrid's cell width and height once, at Awake.
 */
using UnityEngine;

public class GridHD : MonoBehaviour
{
	private UIGrid grid;

	private void Awake()
	{
		if (AMTools.isHD)
		{
			this.grid = base.GetComponent<UIGrid>();
			this.grid.cellWidth = this.grid.cellWidth * 2f;
			this.grid.cellHeight = this.grid.cellHeight * 2f;
		}
	}
}
