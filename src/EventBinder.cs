/*
 * On Awake, adds two click handlers to this object's UIEventTrigger. The first calls OpenCategory
 * on the scene's ShopHandler with this object's ShopCategory as source of the category and
 * originShop parameters. The second calls PopOut on the scene's PopupHandler.
 */
using UnityEngine;

public class EventBinder : MonoBehaviour {

	private UIEventTrigger eventTrigger;

	void Awake(){

		eventTrigger = GetComponent<UIEventTrigger>();

		// Order matters: the category handler has to be slot 0 and the close handler slot 1 for
		// the indices used below.
		BindOpenCategory();
		BindClosePopup();
	}

	private void BindOpenCategory()
	{
		ShopCategory shopCategory = GetComponent<ShopCategory>();
		ShopHandler shopHandler = Object.FindObjectOfType<ShopHandler>();

		// The handlers are reached by index, so onClick must be empty before Awake or slots 0 and
		// 1 point at other delegates.
		this.eventTrigger.onClick.Add(new EventDelegate());
		this.eventTrigger.onClick[0].target = shopHandler;
		this.eventTrigger.onClick[0].Set(shopHandler, "OpenCategory");
		this.eventTrigger.onClick[0].parameters = new EventDelegate.Parameter[]{new EventDelegate.Parameter(shopCategory, "category"), new EventDelegate.Parameter(shopCategory, "originShop")};
	}

	private void BindClosePopup()
	{
		PopupHandler popupHandler = Object.FindObjectOfType<PopupHandler>();

		this.eventTrigger.onClick.Add(new EventDelegate());
		this.eventTrigger.onClick[1].target = popupHandler;
		this.eventTrigger.onClick[1].Set(popupHandler, "PopOut");
	}
}
