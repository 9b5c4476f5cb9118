/*
 * Starts the Windpix push service, restores the saved message list from PlayerPrefs into SideMenu,
 * and appends each incoming notification to that list and saves it again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using SimpleJSON;
using IxviVio;	

[System.Serializable]
public class Push : MonoBehaviour {

	public static Push Instance { get; private set; }

	void Awake() {
		Instance = this;
	}

	private int notifications;

	public IxviVioViewManager manager;

	public string deep;

	// Use this for initialization
	void Start () {
		deep = string.Empty;

		LibWindpix.start("YOUR_WINDPIX_APP_KEY");
		LibWindpix.registerDevice();

		// The string "empty" is the default when nothing is saved; SideMenu.Instance must already
		// exist or the next lines throw.
		string	json = PlayerPrefs.GetString("Messages", "empty");
		if (json != null && json != "empty") {
			SideMenu.Instance.messagesList = JsonUtility.FromJson<SideMenu.Messages>(json);
			Debug.Log("count: " + SideMenu.Instance.messagesList.messages.Length);
		} else {
			SideMenu.Instance.messagesList = new SideMenu.Messages();
		}

		// Each notification copies the array into a list, appends the text, and rewrites the whole
		// list as JSON under the same key, oldest first.
		LibWindpix.onRemoteNotification += (string message, Hashtable info, bool appIsRunning) => {
			Debug.Log(message);
			Debug.Log(info);
			Debug.Log(appIsRunning);

			List<string> list = new List<string>();
			foreach (string m in SideMenu.Instance.messagesList.messages) {
				list.Add(m);
			}
			list.Add(message);
			SideMenu.Instance.messagesList.messages = list.ToArray();
			json = JsonUtility.ToJson(SideMenu.Instance.messagesList);
			PlayerPrefs.SetString("Messages", json);
		};
	}
}
