// Stands in for Unity's UI (Canvas, UnityEngine.UI, UnityEngine.EventSystems) and the UI
// extensions' HorizontalScrollSnap: components that keep their values; nothing is drawn, and no
// UI is ever under the pointer.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public class Canvas : Behaviour { }
}

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text { get; set; } = "";
	}

	public class Image : MonoBehaviour
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class Toggle : MonoBehaviour
	{
		public bool isOn { get; set; }
	}

	public class LayoutElement : MonoBehaviour
	{
		public float minWidth { get; set; }
	}

	public class GridLayoutGroup : MonoBehaviour { }

	/// <summary>
	/// Each frame places its active children left to right (width: LayoutElement.minWidth, else
	/// the child's sizeDelta.x, plus spacing) and sizes itself to fit them.
	/// </summary>
	public class HorizontalLayoutGroup : MonoBehaviour
	{
		public float spacing { get; set; }

		void Update()
		{
			float x = 0;
			int n = 0;
			foreach (RectTransform child in transform)
			{
				if (!child.gameObject.activeSelf) continue;
				LayoutElement e = child.GetComponent<LayoutElement>();
				child.localPosition = new Vector3(x, child.localPosition.y, child.localPosition.z);
				x += (e != null ? e.minWidth : child.sizeDelta.x) + spacing;
				n++;
			}
			RectTransform t = (RectTransform)transform;
			t.sizeDelta = new Vector2(n > 0 ? x - spacing : 0, t.sizeDelta.y);
		}
	}

	/// <summary>A drag moves the content with the pointer from where the drag began.</summary>
	public class ScrollRect : MonoBehaviour
	{
		public RectTransform content;
		bool _dragging;
		Vector2 _pointerStart;
		Vector3 _contentStart;

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (content == null) return;
			_dragging = true;
			_pointerStart = eventData.position;
			_contentStart = content.localPosition;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!_dragging) return;
			Vector2 d = eventData.position - _pointerStart;
			content.localPosition = _contentStart + new Vector3(d.x, d.y, 0);
		}

		public virtual void OnEndDrag(PointerEventData eventData) { _dragging = false; }

		protected virtual void OnDestroy() { }
	}
}

namespace UnityEngine.UI.Extensions
{
	/// <summary>
	/// Pages are the children of the ScrollRect's content (else of this object), in order; keeps
	/// the current page.
	/// </summary>
	public class HorizontalScrollSnap : MonoBehaviour
	{
		public int CurrentPage { get; private set; }

		Transform Container
		{
			get
			{
				ScrollRect s = GetComponent<ScrollRect>();
				return s != null && s.content != null ? s.content : transform;
			}
		}

		public GameObject[] ChildObjects
		{
			get
			{
				List<GameObject> pages = new List<GameObject>();
				foreach (Transform child in Container) pages.Add(child.gameObject);
				return pages.ToArray();
			}
		}

		public void AddChild(GameObject page) { page.transform.SetParent(Container, false); }

		public void GoToScreen(int screenIndex)
		{
			if (screenIndex >= 0 && screenIndex < Container.childCount) CurrentPage = screenIndex;
		}

		public void JumpToChildObject(int index) { GoToScreen(index); }

		public void UnNextScreen() { GoToScreen(CurrentPage - 1); }
	}
}

namespace UnityEngine.EventSystems
{
	/// <summary>Always present; no UI is under any point.</summary>
	public class EventSystem
	{
		static readonly EventSystem _current = new EventSystem();
		public static EventSystem current { get { return _current; } }

		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { raycastResults.Clear(); }
	}

	public class PointerEventData
	{
		public PointerEventData(EventSystem eventSystem) { }
		public Vector2 position { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
	}
}
