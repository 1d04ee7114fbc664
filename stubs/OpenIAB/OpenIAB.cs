// Stand-in for the OpenIAB billing plugin (OnePF, OpenIABEventManager), for running the game outside Unity: nothing is ever paid.
using System;
using System.Collections.Generic;
using System.Linq;
using OnePF;

namespace OnePF
{
	public enum SearchStrategy { INSTALLER }

	public class Options
	{
		public Dictionary<string, string> storeKeys;
		public string[] availableStoreNames, prefferedStoreNames;
		public SearchStrategy storeSearchStrategy;
	}

	public static class OpenIAB_Android
	{
		public const string STORE_GOOGLE = "com.google.play";
	}

	public class Purchase
	{
		public string ItemType { get; private set; }
		public string OrderId { get; internal set; }
		public string PackageName { get; private set; }
		public string Sku { get; private set; }
		public string DeveloperPayload { get; private set; }

		public static Purchase CreateFromSku(string sku) { return CreateFromSku(sku, ""); }
		internal static Purchase CreateFromSku(string sku, string payload)
		{
			return new Purchase { ItemType = "inapp", Sku = sku, DeveloperPayload = payload, OrderId = "", PackageName = "" };
		}

		public override string ToString()
		{
			return "SKU:" + Sku + ";itemType:" + ItemType + ";orderId:" + OrderId + ";developerPayload:" + DeveloperPayload;
		}
	}

	public class Inventory
	{
		readonly List<Purchase> purchases;
		internal Inventory(List<Purchase> purchases) { this.purchases = purchases; }
		public List<Purchase> GetAllPurchases() { return new List<Purchase>(purchases); }
		public List<string> GetAllOwnedSkus() { return purchases.Select(p => p.Sku).ToList(); }
	}

	// The store answers unpaid: a purchase fails and the inventory holds nothing, unless a test has
	// granted the sku through TestGrantPurchase.
	public static class OpenIAB
	{
		static readonly HashSet<string> granted = new HashSet<string>();
		static readonly List<Purchase> owned = new List<Purchase>();
		static int orders;

		public static void init(Options options)
		{
			// The options are ignored and billing is always reported as supported, where the
			// plugin checks the named stores and can report it unsupported.
			OpenIABEventManager.BillingSupported();
		}

		public static void queryInventory()
		{
			// The inventory reads the live owned list, so it follows later purchases and
			// consumptions, unlike the plugin's copy of the store's answer.
			OpenIABEventManager.QueryInventorySucceeded(new Inventory(owned));
		}

		public static void purchaseProduct(string sku, string developerPayload = "")
		{
			if (!granted.Remove(sku))
			{
				OpenIABEventManager.PurchaseFailed(-1005, "Purchase not paid: " + sku);
				return;
			}
			Purchase p = Purchase.CreateFromSku(sku, developerPayload);
			p.OrderId = "GPA.0000-" + (++orders);
			owned.Add(p);
			OpenIABEventManager.PurchaseSucceeded(p);
		}

		public static void consumeProduct(Purchase purchase)
		{
			// Matched by object reference, as Purchase keeps default equality, so only a Purchase
			// this stub handed out can be consumed.
			if (owned.Remove(purchase))
				OpenIABEventManager.ConsumePurchaseSucceeded(purchase);
			else
				OpenIABEventManager.ConsumePurchaseFailed("Item not owned: " + purchase.Sku);
		}

		// For tests only: the next purchase of this sku is paid.
		internal static void TestGrantPurchase(string sku) { granted.Add(sku); }

		internal static void Reset() { granted.Clear(); owned.Clear(); orders = 0; OpenIABEventManager.Clear(); }
	}
}

public class OpenIABEventManager
{
	public static event Action billingSupportedEvent, restoreSucceededEvent;
	public static event Action<string> billingNotSupportedEvent, queryInventoryFailedEvent, consumePurchaseFailedEvent, restoreFailedEvent;
	public static event Action<Inventory> queryInventorySucceededEvent;
	public static event Action<Purchase> purchaseSucceededEvent, consumePurchaseSucceededEvent;
	public static event Action<int, string> purchaseFailedEvent;

	internal static void Clear()
	{
		billingSupportedEvent = restoreSucceededEvent = null;
		billingNotSupportedEvent = queryInventoryFailedEvent = consumePurchaseFailedEvent = restoreFailedEvent = null;
		queryInventorySucceededEvent = null;
		purchaseSucceededEvent = consumePurchaseSucceededEvent = null;
		purchaseFailedEvent = null;
	}
	internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
	internal static void QueryInventorySucceeded(Inventory i) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(i); }
	internal static void PurchaseSucceeded(Purchase p) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(p); }
	internal static void PurchaseFailed(int code, string message) { if (purchaseFailedEvent != null) purchaseFailedEvent(code, message); }
	internal static void ConsumePurchaseSucceeded(Purchase p) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(p); }
	internal static void ConsumePurchaseFailed(string message) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(message); }
}
