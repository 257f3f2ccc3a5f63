/*
 * Shop item detail panel. setType must be called before UpdateInfo or applyPurchase, because the
 * type builds the PlayerPrefs trial key and is the value checked against active purchases. While
 * an item's trial is unused, only the Try button is shown. After that the Buy button appears,
 * drawn as active only when the user is logged in, the item is not already active and the coins
 * cover the cost. applyPurchase charges coins unless the trial is being used, records the trial,
 * closes the dialogue, activates the item and raises the matching purchase event.
 */
using UnityEngine;
using CalteTro;
using CalteTro.EventSystem;

public class ShopInfo : MonoBehaviour 
{
	private ShopList.TPurchase type;
	public UnityEngine.UI.Text titleText;
	public UnityEngine.UI.Text descriptionText;
	public UnityEngine.UI.Text costText;
	public UnityEngine.UI.Image itemImage;
	public GameObject buyButton;
	public GameObject tryButton;
	public Sprite activeButton;
	public Sprite notActiveButton;

	private int coinCost;
	private ActivePurchases actPurchases;

	// Use this for initialization
	void Start ()
	{
		actPurchases = GameObject.FindGameObjectWithTag ("ActivePurchases").GetComponent<ActivePurchases> ();
	}

	public void UpdateInfo (string title, string description, Sprite image, int cost)
	{
		titleText.text = title;
		descriptionText.text = description;
		itemImage.sprite = image;
		coinCost = cost;
		costText.text = coinCost.ToString ();
		// UpdateInfo can be called before Start has run, so the ActivePurchases lookup is repeated
		// here.
		if (actPurchases == null)
		{
			actPurchases = GameObject.FindGameObjectWithTag ("ActivePurchases").GetComponent<ActivePurchases> ();
		}

		// The trial is available while the key "<type>_trial_used" is absent from PlayerPrefs.
		bool isTrial = !PlayerPrefs.HasKey (type.ToString () + "_trial_used");
		if (isTrial)
		{
			buyButton.SetActive (false);
			tryButton.SetActive (true);
		}
		else
		{
			tryButton.SetActive (false);
			buyButton.SetActive (true);

			bool buyable = false;
			if (AccountManagerUnity.Instance.IsLoggedIn)
			{
				buyable = !actPurchases.isPurchaseActive (type) && !(AccountManagerUnity.Instance.Coins < coinCost);
			}
		
			buyButton.GetComponent<UnityEngine.UI.Image> ().sprite = buyable 
				? activeButton
				: notActiveButton;
		}
	}

	// Update is called once per frame
	void Update () 
	{
	}

	public void setType (ShopList.TPurchase t)
	{
		type = t;
	}

	public void applyPurchase ()
	{
		// Allowed only when the item is not already active and either the trial is unused or the
		// user is logged in with enough coins.
		if (!actPurchases.isPurchaseActive (type)
		    && ((AccountManagerUnity.Instance.Coins >= coinCost && AccountManagerUnity.Instance.IsLoggedIn)
		    || !PlayerPrefs.HasKey (type.ToString () + "_trial_used")))
		{
			// Coins are deducted only once the trial has been used, so the first use is free even
			// for a logged-in user.
			if (AccountManagerUnity.Instance.IsLoggedIn && PlayerPrefs.HasKey (type.ToString () + "_trial_used"))
			{
				Events.instance.Raise (new GameEvent ("SubstractCoins", coinCost.ToString ()));
			}

			// Setting the key here turns any later use into a paid purchase.
			PlayerPrefs.SetInt (type.ToString () + "_trial_used", 1);
			Events.instance.Raise (new GameEvent ("CloseDialogue"));
			actPurchases.SetActivatePurchase (type, true);

			// DOUBLE_SCORE and PERFECT_ZONE raise the events Points listens for. PENALTY_SPOT
			// raises "PerfectPositionPurchase". Any other type raises no event.
			switch (type)
			{
				case ShopList.TPurchase.DOUBLE_SCORE:
					Events.instance.Raise (new GameEvent ("DoubleScorePurchase"));
					break;

				case ShopList.TPurchase.EXTRA_BALL:
					Events.instance.Raise (new GameEvent ("ExtraBallPurchase"));
					break;

				case ShopList.TPurchase.PERFECT_ZONE:
					Events.instance.Raise (new GameEvent ("PerfectZonePurchase"));
					break;

				case ShopList.TPurchase.PENALTY_SPOT:
					Events.instance.Raise (new GameEvent ("PerfectPositionPurchase"));
					break;
			}
		}
	}
}
