/*
 * Shows an icon for each shop purchase in use during play and hides it again once the game signals
 * that the purchase is spent. Start registers four purchase types, each with its icon hidden and
 * its flag cleared. SetActivatePurchase shows an icon with an activation animation. Both it and
 * the game event handler hide icons by playing a deactivation animation and starting a coroutine
 * that clears the flag and hides the icon a second later, so the flag read by isPurchaseActive
 * stays true until that delay ends.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CalteTro.EventSystem;

public class ActivePurchases : MonoBehaviour {
    public GameObject doubleScoreImage;
    public GameObject extraBallImage;
    public GameObject perfectZoneImage;
    public GameObject perfectPositionImage;

    /// <summary>
    /// Keyed by purchase type. spurchase is a struct, so each change is made on a copy and written
    /// back through the indexer.
    /// </summary>
    private Dictionary<ShopList.TPurchase, spurchase> purchases;

	// Use this for initialization
	void Start () {
        Events.instance.AddListener<GameEvent>(OnGameEvent);

        purchases = new Dictionary<ShopList.TPurchase, spurchase>();

        spurchase item;
        item.icon = doubleScoreImage;
        item.active = false;
        doubleScoreImage.SetActive(false);
        purchases.Add(ShopList.TPurchase.DOUBLE_SCORE, item);

        item.icon = extraBallImage;
        item.active = false;
        extraBallImage.SetActive(false);
        purchases.Add(ShopList.TPurchase.EXTRA_BALL, item);

        item.icon = perfectZoneImage;
        item.active = false;
        perfectZoneImage.SetActive(false);
        purchases.Add(ShopList.TPurchase.PERFECT_ZONE, item);

        item.icon = perfectPositionImage;
        perfectPositionImage.SetActive(false);
        item.active = false;
        purchases.Add(ShopList.TPurchase.PENALTY_SPOT, item);
	}

    void OnDestroy()
    {
        Events.instance.RemoveListener<GameEvent>(OnGameEvent);
    }

	// Update is called once per frame
	void Update () {
	}

    public bool isPurchaseActive(ShopList.TPurchase type)
    {
        // Types not registered in Start count as active.
        if (!purchases.ContainsKey(type))
            return true;

        return purchases[type].active;
    }

    public void SetActivatePurchase(ShopList.TPurchase type, bool active)
    {
        // The indexer throws KeyNotFoundException for a type Start did not register.
        spurchase item = purchases[type];
        Animation anim = item.icon.GetComponent<Animation>();
        if (active)
        {
            item.active = true;
            item.icon.SetActive(true);
            purchases[type] = item;
            anim.Play("ShopItemActivation");
        }
        else
        {
            // Deactivation runs only for an icon that is currently shown; a hidden icon gets no
            // animation and no coroutine.
            if (item.icon.activeInHierarchy)
            {
                anim.Play("ShopItemDeactivation");
                StartCoroutine(RemoveItemAfterDelay(type));
            }
        }
    }

    protected void OnGameEvent(GameEvent ge)
    {
        switch(ge.EventName)
        {
            case "ShotResultEnd":
                {               
                    Array obj = Enum.GetValues(typeof(ShopList.TPurchase));
                    for (int i = 0; i < obj.Length; i++)
                    {
                        ShopList.TPurchase type = (ShopList.TPurchase)obj.GetValue(i);
                        // Extra ball is skipped here because its icon outlasts the shot and is
                        // removed on ExtraBallOver instead.
                        if (purchases.ContainsKey(type) && type != ShopList.TPurchase.EXTRA_BALL)
                        {
                            spurchase item = purchases[type];
                            if (item.icon.activeInHierarchy)
                            {
                                Animation anim = item.icon.GetComponent<Animation>();
                                anim.Play("ShopItemDeactivation");
                                StartCoroutine(RemoveItemAfterDelay(type));
                            }
                        }
                    }
                }
                break;
            case "ExtraBallOver":
                {
                    spurchase item = purchases[ShopList.TPurchase.EXTRA_BALL];
                    if (item.icon.activeInHierarchy)
                    {
                        Animation anim = item.icon.GetComponent<Animation>();
                        anim.Play("ShopItemDeactivation");
                        StartCoroutine(RemoveItemAfterDelay(ShopList.TPurchase.EXTRA_BALL));
                    }
                }
                break;
        }
    }

    private IEnumerator RemoveItemAfterDelay(ShopList.TPurchase type)
    {
        // Until the wait ends, the flag stays true and the icon stays shown while the deactivation
        // animation plays.
        yield return new WaitForSeconds(1f);

        spurchase item = purchases[type];
        item.active = false; 
        item.icon.SetActive(false);
        purchases[type] = item;
    }

    private struct spurchase
    {
        public bool active;
        public GameObject icon;
    }
}
