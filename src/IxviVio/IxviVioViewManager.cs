using UnityEngine;

namespace IxviVio
{
	/// <summary>
	/// Root of the view tree; new views with no parent are nested under this object, and Instance
	/// points at the last one to wake.
	/// </summary>
	public class IxviVioViewManager : IxviVioView
	{
		public string InitialView;
		public static IxviVioViewManager Instance;

		public IxviVioViewManager()
		{
		}

		public virtual void Awake()
		{
			Instance=this;
			if (InitialView!=null && InitialView.Length > 0)
				CreateView(InitialView);
		}
		
		public override IxviVioView CreateView(string View,IxviVioView Parent)
		{
			IxviVioView V;
			if (Parent==null)
			{
				// By default, all new views are added to us
				V=InstantiateView(View,this);
			} else
			{
				V=InstantiateView(View,Parent);
				// The new view's own HideParent decides whether the parent stays visible; a view
				// that fails to load leaves the parent as it is.
				if (V!=null) Parent.Show=!V.HideParent;
			}
			if (V!=null)
				V.Parent.AddChild(V);
			else
				Debug.Log(View+" view not found");
			
			return V;
		}

		public override IxviVioView CreateView(string View,IxviVioView Parent, bool HideParent)
		{
			IxviVioView V;
			if (Parent==null)
			{
				// By default, all new views are added to us
				V=InstantiateView(View,this);
			} else
			{
				V=InstantiateView(View,Parent);
				// Same as above, except the caller's flag decides whether the parent is hidden.
				if (V!=null) Parent.Show=!HideParent;
			}
			if (V!=null)
				V.Parent.AddChild(V);
			else
				Debug.Log(View+" view not found");
			
			return V;
		}
		
		/**
		 * Instantiates a view, but does not show it
		 */ 
		public IxviVioView InstantiateView(string View,IxviVioView Parent)
		{
			GameObject NewView=(GameObject)Resources.Load("Views/"+View);
			if (NewView==null)
			{
				Debug.LogWarning("Cannot load view "+View);
				return null;
			}
			// Resources.Load returns the prefab asset itself, so it is cloned before it is
			// changed.
			NewView=Instantiate(NewView);
			
			IxviVioView V=NewView.GetComponent<IxviVioView>();
			V.Parent=Parent;
			// Position, size offset and scale are reset after reparenting, so the view fills the
			// parent as the prefab's anchors allow.
			NewView.transform.SetParent(Parent.transform);
			
			RectTransform R=NewView.GetComponent<RectTransform>();
			R.localPosition=Vector3.zero;
			R.sizeDelta=Vector2.zero;
			R.localScale=Vector3.one;
			
			return V;
		}
		
		/**
		 * Delete a view
		 */
		public void DeleteView(IxviVioView View)
		{
			Destroy(View.gameObject);
		}
		
		public override void DeleteAllViews()
		{
			DeleteAllChildViews();
		}
		
		public override void DeleteAllViews(string NewView)
		{
			// The old views are cleared before the new one is created, so the new view is never
			// among those deleted.
			DeleteAllChildViews();
			CreateView(NewView);
		}
	}
}
