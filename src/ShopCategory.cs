using UnityEngine;

/// <summary>
/// Tells a shop button which category it opens, from which origin and on which background colour.
/// </summary>
public class ShopCategory : MonoBehaviour {

	public enum Category {
		Carte,
		Banque,
		Boost,
		Essence,
		Garage
	}

	public Category category;
	public ShopHandler.OriginShop originShop;
	public Color color;
}
