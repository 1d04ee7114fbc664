/*
 * Fills one NGUI label with a game value chosen by part, such as fuel, gold, stars, bonus counts,
 * a refill timer, or a shop pack's price, name or description. UpdateTxt reads live values from
 * GameStatus, GoldHandler and StarsHandler. It runs on enable and, when executeOnlyOnce is false,
 * once every 31 frames. Animated parts start iTween value tweens whose onupdate callbacks rewrite
 * the text. UpdatePrice reads shopHandler's item lists once the shop is loaded, choosing a pack by
 * packSize or by an ancestor's name. The static UpdateTxtAll and UpdatePrices refresh every active
 * instance in the scene.
 */
using System;
using System.Linq;
using UnityEngine;

public class HUDMajValue : MonoBehaviour
{
	/// <summary>
	/// The values are explicit because Unity saves the chosen part as its integer. Renumbering
	/// would change what existing objects display.
	/// </summary>
	public enum HUDPART
	{
		fuel = 0,
		fuelTimer = 1,
		gold = 2,
		stars = 3,
		bestLevel = 4,
		freeze = 5,
		slow = 6,
		prefixedFuel = 7,
		fuelPackValue = 8,
		fuelPackAmount = 9,
		fuelPackDescription = 10,
		goldPackValue = 11,
		goldPackAmount = 12,
		goldPackDescription = 13,
		dailyReward = 14,
		animatedGold = 15,
		freezePackValue = 16,
		slowPackValue = 17,
		freezePackDescription = 18,
		slowPackDescription = 19,
		fuelPackSimpleAmount = 20
	}

	public enum PACKSIZE
	{
		none,
		S,
		M,
		L,
		XL
	}

	public UILabel _label;

	public HUDMajValue.HUDPART part;

	public string prefix = string.Empty;

	public string sufix = string.Empty;

	/// <summary>
	/// When true, the text is set only on enable and by outside calls, never by the Update
	/// countdown.
	/// </summary>
	public bool executeOnlyOnce = true;

	/// <summary>
	/// Frames left until the next timed refresh. It starts at 0, so the first eligible Update
	/// refreshes at once.
	/// </summary>
	private int nbFrameUntilUpdate;

	private int nbFrameBetweenUpdate = 30;

	private SQ_API_ITEM_Bonus freezeItem;

	private SQ_API_ITEM_Bonus slowItem;

	public ShopHandler shopHandler;

	private bool isUpToDate;

	/// <summary>
	/// Static flag that every UpdatePrice call sets, whether or not the shop was loaded.
	/// </summary>
	public static bool pricesUpdated = false;

	private int maxFuel;

	private int currentFuel;

	public string packSize;

	/// <summary>
	/// When set, the first gold refresh writes the amount directly and turns this label into
	/// animatedGold, so later refreshes count up to the new value.
	/// </summary>
	public bool firstTimeGoldInstant;

	private UILabel label
	{
		get
		{
			// Falls back to GetComponent when _label is unassigned or destroyed.
			return (!(this._label != null)) ? base.GetComponent<UILabel>() : this._label;
		}
	}

	private void Awake()
	{
		this._label = base.GetComponent<UILabel>();
		// Keeps a shop handler assigned in the inspector; otherwise it searches the scene for one.
		this.shopHandler = ((!(this.shopHandler == null)) ? this.shopHandler : UnityEngine.Object.FindObjectOfType<ShopHandler>());
	}

	private void OnEnable()
	{
		this.UpdateTxt();
	}

	private void Update()
	{
		if (base.gameObject.activeInHierarchy && !this.executeOnlyOnce)
		{
			// One refresh, then 30 frames of counting down from 30 to 0, so the text refreshes
			// once every 31 frames.
			if (this.nbFrameUntilUpdate <= 0)
			{
				this.UpdateTxt();
				this.nbFrameUntilUpdate = this.nbFrameBetweenUpdate;
			}
			else
			{
				this.nbFrameUntilUpdate--;
			}
		}
	}

	public void UpdateTxt()
	{
		switch (this.part)
		{
		case HUDMajValue.HUDPART.fuel:
			this.label.text = this.prefix + GameStatus.fuel + this.sufix;
			break;
		case HUDMajValue.HUDPART.fuelTimer:
			// Shows the fuel coming next and the time until it arrives, or the full-tank text once
			// the tank is full.
			this.label.text = ((!GameStatus.isFuelFull) ? ("+" + FuelBackgroundCalculator.addingFuel + "L DANS " + HUDMajValue.ParseDoubleToTimer(GameStatus.fuelReplenishTimer)) : "RESERVOIR PLEIN");
			break;
		case HUDMajValue.HUDPART.gold:
			this.label.text = this.prefix + GoldHandler.gold + this.sufix;
			if (this.firstTimeGoldInstant)
			{
				this.part = HUDMajValue.HUDPART.animatedGold;
			}
			break;
		case HUDMajValue.HUDPART.stars:
			this.label.text = this.prefix + StarsHandler.currentUniverseStars + this.sufix;
			break;
		case HUDMajValue.HUDPART.bestLevel:
			this.label.text = this.prefix + GameStatus.biggestLevel + this.sufix;
			break;
		case HUDMajValue.HUDPART.freeze:
			this.label.text = this.prefix + GameStatus.nbFreeze + this.sufix;
			break;
		case HUDMajValue.HUDPART.slow:
			this.label.text = this.prefix + GameStatus.nbSlow + this.sufix;
			break;
		default:
			// Handles the remaining parts. Shop pack and bonus parts land here too and leave the
			// text unchanged, because UpdatePrice fills them.
			if (part == HUDPART.prefixedFuel)
			{
				// Reads the numbers already shown: "40/100L" gives 40 and 100. If the text, with
				// every L removed, is not two integers around a slash, int.Parse throws.
				string fuelText = this.label.text.Replace("L", string.Empty);
				string[] fuelParts = fuelText.Split('/');
				this.currentFuel = int.Parse(fuelParts[0]);
				this.maxFuel = int.Parse(fuelParts[1]);
				// Runs two 2-second tweens side by side. The current-fuel callback only stores its
				// value, and the max-fuel callback redraws the label with both numbers.
				iTween.ValueTo(base.gameObject, iTween.Hash("from", this.currentFuel, "to", GameStatus.fuel, "time", 2f, "onupdate", "UpdateCurrentFuelTween"));
				iTween.ValueTo(base.gameObject, iTween.Hash("from", this.maxFuel, "to", GameStatus.maxFuel, "time", 2f, "onupdate", "UpdateMaxFuelTween"));
			}
			else if (part == HUDPART.dailyReward)
			{
				this.label.text = this.prefix + GameStatus.dailyReward + this.sufix;
			}
			else if (part == HUDPART.animatedGold)
			{
				// The label must hold a plain integer. A shown -10 skips the tween and writes the
				// gold amount directly.
				if (int.Parse(this.label.text) == -10)
				{
					this.label.text = this.prefix + GoldHandler.gold + this.sufix;
				}
				else
				{
					// Counts from the number shown to the current gold over 2.5 seconds, redrawing
					// through UpdateGoldLabelTween.
					iTween.ValueTo(base.gameObject, iTween.Hash("from", int.Parse(this.label.text), "to", GoldHandler.gold, "time", 2.5f, "onupdate", "UpdateGoldLabelTween"));
				}
			}
			break;
		}
	}

	/// <summary>
	/// iTween calls this by name, so the name must match the "onupdate" string passed in UpdateTxt.
	/// </summary>
	private void UpdateGoldLabelTween(int newValue)
	{
		this.label.text = this.prefix + newValue + this.sufix;
	}

	/// <summary>
	/// Only stores the value; UpdateMaxFuelTween writes the label.
	/// </summary>
	private void UpdateCurrentFuelTween(int newValue)
	{
		this.currentFuel = newValue;
	}

	private void UpdateMaxFuelTween(int newValue)
	{
		this.maxFuel = newValue;
		// Rebuilds prefix, current "/" max "L", then suffix, from the two tweened values.
		this.label.text = string.Concat(new object[]
		{
			this.prefix,
			this.currentFuel,
			"/",
			this.maxFuel,
			"L",
			this.sufix
		});
	}

	public void UpdatePrice()
	{
		// Without a loaded shop the text and isUpToDate stay as they are, but pricesUpdated is
		// still set below.
		if (ShopHandler.isLoaded || ShopHandler.isLocalyLoaded)
		{
			switch (this.part)
			{
			case HUDMajValue.HUDPART.fuelPackValue:
				if (GameStatus.shop.listFuelItems.Count > 0)
				{
					// An empty packSize takes the pack name from the fourth ancestor here, the
					// third for most other pack parts, and the second for goldPackDescription. An
					// unknown name leaves the text unchanged.
					string packName = (!(this.packSize != string.Empty)) ? this.label.transform.parent.parent.parent.parent.name : this.packSize;
					switch (packName)
					{
					case "SmallPack":
						// SmallPack to GigaPack read indexes 0 to 3, so GigaPack needs a list of
						// four items.
						this.label.text = this.prefix + this.shopHandler.listFuelItems[0].price.ToString() + this.sufix;
						break;
					case "MediumPack":
						this.label.text = this.prefix + this.shopHandler.listFuelItems[1].price.ToString() + this.sufix;
						break;
					case "MegaPack":
						this.label.text = this.prefix + this.shopHandler.listFuelItems[2].price.ToString() + this.sufix;
						break;
					case "GigaPack":
						this.label.text = this.prefix + this.shopHandler.listFuelItems[3].price.ToString() + this.sufix;
						break;
					}
				}
				break;
			case HUDMajValue.HUDPART.fuelPackAmount:
				if (GameStatus.shop.listFuelItems.Count > 0)
				{
					string packName = (!(this.packSize != string.Empty)) ? this.label.transform.parent.parent.parent.name : this.packSize;
					switch (packName)
					{
					case "SmallPack":
						if (this.shopHandler.listFuelItems[0].label != null)
						{
							this.label.text = this.prefix + this.shopHandler.listFuelItems[0].label.ToUpper() + this.sufix;
						}
						break;
					case "MediumPack":
						if (this.shopHandler.listFuelItems[1].label != null)
						{
							this.label.text = this.prefix + this.shopHandler.listFuelItems[1].label.ToUpper() + this.sufix;
						}
						break;
					case "MegaPack":
						if (this.shopHandler.listFuelItems[2].label != null)
						{
							this.label.text = this.prefix + this.shopHandler.listFuelItems[2].label.ToUpper() + this.sufix;
						}
						break;
					case "GigaPack":
						if (this.shopHandler.listFuelItems[3].label != null)
						{
							this.label.text = this.prefix + this.shopHandler.listFuelItems[3].label.ToUpper() + this.sufix;
						}
						break;
					}
				}
				break;
			case HUDMajValue.HUDPART.fuelPackSimpleAmount:
				if (GameStatus.shop.listFuelItems.Count > 0)
				{
					string packName = (!(this.packSize != string.Empty)) ? this.label.transform.parent.parent.parent.name : this.packSize;
					switch (packName)
					{
					case "SmallPack":
						// Shows the pack's capacity bonus in litres, followed by fixed text.
						this.label.text = this.prefix + this.shopHandler.listFuelItems[0].capacityBonus.ToString() + "L + LE PLEIN " + this.sufix;
						break;
					case "MediumPack":
						this.label.text = this.prefix + this.shopHandler.listFuelItems[1].capacityBonus.ToString() + "L + LE PLEIN " + this.sufix;
						break;
					case "MegaPack":
						this.label.text = this.prefix + this.shopHandler.listFuelItems[2].capacityBonus.ToString() + "L + LE PLEIN " + this.sufix;
						break;
					case "GigaPack":
						this.label.text = this.prefix + this.shopHandler.listFuelItems[3].capacityBonus.ToString() + "L + LE PLEIN " + this.sufix;
						break;
					}
				}
				break;
			case HUDMajValue.HUDPART.goldPackValue:
				if (GameStatus.shop.listGoldItems.Count > 0)
				{
					string packName = (!(this.packSize != string.Empty)) ? this.label.transform.parent.parent.parent.name : this.packSize;
					switch (packName)
					{
					case "SmallPack":
						if (this.shopHandler.listGoldItems[0].itemGold != null)
						{
							this.label.text = this.prefix + this.shopHandler.listGoldItems[0].itemGold.price.ToString() + this.sufix;
						}
						break;
					case "MediumPack":
						if (this.shopHandler.listGoldItems[1].itemGold != null)
						{
							this.label.text = this.prefix + this.shopHandler.listGoldItems[1].itemGold.price.ToString() + this.sufix;
						}
						break;
					case "MegaPack":
						if (this.shopHandler.listGoldItems[2].itemGold != null)
						{
							this.label.text = this.prefix + this.shopHandler.listGoldItems[2].itemGold.price.ToString() + this.sufix;
						}
						break;
					case "GigaPack":
						if (this.shopHandler.listGoldItems[3].itemGold != null)
						{
							this.label.text = this.prefix + this.shopHandler.listGoldItems[3].itemGold.price.ToString() + this.sufix;
						}
						break;
					}
				}
				break;
			case HUDMajValue.HUDPART.goldPackAmount:
				if (GameStatus.shop.listGoldItems.Count > 0)
				{
					string packName = (!(this.packSize != string.Empty)) ? this.label.transform.parent.parent.parent.name : this.packSize;
					switch (packName)
					{
					case "SmallPack":
						if (this.shopHandler.listGoldItems[0].itemGold != null)
						{
							this.label.text = this.prefix + this.shopHandler.listGoldItems[0].itemGold.gold.ToString() + this.sufix;
						}
						break;
					case "MediumPack":
						if (this.shopHandler.listGoldItems[1].itemGold != null)
						{
							this.label.text = this.prefix + this.shopHandler.listGoldItems[1].itemGold.gold.ToString() + this.sufix;
						}
						break;
					case "MegaPack":
						if (this.shopHandler.listGoldItems[2].itemGold != null)
						{
							this.label.text = this.prefix + this.shopHandler.listGoldItems[2].itemGold.gold.ToString() + this.sufix;
						}
						break;
					case "GigaPack":
						if (this.shopHandler.listGoldItems[3].itemGold != null)
						{
							this.label.text = this.prefix + this.shopHandler.listGoldItems[3].itemGold.gold.ToString() + this.sufix;
						}
						break;
					}
				}
				break;
			case HUDMajValue.HUDPART.fuelPackDescription:
				if (GameStatus.shop.listFuelItems.Count > 0)
				{
					string packName = (!(this.packSize != string.Empty)) ? this.label.transform.parent.parent.parent.name : this.packSize;
					switch (packName)
					{
					case "SmallPack":
						if (this.shopHandler.listFuelItems[0].description != null)
						{
							this.label.text = this.prefix + this.shopHandler.listFuelItems[0].description.ToUpper() + this.sufix;
						}
						break;
					case "MediumPack":
						if (this.shopHandler.listFuelItems[1].description != null)
						{
							this.label.text = this.prefix + this.shopHandler.listFuelItems[1].description.ToUpper() + this.sufix;
						}
						break;
					case "MegaPack":
						if (this.shopHandler.listFuelItems[2].description != null)
						{
							this.label.text = this.prefix + this.shopHandler.listFuelItems[2].description.ToUpper() + this.sufix;
						}
						break;
					case "GigaPack":
						if (this.shopHandler.listFuelItems[3].description != null)
						{
							this.label.text = this.prefix + this.shopHandler.listFuelItems[3].description.ToUpper() + this.sufix;
						}
						break;
					}
				}
				break;
			case HUDMajValue.HUDPART.goldPackDescription:
				if (GameStatus.shop.listGoldItems.Count > 0)
				{
					string packName = (!(this.packSize != string.Empty)) ? this.label.transform.parent.parent.name : this.packSize;
					switch (packName)
					{
					case "SmallPack":
						if (this.shopHandler.listGoldItems[0].itemGold != null)
						{
							this.label.text = this.prefix + this.shopHandler.listGoldItems[0].itemGold.description.ToUpper() + this.sufix;
						}
						break;
					case "MediumPack":
						if (this.shopHandler.listGoldItems[1].itemGold != null)
						{
							this.label.text = this.prefix + this.shopHandler.listGoldItems[1].itemGold.description.ToUpper() + this.sufix;
						}
						break;
					case "MegaPack":
						if (this.shopHandler.listGoldItems[2].itemGold != null)
						{
							this.label.text = this.prefix + this.shopHandler.listGoldItems[2].itemGold.description.ToUpper() + this.sufix;
						}
						break;
					case "GigaPack":
						if (this.shopHandler.listGoldItems[3].itemGold != null)
						{
							this.label.text = this.prefix + this.shopHandler.listGoldItems[3].itemGold.description.ToUpper() + this.sufix;
						}
						break;
					}
				}
				break;
			case HUDMajValue.HUDPART.slowPackValue:
				// Every bonus item whose code contains the slow identifier writes the label, so
				// the last match wins. With no match the text is unchanged.
				for (int i = 0; i < this.shopHandler.listBonusItems.Count; i++)
				{
					if (this.shopHandler.listBonusItems[i].code.Contains(ShopHandler.slowLabelIdentifier))
					{
						if (this.label.GetComponent<BonusQuantifieur>() != null)
						{
							// A BonusQuantifieur on the label picks the offer quantity. Without
							// one, the single-unit offer price is shown.
							this.label.text = this.prefix + this.shopHandler.listBonusItems[i].getOfferForQuantity(this.label.GetComponent<BonusQuantifieur>().quantity).price + this.sufix;
						}
						else
						{
							this.label.text = this.prefix + this.shopHandler.listBonusItems[i].getOfferForQuantity(1).price + this.sufix;
						}
					}
				}
				break;
			case HUDMajValue.HUDPART.freezePackValue:
				// Works like the slow case, matching on the freeze identifier.
				for (int j = 0; j < this.shopHandler.listBonusItems.Count; j++)
				{
					if (this.shopHandler.listBonusItems[j].code.Contains(ShopHandler.freezeLabelIdentifier))
					{
						if (this.label.GetComponent<BonusQuantifieur>() != null)
						{
							this.label.text = this.prefix + this.shopHandler.listBonusItems[j].getOfferForQuantity(this.label.GetComponent<BonusQuantifieur>().quantity).price + this.sufix;
						}
						else
						{
							this.label.text = this.prefix + this.shopHandler.listBonusItems[j].getOfferForQuantity(1).price + this.sufix;
						}
					}
				}
				break;
			case HUDMajValue.HUDPART.slowPackDescription:
				// Shows the uppercased description of the last bonus item that matches the slow
				// identifier.
				for (int k = 0; k < this.shopHandler.listBonusItems.Count; k++)
				{
					if (this.shopHandler.listBonusItems[k].code.Contains(ShopHandler.slowLabelIdentifier))
					{
						this.label.text = this.prefix + this.shopHandler.listBonusItems[k].description.ToUpper() + this.sufix;
					}
				}
				break;
			case HUDMajValue.HUDPART.freezePackDescription:
				for (int l = 0; l < this.shopHandler.listBonusItems.Count; l++)
				{
					if (this.shopHandler.listBonusItems[l].code.Contains(ShopHandler.freezeLabelIdentifier))
					{
						this.label.text = this.prefix + this.shopHandler.listBonusItems[l].description.ToUpper() + this.sufix;
					}
				}
				break;
			}
			this.isUpToDate = true;
		}
		HUDMajValue.pricesUpdated = true;
	}

	public static string ParseDoubleToTimer(double secondsRemaining)
	{
		// Only the minutes and seconds parts are shown and hours are dropped, so 3725 seconds
		// becomes "02 : 05".
		TimeSpan timeSpan = TimeSpan.FromSeconds(secondsRemaining);
		string minutes = timeSpan.Minutes.ToString("00");
		string seconds = timeSpan.Seconds.ToString("00");
		return minutes + " : " + seconds;
	}

	public static void UpdateTxtAll(HUDMajValue[] optionalGO = null)
	{
		// The optional labels get their prices updated first. After that, every active HUDMajValue
		// in the scene gets its text updated, not its price.
		if (optionalGO != null)
		{
			foreach (HUDMajValue hudValue in optionalGO)
			{
				hudValue.UpdatePrice();
			}
		}
		// FindObjectsOfType returns only active objects, so inactive labels refresh on their next
		// OnEnable.
		HUDMajValue[] hudValues = UnityEngine.Object.FindObjectsOfType<HUDMajValue>();
		for (int j = 0; j < hudValues.Length; j++)
		{
			hudValues[j].UpdateTxt();
		}
	}

	public static void UpdatePrices(HUDMajValue[] optionalGO = null)
	{
		// Lets callers update prices on inactive labels, which the scene-wide search below skips.
		if (optionalGO != null && optionalGO.Length > 0)
		{
			for (int i = 0; i < optionalGO.Length; i++)
			{
				optionalGO[i].UpdatePrice();
			}
		}
		Debug.LogError("$$$ UPDATE PRICES $$$");
		HUDMajValue[] hudValues = UnityEngine.Object.FindObjectsOfType<HUDMajValue>();
		for (int j = 0; j < hudValues.Length; j++)
		{
			hudValues[j].UpdatePrice();
		}
	}
}
