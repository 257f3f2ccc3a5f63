/*
 * Fills a shop offer panel from a ShopItem and handles its buy and dismiss buttons. UpdateInfo
 * must run before Purchase, because Purchase reads the stored item's price. Both buttons close the
 * panel through a CloseDialogue event.
 */
using UnityEngine;

using UnityEngine.UI;

using CalteTro;
using LorvoLor;
using CalteTro.EventSystem;
using GalmeVan.Server.Results;

public class OfferInfo : MonoBehaviour {

	public Text titleText;
	public Text descriptionText;
	public Text priceText;

    public GameObject buyButton;

    public Image icon;

    private ShopItem itemInfo;
	
	void Start () {
	
	}

    public void UpdateInfo(ShopItem info) {

        itemInfo = info;

        titleText.text = itemInfo.name;
        descriptionText.text = itemInfo.description;
        priceText.text = itemInfo.price.ToString();

        Competition competition = TorriTroManagerUnity.Instance.Competitions[TorriTroManagerUnity.Instance.SelectedCompetition];
        // The icon key joins the selected competition's id and the item name with an underscore,
        // so each competition can show its own art for the same item.
        icon.sprite = ResourceManagerUnity.Instance.Load<Sprite>(competition.competitionId + "_" + itemInfo.name, "Shop", itemInfo.name, "items_offer", "png");

        // Check if neccesary.
        bool affordable = AccountManagerUnity.Instance.IsLoggedIn && (AccountManagerUnity.Instance.Coins >= itemInfo.price);
        // Hidden when logged out or when coins fall below the price; coins equal to the price are
        // enough.
        buyButton.SetActive(affordable);
    }

    void Update () {
	
	}

    public void Purchase() {

        if (AccountManagerUnity.Instance.IsLoggedIn)
            Events.instance.Raise(new GameEvent(GameEvents.SubstractCoins, itemInfo.price.ToString()));

        // Close.
		Events.instance.Raise(new GameEvent(GameEvents.CloseDialogue));
	}

    public void Dismiss() {

        // Close.
        Events.instance.Raise(new GameEvent(GameEvents.CloseDialogue));
    }
}
