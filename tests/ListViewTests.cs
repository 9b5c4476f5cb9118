/*
 * Runs the opportunities, companies and events screens through the same scenarios, with the app
 * started in each test's constructor. Each view is reached from the side menu. State is read from
 * the layout children and from the views' public fields, reached through dynamic because the three
 * types share those names. Where Server is disposed, only what PlayerPrefs kept can fill a view.
 * Lists page twenty to a page, and filters work on the whole downloaded or cached list.
 */
using System.Collections.Generic;
using System.Linq;
using IxviVio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The opportunities, companies and events screens of the player's scene against the backend
	/// replacement: carousel, paged list, cache, filters, detail, refresh and the new-opportunity popup.
	/// </summary>
	public class ListViewTests : AppTest
	{
		public ListViewTests()
		{
			StartApp();
		}

		/// <summary>Opens the named list view from the side menu; dynamic, as the three share field names.</summary>
		dynamic OpenView(string name)
		{
			// Any name but the first two opens EventsView, and a misspelt field on the dynamic
			// result fails only at run time.
			if (name == "OportunitiesView") return Open<OportunitiesView>(name);
			if (name == "CompaniesView") return Open<CompaniesView>(name);
			return Open<EventsView>(name);
		}

		static List<string> Titles(Transform layout)
		{
			return Texts<ListItem>(layout, i => i.title);
		}

		/// <summary>Taps the list item with this title, as a touch on it does.</summary>
		static void PickItem(Transform layout, string title)
		{
			// First throws if no item has the title, and the null check skips children without a
			// ListItem.
			layout.Cast<Transform>().Select(t => t.GetComponent<ListItem>()).First(i => i != null && i.title.text == title).button.onClick.Invoke();
		}

		/// <summary>Taps the dropdown entry (country or sector) with this name.</summary>
		static void PickEntry(Transform layout, string name)
		{
			// DropDownItem's text field is named country for the sector dropdown too.
			layout.Cast<Transform>().Select(t => t.GetComponent<DropDownItem>()).First(i => i != null && i.country.text == name).button.onClick.Invoke();
		}

		static T Field<T>(object owner, string name)
		{
			// GetField with no binding flags finds only public fields, so a missing or private
			// name makes this throw.
			return (T)owner.GetType().GetField(name).GetValue(owner);
		}

		[Theory]
		[InlineData("OportunitiesView", 7, "Supplier of organic fertiliser wanted")]
		[InlineData("CompaniesView", 5, "Greenfield Growers")]
		[InlineData("EventsView", 5, "Organic Farming Forum")]
		public void CarouselShowsTheRecommendationsForCompany2522(string view, int count, string first)
		{
			dynamic v = OpenView(view);
			Transform carousel = v.carouselLayout;
			List<CarouselItem> items = carousel.Cast<Transform>().Select(t => t.GetComponent<CarouselItem>()).Where(i => i != null).ToList();
			// Each card is one page of the carousel, so the count must equal NumPages.
			Assert.Equal(count, items.Count);
			Assert.Equal(count, carousel.parent.GetComponent<IxviVioPaginatedScroll>().NumPages);
			Assert.Equal(first, items[0].title.text);
			// The location is formatted as city, comma, country.
			Assert.Equal("Valencia, Spain", items[0].location.text);
		}

		[Theory]
		[InlineData("OportunitiesView", 25, "Medical equipment distributor", "Supplier of organic fertiliser wanted")]
		[InlineData("CompaniesView", 24, "Costa Retail", "Greenfield Growers")]
		[InlineData("EventsView", 22, "Fresh Food Retail Day", "Organic Farming Forum")]
		public void ListShowsNewestFirstTwentyToAPage(string view, int total, string newest, string oldest)
		{
			dynamic v = OpenView(view);
			Transform list = v.listLayout;
			List<string> page1 = Titles(list);
			// With 25 opportunities, for example, page one holds the 20 newest and page two the
			// other 5, ending with the oldest. No title appears on both pages, and going back
			// restores page one.
			Assert.Equal(20, page1.Count);
			Assert.Equal(newest, page1[0]);
			Assert.True(v.nextButton.activeSelf);
			Assert.False(v.prevButton.activeSelf);

			v.nextPage();
			Step();
			List<string> page2 = Titles(list);
			Assert.Equal(total - 20, page2.Count);
			Assert.Equal(oldest, page2.Last());
			Assert.Empty(page1.Intersect(page2));
			Assert.True(v.prevButton.activeSelf);
			Assert.False(v.nextButton.activeSelf);

			v.prevPage();
			Step();
			Assert.Equal(page1, Titles(list));
		}

		[Theory]
		[InlineData("OportunitiesView", "Mentors for young founders|Local guides for coastal tours|Software developers for farm sensors|Fresh produce growers wanted|Trainers for welding courses|Pilot farms for smart irrigation|Supplier of organic fertiliser wanted")]
		[InlineData("CompaniesView", "Costa Retail|Campus Forward|Medina Consulting|Sol y Mar Hoteles|Huerta Digital|Greenfield Growers")]
		[InlineData("EventsView", "Fresh Food Retail Day|Coastal Tourism Congress|Agritech Demo Day|Skills for Industry|Organic Farming Forum")]
		public void SecondVisitFromTheMenuShowsTheCachedListsOnceAndFiltersThem(string view, string spain)
		{
			dynamic first = OpenView(view);
			List<string> page1 = Titles(first.listLayout);
			Server.Dispose();
			// With the backend gone only the stored lists can fill the second visit. It loads
			// before the menu has slid out, so closing the menu runs Init again.
			MenuInAndOut(view);
			dynamic v = Top;
			// The second visit builds a new view object, whose list must equal the first
			// download's page one.
			Assert.NotSame(first, v);
			Transform list = v.listLayout;
			Assert.Equal(page1, Titles(list));
			// Guards a mended fault: the re-run added a second set of cards and dropdown entries.
			Transform carousel = v.carouselLayout;
			// One card per carousel page, and one entry per CountryArrays.Names name in both
			// country dropdowns, show that Init's second run added nothing twice.
			Assert.Equal(carousel.parent.GetComponent<IxviVioPaginatedScroll>().NumPages, Texts<CarouselItem>(carousel, i => i.title).Count);
			foreach (Transform countries in new Transform[] { v.countriesLayout, v.countriesLayoutNewOpportunity })
				Assert.Equal(CountryArrays.Names.Length, Texts<DropDownItem>(countries, i => i.country).Count);

			// Guards a mended fault: auxList was set only on the download path, so filtering or
			// resetting a cached list showed no results.
			v.toggleCountriesScroll();
			// Picking a country sets the label and closes the dropdown; the list changes only when
			// apllyFilters runs.
			PickEntry(v.countriesLayout, "Spain");
			Assert.Equal("Spain", v.countryLabel.text);
			Assert.False(v.countriesLayout.parent.gameObject.activeSelf);
			v.apllyFilters();
			Step();
			Assert.Equal(spain.Split('|'), Titles(list));
			// The filtered result fits on one page, so the pages bar hides.
			Assert.False(v.pagesBar.activeSelf);
			// Guards a mended fault: the re-run paged on from the filtered list's index.
			MenuInAndOut();
			// Closing the menu over the filtered view goes back to the unfiltered page one.
			Assert.Equal(page1, Titles(list));

			// Resetting restores page one and its next button.
			v.resetFilters();
			Step();
			Assert.Equal(page1, Titles(list));
			Assert.True(v.nextButton.activeSelf);
		}

		[Theory]
		[InlineData("OportunitiesView")]
		[InlineData("CompaniesView")]
		[InlineData("EventsView")]
		public void WithTheServerDownAndNothingStoredTheListIsEmpty(string view)
		{
			Server.Dispose();
			// Guards a mended fault: a failed request left the list null and the loader up.
			dynamic v = OpenView(view);
			// With no backend and nothing stored, the list is empty and noResults shows instead of
			// a loader.
			Assert.Empty(Titles(v.listLayout));
			Assert.True(v.noResults.activeSelf);
		}

		[Fact]
		public void AnOpportunityInACountryOutsideTheTableIsListedAndOpensWithItsCode()
		{
			OportunitiesView v = OpenView("OportunitiesView");
			v.nextPage();
			Step();
			PickItem(v.listLayout, "Translators for a travel magazine");
			Step();
			// This item is on page two. Its country is not in the country table, so the detail
			// shows the raw code after the city.
			Assert.Equal("Pristina, XK", Field<Text>(Top, "location").text);
		}

		[Fact]
		public void OpportunityCityMatchesWholeIgnoringCaseCompanyAndTitleAnyPart()
		{
			OportunitiesView v = OpenView("OportunitiesView");
			// The city must match whole but ignoring case: MURCIA matches one item, Murc matches
			// none.
			v.cityInput.text = "MURCIA";
			v.apllyFilters();
			Step();
			Assert.Equal(new[] { "Pilot farms for smart irrigation" }, Titles(v.listLayout));

			v.cityInput.text = "Murc";
			v.apllyFilters();
			Step();
			Assert.Empty(Titles(v.listLayout));
			Assert.True(v.noResults.activeSelf);

			v.cityInput.text = "";
			// Company matches any part ignoring case, and the title filter then narrows those two
			// results to one, so the filters combine.
			v.companyInput.text = "huerta";
			v.apllyFilters();
			Step();
			Assert.Equal(new[] { "Software developers for farm sensors", "Pilot farms for smart irrigation" }, Titles(v.listLayout));
			Assert.False(v.noResults.activeSelf);

			v.titleInput.text = "SENSOR";
			v.apllyFilters();
			Step();
			Assert.Equal(new[] { "Software developers for farm sensors" }, Titles(v.listLayout));
		}

		[Fact]
		public void CompanySectorMatchesAnyOfItsThreeSectors()
		{
			CompaniesView v = OpenView("CompaniesView");
			v.toggleSectorsScroll();
			// A company passes if any of its three sector fields holds the picked sector.
			PickEntry(v.sectorsLayout, "Consulting");
			Assert.Equal("Consulting", v.sectorLabel.text);
			Assert.False(v.sectorsLayout.parent.gameObject.activeSelf);
			v.apllyFilters();
			Step();
			// CNS is Campus Forward's sector2, Lumen Software's sector3, Medina Consulting's sector.
			Assert.Equal(new[] { "Campus Forward", "Lumen Software", "Medina Consulting" }, Titles(v.listLayout));
		}

		[Fact]
		public void EventOrganizerMatchesAnyPartOfTheCompanyNameAndSectorTheWholeName()
		{
			EventsView v = OpenView("EventsView");
			// The organizer matches any part of the company name, ignoring case.
			v.organizerInput.text = "COSTA";
			v.apllyFilters();
			Step();
			Assert.Equal(new[] { "Fresh Food Retail Day" }, Titles(v.listLayout));
			// Guards a mended fault: an event without an organizer company stopped the filter.
			v.organizerInput.text = "Harbour Bank Events Team";
			v.apllyFilters();
			Step();
			Assert.Equal(new[] { "Export Finance Breakfast" }, Titles(v.listLayout));

			v.organizerInput.text = "";
			// The sector must match the whole name ignoring case, so Agri finds nothing.
			v.sectorInput.text = "agriculture";
			v.apllyFilters();
			Step();
			Assert.Equal(new[] { "Wine and Olive Days", "Agritech Demo Day", "Organic Farming Forum" }, Titles(v.listLayout));
			v.sectorInput.text = "Agri";
			v.apllyFilters();
			Step();
			Assert.True(v.noResults.activeSelf);
		}

		[Theory]
		[InlineData("OportunitiesView", "Olive oil bottling partner", "Braga, Portugal", "twitter", "https://twitter.example/quintaverde", "linkedin gplus", 4, "Battery cell supplier wanted")]
		[InlineData("CompaniesView", "Sol y Mar Hoteles", "Malaga, Spain", "facebook", "https://facebook.example/solymarhoteles", "linkedin googleplus", 3, "Rhein Logistik")]
		[InlineData("EventsView", "Canning Industry Meeting", "Lisbon, Portugal", "website", "https://events.example/4222", "facebook", 2, "Port Logistics Day")]
		public void PickingAnItemOpensItsDetailOverTheList(string view, string title, string location, string link, string url, string missing, int stars, string unrated)
		{
			dynamic v = OpenView(view);
			PickItem(v.listLayout, title);
			Step();
			IxviVioView detail = Top;
			Assert.EndsWith("DetailView", detail.GetType().Name);
			// The detail becomes a child of the list view, and the list is hidden until back is
			// pressed.
			Assert.Same(v, detail.Parent);
			Assert.False(v.Show);
			Assert.Equal(location, Field<Text>(detail, "location").text);

			// The link button opens its URL. The buttons listed in missing are hidden and the link
			// button is shown.
			Field<Button>(detail, link).onClick.Invoke();
			Assert.True(Logged("Application.OpenURL: " + url));
			foreach (string name in missing.Split(' '))
				Assert.False(Field<Button>(detail, name).gameObject.activeSelf);
			Assert.True(Field<Button>(detail, link).gameObject.activeSelf);
			// Stars 1 to stars are active and the rest hidden; with 4, star5 alone is off.
			for (int i = 1; i <= 5; i++)
				Assert.Equal(i <= stars, Field<GameObject>(detail, "star" + i).activeSelf);
			Assert.True(Field<GameObject>(detail, "ratingsRow").activeSelf);

			detail.OnBackAction();
			Step();
			Assert.True(v.Show);
			// An unrated item hides both the ratings row and the rate button.
			PickItem(v.listLayout, unrated);
			Step();
			Assert.False(Field<GameObject>(Top, "ratingsRow").activeSelf);
			Assert.False(Field<GameObject>(Top, "rateButton").activeSelf);
		}

		[Theory]
		[InlineData("OportunitiesView", "OpportunitiesAll")]
		[InlineData("CompaniesView", "CompaniesAll")]
		[InlineData("EventsView", "EventsAll")]
		public void RefreshDownloadsTheListsAgain(string view, string key)
		{
			dynamic old = OpenView(view);
			Assert.True(PlayerPrefs.HasKey(key));
			// Refresh deletes the stored list at once and replaces the top view; once loading
			// ends, the list is stored again and the new view shows 20 items.
			old.Refresh();
			Assert.False(PlayerPrefs.HasKey(key));
			Assert.NotSame(old, Top);
			Step(2);
			StepUntil(() => !ServerProtocol.Instance.loadingBG.activeSelf);
			Assert.True(PlayerPrefs.HasKey(key));
			dynamic v = Top;
			Assert.Equal(20, Titles(v.listLayout).Count);
		}

		[Theory]
		[InlineData("OportunitiesView")]
		[InlineData("CompaniesView")]
		[InlineData("EventsView")]
		public void NewOpportunityPopupTakesACountry(string view)
		{
			dynamic v = OpenView(view);
			// Each of the three views has the new-opportunity popup. Picking Portugal sets the
			// label and closes the dropdown, and closing the popup hides it.
			v.openCreateOpportunity();
			Assert.True(v.newOpportunityPopup.activeSelf);
			Transform countries = v.countriesLayoutNewOpportunity;
			v.toggleCountriesScrollNewOpportunities();
			Assert.True(countries.parent.gameObject.activeSelf);
			PickEntry(countries, "Portugal");
			Assert.Equal("Portugal", v.countryLabelNewOpportunity.text);
			Assert.False(countries.parent.gameObject.activeSelf);
			v.closeCreateOpportunity();
			Assert.False(v.newOpportunityPopup.activeSelf);
		}
	}
}
