// Stand-in for the LibWindpix push service. There is no push server here: the host delivers a
// message with receiveNotification, and it reaches the app through onRemoteNotification.
using System.Collections;
using UnityEngine;

public static class LibWindpix
{
	public delegate void RemoteNotificationDelegate(string message, Hashtable info, bool appIsRunning);

	public static event RemoteNotificationDelegate onRemoteNotification;

	static string appKey;
	static bool registered;

	public static void start(string key)
	{
		appKey = key;
	}

	public static void registerDevice()
	{
		registered = appKey != null;
		Debug.Log("LibWindpix: device registered " + registered);
	}

	/// <summary>Delivers a push message to the app, as the service does when one arrives.</summary>
	public static void receiveNotification(string message)
	{
		if (!registered || onRemoteNotification == null) return;
		onRemoteNotification(message, new Hashtable { { "message", message } }, true);
	}

	internal static void Reset()
	{
		onRemoteNotification = null;
		appKey = null;
		registered = false;
	}
}
