/*
 * Fills a community detail screen from one decoded JSON hashtable. LoadData copies the owner's
 * name and photo, the name, cover, country and description into the UI fields, and hides the
 * company row when there is no owner object.
 */
using IxviVio;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CommunityDetailView : IxviVioView
{
    public Text title;
    public IxviVioRemoteTexture offerImage;
    public IxviVioRemoteTexture companyImage;
    public Text companyName;
    public Text location;
    public Text description;

    public Text ratings;
    public GameObject star1;
    public GameObject star2;
    public GameObject star3;
    public GameObject star4;
    public GameObject star5;
    public GameObject companyRow;
    public GameObject rateLabel;

    public GameObject ratingsRow;
    public GameObject rateButton;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void LoadData(Hashtable data)
    {
        if (data["owner"] != null)
        {
            // An owner that arrived as an Int32 is a bare id with no name or photo, so the row is
            // hidden just as for a missing owner.
            if (data["owner"].GetType() != typeof(Int32))
            {
                Hashtable owner = (Hashtable)data["owner"];
                if (owner["name"] != null)
                    companyName.text = owner["name"].ToString();
                if (owner["photo"] != null)
                    companyImage.Load(ServerProtocol.urlBase + owner["photo"].ToString());
            } 
            else
                companyRow.SetActive(false);
        }
        else
            companyRow.SetActive(false);

        title.text = (data["name"] != null) ? data["name"].ToString() : string.Empty;

        if (data["cover"] != null)
        {

            offerImage.Load(ServerProtocol.urlBase + data["cover"].ToString());
        }
        if (data["country"] != null)
        {
            // The code is looked up in CountryArrays.Abbreviations and the name at the same index
            // is shown; an unknown code leaves the location text unchanged.
            int index = Array.IndexOf(CountryArrays.Abbreviations, data["country"].ToString());
            if (index >= 0)
                location.text = CountryArrays.Names[index];
        }

        description.text = (data["description"] != null) ? data["description"].ToString() : string.Empty;
    }
}
