/*
 * A base popup view whose back action and OK button both raise OnOK when a handler is attached.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxviVio
{
	public class IxviVioViewPopup:IxviVioView 
	{
		public delegate void ButtonDelegate();
		public event ButtonDelegate OnOK;
				
		public Text TitleOK;
		public Text Title;
		public Text Description;
		
		public override void OnBackAction()
		{
			OnOKButton();
		}
		
		public virtual void OnOKButton()
		{
			Debug.Log("OK Button");
			// Call delegates
			if (OnOK!=null) OnOK();
		}
	}
}
