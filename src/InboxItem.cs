using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inspector-wired reference for one inbox message; no behavior of its own.
/// </summary>
public class InboxItem : MonoBehaviour {

	public Text message;
}
