using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A blank coupon card of the shop, showing its number.
/// </summary>
public class BlankCouponInfo : MonoBehaviour
{
	public Text numberText;

	public void UpdateInfo(int number)
	{
		numberText.text = number.ToString();
	}
}
