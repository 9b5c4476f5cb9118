/*
 * Runs one screen in a tree of views, each shown or hidden through its child object named Content.
 * Each view keeps its Parent and its Childs. Its configured buttons, wired in Start, either go
 * back, open a URL, or open another view through the IxviVioViewManager singleton in a chosen
 * mode. Delete unlinks the view, shows its parent again and has the manager remove it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace IxviVio {
	public class IxviVioView:IxviVioBehaviour{
		public delegate bool BackDelegate();
		public delegate void EventView();

		[HideInInspector]
		public IxviVioView Parent=null;
		public List<IxviVioView> Childs=new List<IxviVioView>();
		[SerializeField]
		public IxviVioViewAction[] Buttons=null;

		public bool HideParent=true;

		GameObject _Content=null;

		public event BackDelegate OnBack=null;
		public event EventView OnShowView=null;
		public event EventView OnHideView=null;

		/// <summary>
		/// Looked up lazily and cached once a child named Content is found. While no such child
		/// exists, every access searches again and logs a warning, except on the manager itself.
		/// </summary>
		public GameObject Content {
			get {
				if (_Content==null) {
					Transform ObjContent=transform.FindChild("Content");
					if (ObjContent!=null) {
						_Content=ObjContent.gameObject;
					} else if (this.GetType()!=typeof(IxviVioViewManager)) {
						Debug.LogWarning(this.name+" view have not 'Content'");
					}
				}	
				return _Content;
			}
		}

		/// <summary>
		/// Reads as false, and ignores writes, when there is no Content. The setter raises its
		/// event on every write, even when visibility does not change.
		/// </summary>
		public bool Show {
			get {
				GameObject _Content=Content;
				if (_Content!=null) {
					return _Content.activeSelf;
				}

				return false;
			}
			set {
				GameObject _Content=Content;
				if (_Content!=null) {
					_Content.SetActive(value);
					if (value) {
						if (OnShowView!=null) {
							OnShowView();
						}
					} else  if (OnHideView!=null){
						OnHideView();
					}

				}
			}
		}

		/// <summary>
		/// Each listener captures its own copy B2 of the button entry. An empty View string means
		/// back. DESTROY_CURRENT deletes this view before opening the new one under Parent, so the
		/// new view becomes a sibling.
		/// </summary>
		public virtual void Start(){
			foreach (IxviVioViewAction Button in Buttons) {
				if (Button.Button!=null) {
					
					IxviVioViewAction B2 = Button;
					B2.Button.onClick.AddListener(()=>{
						if (B2.View.Length == 0) {
							OnBackAction();
						} else {
							switch (B2.OpenMode) {
								case OPENVIEW_MODES.HIDE_CURRENT:
									CreateView (B2.View, this);	
									break;
								case OPENVIEW_MODES.DESTROY_CURRENT:
									Delete();	
									CreateView(B2.View,Parent);
									break;
								case OPENVIEW_MODES.SHOW_BOTH:
									CreateView(B2.View, this,false);	
									break;
								case OPENVIEW_MODES.OPEN_URL:
									Application.OpenURL(B2.View);
									break;
							}
						}
					});

				}
			}

		}

		/// <summary>
		/// Clears all runtime listeners from each button, including any added outside Start. Runs
		/// from OnDestroy.
		/// </summary>
		public virtual void OnDelete(){
			foreach (IxviVioViewAction Button in Buttons) {
				if (Button.Button!=null) {
					Button.Button.onClick.RemoveAllListeners ();
				}
			}
		}

		public override void Update(){
			base.Update ();
		}

		/// <summary>
		/// A subscribed OnBack replaces the default of deleting this view, and its bool result is
		/// ignored.
		/// </summary>
		public virtual void OnBackAction() {
			if (OnBack != null) {
				OnBack ();
			} else {
				Delete ();
			}
		}


		public IxviVioView CreateView(string View) {
			return CreateView (View, null);
		}

		public virtual IxviVioView CreateView(string View,IxviVioView Parent) {
			return IxviVioViewManager.Instance.CreateView (View, Parent);
		}

		public virtual IxviVioView CreateView(string View,IxviVioView Parent,bool HideParent) {
			return IxviVioViewManager.Instance.CreateView (View,Parent, HideParent);
		}
			
		/// <summary>
		/// The manager view never deletes itself. The parent is shown again before the manager
		/// removes this view.
		/// </summary>
		public void Delete() {
			if (this.GetType()!=typeof(IxviVioViewManager)) {
				if (Parent!=null) {
					Parent.DeleteChild(this);
					Parent.Show=true;
				}
					
				IxviVioViewManager.Instance.DeleteView(this);
			}
		}

		public void AddChild(IxviVioView Child) {
			Childs.Add(Child);
		}

		public void DeleteChild(IxviVioView Child) {
			Childs.Remove(Child);
		}

		public virtual void DeleteAllViews() {
			IxviVioViewManager.Instance.DeleteAllViews();
		}

		public virtual void DeleteAllViews(string NewView) {
			IxviVioViewManager.Instance.DeleteAllViews(NewView);
		}

		/// <summary>
		/// Works depth-first, handling grandchildren before each child is destroyed. Unity defers
		/// Destroy to the end of the frame, so the loop over Childs is not disturbed, and the list
		/// is cleared afterwards.
		/// </summary>
		public virtual void DeleteAllChildViews() {
			foreach (IxviVioView Child in Childs) {
				Child.DeleteAllChildViews();
				Destroy(Child.gameObject);
			}
			Childs.Clear ();
		}

		public int NumChildViews {
			get {
				return Childs.Count;
			}
		}

		void OnDestroy() {
			OnDelete();
		}
	}
}
