/*
 * Builds a canvas with a view manager, registers prefab factories under "Views/<name>", and checks
 * how views nest, hide or show their parent, delete themselves, react to buttons and raise popup
 * events. Each test adds any prefabs it needs on top of "A" and "Beside", and steps a frame before
 * checking that a deleted view compares equal to null.
 */
using System;
using IxviVio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>The view framework through the engine, with prefabs each test registers itself.</summary>
	public class ViewTests : EngineTest
	{
		/// <summary>
		/// Root of every view a test opens; created fresh in each constructor.
		/// </summary>
		readonly IxviVioViewManager manager;

		public ViewTests()
		{
			// The root stays inactive until Buttons is assigned, so the manager is only enabled
			// once its fields are set.
			var root = new GameObject("Canvas");
			root.SetActive(false);
			var views = new GameObject("Views");
			views.transform.SetParent(root.transform);
			manager = views.AddComponent<IxviVioViewManager>();
			manager.Buttons = new IxviVioViewAction[0];
			root.SetActive(true);
			// "A" hides its parent when opened; "Beside" leaves it shown.
			Register<IxviVioView>("A", true);
			Register<IxviVioView>("Beside", false);
		}

		/// <summary>
		/// Each instantiation builds a new object with the view component and a "Content" child;
		/// wire lets a test add children under Content and set fields before the object is
		/// returned.
		/// </summary>
		static void Register<T>(string name, bool hideParent, Action<T, GameObject> wire = null) where T : IxviVioView
		{
			EngineHost.RegisterPrefab("Views/" + name, () =>
			{
				var go = new GameObject(name);
				T view = go.AddComponent<T>();
				view.HideParent = hideParent;
				var content = new GameObject("Content");
				content.transform.SetParent(go.transform);
				if (wire != null) wire(view, content);
				return go;
			});
		}

		static T Child<T>(GameObject parent, string name) where T : Component
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent.transform);
			return go.AddComponent<T>();
		}

		[Fact]
		public void CreateViewNestsViewsAndTheNewViewDecidesWhetherItsParentHides()
		{
			IxviVioView a = manager.CreateView("A");
			Assert.Same(manager, a.Parent);
			Assert.Same(manager.transform, a.transform.parent);
			Assert.True(a.Show);
			IxviVioView b = a.CreateView("A", a);
			Assert.False(a.Show);
			Assert.Same(a.transform, b.transform.parent);
			Assert.Equal(1, a.NumChildViews);
			b.CreateView("Beside", b);
			Assert.True(b.Show);
			// The third argument false keeps b shown even though "A" has HideParent set.
			b.CreateView("A", b, false);
			Assert.True(b.Show);
			Assert.Null(manager.CreateView("Missing"));
			Assert.Null(b.CreateView("Missing", b));
			// Even with true, a missing prefab yields null and leaves b shown.
			Assert.Null(b.CreateView("Missing", b, true));
			Assert.True(b.Show);
		}

		[Fact]
		public void DeleteShowsTheParentAgainAndDeleteAllViewsReplacesEveryView()
		{
			IxviVioView a = manager.CreateView("A");
			IxviVioView b = a.CreateView("A", a);
			b.Delete();
			Assert.True(a.Show);
			Assert.Equal(0, a.NumChildViews);
			Step();
			// Delete shows the parent and drops the count at once, but the object only compares
			// equal to null after a step.
			Assert.True(b == null);

			a.CreateView("A", a);
			// Removes a, together with the view nested in it, and leaves one new view, named
			// "Beside(Clone)" as instantiation names it.
			manager.DeleteAllViews("Beside");
			Step();
			Assert.True(a == null);
			Assert.Single(manager.Childs);
			Assert.Equal("Beside(Clone)", manager.Childs[0].name);
		}

		[Fact]
		public void ViewButtonsOpenTheirViewInEachMode()
		{
			Register<IxviVioView>("Menu", true, (view, content) =>
			{
				view.Buttons = new IxviVioViewAction[5];
				// Modes and targets pair by index; button 4 has an empty target.
				var modes = new[] { OPENVIEW_MODES.HIDE_CURRENT, OPENVIEW_MODES.SHOW_BOTH, OPENVIEW_MODES.OPEN_URL, OPENVIEW_MODES.DESTROY_CURRENT, OPENVIEW_MODES.HIDE_CURRENT };
				var targets = new[] { "A", "A", "https://example.org/", "A", "" };
				for (int i = 0; i < 5; i++)
					view.Buttons[i] = new IxviVioViewAction { Button = Child<Button>(content, "button" + i), View = targets[i], OpenMode = modes[i] };
			});
			IxviVioView home = manager.CreateView("A");
			IxviVioView menu = home.CreateView("Menu", home);
			Step();
			Func<int, Button> button = i => menu.Buttons[i].Button;

			button(0).onClick.Invoke();
			Assert.False(menu.Show);
			// Deleting the view opened by button 0 shows the menu again before button 1 is tried.
			menu.Childs[0].Delete();
			button(1).onClick.Invoke();
			Assert.True(menu.Show);
			Assert.Equal(1, menu.NumChildViews);
			button(2).onClick.Invoke();
			Assert.True(Logged("Application.OpenURL: https://example.org/"));

			// DESTROY_CURRENT puts an "A" under home in the menu's place, and home stays hidden
			// because "A" hides its parent.
			button(3).onClick.Invoke();
			Step();
			Assert.True(menu == null);
			// Guards a mended slip: the parent was shown again under the view that took this one's place.
			Assert.False(home.Show);
			Assert.Single(home.Childs);
			Assert.Equal("A(Clone)", home.Childs[0].name);

			IxviVioView second = manager.CreateView("Menu");
			Step();
			second.Buttons[4].Button.onClick.Invoke();
			Step();
			Assert.True(second == null);
		}

		[Fact]
		public void PopupsShowTheirTitlesAndRaiseOkCancelAndMaybe()
		{
			Register<IxviVioViewPopupThree>("Popup", false, (popup, content) =>
			{
				popup.TitleCancel = Child<Text>(content, "cancel");
				popup.TitleMaybe = Child<Text>(content, "maybe");
				WireInfo(popup, content);
			});
			Register<IxviVioViewPopupInfo>("Info", false, WireInfo);
			IxviVioView parent = manager.CreateView("A");
			// Arguments map in order to OK, cancel, maybe, title and description, as the assertion
			// below shows.
			IxviVioViewPopupThree popup = IxviVioViewPopupThree.Popup("Popup", parent, "Yes", "No", "Later", "Join?", "Rules");
			Assert.Equal(new[] { "Yes", "No", "Later", "Join?", "Rules" },
				new[] { popup.TitleOK.text, popup.TitleCancel.text, popup.TitleMaybe.text, popup.Title.text, popup.Description.text });
			Assert.True(parent.Show);
			string said = "";
			popup.OnOK += () => said += "ok ";
			popup.OnCancel += () => said += "cancel ";
			popup.OnMaybe += () => said += "maybe ";
			popup.OnOKButton();
			popup.OnCancelButton();
			popup.OnMaybeButton();
			// The back action raises OnCancel, hence the second "cancel".
			popup.OnBackAction();
			Assert.Equal("ok cancel maybe cancel ", said);

			IxviVioViewPopupInfo info = IxviVioViewPopupInfo.Popup("Info", parent, "OK", "Note", "Saved");
			Assert.Equal("Saved", info.Description.text);
			info.OnOK += () => said += "info-ok";
			// On the info popup the back action raises OnOK instead.
			info.OnBackAction();
			Assert.EndsWith("info-ok", said);
		}

		/// <summary>
		/// Also wires the three-button popup, which is passed here as an info popup.
		/// </summary>
		static void WireInfo(IxviVioViewPopupInfo popup, GameObject content)
		{
			popup.TitleOK = Child<Text>(content, "ok");
			popup.Title = Child<Text>(content, "title");
			popup.Description = Child<Text>(content, "description");
		}
	}
}
