/*
 * Shows events in two parts: a carousel of recommended events and a paged list of all events,
 * newest first, with a slide-in filter panel over the list. Init clears what was built, fills the
 * two country dropdowns and starts LoadData. LoadData takes each list from ServerProtocol's cache
 * or downloads it, then builds the carousel and calls fillScroll. fillScroll draws only the page
 * set by currentPage and cont from listAll; paging, filtering and resetting all clear the list
 * items, set those two fields and call it again. auxList holds the full list so filters can start
 * from it, and listAll holds whatever is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;

using IxviVio;

public class EventsView : IxviVioView {

	public Transform carouselLayout;
	public Transform listLayout;
	public Transform mainLayout;
	public GameObject prevButton;
	public GameObject nextButton;
	public GameObject pagesBar;
	public GameObject noResults;
	private ArrayList list;
	private ArrayList listAll;
	public GameObject loader;
	/// <summary>
	/// Items per page of the list and the divisor for the page count, so it must be above zero.
	/// </summary>
	public int maxItems = 20;
	/// <summary>
	/// 1-based page being shown; cont is the index in listAll of the next item fillScroll draws.
	/// </summary>
	private int currentPage = 1;
	private int pages;
	private int cont;
	/// <summary>
	/// Hidden position of the filter panel, set in Init and used as the target of Close.
	/// </summary>
	private Vector2 startPosition;
	public Button closeButton;
    public Button openButton;
    public RectTransform filtersMenu;
	public Transform countriesLayout;
	public Text countryLabel;

	public InputField sectorInput;
	public InputField organizerInput;
	public InputField titleInput;

	private ArrayList filteredList;
	private ArrayList auxList;
	/// <summary>
	/// -1 means no country filter; otherwise an index into CountryArrays.Names and, at the same
	/// position, Abbreviations.
	/// </summary>
	private int selectedCountry;

	/// <summary>
	/// Index chosen in the create-opportunity popup's dropdown, set by that dropdown's item
	/// buttons.
	/// </summary>
	private int selectedCountryNewOpportunity;
	public Transform countriesLayoutNewOpportunity;
	public Text countryLabelNewOpportunity;

	public GameObject newOpportunityPopup;

	/// <summary>
	/// Subscribes to the side menu's close event; OnDestroy removes the handler so the singleton
	/// keeps none for a destroyed view.
	/// </summary>
	void Start()
    {
        SideMenu.Instance.OnClosed += SideMenu_Instance_OnClosed;
		Init();
    }

	/// <summary>
	/// Drops both event lists from ServerProtocol and their saved copies, so the next load finds
	/// nothing cached and downloads again. It then asks the side menu to open this view.
	/// </summary>
	public void Refresh()
	{
		loader.SetActive(true);
		ServerProtocol.Instance.listEventsRecommended.Clear();
		ServerProtocol.Instance.listEventsAll.Clear();
		PlayerPrefs.DeleteKey("EventsRecommended");
		PlayerPrefs.DeleteKey("EventsAll");

		SideMenu.Instance.openView("EventsView");
	}

	void Init()
	{
		// What an earlier call built is removed first, and the list starts again at page 1.
		foreach (Transform child in carouselLayout)
			if (child.GetComponent<CarouselItem>() != null) Destroy(child.gameObject);
		foreach (Transform child in countriesLayout)
			if (child.GetComponent<DropDownItem>() != null) Destroy(child.gameObject);
		foreach (Transform child in countriesLayoutNewOpportunity)
			if (child.GetComponent<DropDownItem>() != null) Destroy(child.gameObject);
		clearLayout();
		currentPage = 1;
		cont = 0;
		selectedCountry = -1;
		filteredList = new ArrayList();
		auxList = new ArrayList();

		// Parks the filter panel off its left edge, its own width plus 30 left of the anchor and
		// 50 up. For example, a 300-wide panel sits at (-330, 50), and Close slides back to this
		// point.
		filtersMenu.anchoredPosition = new Vector2(-filtersMenu.rect.width - 30, 50);
		startPosition = filtersMenu.anchoredPosition;

		closeButton.gameObject.SetActive(false);

		// The dropdown is shown while its items are added and hidden after, so it starts closed.
		countriesLayout.parent.gameObject.SetActive(true);
		int c = 0;
		foreach (string country in CountryArrays.Names)
       	{
            var item = (GameObject)Instantiate(Resources.Load("Items/DropDownItem"));
			item.transform.SetParent(countriesLayout, false);
			item.GetComponent<DropDownItem>().country.text = country;
			// Both dropdowns give item c the index c into CountryArrays.Names. apllyFilters reads
			// Abbreviations at that index, so the two arrays must keep the same order.
			item.GetComponent<DropDownItem>().index = c;
			countryClickHandler(item.GetComponent<DropDownItem>().button, country, c);

			var itemNewOpportunity = (GameObject)Instantiate(Resources.Load("Items/DropDownItem"));
			itemNewOpportunity.transform.SetParent(countriesLayoutNewOpportunity, false);
			itemNewOpportunity.GetComponent<DropDownItem>().country.text = country;
			itemNewOpportunity.GetComponent<DropDownItem>().index = c;
			countryClickHandlerNewOpportunity(itemNewOpportunity.GetComponent<DropDownItem>().button, country, c);
			c++;
       	}
		countriesLayout.parent.gameObject.SetActive(false);

        StartCoroutine(LoadData());
	}

    /// <summary>
    /// Rebuilds the view whenever the side menu closes, but skips the rebuild while the loader is
    /// showing, which is the case during LoadData.
    /// </summary>
    private void SideMenu_Instance_OnClosed()
    {
        if (!loader.activeSelf)
        {
            Init();
        }
    }

    private void OnDestroy()
    {
        SideMenu.Instance.OnClosed -= SideMenu_Instance_OnClosed;
    }

    /// <summary>
    /// Each item's listener captures its own name and index, so choosing it sets the label and
    /// selectedCountry and closes the dropdown. The choice takes effect only when apllyFilters
    /// runs.
    /// </summary>
    void countryClickHandler(Button b, string name, int index)
   	{
        b.onClick.AddListener(() => {
			countryLabel.text = name;
			selectedCountry = index;
			countriesLayout.parent.gameObject.SetActive(false);
        });
   	}

	void countryClickHandlerNewOpportunity(Button b, string name, int index)
   	{
        b.onClick.AddListener(() => {
			countryLabelNewOpportunity.text = name;
			selectedCountryNewOpportunity = index;
			countriesLayoutNewOpportunity.parent.gameObject.SetActive(false);
        });
   	}

	public void toggleCountriesScroll()
   	{
		if (countriesLayout.parent.gameObject.activeSelf)
		{
			countriesLayout.parent.gameObject.SetActive(false);
		}
		else
		{
			countriesLayout.parent.gameObject.SetActive(true);
		}
   	}

	public void toggleCountriesScrollNewOpportunities()
   	{
		if (countriesLayoutNewOpportunity.parent.gameObject.activeSelf)
		{
			countriesLayoutNewOpportunity.parent.gameObject.SetActive(false);
		}
		else
		{
			countriesLayoutNewOpportunity.parent.gameObject.SetActive(true);
		}
   	}

	public void openCreateOpportunity()
	{
		newOpportunityPopup.SetActive(true);
	}

	public void closeCreateOpportunity()
	{
		newOpportunityPopup.SetActive(false);
	}

	// Update is called once per frame
	void Update () {

	}

	/// <summary>
	/// Runs as a coroutine: it shows the shared loading screen and waits for the end of the frame
	/// so the screen is drawn before any request. Each list comes from ServerProtocol's cache when
	/// that returns non-null; otherwise it is downloaded, stored on ServerProtocol and saved to
	/// PlayerPrefs as JSON. A failed download leaves an empty list that is not saved, so the next
	/// load tries again.
	/// </summary>
	IEnumerator LoadData()
	{
		// From here loader refers to the shared loading background, which OnClosed checks and
		// fillScroll hides.
		loader = ServerProtocol.Instance.loadingBG;
		loader.SetActive(true);
		yield return new WaitForEndOfFrame();

		//EVENTO RECOMENDADOS
		list = ServerProtocol.Instance.LoadEventsRecommended();
		if (list == null) {
			WWW www = new WWW(ServerProtocol.Instance.urlGetRecommendedEvents + "2522");
			yield return www;

			if(string.IsNullOrEmpty(www.error))
	        {
				Hashtable data = (Hashtable)JSON.JsonDecode(www.text);
				// Only the sameCountry array of the response is used as the recommended events.
				list = (ArrayList)data["sameCountry"];
				ServerProtocol.Instance.listEventsRecommended = list;
				PlayerPrefs.SetString("EventsRecommended", JSON.JsonEncode(list));
			}
			else
			{
				list = new ArrayList();
			}
		}

		// One carousel page per recommended event; a failed request with nothing cached gives none.
		carouselLayout.parent.GetComponent<IxviVioPaginatedScroll>().NumPages = list.Count;

		foreach (Hashtable element in list)
   		{
            var item = (GameObject)Instantiate(Resources.Load("Items/CarouselItem"));
			item.transform.SetParent(carouselLayout, false);
			item.GetComponent<LayoutElement>().preferredHeight = 400;
			// Each carousel item is as wide as the carousel's parent, so one item fills a page.
			item.GetComponent<LayoutElement>().preferredWidth = carouselLayout.transform.parent.GetComponent<RectTransform>().rect.width;
			item.GetComponent<CarouselItem>().title.text = (element["title"] != null) ? element["title"].ToString() : string.Empty;
			if (element["city"] != null && element["country"] != null)
			{
				// IndexOf returns -1 for a country code not in Abbreviations; the location is then
				// left empty.
				int index = System.Array.IndexOf(CountryArrays.Abbreviations, element["country"].ToString());
				if (index >= 0)
					item.GetComponent<CarouselItem>().location.text = element["city"].ToString() + ", " + CountryArrays.Names[index];
			}

			if (element["photo"] != null)
			{
				item.GetComponent<CarouselItem>().image.Load(ServerProtocol.urlBase + element["photo"].ToString());
			}

			eventClickHandler(item.GetComponent<CarouselItem>().button, element);
       	}


		//EVENTO ALL
		listAll = ServerProtocol.Instance.LoadEventsAll();
		if (listAll == null) {
			WWW www = new WWW(ServerProtocol.Instance.urlGetEvents);
			yield return www;

			if (string.IsNullOrEmpty(www.error))
			{
				Hashtable data = (Hashtable)JSON.JsonDecode(www.text);
				listAll = (ArrayList)data["results"];

				// ArrayList has no Sort overload taking a Comparison delegate. The events are
				// therefore copied to a List<Hashtable>, sorted there, and written back into the
				// same listAll object.
				List<Hashtable> sortedList = new List<Hashtable>();

				foreach (Hashtable element in listAll)
				{
					sortedList.Add(element);
				}


				// b is compared with a, so the later publicationDate comes first. Every downloaded
				// event needs a publicationDate that DateTime.Parse can read.
				sortedList.Sort(delegate (Hashtable a, Hashtable b) {
					return DateTime.Parse(b["publicationDate"].ToString()).CompareTo(DateTime.Parse(a["publicationDate"].ToString()));
				});
				listAll.Clear();

				foreach (Hashtable element in sortedList)
				{
					listAll.Add(element);
				}

				ServerProtocol.Instance.listEventsAll = listAll;
				PlayerPrefs.SetString("EventsAll", JSON.JsonEncode(listAll));
				// Records the day the list was saved, in the device's short date format.
				PlayerPrefs.SetString("EventsLastSaved", DateTime.Today.ToShortDateString());
			}
			else
			{
				listAll = new ArrayList();
			}
		}

		// auxList keeps the full sorted list so filters and resetFilters can restore it after
		// listAll is narrowed, whether the list was downloaded or cached.
		auxList = listAll;
		fillScroll();

		loader.SetActive(false);

	}

	/// <summary>
	/// Draws the listAll items from index cont to the end of currentPage, stopping at the list's
	/// end. With 45 events and maxItems 20, pages is (45+19)/20 = 3: page 1 draws 0 to 19 with only
	/// Next shown, and page 3 starts at cont 40 and stops at 44 with only Prev shown. An empty
	/// listAll shows noResults instead and leaves pages and the buttons as they were.
	/// </summary>
	void fillScroll()
	{
		noResults.SetActive(false);

		int totalListAllElements = listAll.Count;

		if (totalListAllElements > 0)
		{
			// Rounds up, so a partly filled last page still counts.
			pages = (totalListAllElements + maxItems - 1) / maxItems;

			int finalCount = (currentPage * maxItems);

			//load all the others events
			if (finalCount < totalListAllElements) {
				for (int index = cont; index < finalCount; index ++) {
					Hashtable element = (Hashtable)listAll[index];
					var item = (GameObject)Instantiate (Resources.Load ("Items/ListItem"));
					item.transform.SetParent (listLayout, false);
					item.GetComponent<ListItem> ().title.text = (element ["title"] != null) ? element ["title"].ToString () : string.Empty;
					if (element ["sector"] != null) {
						item.GetComponent<ListItem> ().company.text = element ["sector"].ToString ();
					}
					if (element["city"] != null && element["country"] != null)
					{
						int countryIndex = System.Array.IndexOf(CountryArrays.Abbreviations, element["country"].ToString());
						if (countryIndex >= 0)
							item.GetComponent<ListItem>().location.text = element["city"].ToString() + ", " + CountryArrays.Names[countryIndex];
					}
					if (element ["photo"] != null) {
						item.GetComponent<ListItem> ().image.Load (ServerProtocol.urlBase + element ["photo"].ToString ());
					}

					eventClickHandler (item.GetComponent<ListItem> ().button, element);
					cont++;
				}

				// Next is hidden on the last page and Prev on the first; with a single page both
				// buttons and the page bar are hidden.
				if (currentPage == 1 && pages > 1)
				{
					nextButton.SetActive(true);
					prevButton.SetActive(false);
					pagesBar.SetActive(true);
				}
				else if (currentPage == pages && pages > 1)
				{
					nextButton.SetActive(false);
					prevButton.SetActive(true);
					pagesBar.SetActive(true);
				}
				else if (pages == 1)
				{
					nextButton.SetActive(false);
					prevButton.SetActive(false);
					pagesBar.SetActive(false);
				}
				else
				{
					nextButton.SetActive(true);
					prevButton.SetActive(true);
					pagesBar.SetActive(true);
				}
			} else {
				for (int index = cont; index < totalListAllElements; index ++) {
					Hashtable element = (Hashtable)listAll[index];
					var item = (GameObject)Instantiate (Resources.Load ("Items/ListItem"));
					item.transform.SetParent (listLayout, false);
					item.GetComponent<ListItem> ().title.text = (element ["title"] != null) ? element ["title"].ToString () : string.Empty;
					if (element ["sector"] != null) {
						item.GetComponent<ListItem> ().company.text = element ["sector"].ToString ();
					}
					if (element["city"] != null && element["country"] != null)
					{
						int countryIndex = System.Array.IndexOf(CountryArrays.Abbreviations, element["country"].ToString());
						if (countryIndex >= 0)
							item.GetComponent<ListItem>().location.text = element["city"].ToString() + ", " + CountryArrays.Names[countryIndex];
					}
					if (element ["photo"] != null) {
						item.GetComponent<ListItem> ().image.Load (ServerProtocol.urlBase + element ["photo"].ToString ());
					}

					eventClickHandler (item.GetComponent<ListItem> ().button, element);
					cont++;
				}

				if (currentPage == 1 && pages > 1)
				{
					nextButton.SetActive(true);
					prevButton.SetActive(false);
					pagesBar.SetActive(true);
				}
				else if (currentPage == pages && pages > 1)
				{
					nextButton.SetActive(false);
					prevButton.SetActive(true);
					pagesBar.SetActive(true);
				}
				else if (pages == 1)
				{
					nextButton.SetActive(false);
					prevButton.SetActive(false);
					pagesBar.SetActive(false);
				}
				else
				{
					nextButton.SetActive(true);
					prevButton.SetActive(true);
					pagesBar.SetActive(true);
				}
			}
		}
		else
		{
			noResults.SetActive(true);
		}

		loader.SetActive(false);
	}

	/// <summary>
	/// Each click creates a new EventDetailView and hands it this event's Hashtable.
	/// </summary>
	void eventClickHandler(Button b, Hashtable data)
	{
		b.onClick.AddListener(() => {
			IxviVioView view = CreateView("EventDetailView", this, true);
			view.GetComponent<EventDetailView>().LoadData(data);
		});
	}

	/// <summary>
	/// cont is set to the first index of the new page, so page 3 with maxItems 20 starts at 40 and
	/// fillScroll draws 40 to 59. The page stays within 1..pages because fillScroll hides Next on
	/// the last page and Prev on the first. The scroll then returns to the top.
	/// </summary>
	public void nextPage()
	{
		clearLayout();

		currentPage = currentPage + 1;
		cont = (currentPage * maxItems) - maxItems;
		fillScroll();
		mainLayout.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
	}

	public void prevPage()
	{
		clearLayout();

		currentPage = currentPage - 1;
		cont = (currentPage * maxItems) - maxItems;
		fillScroll();
		mainLayout.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
	}

	/// <summary>
	/// Only ListItem children are destroyed, so other children of listLayout stay. Destroy takes
	/// effect at the end of the frame, after the caller's fillScroll has already added the next
	/// page.
	/// </summary>
	void clearLayout()
	{
		foreach (Transform child in listLayout.transform)
		{
			if (child.gameObject.GetComponent<ListItem>() != null)
			{
				GameObject.Destroy(child.gameObject);
			}
		}
	}

	public void ShowFilters()
	{

		StartCoroutine("Open");
	}

	public void HideFilters()
	{
		StartCoroutine("Close");
	}

    /// <summary>
    /// Slides the panel to x 0 and keeps its y. The Lerp factor grows by 3 per second of frame time
    /// and Lerp clamps it at 1, so the panel eases in and lands within about a third of a second,
    /// stopping within 0.1 units. Both buttons are disabled while it moves, and the close button is
    /// shown only on arrival.
    /// </summary>
    IEnumerator Open()
    {
        closeButton.enabled = false;
        openButton.enabled = false;
        float timeSinceStarted = 0f;
		while (true)
        {
            timeSinceStarted += 3f * Time.deltaTime;
			Vector2 targetPos = new Vector2(0, filtersMenu.anchoredPosition.y);
			filtersMenu.anchoredPosition = Vector2.Lerp(filtersMenu.anchoredPosition, targetPos, timeSinceStarted);

            // If the object has arrived, stop the coroutine
            if (Vector2.Distance(filtersMenu.anchoredPosition, targetPos) <= .1f)
            {
				closeButton.gameObject.SetActive(true);

				closeButton.enabled = true;
                openButton.enabled = true;
                yield break;
            }

            // Otherwise, continue next frame
            yield return null;
        }
    }

    /// <summary>
    /// Eases back to startPosition in the same way; Vector3.Lerp works here because Vector2
    /// converts to and from Vector3 implicitly, with z dropped.
    /// </summary>
    IEnumerator Close()
    {
        closeButton.enabled = false;
        openButton.enabled = false;
        float timeSinceStarted = 0f;
        while (true)
        {
            timeSinceStarted += 3f * Time.deltaTime;
			filtersMenu.anchoredPosition = Vector3.Lerp(filtersMenu.anchoredPosition, startPosition, timeSinceStarted);

            // If the object has arrived, stop the coroutine
            if (Vector2.Distance(filtersMenu.anchoredPosition, startPosition) <= .1f)
            {
				closeButton.gameObject.SetActive(false);
                closeButton.enabled = true;
                openButton.enabled = true;
                yield break;
            }

            // Otherwise, continue next frame
            yield return null;
        }
    }

	/// <summary>
	/// Does nothing unless a country or some text filter is set. Filters start from auxList, so
	/// applying twice doesn't narrow an already narrowed list. They run in order country, sector,
	/// organizer, title, each keeping the matches of the step before. Country must equal the
	/// abbreviation exactly, sector must match the whole text ignoring case, and title need only
	/// contain the text. Afterwards the list is back on page 1 at the top and the panel slides
	/// closed.
	/// </summary>
	public void apllyFilters()
	{
		if (selectedCountry != -1 || sectorInput.text != string.Empty || organizerInput.text != string.Empty || titleInput.text != string.Empty)
		{
			filteredList.Clear();
			listAll = auxList;
			if (selectedCountry != -1)
			{
				//filter country
				string country = CountryArrays.Abbreviations[selectedCountry];
				foreach (Hashtable item in listAll)
				{
					if (item["country"] != null && item["country"].ToString() == country)
					{
						filteredList.Add(item);
					}
				}
			} else
			{
				// With no country the full list is taken as it is. At least one later step then
				// runs and builds a new list, so auxList itself is not changed.
				filteredList = listAll;
			}

			if (sectorInput.text != string.Empty)
			{
				//filter sector
				string sector = sectorInput.text.ToLower();
				ArrayList tempList = new ArrayList();

				foreach (Hashtable item in filteredList)
				{
					if (item["sector"] != null && item["sector"].ToString().ToLower().Equals(sector))
					{
						tempList.Add(item);
					}
				}

				filteredList = tempList;
			}

			if (organizerInput.text != string.Empty)
			{
				//filter organizer
				string organizer = organizerInput.text.ToLower();
				ArrayList tempList = new ArrayList();

				foreach (Hashtable item in filteredList)
				{
					// The plain "organizer" field is used only when there is no company or it has
					// no name.
					Hashtable organizerCompany = item["organizerCompany"] as Hashtable;
					if (organizerCompany != null && organizerCompany["name"] != null)
					{
						if (organizerCompany["name"].ToString().ToLower().Contains(organizer))
						{
							tempList.Add(item);
						}
					}
					else if (item["organizer"] != null && item["organizer"].ToString().ToLower().Equals(organizer))
					{
						tempList.Add(item);
					}

				}
				filteredList = tempList;
			}

			if (titleInput.text != string.Empty)
			{
				//filter title
				string title = titleInput.text.ToLower();
				ArrayList tempList = new ArrayList();

				foreach (Hashtable item in filteredList)
				{
					if (item["title"] != null && item["title"].ToString().ToLower().Contains(title))
					{
						tempList.Add(item);
					}
				}

				filteredList = tempList;
			}

			listAll = filteredList;
			clearLayout();
			currentPage = 1;
			cont = 0;
			fillScroll();
			mainLayout.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
			HideFilters();
			print("filtered length: " + filteredList.Count);
		}

	}

	/// <summary>
	/// Unlike apllyFilters, this always redraws: it clears every filter input and shows the full
	/// auxList from page 1.
	/// </summary>
	public void resetFilters()
	{
		countryLabel.text = "Filter by Country";
		organizerInput.text = string.Empty;
		titleInput.text = string.Empty;
		sectorInput.text = string.Empty;

		selectedCountry = -1;

		listAll = auxList;
		clearLayout();
		currentPage = 1;
		cont = 0;
		fillScroll();
		mainLayout.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

		HideFilters();
	}

}
