/*
 * Central popup controller for the board: it checks fuel and routes to a no-fuel alert, a low-fuel
 * alert or straight to play. Both alerts first run an internet check that shows a wait popup and
 * blocks input until the check ends, then fill the PopupAlertFuel panel's texts, prices and X
 * button. A static instance, set in Awake, lets other code trigger the fuel check. Billing events
 * are subscribed on enable and removed on disable, but only when a connection is flagged.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupHandler : MonoBehaviour{
	#region ATTRIBUTES
	public GameObject rootPanel;
	public GameObject currentPanel;
	public MicroPopupHandler microPopupHandlerTaille1;
	public PopupPreGameHandler popupPreGameHandler;

	public GameObject panelLogin;
	public GameObject panelAlertFuel;
	public TweenAlpha fadeToBlack;

	public MicroPopupHandler alertPopup;
	public GameObject fuelBuyValidation;

	public GameObject goToBank;

	public GameObject XFuelRoot;
	public GameObject XFuelText;
	public GameObject XFuelCross;

	public MicroPopupHandler waitPopupHandler;
	public GameObject waitPopup;

	UIButton _XFuelButton;
	public Collider inputInterceptor;
	
	public FuelFillByVideo videoFuelFiller;
	
	/// <summary>
	/// The latest PopupHandler to run Awake; CheckFuelPopUpStatic needs one to have run.
	/// </summary>
	static PopupHandler instance; 
	/// <summary>
	/// Caches the UIButton from XFuelRoot on first use; XFuelRoot must be assigned before reading
	/// it.
	/// </summary>
	UIButton XFuelButton
	{
		get 
		{
			if( _XFuelButton == null)
			{
				_XFuelButton = XFuelRoot.GetComponent<UIButton>();
			}
			
			return _XFuelButton;
		}
	}
	
	#endregion

	#region EVENTS

	private void Awake()
	{
		instance = this;
		FacebookActions.OnPublish += HandleOnPublish;
	}

	private void HandleOnPublish(bool succes)
	{
	}
	
	/// <summary>
	/// Subscriptions depend on the connection flag at enable time; OnDisable uses the flag again to
	/// remove them.
	/// </summary>
	private void OnEnable()
	{
		if(GameStatus.haveInternetConnection)
		{
			InAppPurchaseHandler.BillingSupported += BillingSupportedHandler;
			InAppPurchaseHandler.BillingNotSupported += BillingNotSupportedHandler;
			InAppPurchaseHandler.InventorySucceeded += InventorySucceededHandler;
			InAppPurchaseHandler.InventoryFailed += InventoryFailedHandler;
			InAppPurchaseHandler.ConsumePurchaseSucceeded += ConsumePurchaseSucceededHandler;
			InAppPurchaseHandler.ConsumePurchaseFailed += ConsumePurchaseFailedHandler;
		}
	}

	private void OnDestroy()
	{
		if(GameStatus.haveInternetConnection)
		{
			InAppPurchaseHandler.BillingSupported -= BillingSupportedHandler;
			InAppPurchaseHandler.BillingNotSupported -= BillingNotSupportedHandler;
			InAppPurchaseHandler.InventorySucceeded -= InventorySucceededHandler;
			InAppPurchaseHandler.InventoryFailed -= InventoryFailedHandler;
			InAppPurchaseHandler.ConsumePurchaseSucceeded -= ConsumePurchaseSucceededHandler;
			InAppPurchaseHandler.ConsumePurchaseFailed -= ConsumePurchaseFailedHandler;
			
			FacebookActions.OnPublish -= HandleOnPublish;
		}
	}

	private void OnDisable()
	{
		if(GameStatus.haveInternetConnection)
		{
			InAppPurchaseHandler.BillingSupported -= BillingSupportedHandler;
			InAppPurchaseHandler.BillingNotSupported -= BillingNotSupportedHandler;
			InAppPurchaseHandler.InventorySucceeded -= InventorySucceededHandler;
			InAppPurchaseHandler.InventoryFailed -= InventoryFailedHandler;
			InAppPurchaseHandler.ConsumePurchaseSucceeded -= ConsumePurchaseSucceededHandler;
			InAppPurchaseHandler.ConsumePurchaseFailed -= ConsumePurchaseFailedHandler;
		}
	}

	private void ConsumePurchaseFailedHandler()
	{
	}

	private void ConsumePurchaseSucceededHandler(OnePF.Purchase purchase)
	{
	}

	private void InventoryFailedHandler()
	{
	}

	private void InventorySucceededHandler(OnePF.Inventory inventory)
	{
	}

	private void BillingNotSupportedHandler()
	{

	}

	private void BillingSupportedHandler()
	{

	}


	/// <summary>
	/// On resume, the child camera is switched off and on in the same call; a Camera must exist
	/// among the children.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if(!pause)
		{
			Camera c = GetComponentInChildren<Camera>();
			c.enabled =false;
			c.enabled =true;
		}
	}
	#endregion

	#region LOGIC

	public void CloseIfOpened()
	{
		if(microPopupHandlerTaille1.opened)
		{
			microPopupHandlerTaille1.ClosePopup();
		}
	}
	/// <summary>
	/// Unlike CloseIfOpened, this closes without checking whether the popup is open.
	/// </summary>
	public void PopOut()
	{
		microPopupHandlerTaille1.ClosePopup();
	}
	
	/// <summary>
	/// Zero or negative fuel does nothing, so a game is never started on an empty tank.
	/// </summary>
	public void GoPlay()
	{ 
		if(GameStatus.fuel > 0)
		{
			StartCoroutine(PlateauDisapear());
		}
	}
	/// <summary>
	/// Fades to black, closes the popup and starts the game, then hides PlateauRoot after half a
	/// second and resets the fade a second later. GameObject.Find sees only active objects, so a
	/// hidden board is skipped.
	/// </summary>
	IEnumerator PlateauDisapear()
	{
		if(fadeToBlack)
		{
			fadeToBlack.ResetToBeginning();
			fadeToBlack.PlayForward();
		}
		PopOut();
		popupPreGameHandler.PlayDirect();
		yield return new WaitForSeconds(0.5F);
		
		if(GameObject.Find("PlateauRoot"))
		{
			GameObject.Find("PlateauRoot").SetActive(false);
		}
		
		yield return new WaitForSeconds(1F);
		if(fadeToBlack)
		{
			fadeToBlack.ResetToBeginning();
		}
	}
	
	public static void CheckFuelPopUpStatic()
	{
		instance.CheckFuelPopUp();
	}

	/// <summary>
	/// Compares gold to the first fuel item's price. For example, 50 gold against 80 opens the bank
	/// popup instead of the purchase confirmation. A ShopHandler with at least one fuel item must
	/// exist.
	/// </summary>
	public void HandleDirectBuyClick()
	{
		ShopHandler sh = FindObjectOfType<ShopHandler>();

		if(GameStatus.gold >= sh.listFuelItems[0].price)
		{
			PopOut();			
			alertPopup.PopChoosenPopup(fuelBuyValidation, true, 0F);
			fuelBuyValidation.GetComponentInChildren<ShopCategory>().originShop = ShopHandler.OriginShop.LowFuel;

		}
		else
		{
			PopOut();
			alertPopup.PopChoosenPopup(goToBank, true, 0F);
		}
	}
	
	/// <summary>
	/// The empty-tank test comes first. With lowFuel at 20: fuel 0 shows the no-fuel alert, 15
	/// shows the low-fuel alert, 30 starts the game.
	/// </summary>
	public void CheckFuelPopUp()
	{
		Debug.LogError("CheckFuelPopUp");
		if(GameStatus.fuel <= 0)
		{
			StartCoroutine(CoroutineNoFuel());
		}
		else if (GameStatus.fuel <= GameStatus.lowFuel)
		{
			StartCoroutine(CoroutineLowFuel()); 
		}
		else
		{
			GoPlay();
			PopOut();
		}
	}
	
	/// <summary>
	/// Does nothing when internet is already reachable. Otherwise it blocks input with a collider
	/// and polls each frame until the ping times out or the check completes, then waits for the
	/// wait popup's opening tween before closing it. A regained connection refreshes all prices
	/// through the null argument.
	/// </summary>
	public IEnumerator CheckInternetAndPopWaitingPopup()
	{
		if(!SQ.API.Infos.internetReachable)
		{
			waitPopupHandler.PopChoosenPopup(waitPopup, true, 0F);
			inputInterceptor.enabled = true;
			SQ.API.Network.CheckInternet();
			
			while (!SQ.API.Infos.pingHasTimeOut && !SQ.API.Infos.connectionHasBeenChecked)
			{
				yield return null;
			}
			while (waitPopupHandler.tweenIN.enabled)
			{
				yield return null;
			}
			
			waitPopupHandler.ClosePopup();
			inputInterceptor.enabled = false;
			
			if(SQ.API.Infos.internetReachable)
			{	
				Debug.LogError("Internet récupéré, MajPrice");
				HUDMajValue.UpdatePrices(null);
			}
			else
			{
				Debug.LogError("Toujours pas internet => need changer la popup");
			}
		}
		yield return null;
	}
	
	public IEnumerator CoroutineLowFuel()
	{
		// Yielding the started coroutine waits for the whole internet check, so the purchase
		// button below reflects its result.
		yield return StartCoroutine(CheckInternetAndPopWaitingPopup());
		PopChoosenPopup(panelAlertFuel);
		
		videoFuelFiller.CheckVideoAvailable();
		
		EventDelegate goPlayDelegate = new EventDelegate();
		EventDelegate closePlayDelegate = new EventDelegate();

		// Delegates are bound by method name, so renaming GoPlay or ClosePopUp breaks the X button
		// without a compile error.
		goPlayDelegate.Set(this, "GoPlay");
		closePlayDelegate.Set(this, "ClosePopUp");
		if(XFuelRoot != null)
		{
			if(XFuelButton != null)
			{
				// Cleared first so reopening the alert does not stack the previous delegates; here
				// the X starts play and then closes the popup.
				XFuelButton.onClick.Clear();
				XFuelButton.onClick.Add(goPlayDelegate);
				XFuelButton.onClick.Add(closePlayDelegate);
			}
			XFuelCross.SetActive(false);
			XFuelText.SetActive(true);
		}
		
		PopupAlertFuel paf = panelAlertFuel.GetComponent<PopupAlertFuel>();
		FuelBackgroundCalculator fuelCalculator =  (FuelBackgroundCalculator)FindObjectOfType(typeof(FuelBackgroundCalculator));

		if(SQ.API.Infos.internetReachable)
		{
			paf.purchaseButton.SetActive(true);
		}
		else
		{
			paf.purchaseButton.SetActive(false);
		}

		paf.standardText.GetComponent<UILabel>().text = "ATTENTION !\nVOUS N'AVEZ PLUS\nQUE " + GameStatus.fuel +" LITRES !";
		// Reads the remaining time from a FuelBackgroundCalculator in the scene, which must exist.
		paf.timerText.GetComponent<UILabel>().text = "+"+FuelBackgroundCalculator.addingFuel + "L DANS " + fuelCalculator.timeLeftLabel.text;

		HUDMajValue.UpdatePrices(paf.values);
		HUDMajValue.UpdateTxtAll(paf.values);
	}
	
	public IEnumerator CoroutineNoFuel()
	{
		yield return StartCoroutine(CheckInternetAndPopWaitingPopup());
		
		Debug.Log("NO FUEL MODAFACKA");
		PopChoosenPopup(panelAlertFuel);

		videoFuelFiller.CheckVideoAvailable();
		
		EventDelegate goPlayDelegate = new EventDelegate();
		// With an empty tank, the X button only closes the popup and shows a cross instead of the
		// text, so play cannot start from here.
		goPlayDelegate.Set(this, "ClosePopUp");

		if(XFuelButton != null)
		{
			XFuelButton.onClick.Clear();
			XFuelButton.onClick.Add(goPlayDelegate);
		}
		XFuelCross.SetActive(true);
		XFuelText.SetActive(false);
		
		FuelBackgroundCalculator fuelCalculator =  (FuelBackgroundCalculator)FindObjectOfType(typeof(FuelBackgroundCalculator));
		
		PopupAlertFuel paf = panelAlertFuel.GetComponent<PopupAlertFuel>();
		paf.standardText.GetComponent<UILabel>().text = "VOUS N'AVEZ PLUS\nD'ESSENCE !";
		paf.timerText.GetComponent<UILabel>().text = " +"+FuelBackgroundCalculator.addingFuel + "L DANS " + fuelCalculator.timeLeftLabel.text;

		if(SQ.API.Infos.internetReachable)
		{
			paf.purchaseButton.SetActive(true);
		}
		else
		{
			paf.purchaseButton.SetActive(false);
		}
		HUDMajValue.UpdatePrices(paf.values);
		HUDMajValue.UpdateTxtAll(paf.values);
	}
	
	//Simple fonction to propagate click from an UIButton to another
	public void PropagClick(UIButton otherButton)
	{
		// Runs each of the other button's delegates in list order.
		foreach(EventDelegate e in otherButton.onClick)
		{
			e.Execute();
		}
	}

	public void PopChoosenPopup(GameObject newPopUp)
	{
		microPopupHandlerTaille1.PopChoosenPopup(newPopUp, true, 0F);
	}
	//Simple fonction to close top pop-up
	public void ClosePopUp()
	{
		microPopupHandlerTaille1.ClosePopup();
	}
	
	void TurnOffPanels()
	{
		panelAlertFuel.SetActive(false);
		panelLogin.SetActive(false);
	}
	#endregion
}
