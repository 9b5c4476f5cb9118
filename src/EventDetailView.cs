/*
 * Fills an event detail screen from one decoded Hashtable passed to LoadData. The Hashtable holds
 * the organizer, social links, title, image, location, dates, description, ratings and speakers.
 * Each field is written only when its key holds a non-null value. A missing social link hides its
 * button, and missing ratings hide the rating row, label and rate button. Server image paths are
 * prefixed with ServerProtocol.urlBase. The speakers list replaces any SpeakerItem children
 * already under speakersLayout.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using IxviVio;

public class EventDetailView : IxviVioView {

	public Text title;
	public IxviVioRemoteTexture eventImage;
	public IxviVioRemoteTexture companyImage;
	public Text companyName;
	public Text location;
	public Text start;
	public Text end;
	public Button facebook;
	public Button twitter;
	public Button website;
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
	public Transform speakersLayout;

	#region MonoBehaviour methods
	void Start () {

	}
	
	void Update () {

	}
	#endregion

	#region Public instance methods
	/// <summary>
	/// The data table must be non-null. Nested values are cast directly: organizerCompany must be a
	/// Hashtable, ratings and speakers must be ArrayLists of Hashtables.
	/// </summary>
	public void LoadData(Hashtable data)
	{
		//Company and organizer
		if (data["organizerCompany"] != null && data["organizerCompany"].GetType() != typeof(int)) //organizerCompany != null might not work
		{
			// Reached only when organizerCompany is neither null nor an int, so the cast to
			// Hashtable applies to a nested object.
			Hashtable comp = (Hashtable)data["organizerCompany"];
			if (comp["photo"] != null) 
			{
				companyImage.Load(ServerProtocol.urlBase + comp["photo"].ToString());
			}

			if (comp["name"] != null) 
			{
				companyName.text = comp["name"].ToString();
			}
		}

		if(data["organizer"] != null)
		{
			// Runs after the company block, so a non-null organizer value replaces any company
			// name set above.
			companyName.text = data["organizer"].ToString();
		}

		//Media buttons.
		if (data["twitter"] != null)
		{									
			twitter.onClick.AddListener( () => 
			                            {
				// The lambda reads data["twitter"] when clicked, so it uses the table's contents
				// at click time.
				UnityEngine.Application.OpenURL(data["twitter"].ToString());
			});
		}
		else
		{
			twitter.gameObject.SetActive(false);
		}

		if (data["facebook"] != null)
		{
			facebook.onClick.AddListener( () => 
                                        {
				UnityEngine.Application.OpenURL(data["facebook"].ToString());
			});
		}
		else
		{
			facebook.gameObject.SetActive(false);
		}

		if (data["website"] != null) 
		{
			website.onClick.AddListener( () => 
                                       {
				UnityEngine.Application.OpenURL(data["website"].ToString());
			});
		}
		else
		{
			website.gameObject.SetActive(false);
		}
			
		
		//Title
		title.text = data["title"] != null ? data["title"].ToString() : string.Empty;

		//Image
		if (data["photo"] != null) 
		{
			eventImage.Load(ServerProtocol.urlBase + data["photo"].ToString());	
		}

		//City and country
		if (data["city"] != null && data["country"] != null) 
		{
			// A country abbreviation found in CountryArrays.Abbreviations is shown as the name at
			// the same index in CountryArrays.Names; an unmatched value is shown as received.
			int countryIndex = System.Array.IndexOf(CountryArrays.Abbreviations, data["country"].ToString());
			location.text = data["city"].ToString() + ", " + (countryIndex >= 0 ? CountryArrays.Names[countryIndex] : data["country"].ToString());
		}
		
		//Start and end date
		start.text = data["startDate"] != null ? "Start: " + data["startDate"].ToString() : "Start:";
		end.text = data["endDate"] != null ? "End: " + data["endDate"].ToString() : "End:";

		//Description
		description.text = data["description"] != null ? data["description"].ToString() : string.Empty;

		//Ratings
		if (data["ratings"] != null) 
		{
			ArrayList r = (ArrayList)data["ratings"];

			// The count of ratings is shown in parentheses, for example "(3)" for three entries.
			ratings.text = "(" + r.Count.ToString() + ")";
			
			#region Local method
			float total = 0f;
			
			if(r.Count > 0)
			{
				foreach (Hashtable h in r)
				{
					// Each entry's rating is unboxed as an int and summed into a float so the
					// division below keeps its fraction before rounding.
					total = total + (int)h["rating"];
				}
			}
			
			// With no ratings the mean is 0 and no star is lit. Ratings 4, 5, 5 average 4.67, round
			// to 5 and light all five stars.
			float mean = r.Count > 0 ? Mathf.Round(total / r.Count) : 0f;
			
			print ("average: " + mean);
			// The mean is already rounded to a whole number, so each branch lights exactly that
			// many stars from 0 to 5, and anything above 5 lights all five.
			if(mean < 1f)
			{
				star1.SetActive(false);
				star2.SetActive(false);
				star3.SetActive(false);
				star4.SetActive(false);
				star5.SetActive(false);
			}
			else if(mean >=1f && mean < 2f)
			{
				star1.SetActive(true);
				star2.SetActive(false);
				star3.SetActive(false);
				star4.SetActive(false);
				star5.SetActive(false);
			}
			else if(mean >=2f && mean < 3f)
			{
				star1.SetActive(true);
				star2.SetActive(true);
				star3.SetActive(false);
				star4.SetActive(false);
				star5.SetActive(false);
			}
			else if(mean >=3f && mean < 4f)
			{
				star1.SetActive(true);
				star2.SetActive(true);
				star3.SetActive(true);
				star4.SetActive(false);
				star5.SetActive(false);
			}
			else if(mean >=4f && mean < 5f)
			{
				star1.SetActive(true);
				star2.SetActive(true);
				star3.SetActive(true);
				star4.SetActive(true);
				star5.SetActive(false);
			}
			else if(mean >= 5f)
			{
				star1.SetActive(true);
				star2.SetActive(true);
				star3.SetActive(true);
				star4.SetActive(true);
				star5.SetActive(true);
			}
			#endregion
		}
		else
		{
			ratingsRow.SetActive(false);
			rateLabel.SetActive(false);
			rateButton.SetActive(false);
		}

		//Load speakers
		if (data["speakers"] != null)
		{
			ArrayList speakers = (ArrayList)data["speakers"];
			
			if (speakers.Count > 0) 
			{
				
				// Old speaker rows are removed only when the new list is non-empty; a null or
				// empty speakers value leaves the previous rows in place.
				foreach (Transform item in speakersLayout) 
				{
					if (item.GetComponent<SpeakerItem>() != null) 	
					{
						Destroy(item.gameObject);						
					}
				}

				foreach (Hashtable s in speakers) 
				{
					GameObject item = (GameObject)Instantiate(Resources.Load("Items/SpeakerItem"));
					
					item.transform.SetParent(speakersLayout, false);

					//Photo
					if (s["photo"] != null) 
					{
						item.GetComponent<SpeakerItem>().image.Load(ServerProtocol.urlBase + s["photo"].ToString());		
					}
					else 
					{
						// Speakers without a photo get the server's default profile image.
						item.GetComponent<SpeakerItem>().image.Load(ServerProtocol.urlBase + "assets/img/default/profile_default.png");//default image
					}
					
					//Name
					if (s["name"] != null) 
					{
						
						// Name, position and company are each set only when present, so the
						// prefab's own text stays for missing keys.
						item.GetComponent<SpeakerItem>().name.text = s["name"].ToString();
					}
					
					//Position
					if (s["position"] != null) 
					{
						item.GetComponent<SpeakerItem>().position.text = s["position"].ToString();
					}

					//Company
					if (s["company"] != null) 
					{
						item.GetComponent<SpeakerItem>().company.text = s["company"].ToString();
					}
				}
			}
		}
	}
	#endregion
}
