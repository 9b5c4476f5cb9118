/*
 * Fills the company detail screen from one company Hashtable, which the list view passes in
 * through LoadData. Each field is optional. A missing link hides its button, and a missing
 * "ratings" entry hides the whole rating area. When ratings are present, the star objects show the
 * average rounded to a whole number.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using IxviVio;


public class CompanyDetailView : IxviVioView {

	
	
	public Text title;
	public IxviVioRemoteTexture eventImage;
	public IxviVioRemoteTexture companyImage;
	public Text companyName;
	public Text location;
	public Text sectors;
    public Button facebook;
    public Button twitter;
    public Button linkedin;
    public Button googleplus;
    public Button website;
	
	public Text info;
	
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
	void Start () {
	
	
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Each present link adds a listener to its button, and each missing link deactivates it.
	/// Missing name or photo fields leave the prefab's content unchanged.
	/// </summary>
	public void LoadData(Hashtable data){
			
		if(data["photo"] != null){
			companyImage.Load(ServerProtocol.urlBase + data["photo"].ToString());
		}
		
		if(data["name"] != null){
			companyName.text = data["name"].ToString();
		}
		
		if(data["twitter"] != null){		
	        twitter.onClick.AddListener(() =>
	        {
				// The URL is read from data when the button is tapped.
				Application.OpenURL(data["twitter"].ToString());
			});
		}else{
	        twitter.gameObject.SetActive(false);
		}
		
		if(data["facebook"] != null){
	        facebook.onClick.AddListener(() =>
	        {
				Application.OpenURL(data["facebook"].ToString());
			});
		}else{
	        facebook.gameObject.SetActive(false);
		}
		
		if(data["linkedin"] != null){
	        linkedin.onClick.AddListener(() =>
	        {
				Application.OpenURL(data["linkedin"].ToString());
			});
		}else{
	       linkedin.gameObject.SetActive(false);
		}
		
		if(data["googleplus"] != null){
	        googleplus.onClick.AddListener(() =>
	        {
				Application.OpenURL(data["googleplus"].ToString());
			});
		}else{
	        googleplus.gameObject.SetActive(false);
		}
		
		if(data["website"] != null){
	        website.onClick.AddListener(() =>
	        {
				Application.OpenURL(data["website"].ToString());
			});
		}else{
	        website.gameObject.SetActive(false);
		}
		
		if(data["cover"] != null){
			eventImage.Load(ServerProtocol.urlBase + data["cover"].ToString());
		}
		
		if(data["city"] != null && data["country"] != null){
			// Relies on Abbreviations and Names sharing one order, as in the list view; an unknown
			// code is shown as sent.
			int countryIndex = System.Array.IndexOf(CountryArrays.Abbreviations,data["country"].ToString());
			location.text = (data["city"].ToString() + ", " + (countryIndex >= 0 ? CountryArrays.Names[countryIndex] : data["country"].ToString()));
		}
		
		string sectorText = string.Empty;
		
		
		if(data["sector"] != null){
			sectorText +=  data["sector"].ToString();
		}
		
		if(data["sector2"] != null){
			sectorText += " " + data["sector2"].ToString();
		}
		
		if(data["sector3"] != null){
			sectorText += " " + data["sector3"].ToString();
		}
		
		
		sectors.text = sectorText;
		
		// A missing description clears the text instead of keeping the prefab's content.
		info.text = (data["description"] != null)?data["description"].ToString():string.Empty;
		
		
		if(data["ratings"] != null){
		
			ArrayList auxRatings = (ArrayList)data["ratings"];
		
			// Shows the number of ratings in brackets, such as "(3)".
			ratings.text = "(" + auxRatings.Count.ToString() + ")";
			
			
			float total = 0;
		
			if(auxRatings.Count > 0){
				foreach (Hashtable item in auxRatings) {
					// The cast needs each "rating" to be stored as a boxed int.
					total += (int)item["rating"];
				}
			}
		
			// An empty list gives 0 and no star. Example: ratings 4, 5, 5 average 4.67 and round
			// to 5 stars.
			float averageRounded = auxRatings.Count > 0 ? Mathf.Round(total / auxRatings.Count) : 0;
			
			print("average: " + averageRounded);
			
			// The number of active stars equals the rounded average. Mathf.Round sends halves to
			// the even number, so 3.5 shows 4 stars and 4.5 shows 4 stars.
			if(averageRounded < 1){
				star1.SetActive(false);
				star2.SetActive(false);
				star3.SetActive(false);
				star4.SetActive(false);
				star5.SetActive(false);
			}else if(averageRounded >= 1 && (averageRounded < 2)){
				star1.SetActive(true);
				star2.SetActive(false);
				star3.SetActive(false);
				star4.SetActive(false);
				star5.SetActive(false);
			}else if(averageRounded >= 2 && (averageRounded < 3)){
				star1.SetActive(true);
				star2.SetActive(true);
				star3.SetActive(false);
				star4.SetActive(false);
				star5.SetActive(false);
			}else if(averageRounded >= 3 && (averageRounded < 4)){
				star1.SetActive(true);
				star2.SetActive(true);
				star3.SetActive(true);
				star4.SetActive(false);
				star5.SetActive(false);
			}else if(averageRounded >= 4 && (averageRounded < 5)){
				star1.SetActive(true);
				star2.SetActive(true);
				star3.SetActive(true);
				star4.SetActive(true);
				star5.SetActive(false);
			}else if(averageRounded >= 5){
				star1.SetActive(true);
				star2.SetActive(true);
				star3.SetActive(true);
				star4.SetActive(true);
				star5.SetActive(true);
			}
		}else{
			// Without a "ratings" entry, the rating row, the rate label and the rate button are
			// all hidden.
			ratingsRow.SetActive(false);
			rateLabel.SetActive(false);
			rateButton.SetActive(false);
		}
		
		
		
	}
}
