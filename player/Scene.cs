/*
 * Stands in for the editor's scene and prefab assets by building everything in code.
 * RegisterPrefabs maps each resource path to a factory method, and Build makes the root canvas
 * holding the server, manager, view manager, side menu and push objects. Every view factory starts
 * from View<T>, which adds a "Content" child, then wires it with Bind, which creates children by
 * field name and assigns them through reflection. Browse, Scroll, Dropdown and Ratings repeat
 * layouts that several views share. Popups, loaders, error texts and closed dropdowns are made
 * inactive right after creation.
 */
using IxviVio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Vuforia;

namespace Player {
	/// <summary>
	/// What the editor would hold for this app: the scene and the prefabs the code loads. Each
	/// reference field the code uses gets a child named after it, of the field's type.
	/// </summary>
	public static class Scene {
		/// <summary>
		/// Most items need nothing beyond their fields, so Item&lt;T&gt; with a space-separated
		/// field list serves them; CarouselItem also needs a LayoutElement and so has its own
		/// method.
		/// </summary>
		public static void RegisterPrefabs() {
			EngineHost.RegisterPrefab("Views/LoginView", LoginView);
			EngineHost.RegisterPrefab("Views/OportunitiesView", OportunitiesView);
			EngineHost.RegisterPrefab("Views/OpportunityDetailView", OpportunityDetailView);
			EngineHost.RegisterPrefab("Views/CompaniesView", CompaniesView);
			EngineHost.RegisterPrefab("Views/CompanyDetailView", CompanyDetailView);
			EngineHost.RegisterPrefab("Views/EventsView", EventsView);
			EngineHost.RegisterPrefab("Views/EventDetailView", EventDetailView);
			EngineHost.RegisterPrefab("Views/CommunityView", CommunityView);
			EngineHost.RegisterPrefab("Views/CommunityDetailView", CommunityDetailView);
			EngineHost.RegisterPrefab("Views/EbooksView", EbooksView);
			EngineHost.RegisterPrefab("Views/InboxView", InboxView);
			EngineHost.RegisterPrefab("Views/ARView", ARView);
			EngineHost.RegisterPrefab("Items/DropDownItem", () => Item<DropDownItem>("country button"));
			EngineHost.RegisterPrefab("Items/CarouselItem", CarouselItem);
			EngineHost.RegisterPrefab("Items/ListItem", () => Item<ListItem>("title company location image button"));
			EngineHost.RegisterPrefab("Items/EbookItem", () => Item<EbookItem>("image button"));
			EngineHost.RegisterPrefab("Items/SpeakerItem", () => Item<SpeakerItem>("image name position company"));
			EngineHost.RegisterPrefab("Items/InboxItem", () => Item<InboxItem>("message"));
		}

		/// <summary>Built inactive and wired, then activated, as a loaded scene wakes.</summary>
		public static GameObject Build() {
			// The root stays inactive until all wiring is done, so by Unity's rules no component
			// below it runs Awake or OnEnable before its fields are set; activating it at the end
			// wakes them all together.
			GameObject root = new GameObject("Canvas");
			root.SetActive(false);
			Size(root, 720, 1280);
			ServerProtocol server = Add<ServerProtocol>(root.transform, "ServerProtocol");
			// Starts hidden; Commands.Show adds "(loading)" to the view name while this is active
			// in the hierarchy.
			server.loadingBG = Child(server.transform, "loadingBG");
			server.loadingBG.SetActive(false);
			Add<Manager>(root.transform, "Manager");
			IxviVioViewManager views = Add<IxviVioViewManager>(root.transform, "ViewManager");
			views.InitialView = "LoginView";
			views.Buttons = new IxviVioViewAction[0];
			SideMenu menu = Add<SideMenu>(root.transform, "SideMenu");
			menu.viewManager = views;
			// AR is created hidden and given three Vuforia behaviours, whose type names
			// Commands.Show lists whenever it is active.
			Bind(menu, menu.transform, "openButton sideMenu closeButton AR");
			Size(menu.sideMenu.gameObject, 540, 1280);
			menu.AR.SetActive(false);
			menu.AR.AddComponent<BackgroundPlaneBehaviour>();
			menu.AR.AddComponent<CloudRecoBehaviour>();
			menu.AR.AddComponent<CylinderTargetBehaviour>();
			Add<Push>(root.transform, "Push").manager = views;
			root.SetActive(true);
			return root;
		}

		static GameObject LoginView() {
			Transform c;
			LoginView v = View<LoginView>(out c);
			// Order matters: layout1, layout2 and forgotPassForm must be bound on the view first,
			// since their transforms parent the inner fields.
			Bind(v, c, "topBarLine topBarMenuIcon layout1 layout2 forgotPassForm dontWorry");
			Bind(v, v.layout1.transform, "email password loginError privacy");
			Bind(v, v.layout2.transform, "join terms");
			Bind(v, v.forgotPassForm.transform, "emailForgotPass");
			Hide(v.loginError, v.forgotPassForm, v.dontWorry);
			return v.gameObject;
		}

		static GameObject OportunitiesView() {
			Transform c;
			OportunitiesView v = View<OportunitiesView>(out c);
			Browse(v, c, "cityInput companyInput titleInput");
			return v.gameObject;
		}

		static GameObject CompaniesView() {
			Transform c;
			CompaniesView v = View<CompaniesView>(out c);
			Browse(v, c, "cityInput titleInput sectorLabel");
			// Browse must run first because it creates filtersMenu; before that v.filtersMenu is
			// not set.
			Dropdown(v, v.filtersMenu, "sectorsLayout");
			return v.gameObject;
		}

		static GameObject EventsView() {
			Transform c;
			EventsView v = View<EventsView>(out c);
			Browse(v, c, "sectorInput organizerInput titleInput");
			return v.gameObject;
		}

		static GameObject OpportunityDetailView() {
			Transform c;
			OpportunityDetailView v = View<OpportunityDetailView>(out c);
			Bind(v, c, "offerImage title companyRow location deadline description");
			Bind(v, v.companyRow.transform, "companyImage companyName facebook twitter linkedin gplus");
			Ratings(v, c);
			return v.gameObject;
		}

		static GameObject CompanyDetailView() {
			Transform c;
			CompanyDetailView v = View<CompanyDetailView>(out c);
			Bind(v, c, "eventImage companyImage companyName location sectors facebook twitter linkedin googleplus website info");
			Ratings(v, c);
			return v.gameObject;
		}

		static GameObject EventDetailView() {
			Transform c;
			EventDetailView v = View<EventDetailView>(out c);
			Bind(v, c, "eventImage title companyImage companyName location start end facebook twitter website description");
			Ratings(v, c);
			Bind(v, c, "speakersLayout");
			return v.gameObject;
		}

		static GameObject CommunityView() {
			Transform c;
			CommunityView v = View<CommunityView>(out c);
			Scroll(v, c, "layout");
			// Bind returns the last child it made, here popUpRules itself, so joinButton is
			// created inside the popup.
			Bind(v, Bind(v, c, "popUpRules").transform, "joinButton");
			Hide(v.popUpRules);
			v.communityItem = CommunityItem();
			return v.gameObject;
		}

		static GameObject CommunityDetailView() {
			Transform c;
			CommunityDetailView v = View<CommunityDetailView>(out c);
			Bind(v, c, "offerImage title location companyRow description");
			Bind(v, v.companyRow.transform, "companyImage companyName");
			return v.gameObject;
		}

		static GameObject EbooksView() {
			Transform c;
			EbooksView v = View<EbooksView>(out c);
			Scroll(v, c, "listLayout");
			// With two names Bind returns the second, so prevButton and nextButton go under
			// pagesBar, not under noResults.
			Bind(v, Bind(v, c, "noResults pagesBar").transform, "prevButton nextButton");
			Bind(v, c, "loader");
			Hide(v.noResults, v.loader);
			return v.gameObject;
		}

		static GameObject InboxView() {
			Transform c;
			// The view is a plain IxviVioView renamed "InboxView", since View<T> would have named
			// it "IxviVioView". The InboxView component beside it holds the layout, which
			// Commands.Field still finds because it searches every component.
			IxviVioView v = View<IxviVioView>(out c);
			v.name = "InboxView";
			InboxView inbox = v.gameObject.AddComponent<InboxView>();
			Bind(inbox, c, "layout");
			return v.gameObject;
		}

		static GameObject ARView() {
			Transform c;
			return View<ARView>(out c).gameObject;
		}

		static GameObject CarouselItem() {
			GameObject item = Item<CarouselItem>("title location image button");
			item.AddComponent<LayoutElement>();
			return item;
		}

		/// <summary>A card with three member slots, hidden until the code fills them.</summary>
		static GameObject CommunityItem() {
			// Made with no parent, as a root object, and handed to the view's communityItem field
			// instead of being registered. The three arrays are filled in step, so index i of each
			// refers to the same slot.
			CommunityItem item = Add<CommunityItem>(null, "CommunityItem");
			Bind(item, item.transform, "remote title description topics createdByText");
			item.latestMembers = new GameObject[3];
			item.latestMembersText = new Text[3];
			item.remoteMembers = new IxviVioRemoteTexture[3];
			for (int i = 0; i < 3; i++) {
				GameObject slot = Child(item.transform, "latestMembers" + i);
				item.remoteMembers[i] = Add<IxviVioRemoteTexture>(slot.transform, "remoteMembers" + i);
				Size(item.remoteMembers[i].gameObject, 200, 150);
				item.latestMembersText[i] = Add<Text>(slot.transform, "latestMembersText" + i);
				item.latestMembers[i] = slot;
				slot.SetActive(false);
			}
			Bind(item, item.transform, "viewCommunityButton");
			return item.gameObject;
		}

		/// <summary>
		/// A list screen: the main vertical scroll holding the paged carousel and the paged list,
		/// the filter panel with a country dropdown and the given fields, and the new-opportunity
		/// popup with its own country dropdown.
		/// </summary>
		static void Browse(IxviVioView v, Transform c, string filterFields) {
			// Sibling order follows creation order: scroll, openButton, filtersMenu, closeButton,
			// newOpportunityPopup, then loader.
			Transform main = Scroll(v, c, "mainLayout");
			GameObject carousel = Size(Child(main, "carousel"), 720, 400).gameObject;
			ScrollRectEx scroll = carousel.AddComponent<ScrollRectEx>();
			scroll.vertical = false;
			carousel.AddComponent<EventTrigger>();
			carousel.AddComponent<IxviVioPaginatedScroll>();
			scroll.content = (RectTransform)Bind(v, carousel.transform, "carouselLayout").transform;
			GameObject noResults = Bind(v, main, "listLayout noResults");
			Bind(v, Bind(v, main, "pagesBar").transform, "prevButton nextButton");
			Bind(v, c, "openButton");
			Transform filters = Size(Bind(v, c, "filtersMenu"), 540, 1280);
			Bind(v, filters, "countryLabel");
			Dropdown(v, filters, "countriesLayout");
			Bind(v, filters, filterFields);
			Bind(v, c, "closeButton");
			GameObject popup = Bind(v, c, "newOpportunityPopup");
			Bind(v, popup.transform, "countryLabelNewOpportunity");
			Dropdown(v, popup.transform, "countriesLayoutNewOpportunity");
			// loader is bound inside this call, so it too starts hidden.
			Hide(noResults, popup, Bind(v, c, "loader"));
		}

		/// <summary>A vertical scroll whose content is the named layout field.</summary>
		static Transform Scroll(Component v, Transform parent, string field) {
			ScrollRect scroll = Add<ScrollRect>(parent, "scroll");
			scroll.horizontal = false;
			scroll.content = (RectTransform)Bind(v, scroll.transform, field).transform;
			return scroll.content;
		}

		/// <summary>A layout field inside its own dropdown object, which starts closed.</summary>
		static void Dropdown(Component v, Transform parent, string field) {
			// For field "countriesLayout" the wrapper is "countriesLayoutDropdown". The field
			// points at the inner layout, which Pick uses, and while the wrapper is inactive
			// Commands.Walk skips the whole list.
			GameObject dropdown = Child(parent, field + "Dropdown");
			Bind(v, dropdown.transform, field);
			dropdown.SetActive(false);
		}

		static void Ratings(Component v, Transform c) {
			Bind(v, Bind(v, c, "ratingsRow").transform, "ratings star1 star2 star3 star4 star5");
			Bind(v, c, "rateLabel rateButton");
		}

		static T View<T>(out Transform content) where T : IxviVioView {
			T view = Add<T>(null, typeof(T).Name);
			content = Child(view.transform, "Content").transform;
			return view;
		}

		static GameObject Item<T>(string fields) where T : Component {
			T item = Add<T>(null, typeof(T).Name);
			Bind(item, item.transform, fields);
			return item.gameObject;
		}

		/// <summary>
		/// For each named field of owner: a child of that name, of the field's type, assigned to
		/// the field. Returns the last child.
		/// </summary>
		static GameObject Bind(Component owner, Transform parent, string fields) {
			// Names are split on single spaces and each must be a public field of owner's type,
			// otherwise GetField gives null and reading FieldType throws. GameObject fields get
			// the child, Transform-typed fields its transform, and any other type is added as a
			// component, so it must be a Component type. Remote textures also get a 200 by 150
			// size.
			GameObject go = null;
			foreach (string name in fields.Split(' ')) {
				System.Reflection.FieldInfo f = owner.GetType().GetField(name);
				go = Child(parent, name);
				if (f.FieldType == typeof(GameObject)) f.SetValue(owner, go);
				else if (typeof(Transform).IsAssignableFrom(f.FieldType)) f.SetValue(owner, go.transform);
				else f.SetValue(owner, go.AddComponent(f.FieldType));
				if (f.FieldType == typeof(IxviVioRemoteTexture)) Size(go, 200, 150);
			}
			return go;
		}

		static GameObject Child(Transform parent, string name) {
			GameObject go = new GameObject(name);
			// worldPositionStays false keeps the new object's local values as they are; a null
			// parent leaves a root object.
			if (parent != null) go.transform.SetParent(parent, false);
			return go;
		}

		static T Add<T>(Transform parent, string name) where T : Component {
			return Child(parent, name).AddComponent<T>();
		}

		static RectTransform Size(GameObject go, float width, float height) {
			RectTransform r = (RectTransform)go.transform;
			r.sizeDelta = new Vector2(width, height);
			return r;
		}

		static void Hide(params GameObject[] objects) {
			foreach (GameObject go in objects) go.SetActive(false);
		}
	}
}
