using UnityEngine;
using UnityEngine.UI;
using IxviVio;

/// <summary>
/// Inspector-wired references for one e-book entry; no behavior of its own.
/// </summary>
public class EbookItem : MonoBehaviour {


	public IxviVioRemoteTexture image;
	public Button button;


	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	

	}
}
