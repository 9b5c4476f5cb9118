using UnityEngine;
using UnityEngine.UI;
using IxviVio;

/// <summary>
/// Inspector-wired references for one list row; no behavior of its own.
/// </summary>
public class ListItem : MonoBehaviour {

	public Text title;
	public Text company;
	public Text location;
	public IxviVioRemoteTexture image;
	public Button button;
}
