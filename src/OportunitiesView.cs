/*
 * Shows job opportunities as a carousel of recommended items and a paged list of all items sorted
 * newest first, and tapping either opens a detail view. Init removes earlier items, fills two
 * country drop-downs and starts LoadData, which takes each list from the ServerProtocol cache or
 * downloads, decodes and saves it. fillScroll draws one page of listAll starting at index cont,
 * and paging, filtering and reset set cont and currentPage before calling it. auxList keeps the
 * unfiltered list to restart from, while Open and Close slide the filter panel in and out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class OportunitiesView : IxviVio.IxviVioView {

	public Transform carouselLayout;
	public Transform listLayout;
	public Transform mainLayout;
	public GameObject prevButton;
	public GameObject nextButton;
	public GameObject pagesBar;
	public GameObject noResults;
	/// <summary>
	/// Recommended items, from the cache or from the "sameCountry" array of the download; the
	/// carousel gets one page per entry.
	/// </summary>
	private ArrayList list;
	/// <summary>
	/// The items the list pages read from; after filtering it points at the filtered result instead
	/// of the full list.
	/// </summary>
	private ArrayList listAll;
	public GameObject loader;
	/// <summary>
	/// Items per list page, also used as the page size in the page count and the start index maths.
	/// </summary>
	public int maxItems=20;
	private int currentPage=1; 
	private int pages;
	/// <summary>
	/// Index in listAll of the next item fillScroll draws; set to (currentPage - 1) * maxItems
	/// before each refill.
	/// </summary>
	private int cont;
	#region FILTER
	/// <summary>
	/// Anchored position of the hidden filter panel, captured in Init and used as the target of
	/// Close.
	/// </summary>
	Vector2 startPosition;
	//VARIABLES
	public Button closeButton;
	public Button openButton;
	public RectTransform filtersMenu;
	public Transform countriesLayout;
	public Text countryLabel;
	public InputField cityInput;
	public InputField companyInput;
	public InputField titleInput;
	private ArrayList filteredList;
	private ArrayList auxList;
	/// <summary>
	/// Index into the CountryArrays tables picked in the filter drop-down, or -1 for no country
	/// filter.
	/// </summary>
	private int selectedCountry = -1;
	#endregion
	#region NEWOPPORTUNITY
	/// <summary>
	/// Country index picked in the new-opportunity popup, -1 until a drop-down item is clicked.
	/// </summary>
	private int selectedCountryNewOpportunity = -1;
	public Transform countriesLayoutNewOpportunity;
	public Text countryLabelNewOpportunity;
	public GameObject newOpportunityPopup;
	#endregion
	private bool isLoading;

	void Start () {
		// Subscribed here and removed in OnDestroy, so the view rebuilds itself whenever the side
		// menu closes.
		SideMenu.Instance.OnClosed += SideMenu_Instance_OnClosed;
		Init ();
	}

	public void Refresh()
	{
		// Empties the in-memory and PlayerPrefs copies of both lists, then reopens this view
		// through the side menu with those copies gone.
		loader.SetActive(true);
		ServerProtocol.Instance.listOpportunitiesRecommended.Clear();
		ServerProtocol.Instance.listOpportunitiesAll.Clear();
		PlayerPrefs.DeleteKey("OpportunitiesRecommended");
		PlayerPrefs.DeleteKey("OpportunitiesAll");
		SideMenu.Instance.openView("OportunitiesView");
	}

	private void countryClickHandler(Button b, string name, int index){
		
		// Each drop-down button gets a closure over its own name and index; a click sets the label
		// and selectedCountry and hides the list.
		b.onClick.AddListener(() =>
		                      {
			countryLabel.text = name;
			selectedCountry = index;
			countriesLayout.parent.gameObject.SetActive(false);
		});
		
	}
	private void Init()
	{
		// What an earlier call built is removed first, and the list starts again at page 1.
		foreach (Transform child in carouselLayout)
			if (child.GetComponent<CarouselItem> () != null) Destroy (child.gameObject);
		foreach (Transform child in countriesLayout)
			if (child.GetComponent<DropDownItem> () != null) Destroy (child.gameObject);
		foreach (Transform child in countriesLayoutNewOpportunity)
			if (child.GetComponent<DropDownItem> () != null) Destroy (child.gameObject);
		clearLayout ();
		currentPage = 1;
		this.cont = 0;
		selectedCountry = -1;
		filteredList = new ArrayList ();
		auxList = new ArrayList ();
		// Parks the filter panel its own width plus 30 units left of the anchor at height 50, so
		// it starts hidden; that spot becomes startPosition.
		filtersMenu.anchoredPosition = new Vector2 (-filtersMenu.rect.width - 30, 50);
		startPosition = filtersMenu.anchoredPosition;
		closeButton.gameObject.SetActive (false);
		// The country list is turned on while its items are added and turned off again after the
		// loop.
		countriesLayout.parent.gameObject.SetActive (true);
		// This local shadows the cont field and only counts countries from 0, matching positions
		// in CountryArrays.Names.
		int cont = 0;
		foreach (var country in CountryArrays.Names) {
			GameObject dropItem=(GameObject)Instantiate(Resources.Load("Items/DropDownItem"));
			dropItem.transform.SetParent(countriesLayout,false);
			dropItem.GetComponent<DropDownItem>().country.text=country;
			dropItem.GetComponent<DropDownItem>().index=cont;
			countryClickHandler(dropItem.GetComponent<DropDownItem>().button,country,cont);

			// A second item for the same country goes into the new-opportunity drop-down, whose
			// handler writes the popup's own label and index.
			GameObject dropItemNewOpp=(GameObject)Instantiate(Resources.Load("Items/DropDownItem"));
			dropItemNewOpp.transform.SetParent(countriesLayoutNewOpportunity,false);
			dropItemNewOpp.GetComponent<DropDownItem>().country.text=country;
			dropItemNewOpp.GetComponent<DropDownItem>().index=cont;
			countryClickHandlerNewOpportunity(dropItemNewOpp.GetComponent<DropDownItem>().button,country,cont);
			
			cont++;
		}
		countriesLayout.parent.gameObject.SetActive(false);
		StartCoroutine (LoadData ());
	}

	void SideMenu_Instance_OnClosed ()
	{
		// Init is not run again while the loader is active, so a load in progress is not
		// restarted.
		if(!loader.activeSelf)
			Init ();
	}

	private void countryClickHandlerNewOpportunity(Button b, string name, int index){
		
		b.onClick.AddListener(() =>
		                      {
			countryLabelNewOpportunity.text = name;
			selectedCountryNewOpportunity = index;
			countriesLayoutNewOpportunity.parent.gameObject.SetActive(false);
		});
		
	}

	#region handlers
	public void toggleCountriesScroll()
	{
		if(countriesLayout.parent.gameObject.activeSelf)
		{
			countriesLayout.parent.gameObject.SetActive(false);
		}
		else{
			countriesLayout.parent.gameObject.SetActive(true);
		}
	}

	public void toggleCountriesScrollNewOpportunities()
	{
		if(countriesLayoutNewOpportunity.parent.gameObject.activeSelf)
		{
			countriesLayoutNewOpportunity.parent.gameObject.SetActive(false);
		}
		else{
			countriesLayoutNewOpportunity.parent.gameObject.SetActive(true);
		}
	}
	
	public void openCreateOpportunity()
	{
		newOpportunityPopup.SetActive (true);
	}
	
	public void closeCreateOpportunity()
	{
		newOpportunityPopup.SetActive (false);
	}
	#endregion
	void OnDestroy(){
		SideMenu.Instance.OnClosed -= SideMenu_Instance_OnClosed;
	}


	private IEnumerator LoadData () {
		// The loader field is replaced by the shared loading background from ServerProtocol, shown
		// until both lists are drawn.
		loader=ServerProtocol.Instance.loadingBG;
		loader.SetActive(true);
		// Waiting for the end of the frame lets the loader appear before the work below starts.
		yield return new WaitForEndOfFrame ();
		list = ServerProtocol.Instance.LoadOpportunitiesRecommended ();
		// A null result means no cached list, so the recommended items are downloaded; on a
		// request error the carousel stays empty.
		if (list == null) {
						WWW www = new WWW (ServerProtocol.Instance.urlGetRecommendedOportunities + 2522);
						yield return www;
						if (string.IsNullOrEmpty (www.error)) {
								var dic = (Hashtable)IxviVio.JSON.JsonDecode (www.text);
								list = (ArrayList)dic ["sameCountry"];
								ServerProtocol.Instance.listOpportunitiesRecommended = list;
								PlayerPrefs.SetString ("OpportunitiesRecommended", IxviVio.JSON.JsonEncode (list));
						} else {
								list = new ArrayList ();
						}
				}
		
		// One carousel page per recommended item; with no items the page count is zero.
		carouselLayout.parent.GetComponent<IxviVio.IxviVioPaginatedScroll> ().NumPages = list.Count;
		
				foreach (Hashtable data in list) {
						
						GameObject item = (GameObject)Instantiate (Resources.Load ("Items/CarouselItem"));
						item.transform.SetParent (carouselLayout, false);
						item.GetComponent<LayoutElement> ().preferredHeight = 400;
						// Each card takes the full width of the carousel viewport, so one card
						// fills one page.
						item.GetComponent<LayoutElement> ().preferredWidth = carouselLayout.transform.parent.GetComponent<RectTransform> ().rect.width;
						item.GetComponent<CarouselItem> ().title.text = data ["title"] != null ? data ["title"].ToString () : string.Empty;
				if(data ["city"]!=null && data ["country"]!=null)
				{
					// The country code is looked up in CountryArrays.Abbreviations and shown by
					// the name at the same index; an unknown code leaves the location blank.
					int index=Array.IndexOf(CountryArrays.Abbreviations,data["country"].ToString());
					if(index>=0)
						item.GetComponent<CarouselItem> ().location.text= data ["city"].ToString () + ", "+CountryArrays.Names[index];
				}
						if (data ["photo"] != null) {
								item.GetComponent<CarouselItem> ().image.Load (ServerProtocol.urlBase + data ["photo"].ToString ());
						}
						opportunityClickHandler (item.GetComponent<CarouselItem> ().button, data);
				}

		listAll = ServerProtocol.Instance.LoadOpportunitiesAll ();
		// Same cache-or-download step for the full list, read from the "results" array.
		if (listAll == null) {
			WWW www = new WWW (ServerProtocol.Instance.urlGetOportunities);
			yield return www;
			if (string.IsNullOrEmpty (www.error)) {
				var dic = (Hashtable)IxviVio.JSON.JsonDecode (www.text);
				listAll = (ArrayList)dic["results"];
				// The ArrayList is copied into a typed list so it can be sorted with a lambda,
				// then copied back into the same ArrayList.
				List<Hashtable> myList = new List<Hashtable>();
				foreach(Hashtable item in listAll){
					myList.Add(item);
				}
				myList.Sort((Hashtable a, Hashtable b) => {
					DateTime aDate = DateTime.Parse(a["publicationDate"].ToString());
					DateTime bDate = DateTime.Parse(b["publicationDate"].ToString());
					// Comparing b to a puts later publication dates first, so an item published
					// later sorts before one published earlier.
					return bDate.CompareTo(aDate);
				});
				listAll.Clear();
				foreach(Hashtable item in myList){
					listAll.Add(item);
				}
				ServerProtocol.Instance.listOpportunitiesAll = listAll;
				PlayerPrefs.SetString ("OpportunitiesAll", IxviVio.JSON.JsonEncode (listAll));
				PlayerPrefs.SetString ("OpportunitiesLastSaved", System.DateTime.Today.ToShortDateString());
			} else {
				listAll = new ArrayList ();
			}
		}
		// auxList keeps the full sorted list that filtering and reset start from, downloaded or
		// cached.
		auxList = listAll;
		fillScroll ();
		loader.SetActive(false);
	}

	private void fillScroll()
	{
		noResults.SetActive (false);
		int size = listAll.Count;
		if (size > 0) {
			// The page count rounds up: 45 items with maxItems 20 gives 45 / 20 = 2 with remainder
			// 5, so 3 pages.
			pages = size / maxItems;
			int resto = size % maxItems;
			if(resto>0)
			    pages++;
			
			int max = currentPage * maxItems;
			// max is one past the last index of the current page; if items follow it a full page
			// is drawn, otherwise the loop stops at size. Page 3 of 45 gives cont 40 and max 60,
			// so items 40 to 44.
			if (max < size) {
				for(int i=cont;i<max;i++){
					Hashtable data=(Hashtable)listAll[i];
					Hashtable company=(Hashtable)data["company"];
					GameObject item = (GameObject)Instantiate (Resources.Load ("Items/ListItem"));
					item.transform.SetParent (listLayout, false);
					item.GetComponent<ListItem> ().title.text = data ["title"] != null ? data ["title"].ToString () : string.Empty;
					if (company ["name"] != null)
						item.GetComponent<ListItem> ().company.text = company ["name"].ToString ();
					if(data ["city"]!=null && data ["country"]!=null)
					{
						int index=Array.IndexOf(CountryArrays.Abbreviations,data["country"].ToString());
						if(index>=0)
							item.GetComponent<ListItem> ().location.text = data ["city"].ToString () +", "+ CountryArrays.Names[index];
					}
					if (data ["photo"] != null) {
						item.GetComponent<ListItem> ().image.Load (ServerProtocol.urlBase + data["photo"].ToString ());
					}
					opportunityClickHandler (item.GetComponent<ListItem> ().button, data);

					cont++;
				}
				// The first of several pages shows only Next, the last only Previous, a single
				// page hides both and the bar, and any page between shows both.
				if (currentPage == 1 && pages>1) {
					nextButton.SetActive(true);
					prevButton.SetActive(false);
					pagesBar.SetActive(true);
				} else if (currentPage == pages && pages>1) {
					nextButton.SetActive(false);
					prevButton.SetActive(true);
					pagesBar.SetActive(true);
				} else if(pages==1){
					nextButton.SetActive(false);
					prevButton.SetActive(false);
					pagesBar.SetActive(false);
				}
				else {
					nextButton.SetActive(true);
					prevButton.SetActive(true);
					pagesBar.SetActive(true);
				}
			} else {
				for(int i=cont;i<size;i++){
					Hashtable data=(Hashtable)listAll[i];
					Hashtable company=(Hashtable)data["company"];
					GameObject item = (GameObject)Instantiate (Resources.Load ("Items/ListItem"));
					item.transform.SetParent (listLayout, false);
					item.GetComponent<ListItem> ().title.text = data ["title"] != null ? data ["title"].ToString () : string.Empty;
					if (company ["name"] != null) {
						item.GetComponent<ListItem> ().company.text = company ["name"].ToString ();
					}
					if(data ["city"]!=null && data ["country"]!=null)
					{
						int index=Array.IndexOf(CountryArrays.Abbreviations,data["country"].ToString());
						if(index>=0)
							item.GetComponent<ListItem> ().location.text = data ["city"].ToString () +", "+ CountryArrays.Names[index];
					}
					if (data ["photo"] != null) {
						item.GetComponent<ListItem> ().image.Load (ServerProtocol.urlBase + data["photo"].ToString ());
					}
					opportunityClickHandler (item.GetComponent<ListItem> ().button, data);
					
					cont++;
				}
				// Same button rules as for a full page.
				if (currentPage == 1 && pages>1) {
					nextButton.SetActive(true);
					prevButton.SetActive(false);
					pagesBar.SetActive(true);
				} else if (currentPage == pages && pages>1) {
					nextButton.SetActive(false);
					prevButton.SetActive(true);
					pagesBar.SetActive(true);
				}else if(pages==1){
					nextButton.SetActive(false);
					prevButton.SetActive(false);
					pagesBar.SetActive(false);
				} else {
					nextButton.SetActive(true);
					prevButton.SetActive(true);
					pagesBar.SetActive(true);
				}
			}
		} else {
			// With an empty list only the no-results message changes; the paging buttons keep
			// their last state.
			noResults.SetActive(true);
		}
		// The loader is hidden here too, since paging and filtering call fillScroll without going
		// through LoadData.
		loader.SetActive(false);
	}
	
	private void opportunityClickHandler(Button b, Hashtable data)
	{
				// The closure captures this item's Hashtable, so each button opens the detail view
				// for its own item.
				b.onClick.AddListener(() => {
						var view = CreateView("OpportunityDetailView", this, true);
						view.GetComponent<OpportunityDetailView> ().LoadData (data);
				});
		
	}
	
	public void nextPage()
	{
		// Removes the current rows, moves one page on, sets cont to that page's first index (page
		// 3 with maxItems 20 gives 40), refills and scrolls back to the top.
		clearLayout ();
		currentPage++;
		cont = currentPage * maxItems - maxItems;
		fillScroll ();
		mainLayout.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, 0);
	}
	
	public void prevPage()
	{
		// Mirror of nextPage, one page back.
		clearLayout ();
		currentPage--;
		cont = currentPage * maxItems - maxItems;
		fillScroll ();
		mainLayout.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, 0);
	}

	private void clearLayout()
	{
		// Only children carrying a ListItem are destroyed, so other objects under listLayout stay.
		foreach(Transform child in listLayout.transform){
			if(child.gameObject.GetComponent<ListItem>()!=null)
			{
				Destroy(child.gameObject);
			}
		}
		// Frees assets no longer referenced once the rows are gone.
		Resources.UnloadUnusedAssets ();
	}
	#region FILTER FUNCTIONS
	public void ShowFilters ()
	{
		// Started by name, as Close is in HideFilters.
		StartCoroutine ("Open");
	}
	
	public void HideFilters ()
	{
		StartCoroutine ("Close");
	}
	
	IEnumerator Open ()
	{
		// Both buttons are disabled during the slide, so no second Open or Close is started from
		// them mid-move.
		closeButton.enabled = false;
		openButton.enabled = false;
		float timeSinceStarted = 0.0f;
		while (true)
		{
			// t grows by 3 per second of frame time and each frame lerps from the current
			// position, so the panel eases in and lands on the target once t reaches 1, after
			// about a third of a second.
			timeSinceStarted += 3 * Time.deltaTime;
			// The target keeps the current height and moves only x to 0.
			Vector2 targetPos = new Vector2(0, filtersMenu.anchoredPosition.y);
			
			filtersMenu.anchoredPosition =  Vector2.Lerp (filtersMenu.anchoredPosition, targetPos, timeSinceStarted);
			// If the difference between the two transform are very small we are done.
			if (Vector2.Distance(filtersMenu.anchoredPosition, targetPos) <= 0.1f){
				// Only on arrival does the close button appear and both buttons come back on.
				closeButton.gameObject.SetActive (true);
				closeButton.enabled = true;
				openButton.enabled = true;
				yield break;
			}
			
			yield return null;
			
		}
	}
	
	IEnumerator Close ()
	{
		closeButton.enabled = false;
		openButton.enabled = false;
		float timeSinceStarted = 0.0f;
		while (true) 
		{
			timeSinceStarted += 3 * Time.deltaTime;
			// Same easing back to startPosition; the close button is hidden once the panel
			// arrives.
			filtersMenu.anchoredPosition = Vector3.Lerp (filtersMenu.anchoredPosition, startPosition, timeSinceStarted);
			// If the difference between the two transform are very small we are done.
			if (Vector2.Distance(filtersMenu.anchoredPosition, startPosition) <= 0.1f){
				closeButton.gameObject.SetActive (false);
				closeButton.enabled = true;
				openButton.enabled = true;
				yield break;
			}
			
			yield return null;
			
		}
	}
	
	public void apllyFilters()
	{
		// Prints the chosen filter values to the console.
		print ("1 " + selectedCountry);
		print ("2 " + cityInput.text);
		print ("3 " + companyInput.text);
		print ("4 " + titleInput.text);

		// Nothing happens unless at least one filter is set; with none, the list and panel stay as
		// they are.
		if (selectedCountry != -1 || cityInput.text != string.Empty || companyInput.text != string.Empty || titleInput.text != string.Empty) {
			filteredList.Clear();
			// Filtering starts again from the full list each time, so a new filter does not narrow
			// an earlier result.
			listAll=auxList;
			if(selectedCountry != -1)
			{
				// selectedCountry picks the code at the same position in Abbreviations, and items
				// match only on that exact code.
				string country=CountryArrays.Abbreviations[selectedCountry];
				foreach(Hashtable data in listAll){
					if(data["country"]!=null && data["country"].ToString()==country)
					{
						filteredList.Add(data);
					}
				}
			}
			else{
				// With no country set, the later steps start from the full list.
				filteredList=listAll;
			}
			if(cityInput.text!=string.Empty)
			{
				// The city must equal the input ignoring case: "paris" matches "Paris" but not
				// "Paris Nord".
				string city=cityInput.text.ToLower();
				ArrayList aux=new ArrayList();
				foreach(Hashtable data in filteredList){
					if(data["city"]!=null && data["city"].ToString().ToLower().Equals(city))
					{
						aux.Add(data);
					}
				}
				filteredList=aux;
			}
			if(companyInput.text!=string.Empty)
			{
				// Company name and title match when they contain the input ignoring case, so "eng"
				// finds "Engineer".
				string company=companyInput.text.ToLower();
				ArrayList aux=new ArrayList();
				foreach(Hashtable data in filteredList){
					Hashtable c=(Hashtable)data["company"];
					if(c["name"]!=null && c["name"].ToString().ToLower().Contains(company))
					{
						aux.Add(data);
					}
				}
				filteredList=aux;
			}
			if(titleInput.text!=string.Empty)
			{
				string title=titleInput.text.ToLower();
				ArrayList aux=new ArrayList();
				foreach(Hashtable data in filteredList){
					if(data["title"]!=null && data["title"].ToString().ToLower().Contains(title))
					{
						aux.Add(data);
					}
				}
				filteredList=aux;
			}
			// The result becomes what the pages read, and the list restarts at page 1 at the top
			// with the panel closed.
			listAll=filteredList;
			clearLayout();
			currentPage = 1;
			cont=0;
			fillScroll();
			mainLayout.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, 0);
			HideFilters();
			print("filtered length: "+filteredList.Count);
		}
	}

	public void resetFilters()
	{
		// Empties every filter input, then redraws page 1 from the full list and closes the panel.
		countryLabel.text = "Filter by Country";
		companyInput.text=string.Empty;
		titleInput.text=string.Empty;
		cityInput.text=string.Empty;
		selectedCountry=-1;
		listAll=auxList;
		clearLayout();
		currentPage = 1;
		cont=0;
		fillScroll();
		mainLayout.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, 0);
		HideFilters();
	}
	#endregion
}
