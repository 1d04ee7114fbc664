using UnityEngine;

public class ObjectVisibility : MonoBehaviour
{

	/// <summary>
	/// Positions are local values summed up through the parent and the panel root, with the screen
	/// centre as 0,0.
	/// </summary>
	private float xPos, yPos, xScreenPos, yScreenPos;

	public GameObject panelRoot;

	/*
	 * Fonction which calculate position of object to test if this object is on screen
	 * Some objects doesn't need to verify --> active/false in GUI, Background always visible...
	 */
	void Update()
	{
		xPos = this.transform.localPosition.x;
		yPos = this.transform.localPosition.y;

		xScreenPos = this.transform.parent.localPosition.x + xPos + panelRoot.transform.localPosition.x; //On se positionne par rapport au milieu de l'écran
		yScreenPos = this.transform.parent.localPosition.y + yPos + panelRoot.transform.localPosition.y; //On se positionne par rapport au milieu de l'écran

		// The tests use half the scale on the near edge and the full scale on the far edge.
		// Between the two branches, an object that is partly out can keep its last state.
		if (xScreenPos + this.transform.localScale.x / 2 > -Screen.width / 2 &&
			xScreenPos - this.transform.localScale.x < Screen.width / 2 &&
			yScreenPos + this.transform.localScale.y / 2 > -Screen.height / 2 &&
			yScreenPos - this.transform.localScale.y < Screen.height / 2
		    )
		{
			// Each state change is applied only once, to avoid re-enabling every frame.
			if (this.GetComponent<UIWidget>().enabled == false)
			{
				this.GetComponent<UIWidget>().enabled = true;
			}
		}
		else if (xScreenPos + this.transform.localScale.x / 2 < -Screen.width / 2 ||
			xScreenPos - this.transform.localScale.x > Screen.width / 2 ||
			yScreenPos + this.transform.localScale.y / 2 < -Screen.height / 2 ||
			yScreenPos - this.transform.localScale.y > Screen.height / 2
		    )
		{
			if (this.GetComponent<UIWidget>().enabled == true)
			{
				this.GetComponent<UIWidget>().enabled = false;
			}
		}
	}
}
