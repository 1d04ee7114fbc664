/*
 * Relays OpenIAB billing callbacks to static delegates that other code subscribes to, and
 * completes gold purchases. Init configures billing for the Google Play store only. The
 * billing-support and inventory handlers hooked in Awake each unhook themselves after their first
 * call, and a positive billing check starts the inventory query. Purchase and consume handlers are
 * hooked only through SubscrivePurchaseEvent and unhooked on destroy. A successful purchase is
 * consumed at once, and a successful consume credits gold when skuHash maps the SKU to an
 * SQ_API_ITEM_Gold.
 */
using UnityEngine;
using System.Collections.Generic;

using OnePF;


public class InAppPurchaseHandler : MonoBehaviour {
	
	/// <summary>
	/// Shared map from SKU to catalog entry; HandleConsume looks SKUs up here, so an entry must be
	/// present before a consume completes or no gold is credited.
	/// </summary>
	public static Dictionary<string, InAppPurchase> skuHash = new Dictionary<string, InAppPurchase>();

	
	#region Events
	
	// Use this to get notified when the billing is supported.
	public delegate void                            BillingSupportedHandler();
	/// <summary>
	/// These static delegates stay null until something subscribes, so every handler checks for
	/// null before invoking them.
	/// </summary>
	public static   BillingSupportedHandler BillingSupported;
	
	// Use this to get notified when the billing is not supported.
	public delegate void                            BillingNotSupportedHandler();
	public static   BillingNotSupportedHandler BillingNotSupported;
	
	// Use this to get notified when the inventory query succeeded properly.
	public delegate void                                InventorySucceededHandler( Inventory inventory );
	public static   InventorySucceededHandler  InventorySucceeded;
	
	// Use this to get notified when the inventory query failed.
	public delegate void                             InventoryFailedHandler();
	public static   InventoryFailedHandler InventoryFailed;
	
	// Use this to get notified when a purchase succeeded.
	public delegate void                             PurchaseSucceededHandler( Purchase purchase );
	public static   PurchaseSucceededHandler PurchaseSucceeded;
	
	// Use this to get notified when a purchase failed.
	public delegate void                          PurchaseFailedHandler();
	public static   PurchaseFailedHandler PurchaseFailed;
	
	// Use this to get notified when a consume purchase succeeded.
	public delegate void                                   ConsumePurchaseSucceededHandler( Purchase purchase );
	public static   ConsumePurchaseSucceededHandler ConsumePurchaseSucceeded;
	
	// Use this to get notified when a consume purchase failed.
	public delegate void                                ConsumePurchaseFailedHandler();
	public static   ConsumePurchaseFailedHandler ConsumePurchaseFailed;
	
	#endregion Events
	
	
	
    /// <summary>
    /// Only the billing-support and inventory callbacks are hooked here; purchase callbacks wait
    /// for SubscrivePurchaseEvent.
    /// </summary>
    private void Awake()
		{
		OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
		OpenIABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
		OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;	 	
		}
	
	/// <summary>
	/// Removing each handler before adding it means repeated calls leave one subscription each, not
	/// duplicates.
	/// </summary>
	public void SubscrivePurchaseEvent()
		{
		OpenIABEventManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent -= purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
		
		OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
		}
	
	// Initialize the in-app billing service
	// Call this method as soon as possible when the scene starts
	public static void Init()
		{
		string key = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
		
		// Only the Google store is listed as available and preferred, with its key, and the store
		// is chosen by the INSTALLER search strategy.
		Options options 		  = new Options();
		options.storeKeys 		  = new Dictionary<string, string>(){{OpenIAB_Android.STORE_GOOGLE,key}};
		options.availableStoreNames	= new string[] {OpenIAB_Android.STORE_GOOGLE};
        options.prefferedStoreNames = new string[] { OpenIAB_Android.STORE_GOOGLE };
		options.storeSearchStrategy	= SearchStrategy.INSTALLER;
		
		OpenIAB.init(options);
		}
	
	// Events
	private void billingSupportedEvent()
		{
		Debug.LogWarning( "Billing Supported" );
		
		// Post-init.
		Debug.LogWarning( "................ OpenIAB Query Inventory ................" );
		// Inventory is queried before listeners are notified.
		OpenIAB.queryInventory();
		
		// Pass event.
		if( BillingSupported != null )
			BillingSupported();
		
		// Unhooked after the first call, so a later billing-supported event starts no second
		// query.
		OpenIABEventManager.billingSupportedEvent -= billingSupportedEvent;
		}
	
	private void billingNotSupportedEvent( string message )
		{
		Debug.LogError( "Billing not supported:" + message );
		
		OpenIABEventManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		}
	
	private void queryInventorySucceededEvent( Inventory inventory )
		{
		// Purchases in the inventory are only logged by item type here; they are not consumed.
		List<Purchase>  purchases = inventory.GetAllPurchases();
		Debug.LogError( "Query inventory succeeded, " + purchases.Count + " items non consumed yet " );
		foreach( Purchase purchase in purchases ) {
            Debug.LogWarning(purchase.ItemType);
		}
		
		// Pass event.
		if( InventorySucceeded != null )
			InventorySucceeded( inventory );
			
			OpenIABEventManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		}
	
	private void queryInventoryFailedEvent( string message )
		{
		Debug.LogError( "Query inventory failed:" + message );
		
		// Pass event.
		if( InventoryFailed != null )
			InventoryFailed();
		
		OpenIABEventManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
		}
	
	private void purchaseSucceededEvent( Purchase purchase )
		{
		Debug.LogError( "Purchase succeded: " + purchase.Sku + "; Payload: " + purchase.DeveloperPayload + "; ItemType : " + purchase.ItemType); 

		// The purchase is sent for consumption before PurchaseSucceeded listeners run; gold is
		// credited later, in the consume callback.
		HandlePurchase(purchase);
		
		// Pass event.
		if( PurchaseSucceeded != null )
			PurchaseSucceeded( purchase );
		}
	
	/// <summary>
	/// The integer argument is ignored; listeners receive no details.
	/// </summary>
	private void purchaseFailedEvent( int i, string message )
		{
		Debug.LogError( "Purchased failed:" + message );
		
		// Pass event.
		if( PurchaseFailed != null )
			PurchaseFailed();
		}
	
	private void consumePurchaseSucceededEvent( Purchase purchase )
		{
		Debug.LogError( "Consume purchase succeded: " + purchase.ToString() );
		
		HandleConsume(purchase);
		
		// Pass event.
		if( ConsumePurchaseSucceeded != null )
			ConsumePurchaseSucceeded( purchase );
		}
	
	private void consumePurchaseFailedEvent( string message )
		{
		Debug.LogError( "Consume purchase failed:" + message );
		
		// Pass event.
		if( ConsumePurchaseFailed != null )
			ConsumePurchaseFailed();
		}
	
	#region Test Methods

	/// <summary>
	/// Only the purchase and consume handlers are removed here; the Awake handlers rely on removing
	/// themselves.
	/// </summary>
	private void  OnDestroy()
		{
		UnsubscribeEvent();
		}
	
	public void UnsubscribeEvent()
		{
		OpenIABEventManager.purchaseSucceededEvent -= purchaseSucceededEvent;
		OpenIABEventManager.purchaseFailedEvent -= purchaseFailedEvent;
		OpenIABEventManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
		OpenIABEventManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
		}
	#endregion Test Methods
	
	
	/// <summary>
	/// Calls Xitti.SetPage with a fixed page tag, then starts the purchase of the entry's SKU with
	/// an empty payload.
	/// </summary>
	public static void  PurchaseGold ( InAppPurchase inappPurchase )
		{
		Xitti.SetPage("achat::selection-pack","","","","","");

        OpenIAB.purchaseProduct(inappPurchase.sku, string.Empty);

		}

    public static void PurchasePack(string SKU)
    {
        OpenIAB.purchaseProduct(SKU, string.Empty);
    }
	
	private void  HandlePurchase ( Purchase purchase )
		{
		Debug.LogError( "Purchased:" +  purchase.Sku + " => Start Consuming.");
		OpenIAB.consumeProduct(purchase);
		}

	private void HandleConsume (Purchase purchase)
		{		
		// The exact-type check means an entry whose runtime type is a subclass of SQ_API_ITEM_Gold
		// falls to the else branch.
		if (skuHash.ContainsKey(purchase.Sku) && (skuHash[purchase.Sku].GetType() == typeof(SQ_API_ITEM_Gold)))
			{
			Debug.LogError("Consumed  :" + ((SQ_API_ITEM_Gold)skuHash[purchase.Sku]).gold + "  gold ");
			// Credits the gold amount of the mapped entry, passing the order id and SKU along.
			GoldHandler.BuyGold(((SQ_API_ITEM_Gold)skuHash[purchase.Sku]), purchase.OrderId, purchase.Sku);
			}
		else
			{
			Debug.LogError("InApp doesn't exist or is not of a handled type");
			}
		}
	}
