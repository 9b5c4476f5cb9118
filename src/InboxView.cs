/*
 * Builds one inbox item per message stored as JSON under the Messages key, once, when the view
 * starts.
 */
using UnityEngine;

public class InboxView : MonoBehaviour {

	public Transform layout;
	// Use this for initialization
	void Start () {
		
		// "empty" is the default returned for a missing key, in which case no items are built.
		string json = PlayerPrefs.GetString("Messages", "empty");
		if (json != null && json != "empty") {
			SideMenu.Messages Json = JsonUtility.FromJson<SideMenu.Messages> (json);
			Debug.Log ("count: " + Json.messages.Length);
			foreach (string message in Json.messages) {
				var item = (GameObject)Instantiate (Resources.Load ("Items/InboxItem"));
				item.transform.SetParent (layout, false);
				item.GetComponent<InboxItem> ().message.text = message;
			}
		}
	}

	// Update is called once per frame
	void Update () {

	}
}
