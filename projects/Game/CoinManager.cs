/*
 * Keeps the on-screen coin count in step with the account's coin balance by reacting to game
 * events. A lazily created singleton listens from Start until it is destroyed. Coin events change
 * AccountManagerUnity's Coins, and some also push the change with SendCoinsChange. Each one ends
 * by writing the balance into the Text tagged CoinsText.
 */
using UnityEngine;
using UnityEngine.UI;
using CalteTro.EventSystem;
using CalteTro;
using GalmeVan;
using GalmeVan.Server;
using GalmeVan.Server.Results;

public class CoinManager : MonoBehaviour {
	private static CoinManager _instance;
	protected CoinManager() {}

	/// <summary>
	/// Looks for an existing component first, then for a scene object named "(singleton)
	/// CoinManager". Only if both are missing does it instantiate the Resources prefab at
	/// Prefabs/CoinManager. DontDestroyOnLoad keeps the found or created object across scene loads.
	/// </summary>
	public static CoinManager Instance {
		get {
			if (_instance == null) {
				_instance = (CoinManager)FindObjectOfType(typeof(CoinManager));
				if (_instance == null) {
					string singletonName = "(singleton) " + typeof(CoinManager).ToString();
					GameObject singleton = GameObject.Find(singletonName);
					if (singleton == null) {
						GameObject singletonPrefab = Resources.Load<GameObject>("Prefabs/CoinManager");
						singleton = Instantiate(singletonPrefab) as GameObject;
						singleton.name = singletonName;
					}
					_instance = singleton.GetComponent<CoinManager>();
					DontDestroyOnLoad(singleton);
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// Called upon application exit.
	/// </summary>
	public virtual void OnApplicationQuit() {
		_instance = null;
	}

	// Use this for initialization
	void Start () {
		Events.instance.AddListener<GameEvent>(OnGameEvent);
	}

	private void OnDestroy() {
		Events.instance.RemoveListener<GameEvent>(OnGameEvent);
	}

	void OnGameEvent (GameEvent e) {
		int coins;
		switch(e.EventName) {
		case "AddCoins": {
			// int.Parse throws on a non-integer parameter, and the balance is then left unchanged.
			coins = int.Parse (e.EventParameter);
			AccountManagerUnity.Instance.Coins += coins;
			UpdateCoinsAmount();
		}
			break;
		case "SubstractCoins": {
			coins = int.Parse (e.EventParameter);
			AccountManagerUnity.Instance.Coins -= coins;
			AccountManagerUnity.Instance.SendCoinsChange();
			UpdateCoinsAmount();
		}
			break;
		case "UpdateCoins": {
			UpdateCoinsAmount();
		}
			break;
		case "SendCoinsChange": {
			AccountManagerUnity.Instance.SendCoinsChange();
		}
			break;
		} // switch
	}

	// Update is called once per frame
	void Update () {
	}

	void UpdateCoinsAmount() {
		GameObject coinsObject = GameObject.FindGameObjectWithTag("CoinsText");
		if (coinsObject) {
			Text text = coinsObject.GetComponent<Text>();
			if (text) {
				text.GetComponent<Text>().text = AccountManagerUnity.Instance.Coins.ToString ();
			}
		}
	}
}
