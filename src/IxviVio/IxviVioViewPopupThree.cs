/*
 * Extends the query popup with a Maybe button that raises OnMaybe when pressed. Back still
 * cancels, and creation goes through the view manager as with the other popups.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxviVio
{
	public class IxviVioViewPopupThree:IxviVioViewPopupQuery
	{	
		public event ButtonDelegate OnMaybe;

		public Text TitleMaybe;
		
		/// <summary>
		/// The prefab must carry IxviVioViewPopupThree, or the cast yields null and SetTitles fails.
		/// </summary>
		public static IxviVioViewPopupThree Popup(string View, IxviVioView Parent, string TitleOK, string TitleCancel, string TitleMaybe, string Title, string Description)
		{
			IxviVioViewPopupThree Popup=IxviVioViewManager.Instance.CreateView(View,Parent) as IxviVioViewPopupThree;
			Popup.SetTitles(TitleOK, TitleCancel, TitleMaybe, Title, Description);
			return Popup;
		}
		
		/// <summary>
		/// A five-label overload; the inherited three- and four-label SetTitles stay callable and
		/// leave TitleMaybe unchanged.
		/// </summary>
		public virtual void SetTitles(string TitleOK, string TitleCancel, string TitleMaybe, string Title, string Description)
		{
			this.TitleOK.text=TitleOK;
			this.TitleCancel.text=TitleCancel;
			this.TitleMaybe.text=TitleMaybe;
			this.Title.text=Title;
			this.Description.text=Description;
		}
		
		public virtual void OnMaybeButton()
		{
			Debug.Log("Maybe button");
			// Call delegate
			if (OnMaybe!=null) OnMaybe();
		}
	}
}
