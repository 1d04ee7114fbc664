/*
 * Shows and hides a reused UILabel, marking its ObjectAvailability as non-available while shown
 * and available when hidden. Awake saves the label's starting color and alpha, so each Pop
 * restores them and replays every UITweener on the object from the beginning.
 */
using UnityEngine;

public class PopTextHandler : MonoBehaviour
{
	public int startHeight;

	public Color startColor;

	public float startAlpha;

	private UILabel myLabel;

	private ObjectAvailability objectAvailability;

	private void Kill()
	{
		base.GetComponent<UILabel>().enabled = false;
		this.objectAvailability.availability = ObjectAvailability.Availability.Available;
	}

	private void Pop()
	{
		base.GetComponent<UILabel>().enabled = true;
		this.objectAvailability.availability = ObjectAvailability.Availability.NonAvailable;
		// Color is set before alpha because the color carries its own alpha; the saved alpha then
		// overrides it.
		base.GetComponent<UILabel>().color = this.startColor;
		base.GetComponent<UILabel>().alpha = this.startAlpha;
		UITweener[] components = base.GetComponents<UITweener>();
		for (int i = 0; i < components.Length; i++)
		{
			UITweener tweener = components[i];
			tweener.ResetToBeginning();
			tweener.PlayForward();
		}
	}

	private void Awake()
	{
		this.objectAvailability = base.GetComponent<ObjectAvailability>();
		this.startColor = base.GetComponent<UILabel>().color;
		this.startAlpha = base.GetComponent<UILabel>().alpha;
	}
}
