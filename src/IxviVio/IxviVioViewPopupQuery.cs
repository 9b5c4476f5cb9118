/*
 * Adds a Cancel button to the info popup. Popup creates the view through the view manager and
 * fills four labels, and the back action raises OnCancel rather than OnOK.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxviVio
{
	public class IxviVioViewPopupQuery:IxviVioViewPopupInfo
	{	
		public event ButtonDelegate OnCancel;
		
		public Text TitleCancel;		
		
		public static IxviVioViewPopupQuery Popup(string View, IxviVioView Parent, string TitleOK, string TitleCancel, string Title, string Description)
		{
			IxviVioViewPopupQuery Popup=IxviVioViewManager.Instance.CreateView(View,Parent) as IxviVioViewPopupQuery;
			Popup.SetTitles(TitleOK,TitleCancel, Title, Description);
			return Popup;
		}
		
		/// <summary>
		/// Overloads rather than overrides the three-label SetTitles, since the parameter lists
		/// differ.
		/// </summary>
		public virtual void SetTitles(string TitleOK, string TitleCancel, string Title, string Description)
		{
			this.TitleOK.text=TitleOK;
			this.TitleCancel.text=TitleCancel;
			this.Title.text=Title;
			this.Description.text=Description;
		}
		
		public virtual void OnCancelButton()
		{
			// Call delegate
			if (OnCancel!=null) OnCancel();
		}

		public override void OnBackAction()
		{
			OnCancelButton();
		}
	}
}
