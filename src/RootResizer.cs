/*
 * Sets the UIRoot to constrained scaling with a manual height of baseHeight, doubled in HD. When
 * the square-screen option is on and the child camera's aspect is 1.5 or less, squareScreenHeight
 * is used instead, also doubled in HD. Runs at Awake and again on any frame where recalculateNow
 * is set, which it clears.
 */
using UnityEngine;

public class RootResizer : MonoBehaviour
{
	public int squareScreenHeight;

	public bool calculateSquareScreenEffect;

	public bool recalculateNow;

	public int baseHeight = 665;

	public bool activated = true;

	private void Awake()
	{
		this.Recalculate();
	}

	private void Update()
	{
		if (this.recalculateNow)
		{
			this.Recalculate();
		}
	}

	private void Recalculate()
	{
		this.recalculateNow = false;
		UIRoot root = base.GetComponent<UIRoot>();
		if (this.activated)
		{
			root.scalingStyle = UIRoot.Scaling.Constrained;
			if (!AMTools.isHD)
			{
				root.manualHeight = this.baseHeight;
			}
			else
			{
				root.manualHeight = this.baseHeight * 2;
			}
			// A 4:3 screen (aspect 1.33) qualifies, while 16:9 (1.78) keeps the base height.
			if (this.calculateSquareScreenEffect && base.GetComponentInChildren<Camera>().aspect <= 1.5f)
			{
				if (!AMTools.isHD)
				{
					root.manualHeight = this.squareScreenHeight;
				}
				else
				{
					root.manualHeight = this.squareScreenHeight * 2;
				}
			}
		}
		else if (this.calculateSquareScreenEffect && base.GetComponentInChildren<Camera>().aspect <= 1.5f)
		{
			root.manualHeight = this.squareScreenHeight;
		}
	}
}
