/*
 * Fills the opportunity detail screen from one decoded item Hashtable passed to LoadData: the
 * company block with social links, title, photo, location, deadline, description and a star
 * rating. Start and Update are empty, so all content comes from that call.
 */
using UnityEngine;
using System.Collections;
using IxviVio;
using UnityEngine.UI;
using System;

public class OpportunityDetailView : IxviVio.IxviVioView {

	public Text title;
	public IxviVioRemoteTexture offerImage;
	public IxviVioRemoteTexture companyImage;
	public Text companyName;
	public Text location;
	public Text deadline;

	public Button facebook;
	public Button twitter;
	public Button linkedin;
	public Button gplus;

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

	void Start () {
	
	}

	void Update () {
	
	}

	public void LoadData(Hashtable data)
	{
		// When company is a plain int rather than a Hashtable there are no company details, so the
		// whole company row is hidden.
		if(!data["company"].GetType().Equals(typeof(int)))
		{
			Hashtable company=(Hashtable)data["company"];
			if(company["name"]!=null)
			{
				companyName.text=company["name"].ToString();
			}
			if(company["photo"]!=null)
			{
				companyImage.Load(ServerProtocol.urlBase + company["photo"].ToString());
			}
			if(company["twitter"]!=null)
			{
				// Each link button opens its URL through Application.OpenURL, and a missing link
				// hides its button instead.
				twitter.onClick.AddListener(() => {
					Application.OpenURL(company["twitter"].ToString());
				});
			}
			else{
				twitter.gameObject.SetActive(false);
			}
			
			if(company["facebook"]!=null)
			{
				facebook.onClick.AddListener(() => {
					Application.OpenURL(company["facebook"].ToString());
				});
			}
			else{
				facebook.gameObject.SetActive(false);
			}
			if(company["linkedin"]!=null)
			{
				linkedin.onClick.AddListener(() => {
					Application.OpenURL(company["linkedin"].ToString());
				});
			}
			else{
				linkedin.gameObject.SetActive(false);
			}
			if(company["googleplus"]!=null)
			{
				gplus.onClick.AddListener(() => {
					Application.OpenURL(company["googleplus"].ToString());
				});
			}
			else{
				gplus.gameObject.SetActive(false);
			}
		}
		else{
			companyRow.SetActive(false);
		}
		title.text = data ["title"] != null ? data ["title"].ToString () : string.Empty;
		if (data ["photo"] != null) {
			offerImage.Load(ServerProtocol.urlBase + data["photo"].ToString());
		}
		if(data ["city"]!=null && data ["country"]!=null)
		{
			int index=Array.IndexOf(CountryArrays.Abbreviations,data["country"].ToString());
			// Unlike the list views, an unknown country code is shown as the raw code instead of
			// being left out.
			location.text = data ["city"].ToString () + ", "+(index>=0 ? CountryArrays.Names[index] : data["country"].ToString());
		}
		// Without a deadline the text reads "Deadline: open-ended".
		deadline.text = data ["deadline"] != null ? "Deadline: " + data ["deadline"].ToString () : "Deadline: open-ended";
		description.text = data ["description"] != null ? data ["description"].ToString () : string.Empty;

		if(data["ratings"]!=null)
		{
			ArrayList r = (ArrayList)data["ratings"];
			// The number of ratings is shown in parentheses.
			ratings.text="("+r.Count.ToString()+")";

			float total=0;

			if(r.Count>0)
			{
				foreach(Hashtable rating in r){
					// Each rating entry must hold a boxed int under "rating" for this cast.
					total+=(int)rating["rating"];
				}
			}
			// The mean is rounded with Mathf.Round: ratings 5, 4 and 4 give 13 / 3 = 4.33, so 4
			// stars; no ratings gives 0 and no stars.
			float mean=r.Count>0 ? Mathf.Round(total/r.Count) : 0;

			print("average: "+mean);

			// Each band from 1 to 5 turns on that many stars, counting up from star1.
			if(mean<1)
			{
				star1.SetActive(false);
				star2.SetActive(false);
				star3.SetActive(false);
				star4.SetActive(false);
				star5.SetActive(false);
			}
			else if(mean>=1 && mean <2)
			{
				star1.SetActive(true);
				star2.SetActive(false);
				star3.SetActive(false);
				star4.SetActive(false);
				star5.SetActive(false);
			}
			else if(mean>=2 && mean <3)
			{
				star1.SetActive(true);
				star2.SetActive(true);
				star3.SetActive(false);
				star4.SetActive(false);
				star5.SetActive(false);
			}
			else if(mean>=3 && mean <4)
			{
				star1.SetActive(true);
				star2.SetActive(true);
				star3.SetActive(true);
				star4.SetActive(false);
				star5.SetActive(false);
			}
			else if(mean>=4 && mean <5)
			{
				star1.SetActive(true);
				star2.SetActive(true);
				star3.SetActive(true);
				star4.SetActive(true);
				star5.SetActive(false);
			}
			else if(mean>=5)
			{
				star1.SetActive(true);
				star2.SetActive(true);
				star3.SetActive(true);
				star4.SetActive(true);
				star5.SetActive(true);
			}

		}
		else{
			// Without a ratings entry the ratings row, rate label and rate button are all hidden.
			ratingsRow.SetActive(false);
			rateLabel.SetActive(false);
			rateButton.SetActive(false);
		}

	}

}
