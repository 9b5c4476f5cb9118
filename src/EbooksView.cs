/*
 * Downloads the ebook list from the server when the view starts, sorts it so the most recently
 * uploaded entry comes first, and shows it one page of prefab items at a time. The LoadData
 * coroutine fetches and decodes the JSON, reorders the results in place and hands off to
 * fillScroll. fillScroll instantiates items from index cont up to the end of the current page,
 * then sets the prev/next buttons and page bar for that page. nextPage and prevPage destroy the
 * shown items, move currentPage, point cont at the new page's first index and call fillScroll
 * again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using IxviVio;

public class EbooksView : IxviVioView {


	#region runtime fields
	public Transform listLayout;
	public GameObject prevButton;
	public GameObject nextButton;
	public GameObject pagesBar;
	public GameObject noResults;
	private ArrayList list;
	public int maxItems = 20; //max number of items to show per page
	/// <summary>
	/// One-based page number, so page n covers indices (n-1)*maxItems up to n*maxItems-1.
	/// </summary>
	private int currentPage = 1;
	/// <summary>
	/// The full decoded result list in its sorted order; fillScroll indexes into it directly.
	/// </summary>
	private ArrayList listAll;

	public GameObject loader;
	#endregion


	#region Local fields
	private ArrayList auxList;
	private int pages; //the total number of pages
	/// <summary>
	/// Also the index of the next entry to instantiate; nextPage and prevPage reset it to the first
	/// index of the new page.
	/// </summary>
	private int cont; //keeps track of how many items have already been displayed
	#endregion

	#region MonoBehaviour methods
	void Start () 
	{
		StartCoroutine(LoadData());
	}
	
	void Update () 
	{


	}
	#endregion

	IEnumerator LoadData()
	{
		// The loader stays visible until fillScroll finishes or the request reports an error.
		loader.SetActive(true);
		WWW www = new WWW(ServerProtocol.Instance.urlGetEbooks);

		yield return www;
		
		if (string.IsNullOrEmpty(www.error)) 
		{
			Hashtable serverResponse = (Hashtable)JSON.JsonDecode(www.text);
			listAll = (ArrayList)serverResponse["results"]; //load data succesfully!

			// Copies the entries into a typed list so the delegate comparison can be used, then
			// writes the sorted order back into the same ArrayList.
			List<Hashtable> l = new List<Hashtable>();

			foreach(Hashtable h in listAll)
			{
				l.Add(h);
			}

			l.Sort(delegate(Hashtable a, Hashtable b)
			{
				DateTime d1 = DateTime.Parse(a["uploaded"].ToString());
				// Comparing b's date against a's gives descending order: the later upload sorts
				// first.
				return DateTime.Parse(b["uploaded"].ToString()).CompareTo(d1);
			} );

			listAll.Clear();
			
			foreach(Hashtable h in l)
			{
				listAll.Add(h);
			}

			auxList = listAll;
			fillScroll();
		}
		else //there was an error on the REST api side, or no internet on the device
		{
			loader.SetActive(false);
		}
	}


	#region Local instance methods
	private void fillScroll()
	{
		noResults.SetActive(false);

		if (listAll.Count > 0) 
		{
			// Ceiling division; with 45 entries and 20 per page, (45 + 19) / 20 gives 3 pages.
			pages = (listAll.Count + maxItems - 1) / maxItems;
			
			// True while entries remain past this page; for 45 entries, page 2 checks 40 < 45 and
			// fills indices 20 to 39, and page 3 checks 60 < 45, fails and uses the branch below
			// for indices 40 to 44.
			if(currentPage * maxItems < listAll.Count)
			{
				#region Is this the full page?
				// The loop variable shadows the field, so the field is incremented separately and
				// ends pointing just past the last item shown.
				for (int cont = this.cont; cont < currentPage * maxItems; cont++) 
				{
					Hashtable h = (Hashtable)listAll[cont];
					
					GameObject item = (GameObject)Instantiate(Resources.Load("Items/EbookItem"));
					
					item.transform.SetParent(listLayout, false);
					
					//Load image
					if (h["cover"] != null) 
					{
						// The cover path is URI-escaped and prefixed with the server base URL.
						item.GetComponent<EbookItem>().image.Load(ServerProtocol.urlBase + Uri.EscapeUriString(h["cover"].ToString()));
					}
					
					if (h["ebook_index"] != null && h["ebook_index"].ToString() != string.Empty) 
					{
						// The button opens the ebook_index value with "/desktop" appended; entries
						// without an index get no listener.
						ebookClickHandler(item.GetComponent<EbookItem>().button, h["ebook_index"].ToString() + "/desktop");
					}
					this.cont++;
				} 
				
				//How many "pages" are there?
				if (currentPage == 1 && pages > 1) //first page
				{
					nextButton.SetActive(true);
					prevButton.SetActive(false);
					pagesBar.SetActive(true);
				} 
				else if (currentPage == pages && pages > 1) //last page
				{
					nextButton.SetActive(false);
					prevButton.SetActive(true);
					pagesBar.SetActive(true);
				} 
				else if(pages == 1)
				{
					nextButton.SetActive(false);
					prevButton.SetActive(false);
					pagesBar.SetActive(false);
				}
				else //not first or last
				{
					nextButton.SetActive(true);
					prevButton.SetActive(true);
					pagesBar.SetActive(true);
				}
				#endregion
			}
			else
			{
				#region It's not a full page
				// Runs for the last page and for a single page, stopping at the end of the list
				// instead of at the page boundary.
				for (int cont = this.cont; cont < listAll.Count;  cont++) 
				{
					Hashtable h = (Hashtable)listAll[cont];
					
					GameObject item = (GameObject)Instantiate(Resources.Load("Items/EbookItem"));
					
					item.transform.SetParent(listLayout, false);
					
					//Load image
					if (h["cover"] != null) 
					{
						item.GetComponent<EbookItem>().image.Load(ServerProtocol.urlBase + Uri.EscapeUriString(h["cover"].ToString()));
					}
					
					if (h["ebook_index"] != null && h["ebook_index"].ToString() != string.Empty) 
					{
						ebookClickHandler(item.GetComponent<EbookItem>().button, h["ebook_index"].ToString() + "/desktop");
					}
					this.cont++;
				} 
				
				//How many "pages" are there?
				if (currentPage == 1 && pages > 1) //first page
				{
					nextButton.SetActive(true);
					prevButton.SetActive(false);
					pagesBar.SetActive(true);
				} 
				else if (currentPage == pages && pages > 1) //last page
				{
					nextButton.SetActive(false);
					prevButton.SetActive(true);
					pagesBar.SetActive(true);
				} 
				else if(pages == 1)
				{
					nextButton.SetActive(false);
					prevButton.SetActive(false);
					pagesBar.SetActive(false);
				}
				else //not first or last
				{
					nextButton.SetActive(true);
					prevButton.SetActive(true);
					pagesBar.SetActive(true);
				}
				#endregion
			}
		}
		else 
		{ 
			// Shown only when the server returned an empty results list.
			noResults.SetActive(true);
		}
		loader.SetActive(false);

	}


	private void ebookClickHandler(UnityEngine.UI.Button b, string url)
	{
		// The listener prefixes the server URL to the relative path when the button is clicked.
		b.onClick.AddListener( () => 
		                      {
			UnityEngine.Application.OpenURL(ServerProtocol.Instance.urlServer + url);
		});
	}
	#endregion

	#region Paging methods
	public void nextPage()
	{
		clearLayout();
		currentPage++;
		// For page 2 with 20 items per page this sets cont to 20.
		cont = currentPage * maxItems - maxItems;
		fillScroll();
		// Resets the layout so the new page appears from its starting position instead of the old
		// scroll offset.
		listLayout.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
	}
	
	public void prevPage()
	{
		clearLayout();
		currentPage--;
		cont = currentPage * maxItems - maxItems;
		fillScroll();
		listLayout.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
	}

	private void clearLayout()
	{
		// Only children carrying an EbookItem are destroyed; other children of the layout are
		// kept.
		foreach (Transform item in listLayout.transform)
		{
			if (item.gameObject.GetComponent<EbookItem>() != null) 
			{
				Destroy(item.gameObject);
			}
		}
		// Releases assets that no remaining object references after the items are destroyed.
		Resources.UnloadUnusedAssets();
	}
	#endregion
}
