using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CalteTro;
using CalteTro.EventSystem;
using LorvoLor;

namespace GalmeVan.Managers
{
	/// <summary>
	/// The player's shop and coin balance.
	/// </summary>
	public class Player
	{
		public class PlayerBalance
		{
			public int Amount { get; internal set; }
		}

		/// <summary>
		/// One shop search: a coroutine yields on StartRpcCall(), then ReturnData holds the ShopItem[]
		/// (null when no answer came within Timeout seconds).
		/// </summary>
		public class ShopItemsCall
		{
			public const float Timeout = 10f;

			private List<string> _tags;
			private bool _answered;

			public object ReturnData { get; private set; }

			internal ShopItemsCall(List<string> tags)
			{
				_tags = tags;
			}

			public IEnumerator StartRpcCall()
			{
				Events.instance.AddListener<GameEvent>(OnGameEvent);
				TorriTroManagerUnity.Instance.RefreshShop(_tags);
				float start = Time.time;
				while (!_answered && Time.time - start < Timeout)
				{
					yield return null;
				}
				Events.instance.RemoveListener<GameEvent>(OnGameEvent);
				if (_answered)
				{
					ReturnData = TorriTroManagerUnity.Instance.Shop.ToArray();
				}
			}

			private void OnGameEvent(GameEvent ge)
			{
				if (ge.EventName == "RefreshShop")
				{
					_answered = true;
				}
			}
		}

		public PlayerBalance Balance { get; private set; }

		public Player()
		{
			Balance = new PlayerBalance();
		}

		/// <summary>
		/// The items of the shop shopId whose tags meet these; the server search has no pages.
		/// </summary>
		public ShopItemsCall GetShopItems(string shopId, List<string> tags, int page)
		{
			List<string> searchTags = tags == null ? new List<string>() : new List<string>(tags);
			searchTags.Add(shopId);
			return new ShopItemsCall(searchTags);
		}

		public void RefreshBalance()
		{
			AccountManagerUnity.Instance.RefreshAccountManager();
			Balance.Amount = AccountManagerUnity.Instance.Coins;
		}
	}
}
