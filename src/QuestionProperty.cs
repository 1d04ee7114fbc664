/*
 * Exposes a question label's text and, on screens with an aspect of 1.5 or less, raises and
 * enlarges the label. text returns "No Label" until CalculatePosition has fetched the label.
 */
using UnityEngine;

public class QuestionProperty : MonoBehaviour
{
	public int id;

	public int reponseID;

	public string hash;

	private UILabel label;

	private TweenPosition tween;

	public bool reversed;

	private float offsetY = 50f;

	public string text
	{
		get
		{
			if (this.label != null)
			{
				return this.label.text;
			}
			return "No Label";
		}
	}

	public void CalculatePosition()
	{
		Debug.LogError(string.Concat("Calculating position for : ", base.name));
		if (base.GetComponentInParent<Camera>().aspect <= 1.5f)
		{
			Vector3 position = base.transform.localPosition;
			// The label rises by 50 in SD and by 80 in HD (50 × 1.6).
			position.y = position.y + (!AMTools.isHD ? this.offsetY : this.offsetY * 1.6f);
			base.transform.localPosition = position;
			this.label = base.GetComponent<UILabel>();
			if (!AMTools.isHD)
			{
				// SD sets the font to 65 and stretches the box, so a height of 100 becomes 130; HD
				// sets the font to 120 and multiplies only the height by 2.6.
				this.label.fontSize = 65;
				this.label.width = Mathf.RoundToInt(this.label.width * 1.1f);
				this.label.height = Mathf.RoundToInt(this.label.height * 1.3f);
			}
			else
			{
				this.label.fontSize = 120;
				this.label.height = Mathf.RoundToInt(this.label.height * 2.6f);
			}
			this.label.pivot = UIWidget.Pivot.Center;
			this.tween = base.GetComponent<TweenPosition>();
			// Only y of from and to is moved to the new height, so the tween keeps its horizontal
			// travel and does not pull the label back down.
			this.tween.from.y = position.y;
			this.tween.to.y = position.y;
		}
	}
}
