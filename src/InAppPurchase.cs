using UnityEngine;

/// <summary>
/// What the stores sell: gold packs (SQ_API_ITEM_Gold) and quiz packs (DLC), keyed by sku.
/// </summary>
public class InAppPurchase
{
	public string hash;
	public string label;
	public string description;
	public string sku;
	public float price;
	public ItemType itemType;

	public enum ItemType
	{
		Consommable
	}
}
