using System;
using UnityEngine.UI;

namespace IxviVio {
	/// <summary>
	/// Serializable so that a list of these can be edited in the Inspector.
	/// </summary>
	[Serializable]
	public class IxviVioViewAction {
		public Button Button;
		public string View;
		public OPENVIEW_MODES OpenMode;
	}
}
