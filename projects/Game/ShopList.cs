/*
 * Builds the shop screen's scrollable card grid for one of two tabs and switches between them.
 * Start and each tab click launch UpdateShop. It empties the content transform, then either
 * instantiates fixed in-game purchase cards from the constants here or waits for the server's
 * online shop items and adds one offer card per item. The tab handlers set the shared state field
 * before starting the coroutine, and UpdateShop reads it both before and after the server call, so
 * the last tab chosen decides what the grid ends up holding.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using GalmeVan.Managers;
using GalmeVan.Server.Results;

public class ShopList : MonoBehaviour
{
    /// <summary>
    /// Title, description and price for each in-game card; FillInGameContent picks one group by
    /// TPurchase value. Every listed price is 10.
    /// </summary>
    private const string DOUBLE_SCORE_TITLE = "SCORE X2";
	private const string DOUBLE_SCORE_DESCRIPTION = "Double the score of your next shot";
	private const int DOUBLE_SCORE_COST = 10;
	
    private const string EXTRA_BALL_TITLE = "EXTRA BALL X3";
	private const string EXTRA_BALL_DESCRIPTION = "Get 3 extra shots";
    private const int EXTRA_BALL_COST = 10;
		
	private const string PERFECT_ZONE_TITLE = "PERFECT ZONE";
	private const string PERFECT_ZONE_DESCRIPTION = "Increase size of the high scoring area between posts.";
	private const int PERFECT_ZONE_COST = 10;
	
	private const string PENALTY_SPOT_TITLE = "PENALTY SHOT";
	private const string PENALTY_SPOT_DESCRIPTION = "Take a shot from in front of the posts";
	private const int PENALTY_SPOT_COST = 10;
	
	private const string SERVER_ACTION_TITLE = "SERVER ACTION";
	private const string SERVER_ACTION_DESCRIPTION = "Send your score to the server";
	private const int SERVER_ACTION_COST = 10;
    
	/// <summary>
	/// Multiplier applied to each card's Content child local scale; a Content scale of 1 becomes
	/// about 0.562.
	/// </summary>
	private const float BASE_SCALE = 0.5622733f;
	private const float BASE_CELL_WIDTH = 280.0f;
	private const float BASE_CELL_HEIGHT_PERCENT = 0.6f;
	
	private const int STANDARD_OFFERS_COUNT = 4;
	
	#region ENUM
	/// <summary>
	/// Selects which branch UpdateShop builds. The field starts at IN_GAME, the zero member, so
	/// Start shows the in-game cards.
	/// </summary>
	private enum TState
	{
		IN_GAME	= 0,
		REAL_LIFE = 1,
	}
        
	public enum TPurchase
	{
		DOUBLE_SCORE	= 0,
		EXTRA_BALL	= 1,
		PERFECT_ZONE	= 2,
		PENALTY_SPOT = 3,
	}
	
	public enum TOffer
	{
		JERSEY	= 0,
		TICKETS	= 1,
		CAPS	= 2,
		SIGNED	= 3,
	}
	#endregion
	
	#region EXPOSED MEMBERS
	[Header("ScrollView")]
   	public Transform shopInfoPrefab;
   	public Transform offerInfoPrefab;
   	public Transform blankCouponPrefab;
	public Transform scrollView;
	public Transform content;
	public Text coinsText;
	
	[Header("Tabs")]
    public Transform inGameTab;
    public Transform realLifeTab;
    public Transform selectedTabParent;
    public Transform notSelectedTabsParent;
    
    [Header("Shop Background")]
    public Image centerBackgroundImage;
    public Sprite standardBackgroundSprite;
    public Sprite goldenBackgroundSprite;
    
    [Header("Shop Icons")]
    public Sprite doubleScoreSprite;
    public Sprite extraBallSprite;
    public Sprite perfectZoneSprite;
	public Sprite penaltySpotSprite;
    public Sprite serverActionSprite;
    #endregion

    #region PRIVATE MEMBERS
    GridLayoutGroup grid;
    /// <summary>
    /// Written by the tab click handlers and read by UpdateShop both before and after its server
    /// call.
    /// </summary>
    TState state;
    #endregion
	
    // Use this for initialization
    void Start ()
    {
        // Initialize
        StartCoroutine(UpdateShop());
    }

    // Update is called once per frame
    void Update ()
    {
    }

    #region COROUTINES
    IEnumerator UpdateShop()
    {
        // Shown on every rebuild; the in-game branch hides it again at its end.
        GameManager.Instance.ShowLoadingDialog(10f);
        
        // Clear grid content
	    CleanContent();
        
        // Realife tab
        if (state == TState.REAL_LIFE)
        {
            // Get offers
            var rpc = GameManager.Instance.Player.GetShopItems(Shop.ID_SHOP_ONLINE, null, 1);
		    // Suspends the coroutine until the RPC finishes; tab clicks can run meanwhile and
		    // change state.
		    yield return rpc.StartRpcCall();
            // The in-game tab was chosen while the call ran: its cards stay alone in the grid.
            if (state != TState.REAL_LIFE)
            {
                yield break;
            }
            
            // A ReturnData that is null or not a ShopItem[] yields null here, so no offer cards
            // are added, but the balance text is still updated.
            ShopItem[] offers = rpc.ReturnData as ShopItem[];
            
            if (offers != null)
            {
                // Show offers available
                for (int i = 0; i < offers.Length; i++)
                {
                    FillRealLifeContent(offers[i], BASE_SCALE);
                }
            }

            // Update player balance
            GameManager.Instance.Player.RefreshBalance();
            coinsText.text = "YOUR BALANCE: " + GameManager.Instance.Player.Balance.Amount;
        }
        else // InGame tab
        {
            // 1 - post
            FillInGameContent(TPurchase.DOUBLE_SCORE, BASE_SCALE);
			
			// 2 - post
            FillInGameContent(TPurchase.EXTRA_BALL, BASE_SCALE);
			
			// 3 - post
            FillInGameContent(TPurchase.PERFECT_ZONE, BASE_SCALE);
			
			// Hide loading dialog
            GameManager.Instance.HideLoadingDialog(1.0f);
        }
        
        yield return null;
    }
    #endregion
	
    #region PRIVATE METHODS
	
	// Clean content
	private void CleanContent()
	{
        // Remove all child elements
        for (int i = 0; i < content.childCount; i++)
        {
            // Destroy takes effect at the end of the frame, so childCount stays fixed during this
            // loop and indexing by i reaches every child once.
            Destroy(content.GetChild(i).gameObject);
        }
	}
	
    // Fill the content area with in game elements
    private void FillInGameContent(TPurchase type, float scale)
    {
        // The prefab's root must be a RectTransform or this cast throws. SetParent with false
        // keeps the prefab's local layout values instead of preserving its world position.
        RectTransform info = (RectTransform)Instantiate(shopInfoPrefab);
        info.SetParent(content, false);
        
        // Update info
        ShopInfo s = info.GetComponent<ShopInfo>();
        
        // A prefab without a ShopInfo component is left in the grid unconfigured.
        if (s)
        {
            s.setType(type);
            
            string title = string.Empty;
            string description = string.Empty;
            Sprite sprite = null;
            int cost = 0;
        
            // A value outside the four cases leaves empty texts, a null sprite and a cost of 0.
            switch ((TPurchase)type)
            {
                case TPurchase.DOUBLE_SCORE:
                    title = DOUBLE_SCORE_TITLE;
                    description = DOUBLE_SCORE_DESCRIPTION;
                    cost = DOUBLE_SCORE_COST;
                    sprite = doubleScoreSprite;
                    break;
                case TPurchase.EXTRA_BALL:
                    title = EXTRA_BALL_TITLE;
                    description = EXTRA_BALL_DESCRIPTION;
                    cost = EXTRA_BALL_COST;
                    sprite = extraBallSprite;
                    break;
                case TPurchase.PERFECT_ZONE:
                    title = PERFECT_ZONE_TITLE;
                    description = PERFECT_ZONE_DESCRIPTION;
                    cost = PERFECT_ZONE_COST;
                    sprite = perfectZoneSprite;
                    break;
                case TPurchase.PENALTY_SPOT:
                    title = PENALTY_SPOT_TITLE;
                    description = PENALTY_SPOT_DESCRIPTION;
                    cost = PENALTY_SPOT_COST;
                    sprite = penaltySpotSprite;
                    break;
            }
            
            // Update info
            s.UpdateInfo(title, description, sprite, cost);
            
            // Apply scale
            s.transform.FindChild("Content").transform.localScale *= scale;
        }

    }

    // Fill the content area with real life elements
    private void FillRealLifeContent(ShopItem item, float scale)
    {
		// Same construction as the in-game cards, but OfferInfo fills itself from the server item.
		RectTransform info = (RectTransform)Instantiate(offerInfoPrefab);
        info.SetParent(content, false);
        
        // Update info
        OfferInfo s = info.GetComponent<OfferInfo>();
        
        if (s)
        {
            // Update info
            s.UpdateInfo(item);
            
            // Apply scale
            s.transform.FindChild("Content").transform.localScale *= scale;
        }
    }
    
	// Fill blank coupon
	private void FillBlankCoupon(int number, float scale)
    {
		// Built like the other cards: the coupon number goes to BlankCouponInfo and the Content
		// child is scaled by the same factor.
		RectTransform info = (RectTransform)Instantiate(blankCouponPrefab);
        info.SetParent(content, false);
        
        BlankCouponInfo blankCoupon = info.GetComponent<BlankCouponInfo>();
        blankCoupon.UpdateInfo(number);
        
        // Apply scale
        info.FindChild("Content").transform.localScale *= scale;
	}
	
    #endregion

    #region PUBLIC METHODS
	// On in game clicked
    public void OnInGameTabClicked()
    {
        // Moving the tab transforms between the two parents is what marks the selected tab; the
        // background sprite changes with it.
        inGameTab.SetParent(selectedTabParent, false);
        realLifeTab.SetParent(notSelectedTabsParent, false);
        
        // Change background
        centerBackgroundImage.sprite = standardBackgroundSprite;
        
        // Update state
        state = TState.IN_GAME;
        
        // Every tab click starts a new coroutine without stopping any that is running; a real-life
        // rebuild adds no offers once this tab has been chosen during its server call.
        StartCoroutine(UpdateShop());
    }
    
	// On real life clicked
	public void OnRealLifeTabClicked()
    {
        // Mirror of OnInGameTabClicked with the golden background and the REAL_LIFE state.
        realLifeTab.SetParent(selectedTabParent, false);
        inGameTab.SetParent(notSelectedTabsParent, false);
        
        // Change background
        centerBackgroundImage.sprite = goldenBackgroundSprite;
        
        // Update state
        state = TState.REAL_LIFE;
        
        // The state is set first because UpdateShop reads it on its first step.
        StartCoroutine(UpdateShop());
    }
    #endregion
}
