using UnityEngine;
using UnityEngine.UI;
using IxviVio;

/// <summary>
/// Holds Inspector-wired UI references for one community card; it has no behavior of its own.
/// </summary>
public class CommunityItem : MonoBehaviour {

	public Text title;
	public Text description;
	public Text topics;
	public Text createdByText;
	public GameObject[] latestMembers;
	public Text[] latestMembersText;

	public IxviVioRemoteTexture remote;
	public IxviVioRemoteTexture[] remoteMembers;
	
	public Button viewCommunityButton;
	

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
