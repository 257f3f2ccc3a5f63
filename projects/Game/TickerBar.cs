/*
 * Runs a news ticker on ScrollRect that scrolls to the left. Init subscribes to events, requests
 * news and builds one hidden template for each score or text news item. Update moves the content
 * each frame and adds template clones to whichever end runs short. It also destroys clones that
 * have left the view, cycling through templates with a start index and an end index that wrap
 * around. A "RefreshNews" event rebuilds the templates.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using CalteTro.EventSystem;
using CalteTro;
using LorvoLor;
using GalmeVan.Server.Results;

public class TickerBar : ScrollRect {
	public bool includeCompetition = false;
	public bool includeFixture = false;
	private RectTransform _rectTransform;
	protected RectTransform rectTransform {
		get {
			if(_rectTransform == null) {
				_rectTransform = GetComponent<RectTransform>();
			}
			return _rectTransform;
		}
	}
	/// <summary>
	/// itemTypeStart is the template index of the first clone in content; itemTypeEnd is the index
	/// the next appended clone will use.
	/// </summary>
	private int itemTypeStart = 0;
	private int itemTypeEnd = 0;
	private float timeSinceRefresh = 0.0f;
	public float scrollSpeed = 50;
	[HideInInspector]
	public bool initOnAwake = true;
	private List<RectTransform> prefabItems = new List<RectTransform>();
	/// <summary>
	/// Content shift caused by adding or removing items at the start; a nonzero value makes OnDrag
	/// restart the drag.
	/// </summary>
	private Vector2 dragOffset = Vector2.zero;
	private bool init = false;
	/// <summary>
	/// Set when the flags bundle changes, so that the next cleanup pass destroys the clones still
	/// in range.
	/// </summary>
	private bool forceResourceUpdate = false;
	void Awake () { if (!Application.isPlaying) return;
		Init(); }
	public void Init() {
		init = true;
		Events.instance.AddListener<GameEvent> (OnGameEvent);
		TorriTroManagerUnity.Instance.RefreshNews (includeCompetition, includeFixture);
		UpdateNews();
	}
	protected override void OnDestroy() {
		Events.instance.RemoveListener<GameEvent> (OnGameEvent);
	}
	protected void OnGameEvent(GameEvent ge) {
		if (ge.EventName == "RefreshNews") {
			UpdateNews();
		}
		else if (ge.EventName == "DynamicResourceChanged" && ge.EventParameter == "flags_" + TorriTroManagerUnity.Instance.AppId) {
			forceResourceUpdate = true;
			UpdateNews();
		}
	}
	private void UpdateNews()
	{
		foreach (RectTransform item in prefabItems) {
			GameObject.Destroy(item.gameObject);
		}
		prefabItems.Clear();
		itemTypeStart = itemTypeEnd = 0;
		if(TorriTroManagerUnity.Instance.News != null) {
			foreach(INewsItem newsItem in TorriTroManagerUnity.Instance.News) {
				RectTransform rt = CreateNewsPrefab(newsItem);
				if(rt != null) {
					prefabItems.Add(rt);
				}
			}
		}
	}
	private RectTransform CreateNewsPrefab(INewsItem newsItem)
	{
		// Score items fill named children with a name, a score and a randomly oriented flag; text
		// items set the root Text; other types return null and are skipped.
		if (newsItem.GetNewsItemType () == NewsItemType.score) {
			ScoreNewsItem scoreItem = newsItem as ScoreNewsItem;
			GameObject go = (GameObject) Object.Instantiate(Resources.Load("prefabs/ScoreNews"));
			GameObject playerName = go.transform.FindChild("PlayerName").gameObject;
			if(playerName) {
				Text txt = playerName.GetComponent<Text>();
				txt.text = scoreItem.playerName;
			}
			GameObject score = go.transform.FindChild("Score").gameObject;
			if(score) {
				Text txt = score.GetComponent<Text>();
				txt.text = scoreItem.score.ToString();
			}
			GameObject flag = go.transform.FindChild("PlayerFlag").gameObject;
			if(flag) {
				Image img = flag.GetComponent<Image>();
				string orient = (Random.value > 0.5) ? "flag_a" : "flag_b";
				img.sprite = ResourceManagerUnity.Instance.Load<Sprite>("flags_"+TorriTroManagerUnity.Instance.AppId, "Flags", scoreItem.team.ToLower(), orient, "png");
			}
			// Templates stay inactive; only the clones made in InstantiateNextItem are activated.
			go.SetActive(false);
			return go.transform as RectTransform;
		} else if (newsItem.GetNewsItemType () == NewsItemType.text) {
			TextNewsItem textItem = newsItem as TextNewsItem;
			GameObject go = (GameObject) Object.Instantiate(Resources.Load ("prefabs/TextNews"));
			if(go) {
				Text txt = go.GetComponent<Text>();
				txt.text = textItem.message;
			}
			go.SetActive(false);
			return go.transform as RectTransform;
		}
		return null;
	}
	void Update()
	{
		if (!Application.isPlaying || !init) return;
		// The content's right edge is its width plus its negative x offset. If that edge falls
		// short of the view width, a clone is appended; otherwise a clone is prepended while the
		// content has moved left by less than half the view width.
		if (GetDimension (content.sizeDelta) - GetDimension (content.localPosition) * OneOrMinusOne () < GetDimension (rectTransform.sizeDelta) && prefabItems.Count > 0) {
			NewItemAtEnd ();
		} else if (GetDimension (content.localPosition) * OneOrMinusOne () < GetDimension (rectTransform.sizeDelta) * 0.5f && prefabItems.Count > 0) {
			NewItemAtStart ();
		} else {
			foreach (RectTransform item in content) {
				if(!item.gameObject.activeSelf) continue;
				// GetPos is how far the item lies left of the view. Past one view width, the item
				// is dropped from the start and the content shifts right to keep the other items
				// still. Below -(view width + item size), it is dropped from the end.
				if (GetPos (item) > GetDimension (rectTransform.sizeDelta)) {
					Destroy(item.gameObject);
					content.localPosition -= (Vector3) GetVector (GetSize (item));
					dragOffset -= GetVector (GetSize (item));
					Add (ref itemTypeStart);
				} else if (GetPos(item) < -(GetDimension(rectTransform.sizeDelta) + GetSize(item))) {
					Destroy(item.gameObject);
					Subtract(ref itemTypeEnd);
				} else if (forceResourceUpdate) {
					Destroy(item.gameObject);
					Subtract(ref itemTypeEnd);
				}
			}
			forceResourceUpdate = false;
		}
		content.localPosition = content.localPosition - new Vector3 (scrollSpeed, 0, 0) * Time.deltaTime;
		timeSinceRefresh += Time.deltaTime;
		// News is requested again once more than ten seconds have passed.
		if (timeSinceRefresh > 10.0f) {
			TorriTroManagerUnity.Instance.RefreshNews(includeCompetition, includeFixture);
			timeSinceRefresh = 0.0f;
		}
	}
	/// <summary>
	/// The start index is stepped back first so that it names the new first clone. The content is
	/// moved left by the clone's size to keep the existing items in place.
	/// </summary>
	RectTransform NewItemAtStart() {
		Subtract(ref itemTypeStart);
		RectTransform newItem = InstantiateNextItem (itemTypeStart);
		newItem.SetAsFirstSibling();
		content.localPosition = content.localPosition + (Vector3) GetVector (GetSize (newItem));
		dragOffset += GetVector (GetSize (newItem));
		return newItem;
	}
	/// <summary>
	/// Uses the end index and then advances it, so appends walk through the templates in order.
	/// </summary>
	RectTransform NewItemAtEnd() {
		RectTransform newItem = InstantiateNextItem (itemTypeEnd);
		Add (ref itemTypeEnd);
		return newItem;
	}
	RectTransform InstantiateNextItem(int itemType) {
		if(prefabItems.Count == 0) return null;
		RectTransform item = Instantiate (prefabItems [itemType]);
		item.name = prefabItems [itemType].name;
		item.transform.SetParent (content.transform, false);
		item.gameObject.SetActive (true);
		return item;
	}
	public override void OnBeginDrag(PointerEventData eventData) {
		dragOffset = Vector2.zero;
		base.OnBeginDrag (eventData);
	}
	/// <summary>
	/// Ending and then restarting a drag after the content has shifted makes ScrollRect take its
	/// start point from the shifted position.
	/// </summary>
	public override void OnDrag(PointerEventData eventData) {
		if (dragOffset != Vector2.zero) {
			OnEndDrag (eventData);
			OnBeginDrag (eventData);
			dragOffset = Vector2.zero;
		}
		base.OnDrag (eventData);
	}
	/// <summary>
	/// Wraps around prefabItems: with three templates, Subtract takes 0 to 2 and Add takes 2 to 0.
	/// </summary>
	void Subtract(ref int i){
		i -= 1;
		if (i == -1) {
			i = prefabItems.Count - 1;
		}
	}
	void Add(ref int i){
		i += 1;
		if (i == prefabItems.Count) {
			i = 0;
		}
	}
	/// <summary>
	/// Needs a LayoutElement on the item and a HorizontalLayoutGroup on the content.
	/// </summary>
	protected float GetSize(RectTransform item) {
		return item.GetComponent<LayoutElement>().minWidth + content.GetComponent<HorizontalLayoutGroup>().spacing;
	}
	protected float GetDimension(Vector2 vector) {
		return vector.x;
	}
	protected Vector2 GetVector(float value) {
		return new Vector2 (-value, 0);
	}
	protected float GetPos(RectTransform item) {
		return -item.transform.localPosition.x - content.localPosition.x;
	}
	protected int OneOrMinusOne () {
		return -1;
	}
}
