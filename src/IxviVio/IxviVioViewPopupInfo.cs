/*
 * A popup with OK text, title and description: the static Popup has the view manager create the
 * named view under Parent and then fills its three labels.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxviVio
{
	public class IxviVioViewPopupInfo:IxviVioViewPopup
	{		
		public static IxviVioViewPopupInfo Popup(string View, IxviVioView Parent, string TitleOK, string Title, string Description)
		{
			IxviVioViewPopupInfo Popup=IxviVioViewManager.Instance.CreateView(View,Parent) as IxviVioViewPopupInfo;
			Popup.SetTitles(TitleOK, Title, Description);
			return Popup;
		}
		
		public virtual void SetTitles(string TitleOK, string Title, string Description)
		{
			this.TitleOK.text=TitleOK;
			this.Title.text=Title;
			this.Description.text=Description;
		}
	}
}
