/*
 * Snaps a ScrollRect's content to equal-sized pages along one axis. Awake turns off inertia,
 * records the content's starting position and, if the EventTrigger has no entries, wires the three
 * drag handlers. While dragging, OnDrag measures velocity; on drag end GetTargetPage picks a page
 * from a fast flick or from the nearest page. The CurrentPage setter turns that page into
 * TargetPosition, which Update eases toward each frame before firing OnEnd. With
 * MoveAutomatically, ChangePage advances every 3 seconds, wrapping from the last page to the
 * start, paused during drags.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace IxviVio{
	[RequireComponent (typeof(ScrollRect))]
	[RequireComponent (typeof(EventTrigger))]
	public class IxviVioPaginatedScroll : MonoBehaviour {

		public int NumPages;
		public enum ORIENTATIONS
		{
			NONE = 0,
			HORIZONTAL=1,
			VERTICAL=2
		}
		public ORIENTATIONS Pagination = ORIENTATIONS.HORIZONTAL;
		private int StartPage;
		[SerializeField]
		private int _CurrentPage = 1;
		[SerializeField]
		private bool MoveAutomatically;

		private Vector3 InitialPosition;
		private Vector3 TargetPosition;
		private Vector3 LastPosition;
		private float Velocity;

		private ScrollRect Scroll;
		private RectTransform Content;
		private bool MoveToPage;
		private bool sEvent;
		private Vector3 BackPosition;

		public delegate void SendEvent();
		public event SendEvent OnStart;
		public event SendEvent OnEnd;

		void Awake () {
			Scroll = GetComponent<ScrollRect> ();
			// Inertia is off so the content stops where the finger leaves it and only Update's
			// snapping moves it afterwards.
			Scroll.inertia = false;
			Content = Scroll.content;
			InitialPosition = Content.anchoredPosition;
			LastPosition = InitialPosition;
			EventTrigger e = GetComponent<EventTrigger> ();
			// Handlers are added only when the trigger is empty; entries set up in the inspector
			// must call these methods themselves.
			if (e.triggers.Count == 0) {
				EventTrigger.Entry entry = new EventTrigger.Entry ();
				entry.eventID = EventTriggerType.Drag;
				entry.callback = new EventTrigger.TriggerEvent ();
				entry.callback.AddListener (OnDrag);
				e.triggers.Add (entry);
				
				entry = new EventTrigger.Entry ();
				entry.eventID = EventTriggerType.EndDrag;
				entry.callback = new EventTrigger.TriggerEvent ();
				entry.callback.AddListener (OnEndDrag);
				e.triggers.Add (entry);

				entry = new EventTrigger.Entry ();
				entry.eventID = EventTriggerType.BeginDrag;
				entry.callback = new EventTrigger.TriggerEvent ();
				entry.callback.AddListener (OnBeginDrag);
				e.triggers.Add (entry);
			}
			if (MoveAutomatically) {
				// First call after 3 seconds, then every 3 seconds.
				InvokeRepeating ("ChangePage",3f,3f);
			}
		}

		private void ChangePage(){
			if (CurrentPage < NumPages) {
				if (Pagination == ORIENTATIONS.HORIZONTAL) {
					TargetPosition = InitialPosition + Vector3.left * CurrentPage * Content.rect.width / NumPages;
					CurrentPage++;
				} else if (Pagination == ORIENTATIONS.VERTICAL) {
					// The setter computes the next page's target on the vertical axis.
					CurrentPage++;
				}
				MoveToPage = true;
			}
			else if(CurrentPage == NumPages){
				TargetPosition = InitialPosition;
				MoveToPage = true;
			}
		}

		void Update () {
			if (MoveToPage) {
				if (sEvent && OnStart != null) {
					OnStart ();
					sEvent = false;
				}
				// Moves a fraction 10·deltaTime of the remaining distance per frame, about a sixth
				// at 60 fps, so the motion slows as it nears the target.
				Content.anchoredPosition = Vector3.Lerp (Content.anchoredPosition, TargetPosition,  10f * Time.deltaTime);
				// Within 0.001 units the position is snapped exactly onto the target and the move
				// ends.
				if(Vector3.Distance(Content.anchoredPosition,TargetPosition) < 0.001){
					MoveToPage = false;
					Content.anchoredPosition = TargetPosition;
					if(OnEnd != null){
						OnEnd();
					}
				}
			}
			// _CurrentPage always follows the content's actual position, so the setter never
			// stores its value; reads return the nearest page, not the requested one.
			_CurrentPage = NearPage ();
		}

		public void OnEndDrag(BaseEventData arg0){
			// With NONE no snapping happens after a drag, though velocity is still tracked.
			if (Pagination == ORIENTATIONS.NONE) {
				return;
			}
			CurrentPage = GetTargetPage ();
			LastPosition = Content.anchoredPosition;
			Velocity = 0;
			if (MoveAutomatically) {
				InvokeRepeating("ChangePage",3f,3f);
			}
		}

		public void OnBeginDrag(BaseEventData arg0){
			// CancelInvoke stops every pending Invoke on this behaviour, including the automatic
			// page change.
			CancelInvoke ();
		}

		public void OnDrag(BaseEventData arg0){
			// A drag interrupts any animated move in progress.
			MoveToPage = false;
			if (Pagination == ORIENTATIONS.HORIZONTAL) {
				// Units per second; in both axes a positive value means movement toward the
				// previous page, which is why the vertical sign is reversed.
				Velocity = (Content.anchoredPosition.x - LastPosition.x) / Time.deltaTime;
			} else {
				Velocity = (LastPosition.y - Content.anchoredPosition.y) / Time.deltaTime;
			}
			LastPosition = Content.anchoredPosition;
			StartPage = _CurrentPage;
		}

		public int CurrentPage {
			get {
				return _CurrentPage;
			}
			set {
				MoveToPage = true;
				sEvent = true;
				if (Pagination == ORIENTATIONS.HORIZONTAL) {
					// Example: 4 pages, width 1600, value 3 gives InitialPosition plus (-800, 0,
					// 0).
					TargetPosition = InitialPosition + Vector3.left * (value-1) * Content.rect.width / NumPages;
				} else {
					TargetPosition = InitialPosition + Vector3.up * (value-1) * Content.rect.height / NumPages;
				}
			}
		}
		
		private int GetTargetPage(){
			if (CurrentPage == StartPage) {
				// A flick counts only while the nearest page is still the one recorded by the last
				// OnDrag; otherwise the nearest page wins. Example: 100 units in a 0.02 s frame is
				// 5000, enough to go back a page.
				if (Velocity > 4000) {
					return Mathf.Clamp (_CurrentPage-1, 1, NumPages);
				} else if (Velocity < -4000) {
					return Mathf.Clamp (_CurrentPage+1, 1, NumPages);
				}
			}
			return NearPage ();
		}

		private int NearPage(){
			if (Pagination == ORIENTATIONS.HORIZONTAL) {
				// Example: start x 0, content x -750, width 1600, 4 pages: 750/400 = 1.875 rounds
				// to 2, plus 1 gives page 3, clamped to 1..4.
				return Mathf.Clamp(Mathf.RoundToInt((InitialPosition.x - Content.anchoredPosition.x) / (Content.rect.width / NumPages))+1, 1, NumPages);
			} else {
				return Mathf.Clamp(Mathf.RoundToInt((Content.anchoredPosition.y - InitialPosition.y) / (Content.rect.height / NumPages))+1, 1, NumPages);
			}
		}
	}
}
