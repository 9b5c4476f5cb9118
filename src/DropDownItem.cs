using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inspector-wired references for one dropdown entry; index is its position in the array it lists.
/// </summary>
public class DropDownItem : MonoBehaviour {

	public Text country;
	public int index;
	public Button button;
}
