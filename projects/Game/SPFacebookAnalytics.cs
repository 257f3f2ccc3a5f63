/*
 * Static helpers that turn game events into Facebook SDK app events. Each method builds a fresh
 * parameter dictionary with fb_ keys and passes it to FB.AppEvents.LogEvent, along with an event
 * name and an optional value to sum. Booleans are sent as integer flags of 1 or 0. Methods with an
 * amount pass it as the summed value, and most of them default currency to USD; events without an
 * amount pass null. LogEvent forwards any name and parameters unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Strings below are named : 
/// logEvent = FB Event Name
/// valueToSum = you logged amount
/// parameters = your Custom Parameters of the Event.
/// </summary>

public static class SPFacebookAnalytics
{
	/// <summary>
	/// Forwards straight to FB.ActivateApp with no parameters.
	/// </summary>
	public static void ActivateApp ()
	{
		FB.ActivateApp ();
	}

	public static void AchievedLevel (int level)
	{
		// Level goes in as an int parameter rather than as the summed value.
		var eventParameters = new Dictionary<string, object> ();
		eventParameters ["fb_level"] = level;
		FB.AppEvents.LogEvent ("fb_mobile_level_achieved", null, eventParameters);
	}

	public static void AddedPaymentInfo (bool IsPaymentInfoAvailable)
	{
		var eventParameters = new Dictionary<string, object> ();
		// The flag is 1 when payment info is available and 0 otherwise, so true sends
		// fb_payment_info_available = 1.
		int paymentInfoFlag = 0;
		if (IsPaymentInfoAvailable) {
			paymentInfoFlag = 1;
		}
		eventParameters ["fb_payment_info_available"] = paymentInfoFlag;
		FB.AppEvents.LogEvent ("fb_mobile_add_payment_info", null, eventParameters);
	}

	public static void AddedToCart (float price, string id, string type, string currency = "USD")
	{
		var eventParameters = new Dictionary<string, object> ();
		eventParameters ["fb_content_id"] = id;
		eventParameters ["fb_content_type"] = type;
		eventParameters ["fb_currency"] = currency;
		// Price is the value to sum, so AddedToCart(2.5f, "sword", "item") logs 2.5 with
		// fb_currency USD.
		FB.AppEvents.LogEvent ("fb_mobile_add_to_cart", price, eventParameters);
	}

	public static void AddedToWishlist (float price, string id, string type, string currency = "USD")
	{
		var eventParameters = new Dictionary<string, object> ();
		eventParameters ["fb_content_id"] = id;
		eventParameters ["fb_content_type"] = type;
		eventParameters ["fb_currency"] = currency;
		FB.AppEvents.LogEvent ("fb_mobile_add_to_wishlist", price, eventParameters);
	}

	public static void CompletedRegistration (string RegistrationMethod)
	{
		var eventParameters = new Dictionary<string, object> ();
		eventParameters ["fb_registration_method"] = RegistrationMethod;
		FB.AppEvents.LogEvent ("fb_mobile_complete_registration", null, eventParameters);
	}

	/// <summary>
	/// IsIsSuccsessed becomes fb_success 1 or 0 alongside the content id, and no value is summed.
	/// </summary>
	public static void CompletedTutorial (bool IsIsSuccsessed, string ContentId)
	{
		var eventParameters = new Dictionary<string, object> ();
		int successFlag = 0;
		if (IsIsSuccsessed) {
			successFlag = 1;
		}

		eventParameters ["fb_success"] = successFlag;
		eventParameters ["fb_content_id"] = ContentId;
		FB.AppEvents.LogEvent ("fb_mobile_tutorial_completion", null, eventParameters);
	}

	/// <summary>
	/// Adds the item count and a 1/0 payment flag to the cart parameters. Price is summed as given,
	/// so InitiatedCheckout(9.99f, 3, ...) logs 9.99 with fb_num_items 3, not 29.97.
	/// </summary>
	public static void InitiatedCheckout (float price, int itemsCount, string ContentType, string ContentId, bool IsPaymentInfoAvailable, string Currency = "USD")
	{
		var eventParameters = new Dictionary<string, object> ();
		int paymentInfoFlag = 0;
		if (IsPaymentInfoAvailable) {
			paymentInfoFlag = 1;
		}

		eventParameters ["fb_content_type"] = ContentType;
		eventParameters ["fb_content_id"] = ContentId;
		eventParameters ["fb_num_items"] = itemsCount;
		eventParameters ["fb_payment_info_available"] = paymentInfoFlag;
		eventParameters ["fb_currency"] = Currency;

		FB.AppEvents.LogEvent ("fb_mobile_initiated_checkout", price, eventParameters);
	}

	/// <summary>
	/// Same shape as InitiatedCheckout but without the payment flag, and price is summed regardless
	/// of itemsCount.
	/// </summary>
	public static void Purchased (float price, int itemsCount, string ContentType, string ContentId, string Currency = "USD")
	{
		var eventParameters = new Dictionary<string, object> ();
		eventParameters ["fb_num_items"] = itemsCount;
		eventParameters ["fb_content_type"] = ContentType;
		eventParameters ["fb_content_id"] = ContentId;
		eventParameters ["fb_currency"] = Currency;

		FB.AppEvents.LogEvent ("fb_mobile_purchase", price, eventParameters);
	}

	public static void Rated (int Rating, string ContentType, string ContentId, int MaxRating)
	{
		var eventParameters = new Dictionary<string, object> ();
		eventParameters ["fb_content_type"] = ContentType;
		eventParameters ["fb_content_id"] = ContentId;
		eventParameters ["fb_max_rating_value"] = MaxRating;
		// Rating is cast to float and becomes the summed value, while MaxRating travels as a
		// parameter; Rated(4, ..., 5) logs 4.0 with fb_max_rating_value 5.
		FB.AppEvents.LogEvent ("fb_mobile_rate", (float)Rating, eventParameters);
	}

	public static void Searched (string ContentType, string SearchString, bool IsIsSuccsessed)
	{
		var eventParameters = new Dictionary<string, object> ();
		int successFlag = 0;
		if (IsIsSuccsessed) {
			successFlag = 1;
		}
		eventParameters ["fb_content_type"] = ContentType;
		// The search text is sent verbatim, and success becomes 1 or 0.
		eventParameters ["fb_search_string"] = SearchString;
		eventParameters ["fb_success"] = successFlag;
		FB.AppEvents.LogEvent ("fb_mobile_search", null, eventParameters);
	}

	public static void SpentCredits (float credit, string ContentType, string ContentId)
	{
		var eventParameters = new Dictionary<string, object> ();
		eventParameters ["fb_content_type"] = ContentType;
		eventParameters ["fb_content_id"] = ContentId;
		// Credits are summed with no currency parameter attached.
		FB.AppEvents.LogEvent ("fb_mobile_spent_credits", credit, eventParameters);
	}

	public static void UnlockedAchievement (string Describtion)
	{
		var eventParameters = new Dictionary<string, object> ();
		// Describtion is the only parameter, and nothing is summed.
		eventParameters ["fb_description"] = Describtion;
		FB.AppEvents.LogEvent ("fb_mobile_achievement_unlocked", null, eventParameters);
	}

	/// <summary>
	/// Passes the name, optional sum and parameters through untouched for events that the typed
	/// helpers don't cover; the sum and parameters both default to null.
	/// </summary>
	public static void LogEvent (string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
	{
		FB.AppEvents.LogEvent (logEvent, valueToSum, parameters);
	}

	public static void ViewedContent (float price, string ContentType, string ContentId, string Currency = "USD")
	{
		var eventParameters = new Dictionary<string, object> ();
		eventParameters ["fb_content_type"] = ContentType;
		eventParameters ["fb_content_id"] = ContentId;
		eventParameters ["fb_currency"] = Currency;
		// Same shape as AddedToCart, with price summed and currency defaulting to USD.
		FB.AppEvents.LogEvent ("fb_mobile_content_view", price, eventParameters);
	}

}
