// Stand-in for the Unity engine's UI, EventSystems and Events modules: the components the app's
// views bind, with their state and events and no drawing.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public class UnityEvent
	{
		[NonSerialized] List<UnityAction> calls = new List<UnityAction>();

		public void AddListener(UnityAction call) { calls.Add(call); }
		public void RemoveAllListeners() { calls.Clear(); }
		public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
	}

	[Serializable]
	public class UnityEvent<T0>
	{
		[NonSerialized] List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void RemoveAllListeners() { calls.Clear(); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }

	/// <summary>
	/// This event system reads no input and dispatches nothing, unlike Unity's, which routes
	/// pointer and keyboard input to handlers.
	/// </summary>
	public class EventSystem : UIBehaviour { }

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public Vector2 delta;

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public interface IEventSystemHandler { }
	public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public enum EventTriggerType
	{
		PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected,
		Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel
	}

	/// <summary>Hands each drag event it receives to its entries of that kind.</summary>
	public class EventTrigger : MonoBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[Serializable]
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		/// <summary>
		/// Only the four drag kinds ever reach Execute, so entries of any other kind, including the
		/// default PointerClick, never fire here; Unity's EventTrigger handles every kind.
		/// </summary>
		[SerializeField] List<Entry> m_Delegates = new List<Entry>();

		public List<Entry> triggers { get { return m_Delegates; } set { m_Delegates = value; } }

		void Execute(EventTriggerType id, BaseEventData eventData)
		{
			foreach (Entry entry in m_Delegates.ToArray())
				if (entry.eventID == id && entry.callback != null) entry.callback.Invoke(eventData);
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData) { Execute(EventTriggerType.InitializePotentialDrag, eventData); }
		public virtual void OnBeginDrag(PointerEventData eventData) { Execute(EventTriggerType.BeginDrag, eventData); }
		public virtual void OnDrag(PointerEventData eventData) { Execute(EventTriggerType.Drag, eventData); }
		public virtual void OnEndDrag(PointerEventData eventData) { Execute(EventTriggerType.EndDrag, eventData); }
	}

	/// <summary>Sends an event to every component of the target that handles it, as the event
	/// system does for a drag on that object.</summary>
	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static readonly EventFunction<IInitializePotentialDragHandler> initializePotentialDrag = (h, d) => h.OnInitializePotentialDrag((PointerEventData)d);
		public static readonly EventFunction<IBeginDragHandler> beginDragHandler = (h, d) => h.OnBeginDrag((PointerEventData)d);
		public static readonly EventFunction<IDragHandler> dragHandler = (h, d) => h.OnDrag((PointerEventData)d);
		public static readonly EventFunction<IEndDragHandler> endDragHandler = (h, d) => h.OnEndDrag((PointerEventData)d);

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			T[] handlers = target.GetComponents<T>();
			foreach (T handler in handlers)
			{
				if (handler is Behaviour && !((Behaviour)(object)handler).isActiveAndEnabled) continue;
				functor(handler, eventData);
			}
			return handlers.Length > 0;
		}
	}
}

namespace UnityEngine.UI
{
	public class CanvasRenderer : Component { }

	public class Graphic : UIBehaviour { }

	public class Text : Graphic
	{
		[SerializeField] string m_Text = "";
		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}

	public class RawImage : Graphic
	{
		[SerializeField] Texture m_Texture;
		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
	}

	public class Selectable : UIBehaviour { }

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
	}

	public class InputField : Selectable
	{
		[SerializeField] string m_Text = "";
		/// <summary>
		/// Setting text raises no change event, unlike Unity's InputField, whose text setter
		/// invokes onValueChanged.
		/// </summary>
		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}

	public class LayoutElement : UIBehaviour
	{
		[SerializeField] float m_PreferredWidth = -1, m_PreferredHeight = -1;
		public float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
		public float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
	}

	public class VerticalLayoutGroup : UIBehaviour { }

	/// <summary>There is no layout engine here, so a rebuild changes nothing.</summary>
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}

	/// <summary>Moves its content by each drag's delta on the axes it scrolls.</summary>
	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[SerializeField] RectTransform m_Content;
		[SerializeField] bool m_Horizontal = true, m_Vertical = true, m_Inertia = true;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		/// <summary>
		/// Inertia is stored but unused: the content stops when dragging stops, while Unity keeps
		/// it scrolling with decaying velocity.
		/// </summary>
		public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }

		public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }
		public virtual void OnBeginDrag(PointerEventData eventData) { }

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (m_Content == null) return;
			// The content moves without bounds, while Unity's default elastic movement pulls it
			// back inside the viewport.
			m_Content.anchoredPosition += new Vector2(m_Horizontal ? eventData.delta.x : 0, m_Vertical ? eventData.delta.y : 0);
		}

		public virtual void OnEndDrag(PointerEventData eventData) { }
	}
}
