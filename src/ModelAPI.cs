/*
 * Maps shop items from the server's JSON into objects and mirrors them in local SQLite tables,
 * then rebuilds the same objects from those tables later. Each item class has a JSON constructor
 * and a row constructor. The JSON constructor picks the current price, which is the promo price
 * when now falls inside the promo window and the base offer price otherwise. It then updates the
 * row with the same hash or inserts a new one. The row constructor reads the stored columns back,
 * unescaping any text that was escaped with AMTools on write.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;


/// <summary>
/// Bonus item sold in several quantity/price offers; the item goes to BonusOffers and each offer to
/// BonusPrices, linked back through hashBonus.
/// </summary>
public class SQ_API_ITEM_Bonus
{
	public string hash;
	public string label;
	public string description;
	public string picture;
	public string code;
	
	public List<BonusOffer> offers = new List<BonusOffer> ();
	
	public SQ_API_ITEM_Bonus (JSONNode node)
	{
		offers = new List<BonusOffer> ();
		
		
		this.hash = node ["hash"];
		this.label = node ["label"];
		this.description = node ["description"];
		this.picture = node ["picture"];
		
		this.code = node ["code"];
		
		// A promo applies only when both dates are present and UtcNow lies strictly between them;
		// -1 means no promo price was chosen, so the base offer price is used. Example: if now
		// equals the end date exactly, the second comparison fails and the base price is kept.
		for (int i = 0; i < node ["offers"].Count; i++) {
			JSONNode promo = node ["offers"] [i] ["promo"];
			
			
			int price = -1;
		
			if (!string.IsNullOrEmpty (promo ["startDate"] ["date"].Value) && !string.IsNullOrEmpty (promo ["endDate"] ["date"].Value)) {
				System.DateTime dateNow = System.DateTime.UtcNow;
				if (dateNow > System.DateTime.Parse (promo ["startDate"] ["date"].Value) && dateNow < System.DateTime.Parse (promo ["endDate"] ["date"].Value)) {
					price = promo ["price"].AsInt;
				}
			}
			
			
			
			if (price == -1) {
				price = node ["offers"] [i] ["price"].AsInt;
			}
			
			
			this.offers.Add (new BonusOffer (price, node ["offers"] [i] ["quantity"].AsInt, node ["offers"] [i] ["hash"].Value));
		}
		
		
		
		
		// Upsert keyed on hash: count existing rows with this hash, update them if any, otherwise
		// insert; the hash is quote-escaped because it is placed inside a quoted WHERE clause.
		List<SQLiteAPIData> apiData = new List<SQLiteAPIData> ();
		
		
		apiData.Add (new SQLiteAPIData ("hash", hash));
		apiData.Add (new SQLiteAPIData ("label", AMTools.EscapeCharacters (label)));
		apiData.Add (new SQLiteAPIData ("description", AMTools.EscapeCharacters (description)));
		apiData.Add (new SQLiteAPIData ("code", code));
		apiData.Add (new SQLiteAPIData ("picture", picture));
		
		
		if (DatabaseHandler.database.CountLinesFromTable ("BonusOffers", "hash", "hash = '" + SQLiteText.Escape (hash) + "'", -1) > 0) {
			DatabaseHandler.database.UpdateTable ("BonusOffers", apiData, "hash = '" + SQLiteText.Escape (hash) + "'");
		} else {
			DatabaseHandler.database.InsertValues ("BonusOffers", apiData);
		}
		
		// Each offer is upserted by its own hash, with hashBonus recording which bonus it belongs
		// to.
		for (int i = 0; i < offers.Count; i++) {
			List<SQLiteAPIData> apiPriceData = new List<SQLiteAPIData> ();
			apiPriceData.Add (new SQLiteAPIData ("hashBonus", hash));
			apiPriceData.Add (new SQLiteAPIData ("hash", offers [i].hash));
			apiPriceData.Add (new SQLiteAPIData ("price", offers [i].price));
			apiPriceData.Add (new SQLiteAPIData ("quantity", offers [i].quantity));
			
			if (DatabaseHandler.database.CountLinesFromTable ("BonusPrices", "hash", "hash = '" + SQLiteText.Escape (offers [i].hash) + "'", -1) > 0) {
				DatabaseHandler.database.UpdateTable ("BonusPrices", apiPriceData, "hash = '" + SQLiteText.Escape (offers [i].hash) + "'");
			} else {
				DatabaseHandler.database.InsertValues ("BonusPrices", apiPriceData);
			}
		}
		
		
		
	}
	
	/// <summary>
	/// Rebuilds the bonus from stored rows; rowsOffers holds the price rows to attach. With no
	/// offer rows, three default offers are used (price 50 for 1, 200 for 5, 500 for 10), so
	/// lookups for those quantities still succeed.
	/// </summary>
	public SQ_API_ITEM_Bonus (SQLiteAPIRow rowBonus, List<SQLiteAPIRow> rowsOffers)
	{
		offers = new List<BonusOffer> ();
		
		
		this.hash = rowBonus.FindData ("hash").AsString;
		this.label = AMTools.UnEscapeCharacters (rowBonus.FindData ("label").AsString);
		this.description = AMTools.UnEscapeCharacters (rowBonus.FindData ("description").AsString);
		this.code = rowBonus.FindData ("code").AsString;
		this.picture = rowBonus ["picture"].AsString;
		
		
		
		if (rowsOffers.Count == 0) {
			this.offers.Add (new BonusOffer (50, 1, "fakepack1"));
			this.offers.Add (new BonusOffer (200, 5, "fakepack2"));
			this.offers.Add (new BonusOffer (500, 10, "fakepack3"));
		} else {
			foreach (SQLiteAPIRow offer in rowsOffers) {
				this.offers.Add (new BonusOffer (offer ["price"].AsInt, offer ["quantity"].AsInt, offer ["hash"].AsString));
			}
		}
	}
	
	/// <summary>
	/// Linear search for the first offer whose quantity matches exactly; returns null when none
	/// does, so callers must check. Example: with the default offers, quantity 5 gives the 200
	/// offer and quantity 3 gives null.
	/// </summary>
	public BonusOffer getOfferForQuantity (int quantity)
	{
		for (int i = 0; i < offers.Count; i++) {
			if (offers [i].quantity == quantity) {
				return offers [i];
			}
		}
		return null;
	}
}

/// <summary>
/// Fuel item with a single offer; the JSON key "capacity" is stored and read back as capacityBonus.
/// </summary>
public class SQ_API_ITEM_Fuel {
	public string hash;
	public string hashOffer;
	public string label;
	public string description;
	
	public int capacityBonus;
	
	public float price;
	public SQ_API_ITEM_Fuel (JSONNode node)
	{
		this.hash = node ["hash"];
		this.label = node ["label"];
		this.description = node ["description"];
		this.capacityBonus = node ["capacity"].AsInt;
		
		
		// Same promo-window rule as bonuses, applied to the single "offer" object, with -1 again
		// meaning no promo price was taken.
		price = -1;
		
		JSONNode promo = node ["offer"]["promo"];
		
		if (!string.IsNullOrEmpty (promo ["startDate"] ["date"].Value) && !string.IsNullOrEmpty (promo ["endDate"] ["date"].Value)) {
			System.DateTime dateNow = System.DateTime.UtcNow;
			if (dateNow > System.DateTime.Parse (promo ["startDate"] ["date"].Value) && dateNow < System.DateTime.Parse (promo ["endDate"] ["date"].Value)) {
				price = promo ["price"].AsFloat;
			}
		}
		
		
		
		if (price == -1) {
			price = node ["offer"]["price"].AsFloat;
		}
		
		this.hashOffer = node ["offer"]["hash"];
		
		
		
		// Upserted into FuelOffers keyed on hash; label and description are escaped here and
		// unescaped by the row constructor.
		List<SQLiteAPIData> apiData = new List<SQLiteAPIData> ();
		
		apiData.Add (new SQLiteAPIData ("hash", hash));
		apiData.Add (new SQLiteAPIData ("label", AMTools.EscapeCharacters (label)));
		apiData.Add (new SQLiteAPIData ("description", AMTools.EscapeCharacters (description)));
		apiData.Add (new SQLiteAPIData ("capacityBonus", capacityBonus));
		apiData.Add (new SQLiteAPIData ("hashOffer", hashOffer));
		apiData.Add (new SQLiteAPIData ("price", price));
		
		
		if (DatabaseHandler.database.CountLinesFromTable ("FuelOffers", "hash", "hash = '" + SQLiteText.Escape (hash) + "'", -1) > 0) {
			DatabaseHandler.database.UpdateTable ("FuelOffers", apiData, "hash = '" + SQLiteText.Escape (hash) + "'");
		} else {
			DatabaseHandler.database.InsertValues ("FuelOffers", apiData);
		}
		
		
		
	}
	
	
	public SQ_API_ITEM_Fuel (SQLiteAPIRow row)
	{
		this.hash = row.FindData ("hash").AsString;
		this.label = AMTools.UnEscapeCharacters (row.FindData ("label").AsString);
		this.description = AMTools.UnEscapeCharacters (row.FindData ("description").AsString);
		this.capacityBonus = row.FindData ("capacityBonus").AsInt;
		this.hashOffer = row.FindData ("hashOffer").AsString;
		// The stored price is read as a double and narrowed back to float.
		this.price = (float)row.FindData ("price").AsDouble;
	}
}

/// <summary>
/// Gold pack purchasable in-app; hash, label, description, sku, price and itemType come from
/// InAppPurchase, while gold and hashOffer are added here.
/// </summary>
public class SQ_API_ITEM_Gold : InAppPurchase
{
	public string hashOffer;
	public int gold;
	
	public SQ_API_ITEM_Gold (JSONNode node)
	{
		this.hash = node ["hash"].Value;
		this.label = node ["label"].Value;
		this.description = node ["description"].Value;
		this.gold = node ["gold"].AsInt;
		this.sku = node ["sku"].Value;
		
		
		this.price = -1;
		
		// Both constructors mark the pack as consumable, so a pack built from JSON and one rebuilt
		// from the cache behave the same.
		this.itemType = InAppPurchase.ItemType.Consommable;
		JSONNode promo = node ["offer"]["promo"];
		
		if (!string.IsNullOrEmpty (promo ["startDate"] ["date"].Value) && !string.IsNullOrEmpty (promo ["endDate"] ["date"].Value)) {
			System.DateTime dateNow = System.DateTime.UtcNow;
			if (dateNow > System.DateTime.Parse (promo ["startDate"] ["date"].Value) && dateNow < System.DateTime.Parse (promo ["endDate"] ["date"].Value)) {
				price = promo ["price"].AsFloat;
			}
		}
		
		
		
		if (price == -1) {
			price = node ["offer"]["price"].AsFloat;
		}
		
		this.hashOffer = node ["offer"]["hash"];
		
		// Label and description are written as is, without AMTools escaping, and the row
		// constructor reads them back the same way.
		List<SQLiteAPIData> apiData = new List<SQLiteAPIData> ();
		
		apiData.Add (new SQLiteAPIData ("hash", hash));
		apiData.Add (new SQLiteAPIData ("label", label));
		apiData.Add (new SQLiteAPIData ("description", description));
		apiData.Add (new SQLiteAPIData ("gold", gold));
		apiData.Add (new SQLiteAPIData ("sku", sku));
		apiData.Add (new SQLiteAPIData ("price", price));
		apiData.Add (new SQLiteAPIData ("hashOffer", hashOffer));
		
		if (DatabaseHandler.database.CountLinesFromTable ("GoldOffers", "hash", "hash = '" + SQLiteText.Escape (hash) + "'", -1) > 0) {
			DatabaseHandler.database.UpdateTable ("GoldOffers", apiData, "hash = '" + SQLiteText.Escape (hash) + "'");
		} else {
			DatabaseHandler.database.InsertValues ("GoldOffers", apiData);
		}
		
		
		
	}
	
	
	
	public SQ_API_ITEM_Gold (SQLiteAPIRow row)
	{
		this.hash = row.FindData ("hash").AsString;
		this.label = row.FindData ("label").AsString;
		this.description = row.FindData ("description").AsString;
		this.gold = row.FindData ("gold").AsInt;
		this.sku = row.FindData ("sku").AsString;
		this.price = (float)row.FindData ("price").AsDouble;
		this.hashOffer = row.FindData ("hashOffer").AsString;
		
		this.itemType = InAppPurchase.ItemType.Consommable;
	}
	
}


/// <summary>
/// Plain hash/price pair with no database access.
/// </summary>
public class SQ_API_ITEM_Offer
{
	public string hash;
	public int price;
	
	public SQ_API_ITEM_Offer (string hash, int price)
	{
		this.hash = hash;
		this.price = price;
	}
}

/// <summary>
/// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. it's becomes
/// it''s; null passes through as null.
/// </summary>
internal static class SQLiteText
{
	public static string Escape (string value)
	{
		return value == null ? null : value.Replace ("'", "''");
	}
}
