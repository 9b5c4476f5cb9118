using UnityEngine;
using UnityEngine.UI;
using IxviVio;

/// <summary>
/// Inspector-wired references for one carousel card; no behavior of its own.
/// </summary>
public class CarouselItem : MonoBehaviour {

	public Text title;
	public Text location;
	public IxviVioRemoteTexture image;
	public Button button;
}
