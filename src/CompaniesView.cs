/*
 * Shows a directory of companies: a carousel of recommended companies and a paged list of all
 * companies, each opening a detail view when tapped. LoadData takes both lists from
 * ServerProtocol's cache or downloads them, then fillScroll renders one page of listAll, starting
 * at the index cont. Paging and filtering change currentPage, cont and listAll, clear the list
 * layout, and call fillScroll again. auxList keeps the full list so that filters can be applied
 * and reset. Init rebuilds everything when the side menu closes, and Refresh empties the caches
 * first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using IxviVio;

public class CompaniesView : IxviVioView
{

	public Transform carouselLayout;
	public Transform listLayout;
	public Transform mainLayout;
	/// <summary>
	/// Page size for the list. fillScroll rounds pages up, so 45 companies at 20 per page give 3
	/// pages.
	/// </summary>
	public int maxItems = 20;
	public GameObject prevButton;
	public GameObject nextButton;
	public GameObject pagesBar;
	public GameObject noResults;
	/// <summary>
	/// One-based, so the first item of a page is at (currentPage - 1) * maxItems.
	/// </summary>
	private int currentPage = 1;
	private ArrayList list;
	/// <summary>
	/// The list that is currently shown. It is either the same object as auxList or a filtered list
	/// built by apllyFilters.
	/// </summary>
	private ArrayList listAll;
	public GameObject loader;
	private int pages;
	/// <summary>
	/// Index in listAll of the next item fillScroll will render. It rises by one per rendered item
	/// and is reset before each page is built.
	/// </summary>
	private int cont;
	/// <summary>
	/// The hidden, off-screen position of the filters menu, recorded in Init. Close slides the menu
	/// back here.
	/// </summary>
	private Vector2 startPosition;
	
	public Button closeButton;
	public Button openButton;
	public RectTransform filtersMenu;	
	public Transform countriesLayout;
	public Text countryLabel;
	public InputField cityInput;
	public Transform sectorsLayout;
	public Text sectorLabel;
	public InputField titleInput;
	
	private ArrayList filteredList;
	private ArrayList auxList;
	/// <summary>
	/// An index into CountryArrays, where -1 means no country filter. selectedSector works the same
	/// way with SectorsArray.
	/// </summary>
	private int selectedCountry;
	private int selectedSector;
	
	/// <summary>
	/// Written by the new-opportunity dropdown, separately from the list filter.
	/// </summary>
	private int selectedCountryNewOpportunity;
	public Transform countriesLayoutNewOpportunity;
	public Text countryLabelNewOpportunity;
	public GameObject newOpportunityPopup;
	

	// Use this for initialization
	void Start ()
	{
		// Balanced by the unsubscribe in OnDestroy, so the singleton does not keep calling a
		// destroyed view.
		SideMenu.Instance.OnClosed += SideMenu_Instance_OnClosed;	
		
		Init();
		
		
	}	
	
	/// <summary>
	/// Empties both in-memory lists and both stored keys that LoadData writes, shows the loader,
	/// and asks the side menu to open this view again.
	/// </summary>
	public void Refresh(){
		
		loader.SetActive(true);
		
		ServerProtocol.Instance.listCompaniesRecommended.Clear();
		ServerProtocol.Instance.listCompaniesAll.Clear();
		
		PlayerPrefs.DeleteKey("CompaniesRecommended");
		PlayerPrefs.DeleteKey("CompaniesAll");
		
		
		SideMenu.Instance.openView("CompaniesView");
	}
	
	private void Init(){
		
		// What an earlier call built is removed first, and the list starts again at page 1.
		foreach (Transform child in carouselLayout)
			if(child.GetComponent<CarouselItem>() != null) GameObject.Destroy(child.gameObject);
		foreach (Transform child in countriesLayout)
			if(child.GetComponent<DropDownItem>() != null) GameObject.Destroy(child.gameObject);
		foreach (Transform child in countriesLayoutNewOpportunity)
			if(child.GetComponent<DropDownItem>() != null) GameObject.Destroy(child.gameObject);
		foreach (Transform child in sectorsLayout)
			if(child.GetComponent<DropDownItem>() != null) GameObject.Destroy(child.gameObject);
		clearLayout();
		currentPage = 1;
		cont = 0;
		selectedCountry = -1;
		selectedSector = -1;
        			
		filteredList = new ArrayList();
		auxList = new ArrayList();
		// Places the menu left of its own width plus a 30-unit margin, so it starts out of sight.
		// That spot becomes startPosition.
		filtersMenu.anchoredPosition = new Vector2(-(filtersMenu.rect.width + 30.0f), 50.0f);
		startPosition = filtersMenu.anchoredPosition;
		closeButton.gameObject.SetActive(false);
		
		// One counter serves both country dropdowns, so each item's index equals its position in
		// CountryArrays.Names. apllyFilters uses that index to look up the matching entry in
		// CountryArrays.Abbreviations.
		int i = 0;		
		
		foreach (string country in CountryArrays.Names)
        {
			GameObject item = (GameObject)GameObject.Instantiate(Resources.Load("Items/DropDownItem"));
			item.transform.SetParent(countriesLayout,false);
			item.GetComponent<DropDownItem>().country.text = country;
			item.GetComponent<DropDownItem>().index = i;
			// Going through a helper method gives each listener its own copy of name and index. A
			// lambda written here would capture the shared counter i and see its final value.
			countryClickHandler(item.GetComponent<DropDownItem>().button, country, i);
			
			GameObject itemNewOpportunity = (GameObject)GameObject.Instantiate(Resources.Load("Items/DropDownItem"));
			itemNewOpportunity.transform.SetParent(countriesLayoutNewOpportunity,false);
			itemNewOpportunity.GetComponent<DropDownItem>().country.text = country;
			itemNewOpportunity.GetComponent<DropDownItem>().index = i;
			countryClickHandlerNewOpportunity(itemNewOpportunity.GetComponent<DropDownItem>().button, country, i);			
			
			i++;
		}
			
		i = 0;
		
		foreach (string sector in SectorsArray.Sectors)
        {
			GameObject item = (GameObject)GameObject.Instantiate(Resources.Load("Items/DropDownItem"));
			item.transform.SetParent(sectorsLayout,false);
			item.GetComponent<DropDownItem>().country.text = sector;
			item.GetComponent<DropDownItem>().index = i;
			sectorClickHandler(item.GetComponent<DropDownItem>().button, sector, i);
			
			i++;
		}
		
		StartCoroutine(LoadData());
		
	}
	
	/// <summary>
	/// Skipped while the loader is showing, so a menu close during loading does not start a second
	/// Init and LoadData.
	/// </summary>
	private void SideMenu_Instance_OnClosed ()
	{
		if(!loader.activeSelf){
			Init();
		}
	}
	
	/// <summary>
	/// On selection, the choice is stored and the dropdown's parent container is hidden. Nothing is
	/// filtered until apllyFilters runs.
	/// </summary>
	private void countryClickHandler(Button b, string name, int index){
        b.onClick.AddListener(() =>
        {
			countryLabel.text = name;
			selectedCountry = index;
			countriesLayout.parent.gameObject.SetActive(false);
		});
	}
	
	private void sectorClickHandler(Button b, string name, int index){
        b.onClick.AddListener(() =>
        {
			sectorLabel.text = name;
			selectedSector = index;
			sectorsLayout.parent.gameObject.SetActive(false);
		});
	}
	
	private void countryClickHandlerNewOpportunity(Button b, string name, int index){
        b.onClick.AddListener(() =>
        {
			countryLabelNewOpportunity.text = name;
			selectedCountryNewOpportunity = index;
			countriesLayoutNewOpportunity.parent.gameObject.SetActive(false);
		});
	}
	
	/// <summary>
	/// Shows or hides the container that holds the country items.
	/// </summary>
	public void toggleCountriesScroll(){
		if(countriesLayout.parent.gameObject.activeSelf){
			countriesLayout.parent.gameObject.SetActive(false);
		}else{
			countriesLayout.parent.gameObject.SetActive(true);
		}
	}	
	
	public void toggleSectorsScroll(){
		if(sectorsLayout.parent.gameObject.activeSelf){
			sectorsLayout.parent.gameObject.SetActive(false);
		}else{
			sectorsLayout.parent.gameObject.SetActive(true);
		}
	}
	
	public void toggleCountriesScrollNewOpportunities(){
		if(countriesLayoutNewOpportunity.parent.gameObject.activeSelf){
			countriesLayoutNewOpportunity.parent.gameObject.SetActive(false);
		}else{
			countriesLayoutNewOpportunity.parent.gameObject.SetActive(true);
		}
	}
	
	public void openCreateOpportunity(){
		newOpportunityPopup.SetActive(true);
	}
	
	public void closeCreateOpportunity(){
		newOpportunityPopup.SetActive(false);
	}
	
	
	

	void OnDestroy() {
		SideMenu.Instance.OnClosed -= SideMenu_Instance_OnClosed;	
	}

    /// <summary>
    /// Reassigns loader to the shared loading background before showing it. From then on, the
    /// loader checks in this class refer to that object.
    /// </summary>
    IEnumerator LoadData()
    {		
		loader = ServerProtocol.Instance.loadingBG;
		loader.SetActive(true);
 		

		// Waits one frame before any download starts.
		yield return new WaitForEndOfFrame();
		
		// If nothing is cached, the list is downloaded. A failed request leaves an empty carousel
		// instead of a null list.
		list = ServerProtocol.Instance.LoadCompaniesRecommended();
				
		if(list == null){
			WWW w = new WWW(ServerProtocol.Instance.urlGetRecommendedCompanies + "2522");
	        yield return w;
	        if (string.IsNullOrEmpty(w.error)) {
	            list = (ArrayList)JSON.JsonDecode(w.text);	
				ServerProtocol.Instance.listCompaniesRecommended = list;
				PlayerPrefs.SetString("CompaniesRecommended",JSON.JsonEncode(list));
	        }else{
				list = new ArrayList();
			}
		}		
				
			// One carousel page per recommended company.
			carouselLayout.parent.GetComponent<IxviVioPaginatedScroll>().NumPages = list.Count;
	        foreach (Hashtable item in list)
	        {
	        	GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load("Items/CarouselItem"));
				obj.transform.SetParent(carouselLayout,false);
				obj.GetComponent<LayoutElement>().preferredHeight = 400f;
				// Each card is as wide as the carousel's parent rect, so exactly one card fills a
				// page.
				obj.GetComponent<LayoutElement>().preferredWidth = carouselLayout.transform.parent.GetComponent<RectTransform>().rect.width;
				
				obj.GetComponent<CarouselItem>().title.text = (item["name"] != null)?item["name"].ToString():string.Empty;
				if(item["city"] != null && item["country"] != null){
					// A country code that is not in Abbreviations leaves the location text unset.
					int countryIndex = System.Array.IndexOf(CountryArrays.Abbreviations,item["country"].ToString());
					if(countryIndex >= 0)
						obj.GetComponent<CarouselItem>().location.text = (item["city"].ToString() + ", " + CountryArrays.Names[countryIndex]);
				}
				if(item["cover"] != null){
					obj.GetComponent<CarouselItem>().image.Load(ServerProtocol.urlBase + item["cover"].ToString());
				}
				
				companyClickHandler(obj.GetComponent<CarouselItem>().button, item);
				

	        }
			
			
		listAll = ServerProtocol.Instance.LoadCompaniesAll();
		
		if(listAll == null){
			
			
			// The full list comes back as a JSON object whose "results" array holds the companies.
			WWW w = new WWW(ServerProtocol.Instance.urlGetCompanies);
	        yield return w;
	        if (string.IsNullOrEmpty(w.error)) {
	            Hashtable result = (Hashtable)JSON.JsonDecode(w.text);
	            listAll = (ArrayList)result["results"];
				
				List<Hashtable> auxListCompanies = new List<Hashtable>();
				foreach (Hashtable item in listAll) {

				    //loop through the list and add it to the List<>
				    auxListCompanies.Add(item);
				}
				
				// Compares b against a, so the sort is by "updateDate" in descending order and the
				// most recently updated companies come first. Every item needs a parseable
				// "updateDate" for Parse to succeed.
				auxListCompanies.Sort(delegate(Hashtable a, Hashtable b) { 
				    
				   	System.DateTime dateA = System.DateTime.Parse(a["updateDate"].ToString());
					return System.DateTime.Parse(b["updateDate"].ToString()).CompareTo(dateA);
				});
					
				// The sorted items are copied back into the same ArrayList that was decoded.
				listAll.Clear();
				
				foreach (Hashtable item in auxListCompanies) {

				    //loop through the list and add it to the List<>
				    listAll.Add(item);
				}

			
				
					
				ServerProtocol.Instance.listCompaniesAll = listAll;
				PlayerPrefs.SetString("CompaniesAll",JSON.JsonEncode(listAll));
				// Stores today's date as a short date string next to the cached list.
				PlayerPrefs.SetString("CompaniesLastSaved",System.DateTime.Today.ToShortDateString());
	        }else{
				listAll = new ArrayList();
			}
						
		}
		
		// auxList refers to the same ArrayList as listAll, downloaded or cached; filters reassign
		// listAll rather than changing this list.
		auxList = listAll;
		fillScroll();
		
		loader.SetActive(false);
		

    }
	
	/// <summary>
	/// Renders listAll from cont up to the end of currentPage, or up to the end of the list if that
	/// comes sooner. It then shows or hides the paging controls. An empty list shows the no-results
	/// object instead.
	/// </summary>
	private void fillScroll(){
		noResults.SetActive(false);
		int total = listAll.Count;		
		
		if(total > 0){
			// Integer ceiling division. With 45 items and 20 per page, (45 + 19) / 20 = 3 pages.
			pages = (total + maxItems - 1)/maxItems;
			int maxCount = currentPage * maxItems;
			
			// A page before the last one. For page 1 of 45 items, maxCount is 20, so items 0 to 19
			// are rendered.
			if(maxCount < total){
				for(int i = cont; i < maxCount; i++){
					
					Hashtable item = (Hashtable)listAll[i];
									
					GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load("Items/ListItem"));
					obj.transform.SetParent(listLayout,false);
					
					obj.GetComponent<ListItem>().title.text = (item["name"] != null)?item["name"].ToString():string.Empty;
					if(item["city"] != null && item["country"] != null){
						int countryIndex = System.Array.IndexOf(CountryArrays.Abbreviations,item["country"].ToString());
						if(countryIndex >= 0)
							obj.GetComponent<ListItem>().company.text = (item["city"].ToString() + ", " + CountryArrays.Names[countryIndex]);
					}
					if(item["photo"] != null){
						obj.GetComponent<ListItem>().image.Load(ServerProtocol.urlBase + item["photo"].ToString());
					}
					
					// The sector codes present are joined with single spaces.
					string sectorText = string.Empty;
					
					if(item["sector"] != null){
						sectorText += item["sector"].ToString();
					}
					
					if(item["sector2"] != null){
						sectorText += " " + item["sector2"].ToString();
					}
					
					if(item["sector3"] != null){
						sectorText += " " + item["sector3"].ToString();
					}
					
					obj.GetComponent<ListItem>().location.text = sectorText;
					
					companyClickHandler(obj.GetComponent<ListItem>().button, item);

					cont++;
				}
				
				// Page 1 of several shows only Next. The last page shows only Prev. A single page
				// hides the whole bar. Middle pages show both buttons.
				if(currentPage == 1 && pages > 1){
					nextButton.SetActive(true);
					prevButton.SetActive(false);
					pagesBar.SetActive(true);
				}else if(currentPage == pages && pages > 1){
					nextButton.SetActive(false);
					prevButton.SetActive(true);
					pagesBar.SetActive(true);				
				}else if(pages == 1){
					nextButton.SetActive(false);
					prevButton.SetActive(false);
					pagesBar.SetActive(false);
				}else{
					nextButton.SetActive(true);
					prevButton.SetActive(true);
					pagesBar.SetActive(true);
				}
				
			}else{
				
				// The last page stops at total. For page 3 of 45 items, maxCount is 60, so items
				// 40 to 44 are rendered.
				for(int i = cont; i < total; i++){
					
					Hashtable item = (Hashtable)listAll[i];
									
					GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load("Items/ListItem"));
					obj.transform.SetParent(listLayout,false);
					
					obj.GetComponent<ListItem>().title.text = (item["name"] != null)?item["name"].ToString():string.Empty;
					if(item["city"] != null && item["country"] != null){
						int countryIndex = System.Array.IndexOf(CountryArrays.Abbreviations,item["country"].ToString());
						if(countryIndex >= 0)
							obj.GetComponent<ListItem>().company.text = (item["city"].ToString() + ", " + CountryArrays.Names[countryIndex]);
					}
					if(item["photo"] != null){
						obj.GetComponent<ListItem>().image.Load(ServerProtocol.urlBase + item["photo"].ToString());
					}
					
					string sectorText = string.Empty;
					
					if(item["sector"] != null){
						sectorText += item["sector"].ToString();
					}
					
					if(item["sector2"] != null){
						sectorText += " " + item["sector2"].ToString();
					}
					
					if(item["sector3"] != null){
						sectorText += " " + item["sector3"].ToString();
					}
					
					obj.GetComponent<ListItem>().location.text = sectorText;					
					
					companyClickHandler(obj.GetComponent<ListItem>().button, item);

					cont++;
				}
				
				// With 10 items, pages is 1 and currentPage is 1, so only the pages == 1 branch
				// matches and the bar is hidden.
				if(currentPage == 1 && pages > 1){
					nextButton.SetActive(true);
					prevButton.SetActive(false);
					pagesBar.SetActive(true);
				}else if(currentPage == pages && pages > 1){
					nextButton.SetActive(false);
					prevButton.SetActive(true);
					pagesBar.SetActive(true);				
				}else if(pages == 1){
					nextButton.SetActive(false);
					prevButton.SetActive(false);
					pagesBar.SetActive(false);
				}else{
					nextButton.SetActive(true);
					prevButton.SetActive(true);
					pagesBar.SetActive(true);
				}
				
			}
		}else{
			noResults.SetActive(true);
		}
		
		
	
		loader.SetActive(false);
		
	}

	/// <summary>
	/// Does no bounds check of its own. It relies on fillScroll having hidden Next on the last
	/// page.
	/// </summary>
	public void nextPage(){

		clearLayout();
		
		
		currentPage++;
		
		// The start index of the new page. Page 2 at 20 per page starts at 20.
		cont = ((currentPage*maxItems) - maxItems);
					
		fillScroll();
		// Scrolls the list back to the top for the new page.
		mainLayout.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);	
	}
	
	public void prevPage(){
	
		clearLayout();
		
		
		currentPage--;
		
		cont = ((currentPage*maxItems) - maxItems);
					
		fillScroll();
		mainLayout.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
		
	}
	
	/// <summary>
	/// Removes only children that carry a ListItem, so other children of the layout stay in place.
	/// </summary>
	private void clearLayout(){
		
		foreach (Transform child in listLayout.transform) {
			if(child.gameObject.GetComponent<ListItem>() != null){
				GameObject.Destroy(child.gameObject);
			}
		}
		// Releases assets no longer referenced, such as the images loaded by the destroyed items.
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Each list or carousel button keeps its own company Hashtable, which is passed to the new
	/// detail view.
	/// </summary>
	private void companyClickHandler(Button b, Hashtable data){
        b.onClick.AddListener(() =>
        {				
			IxviVioView view = CreateView("CompanyDetailView",this,true);
			view.GetComponent<CompanyDetailView>().LoadData(data);
		});
	}
	
	
	/// <summary>
	/// Started by name, so the animation runs as the Open coroutine.
	/// </summary>
	public void ShowFilters(){
		StartCoroutine("Open");		
	}
	
	public void HideFilters(){
		StartCoroutine("Close");
	}
	
	/// <summary>
	/// Each frame, t grows by three times the frame time and is used as the Lerp factor from the
	/// current position. The motion speeds up and reaches the target once t hits 1, after about a
	/// third of a second. Both buttons stay disabled until the menu is within 0.1 units of x = 0.
	/// </summary>
	IEnumerator Open ()
	{
		closeButton.enabled = false;
		openButton.enabled = false;
		
		float timeSinceStarted = 0f;
		while (true)
		{
			timeSinceStarted += (Time.deltaTime * 3);
			
			Vector2 targetPos = new Vector2(0f, filtersMenu.anchoredPosition.y);
			filtersMenu.anchoredPosition = Vector2.Lerp(filtersMenu.anchoredPosition, targetPos, timeSinceStarted);
			
			if (Vector2.Distance(filtersMenu.anchoredPosition, targetPos) <= 0.1f)
			{
				closeButton.gameObject.SetActive(true);
				closeButton.enabled = true;
				openButton.enabled = true;
				
				yield break;
			}
			yield return null;
			
		}
	}

	/// <summary>
	/// Mirrors Open, but moves toward startPosition and then deactivates the close button.
	/// </summary>
	IEnumerator Close ()
	{
		closeButton.enabled = false;
		openButton.enabled = false;
		
		float timeSinceStarted = 0f;
		while (true)
		{
			timeSinceStarted += (Time.deltaTime * 3);
			
			filtersMenu.anchoredPosition = Vector2.Lerp(filtersMenu.anchoredPosition, startPosition, timeSinceStarted);
			if (Vector2.Distance(filtersMenu.anchoredPosition, startPosition) <= 0.1f)
			{
				closeButton.gameObject.SetActive(false);
				closeButton.enabled = true;
				openButton.enabled = true;
				
				yield break;
			}
			yield return null;
		}
	}
	
	/// <summary>
	/// Does nothing unless at least one filter is set. Otherwise it narrows the full list in a
	/// fixed order: country, then city, then sector, then title. It then shows page 1 of the result
	/// and slides the menu away.
	/// </summary>
	public void apllyFilters(){
		
		print("1 " + selectedCountry);
		print("2 " + cityInput.text);
		print("3 " + selectedSector);
		print("4 " + titleInput.text);
				
		if(selectedCountry != -1 || cityInput.text != string.Empty || selectedSector != -1 || titleInput.text != string.Empty){
		
			filteredList.Clear();
			// Each run starts again from the full list, so filters do not stack across runs.
			listAll = auxList;
		
			if(selectedCountry != -1){
				string selectedCountryAbbreviation = CountryArrays.Abbreviations[selectedCountry];			

				foreach (Hashtable item in listAll) {			
					// The country must equal the chosen abbreviation exactly.
					if(item["country"] != null && item["country"].ToString() == selectedCountryAbbreviation){
						filteredList.Add(item);
					}
				}
			}else{
				// Here filteredList refers to the full list itself. A later step always replaces
				// it with a new list, because the guard above requires at least one of city,
				// sector or title when no country is set.
				filteredList = listAll;
			}

			if(cityInput.text != string.Empty){
				
				string cityText = cityInput.text.ToLower();
				ArrayList auxFilterList = new ArrayList();
				
				foreach (Hashtable item in filteredList) {			
					// City matching ignores case but requires the whole name. "paris" matches
					// "Paris" but not "Paris Nord".
					if(item["city"] != null && item["city"].ToString().ToLower().Equals(cityText)){
						auxFilterList.Add(item);
					}
				}
				
				filteredList = auxFilterList;
			}

			
			if(selectedSector != -1){
					
				string selectedSectorAbbreviation = SectorsArray.Abbreviations[selectedSector];
				
				ArrayList auxFilterList = new ArrayList();
				
				foreach (Hashtable item in filteredList) {
																
						if(item["sector"] != null || item["sector2"] != null || item["sector3"] != null){
					
									
							// A company matches if any of its three sector fields equals the
							// chosen sector's abbreviation.
							if((item["sector"] != null && item["sector"].ToString() == selectedSectorAbbreviation) || (item["sector2"] != null && item["sector2"].ToString() == selectedSectorAbbreviation) || (item["sector3"] != null && item["sector3"].ToString() == selectedSectorAbbreviation)){
								auxFilterList.Add(item);
							}
						}
				}
				
				filteredList = auxFilterList;
				
			}
			
			
			if(titleInput.text != string.Empty){
				
				string titleText = titleInput.text.ToLower();
				ArrayList auxFilterList = new ArrayList();
				
				foreach (Hashtable item in filteredList) {			
					// Title matching ignores case and accepts any substring of "title".
					if(item["title"].ToString().ToLower().Contains(titleText)){
						auxFilterList.Add(item);
					}
				}
				
				filteredList = auxFilterList;
			}
		
			
			// auxList is left unchanged, so resetFilters can still restore the full list.
			listAll = filteredList;
			
			
			clearLayout();
			
			currentPage = 1;
			
			cont = 0;
						
			fillScroll();
			mainLayout.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
			
			HideFilters();
			
			print("filtered length: " + filteredList.Count);
			
		}
		
	}
	
	/// <summary>
	/// Restores the default labels, clears the inputs and selections, and shows page 1 of the full
	/// list again.
	/// </summary>
	public void resetFilters(){		
		countryLabel.text = "Filter by Country";
		sectorLabel.text = "Filter by Sector";
		titleInput.text = string.Empty;
		cityInput.text = string.Empty;
		
		selectedCountry = -1;
		selectedSector = -1;
		
		listAll = auxList;
			
			
		clearLayout();
		
		currentPage = 1;
		
		cont = 0;
					
		fillScroll();
		mainLayout.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
		
		HideFilters();
	}
}
