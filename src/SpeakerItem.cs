using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The `name` field hides the inherited Object.name inside this class.
/// </summary>
public class SpeakerItem : MonoBehaviour {


	public IxviVio.IxviVioRemoteTexture image;
	public Text	name;
	public Text	position;
	public Text company;


	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	

	}
}
