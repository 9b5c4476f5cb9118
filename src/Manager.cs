/*
 * Plain data classes for members, memberships and communities, plus a MonoBehaviour singleton that
 * holds the community API endpoint.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using IxviVio;


public class Member {
	public int id;
	public string name = string.Empty;
	public string photo = string.Empty ;
	public string city = string.Empty;
	public string country = string.Empty;
	public float lat = 0;
	public float lng = 0;
}


/// <summary>
/// One membership of a community: the member, since when, and the community's id.
/// </summary>
public class Members {
	public int id;
	public Member member;
	public string dateSince = string.Empty;
	public int communityID;
}


public class Community {
	public int id;
	public string name = string.Empty;
	public string country = string.Empty;
	public string createdDate = string.Empty;
	public string updatedDate = string.Empty;
	public string description = string.Empty;
	public string photo = string.Empty;
	public string cover = string.Empty;
	public Member owner;
	public int topics_number = 0;
	/// <summary>
	/// Untyped ArrayList, so callers must cast its elements themselves.
	/// </summary>
	public ArrayList lastMembers;
	public bool closed = false;
	public int stats_views = 0;
}

public class Manager : MonoBehaviour {


	/// <summary>
	/// NonSerialized keeps Unity from saving an inspector value, so the initializer here always
	/// sets the endpoint.
	/// </summary>
	[NonSerialized, HideInInspector]
	public string GetCommunities	= "http://203.0.113.10/backend/api/community/";


	public static Manager Instance { get; private set; }

	void Awake() {
		// Set in Awake so other scripts can use it from their Start; if several Managers exist,
		// the last to wake wins.
		Instance = this;
	}

	void Start(){
	}

	// Update is called once per frame
	void Update () {
	
	}




}
