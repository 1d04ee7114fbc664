/*
 * Drives the fuel alert's social and gold refills. A successful fuel-gain invite sends a replenish
 * request; its reply either refills fuel to the maximum, offers a retry popup whose button sends a
 * new invite, or logs an error. Each server listener is added just before its request and removed
 * in its own handler.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PopupAlertFuel : MonoBehaviour{

	#region ATTRIBUTES

	public GameObject standardText;
	public GameObject timerText;
	public GameObject inviteButton;
	public GameObject purchaseButton;
	public GameObject stationButton;
	public GameObject loadingIndicator;
	public HUDMajValue[] values;

	private FacebookInvitData datas;

	public PopupHandler popupHandler;
	public MicroPopupHandler popupAlert;
	public GameObject continueFacebookPanel;
	public MicroPopupHandler tryFBAgainPopUpHandler;
	public GameObject tryFBAgainPopUp;
	public UIButton tryFBAgainButton;

	#endregion

	#region PUBLIC MEMBERS

	private void Start()
	{
		// Subscribed in Start and removed in OnDestroy, so invites are handled while this object
		// exists, even when disabled.
		FacebookActions.OnInvit += HandleOnInvit;
	}

	private void OnEnable()
	{
		if (datas == null)
		{
			datas = tryFBAgainPopUp.GetComponentInChildren<FacebookInvitData>();
		}
	}

	private void OnDestroy()
	{
		FacebookActions.OnInvit -= HandleOnInvit;
	}

	/// <summary>
	/// Ignores invites of other types and failed invites, so only a successful fuel-gain invite
	/// reaches the server.
	/// </summary>
	private void HandleOnInvit(bool succes, FacebookActions.INVITATION_TYPE type, FBResult result)
	{
		if(type ==  FacebookActions.INVITATION_TYPE.FUEL_GAIN)
		{
			if(succes)
			{
				SimpleJSON.JSONNode node = SimpleJSON.JSON.Parse(result.Text);
				string date = DateTime.Now.ToUniversalTime().ToString("yyyy-M-d HH:mm:ss");
				// Subscribe before calling ReplenishFuel so a quick reply is not missed; the
				// handler unsubscribes itself.
				SQ.API.USER.OnReplenishFuelFinished += HandleOnReplenishFuelFinished;
				// The "to" node is passed as its serialized JSON text, while "request" is passed
				// as its plain value.
				SQ.API.USER.ReplenishFuel(date , node["to"].ToString(), node["request"].Value);
			}
		}
	}

	private void HandleOnReplenishFuelFinished(SimpleJSON.JSONNode node)
	{
		SQ.API.USER.OnReplenishFuelFinished -= HandleOnReplenishFuelFinished;
		if(node["code"].Value.Equals("user.updateFuel.friendsRequestAlready"))
		{
			// The final true makes the retry delegate one-shot; CleanCallBack removes it in the
			// other two outcomes.
			EventDelegate.Add(tryFBAgainButton.onClick, ClickInvit, true);
			Debug.LogWarning("Friend Already Invited, try another");
			popupHandler.ClosePopUp();
			tryFBAgainPopUpHandler.PopChoosenPopup(tryFBAgainPopUp, true, 0);
		}
		else if (node["status"].Value.Equals("true"))
		{
			Debug.LogWarning("Invitation Friend ok : Need Refuel");
			CleanCallBack();
			OnReplenishSucces();
		}
		else
		{
			CleanCallBack();
			Debug.LogError("Unknow error");
		}
	}

	public void CleanCallBack()
	{
		EventDelegate.Remove(tryFBAgainButton.onClick, ClickInvit);
	}
	
	public void OnReplenishSucces()
	{
		Debug.LogError("Launching level after invit");
		popupAlert.PopChoosenPopup(continueFacebookPanel, true, 0F);
		popupHandler.ClosePopUp();
		// The second argument is passed as true alongside the maximum fuel.
		FuelHandler.SetFuel(GameStatus.maxFuel, true);
	}

	public void ClickInvit()
	{
		// Starts a new fuel-gain invite, whose result comes back through HandleOnInvit.
		FacebookActions.instance.FBInvit(FacebookActions.INVITATION_TYPE.FUEL_GAIN, string.Empty, string.Empty);
	}

	/// <summary>
	/// Only registers the completion listener; it does not start a purchase itself.
	/// </summary>
	public void FillWithGold()
	{
		SQ.API.SHOP.OnBuyFuelFinished += HandleOnBuyFuelFinished;
	}

	private void HandleOnBuyFuelFinished ()
	{
		popupHandler.ClosePopUp();
		SQ.API.SHOP.OnBuyFuelFinished -= HandleOnBuyFuelFinished;
	}

	#endregion
}
