using System;
using UnityEngine.UI;

namespace IxviVio {
	/// <summary>
	/// How a view button opens its view: over the current one (hidden), in its place, beside it,
	/// or as a URL in the browser.
	/// </summary>
	public enum OPENVIEW_MODES {
		HIDE_CURRENT,
		DESTROY_CURRENT,
		SHOW_BOTH,
		OPEN_URL
	}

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
