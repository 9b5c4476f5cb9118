/*
 * Drives the app through start-up, login, communities, e-books, the inbox, the side menu and the
 * AR screen, stepping until a condition on the top view, PlayerPrefs or the log holds. Values
 * written to PlayerPrefs before StartApp act as what an earlier run left behind. A reset followed
 * by StartApp acts as a second launch on the same stored data. Assertions read the views' public
 * fields directly and invoke onClick where a tap would land.
 */
using System;
using System.Linq;
using IxviVio;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Start-up, the session check, logging in and the login screen's other buttons.</summary>
	public class StartAndLoginTests : AppTest
	{
		/// <summary>
		/// Waits for the session check to set csrftoken, after which the login view is on top; the
		/// cast throws if another view is there instead.
		/// </summary>
		LoginView StartOnLogin()
		{
			StartApp();
			StepUntil(() => ServerProtocol.Instance.csrftoken != null);
			return (LoginView)Top;
		}

		/// <summary>A new run of the app on the same data folder, as the next launch of the phone app.</summary>
		void Restart()
		{
			// Clearing the host but not PlayerPrefs is what lets the last part of the login test
			// see the first run's login on the next start.
			EngineHost.Reset();
			StartApp();
		}

		[Fact]
		public void StartDeletesListsSavedMoreThanTwoDaysAgoAndKeepsFresherOnes()
		{
			// The stamps use the current culture's short date format, counted back from today, so
			// the test holds on any day.
			Func<int, string> daysAgo = days => DateTime.Today.AddDays(-days).ToShortDateString();
			string[] lists = { "OpportunitiesRecommended", "OpportunitiesAll", "CompaniesRecommended", "CompaniesAll",
				"EventsRecommended", "EventsAll", "Communities", "CommunitiesHash" };
			foreach (string key in lists) PlayerPrefs.SetString(key, "[]");
			PlayerPrefs.SetString("OpportunitiesLastSaved", daysAgo(3));
			PlayerPrefs.SetString("CompaniesLastSaved", daysAgo(2));
			PlayerPrefs.SetString("EventsLastSaved", daysAgo(5));
			PlayerPrefs.SetString("CommunitiesLastSaved", daysAgo(0));
			StartApp();
			// The expected flags follow the lists array in pairs: Opportunities (3 days) false
			// false, Companies (2 days) true true, Events (5 days) false false, Communities with
			// CommunitiesHash (0 days) true true, so only stamps strictly more than two days old
			// delete their lists.
			Assert.Equal(new[] { false, false, true, true, false, false, true, true }, lists.Select(PlayerPrefs.HasKey));
		}

		[Fact]
		public void AFreshInstallStaysOnLoginAndOnlyAStartAfterLoggingInOpensOpportunities()
		{
			// A fresh install gets a token from the session check and saves it as LoginToken, yet
			// the login view stays on top three steps later.
			StartOnLogin();
			Step(3);
			Assert.IsType<LoginView>(Top);
			Assert.Equal(ServerProtocol.Instance.csrftoken, PlayerPrefs.GetString("LoginToken"));

			// Guards a mended fault: the saved token alone, with nobody logged in on it, skipped the login.
			EngineHost.Reset();
			// The second start has the saved token but no login made with it, so the same login
			// view must still be on top after three steps.
			LoginView login = StartOnLogin();
			Step(3);
			Assert.Same(login, Top);
			login.email.text = "demo@example.com";
			login.password.text = "demo1234";
			// Only a real login makes a later start go straight to opportunities.
			login.loginAction();
			StepUntil(() => Top is OportunitiesView);

			// After the restart, opportunities must be the only child view, with no login view
			// left beneath it.
			Restart();
			StepUntil(() => Top is OportunitiesView);
			Assert.Single(IxviVioViewManager.Instance.Childs);
		}

		[Fact]
		public void WithTheServerDownTheSavedCookieStaysInUse()
		{
			// The cookie and token play the part of an earlier session; disposing Server before
			// StartApp makes the session check fail to reach the backend.
			PlayerPrefs.SetString("LoginCookie", "csrftoken=saved1; Path=/");
			PlayerPrefs.SetString("LoginToken", "saved1");
			Server.Dispose();
			StartApp();
			// Guards a mended fault: a response without Set-Cookie ended the check with an exception.
			StepUntil(() => ServerProtocol.Instance.csrftoken == "saved1");
			// The kept token alone does not count as logged in, so the login view stays.
			Step(3);
			Assert.IsType<LoginView>(Top);
		}

		[Fact]
		public void GoodAccountLogsInToOpportunities()
		{
			LoginView login = StartOnLogin();
			login.email.text = "demo@example.com";
			login.password.text = "demo1234";
			login.loginAction();
			StepUntil(() => Top is OportunitiesView);
			Step();
			// Unity's overloaded == reports a destroyed object as null, so this checks that the
			// login view was destroyed and not merely hidden.
			Assert.True(login == null);
			Assert.Single(IxviVioViewManager.Instance.Childs);
		}

		[Fact]
		public void AnEmptyFieldSendsNothingAndAWrongPasswordShowsTheError()
		{
			LoginView login = StartOnLogin();
			login.email.text = "demo@example.com";
			// With the password left empty nothing may be sent, so half a second later no error is
			// showing.
			login.loginAction();
			StepFor(0.5);
			Assert.False(login.loginError.activeSelf);

			// A wrong password does reach the backend; the error appears and the login view stays
			// on top.
			login.password.text = "wrong";
			login.loginAction();
			StepUntil(() => login.loginError.activeSelf);
			Assert.Same(login, Top);
		}

		[Fact]
		public void ResetPasswordReassuresOnlyForARegisteredEmail()
		{
			LoginView login = StartOnLogin();
			login.ActivateForgotPass(true);
			login.emailForgotPass.text = "nobody@example.com";
			login.ResetPassword();
			// An unregistered address gets a 400 answer, which shows up in the log; one more step
			// lets any reaction show, and the reassurance must stay hidden.
			StepUntil(() => Logged("400 Bad Request"));
			Step();
			Assert.False(login.dontWorry.activeSelf);

			// A registered address shows the reassurance panel.
			login.emailForgotPass.text = "demo@example.com";
			login.ResetPassword();
			StepUntil(() => login.dontWorry.activeSelf);
		}

		[Fact]
		public void JoinOpensTheSiteAndTermsAndPrivacyShowAndHide()
		{
			LoginView login = StartOnLogin();
			// The join button's effect is checked through the log line written for
			// Application.OpenURL.
			login.JoinButton(true);
			Assert.True(Logged("Application.OpenURL: https://www.community.example/"));
			// The terms and privacy panels toggle independently: both can be open, and closing one
			// leaves the other open.
			login.TermsButton(true);
			login.PrivacyButton(true);
			Assert.True(login.terms.activeSelf && login.privacy.activeSelf);
			login.TermsButton(false);
			Assert.False(login.terms.activeSelf);
			Assert.True(login.privacy.activeSelf);
			login.PrivacyButton(false);
			Assert.False(login.privacy.activeSelf);
		}
	}

	/// <summary>Communities with their rules popup and detail, and the e-books.</summary>
	public class CommunityAndEbookTests : AppTest
	{
		static CommunityItem[] Items(CommunityView view)
		{
			// Reads the cards in the layout's child order, which is the order shown; a child
			// without a CommunityItem yields null.
			return view.layout.transform.Cast<Transform>().Select(t => t.GetComponent<CommunityItem>()).ToArray();
		}

		static string[] Members(CommunityItem item)
		{
			// Only the three member slots exist, and a hidden slot is skipped, so a card with two
			// members gives two names and one with none gives an empty array.
			return Enumerable.Range(0, 3).Where(i => item.latestMembers[i].activeSelf).Select(i => item.latestMembersText[i].text).ToArray();
		}

		[Fact]
		public void CommunitiesAreListedInReverseServerOrderWithAtMostThreeMembers()
		{
			StartApp();
			Open<CommunityView>("CommunityView");
			// Guards a mended fault: the reload when the menu closed added a second set of cards.
			MenuInAndOut("CommunityView");
			CommunityItem[] items = Items((CommunityView)Top);
			// The expected titles are the server's list reversed.
			Assert.Equal(new[] { "Digital Founders", "Atlantic Traders", "Retail Innovators", "Clean Energy Circle", "Agrifood Network" },
				items.Select(i => i.title.text));
			// The first card shows exactly three member names, the most it has slots for.
			Assert.Equal(new[] { "Sam Okafor", "Eva Jansen", "Luis Vega" }, Members(items[0]));
			Assert.Equal(new[] { "Lea Dubois", "Ana Ruiz" }, Members(items[2]));
			// Guards mended faults: an owner sent as a bare id, or no members field, stopped the list.
			Assert.Empty(Members(items[3]));
			// The creator's name appears within the createdBy text, not as the whole text.
			Assert.Contains("Lea Dubois", items[2].createdByText.text);
		}

		[Fact]
		public void JoiningFromTheRulesPopupOpensOnlyTheLastPickedCommunity()
		{
			StartApp();
			CommunityView view = Open<CommunityView>("CommunityView");
			CommunityItem[] items = Items(view);
			// The first card's button opens the rules popup; the join button must then act on the
			// card tapped last, here the third.
			items[0].viewCommunityButton.onClick.Invoke();
			Assert.True(view.popUpRules.activeSelf);
			view.popUpRules.SetActive(false);
			items[2].viewCommunityButton.onClick.Invoke();
			view.joinButton.onClick.Invoke();
			Step();
			Assert.False(view.popUpRules.activeSelf);
			// Two cards were tapped but only one detail view opens, for the third card, and the
			// rules popup closes.
			Assert.Single(view.Childs);
			CommunityDetailView detail = Assert.IsType<CommunityDetailView>(Top);
			Assert.Equal(new[] { "Retail Innovators", "Lea Dubois", "France" },
				new[] { detail.title.text, detail.companyName.text, detail.location.text });
		}

		EbooksView OpenEbooks()
		{
			StartApp();
			EbooksView view = Open<EbooksView>("EbooksView");
			// The loader being hidden marks the first page as filled.
			StepUntil(() => !view.loader.activeSelf);
			return view;
		}

		static EbookItem[] Ebooks(EbooksView view)
		{
			return view.listLayout.Cast<Transform>().Select(t => t.GetComponent<EbookItem>()).ToArray();
		}

		[Fact]
		public void NewestEbookComesFirstAndOpensItsIndex()
		{
			EbooksView view = OpenEbooks();
			EbookItem[] items = Ebooks(view);
			items[0].button.onClick.Invoke();
			// Each index link is built as ebooks/<id>/index/desktop under Url.
			Assert.True(Logged("Application.OpenURL: " + Url + "ebooks/714/index/desktop"));
			items[2].button.onClick.Invoke();
			Assert.True(Logged("Application.OpenURL: " + Url + "ebooks/717/index/desktop"));
			// The space in the cover file name is sent percent-encoded as %20.
			Assert.Equal(Url + "uploads/ebooks/cover%20blue.png", items[2].image.Url);
			StepUntil(() => items[2].image.Status == IxviVioRemoteTextureBase.LOAD_STATUS.LOADED);
		}

		[Fact]
		public void EbooksPageByTwentyAndThoseWithoutAnIndexOpenNothing()
		{
			EbooksView view = OpenEbooks();
			EbookItem[] items = Ebooks(view);
			// The 23 e-books page as 20 then 3; on the first page only the next button shows.
			Assert.Equal(20, items.Length);
			Assert.Equal(new[] { true, false, true }, new[] { view.nextButton.activeSelf, view.prevButton.activeSelf, view.pagesBar.activeSelf });
			// Items 17 and 18 have no index, so tapping them writes no OpenURL line at all.
			items[17].button.onClick.Invoke();
			items[18].button.onClick.Invoke();
			Assert.False(Logged("Application.OpenURL"));

			// The second page holds the remaining 3 and shows only the previous button; its third
			// item opens its index link.
			view.nextPage();
			Step();
			items = Ebooks(view);
			Assert.Equal(3, items.Length);
			Assert.Equal(new[] { false, true, true }, new[] { view.nextButton.activeSelf, view.prevButton.activeSelf, view.pagesBar.activeSelf });
			items[2].button.onClick.Invoke();
			Assert.True(Logged("Application.OpenURL: " + Url + "ebooks/701/index/desktop"));

			// Going back refills the 20 items of the first page and shows next again.
			view.prevPage();
			Step();
			Assert.Equal(20, Ebooks(view).Length);
			Assert.True(view.nextButton.activeSelf);
		}
	}

	/// <summary>Push messages and the inbox, the side menu and the AR screen.</summary>
	public class MenuAndInboxTests : AppTest
	{
		static string[] Stored()
		{
			// Decodes the stored Messages entry as a SideMenu.Messages object and returns its
			// array in stored order.
			return JsonUtility.FromJson<SideMenu.Messages>(PlayerPrefs.GetString("Messages")).messages;
		}

		[Fact]
		public void PushMessagesAreStoredAppendedAndListedInTheInbox()
		{
			StartApp();
			// Each push is appended to the stored array rather than replacing it, and the inbox
			// lists the messages in that order.
			LibWindpix.receiveNotification("Welcome to the community");
			Assert.Equal(new[] { "Welcome to the community" }, Stored());
			LibWindpix.receiveNotification("New event in Porto");
			Assert.Equal(new[] { "Welcome to the community", "New event in Porto" }, Stored());

			InboxView inbox = Open<IxviVioView>("InboxView").GetComponent<InboxView>();
			Assert.Equal(new[] { "Welcome to the community", "New event in Porto" }, Texts<InboxItem>(inbox.layout, i => i.message));
		}

		[Fact]
		public void MessagesStoredByAnEarlierRunAreKeptWhenANewOneArrives()
		{
			// This JSON is what an earlier run would have saved; the new message must be added
			// after its two entries.
			PlayerPrefs.SetString("Messages", "{\"messages\":[\"first\",\"second\"]}");
			StartApp();
			LibWindpix.receiveNotification("third");
			Assert.Equal(new[] { "first", "second", "third" }, Stored());
		}

		[Fact]
		public void SideMenuSlidesInAndBackAndOnClosedFiresOnlyOnceItIsBack()
		{
			StartApp();
			SideMenu menu = SideMenu.Instance;
			RectTransform panel = menu.sideMenu;
			// The hidden panel sits at x -570 and the shown panel at 0; the close button is active
			// only while the menu is out.
			Assert.Equal(-570f, panel.anchoredPosition.x);
			Assert.False(menu.closeButton.gameObject.activeSelf);
			menu.ShowMenu();
			StepUntil(() => menu.closeButton.gameObject.activeSelf);
			Assert.Equal(0f, panel.anchoredPosition.x, 0.1f);

			int closed = 0;
			// The handler is added only once the menu is out, so only the closing can count.
			menu.OnClosed += () => closed++;
			menu.HideMenu();
			// Five steps in, the panel is still between the two ends and OnClosed has not fired;
			// it fires once the panel is back at -570, and five more steps do not fire it again.
			Step(5);
			Assert.Equal(0, closed);
			Assert.InRange(panel.anchoredPosition.x, -569f, -1f);
			StepUntil(() => closed > 0);
			Step(5);
			Assert.Equal(1, closed);
			Assert.Equal(-570f, panel.anchoredPosition.x, 0.1f);
			Assert.False(menu.closeButton.gameObject.activeSelf);
		}

		[Fact]
		public void OpenViewReplacesEveryViewAndTheArScreenShowsArOnlyWhileOpen()
		{
			StartApp();
			IxviVioView login = Top;
			// Opening a view destroys the previous one and leaves a single child, and the AR
			// object is active while the AR screen is up.
			Open<ARView>("ARView");
			Assert.True(login == null);
			Assert.Single(IxviVioViewManager.Instance.Childs);
			Assert.True(SideMenu.Instance.AR.activeSelf);

			// Opening another view from the side menu turns the AR object off after one step;
			// Unity names an instantiated copy with a (Clone) suffix.
			SideMenu.Instance.openView("InboxView");
			Step();
			Assert.False(SideMenu.Instance.AR.activeSelf);
			Assert.Equal("InboxView(Clone)", Top.name);
		}
	}
}
