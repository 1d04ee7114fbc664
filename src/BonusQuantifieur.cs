/*
 * Gives the price and quantity of one offer, chosen by index, from the shop's entry for the freeze
 * or slow bonus, with string forms for display. Each read asks the shop again and gives 0 when the
 * entry is missing or has no offer at that index.
 */
using UnityEngine;

public class BonusQuantifieur : MonoBehaviour
{

	public BonusHandler.bonusType bonus = BonusHandler.bonusType.freeze;
	public int index = 0;

	string bonusLabel
	{
		get {
			// Any bonus type other than freeze falls back to the slow label.
			switch(bonus) {
				case BonusHandler.bonusType.freeze: return ShopHandler.freezeLabelIdentifier;
				case BonusHandler.bonusType.slow: return ShopHandler.slowLabelIdentifier;
				default: return ShopHandler.slowLabelIdentifier;
			}
		}
	}

	public int quantity
	{
		get {
			SQ_API_ITEM_Bonus remoteBonus = GameStatus.shop.getBonusByName(bonusLabel);
			if(remoteBonus != null && remoteBonus.offers.Count > index)
				return remoteBonus.offers[index].quantity;
			return 0;
		}
	}

	public string quantityStr
	{
		get { return quantity.ToString(); }
	}

	public int price
	{
		get {
			SQ_API_ITEM_Bonus remoteBonus = GameStatus.shop.getBonusByName(bonusLabel);
			if(remoteBonus != null && remoteBonus.offers.Count > index)
				return remoteBonus.offers[index].price;
			return 0;
		}
	}

	public string priceStr
	{
		get { return price.ToString(); }
	}


}
