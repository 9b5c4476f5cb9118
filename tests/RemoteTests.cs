/*
 * Exercises loading of remote images and asset bundles against the media served at Url, and the
 * paged and nested scrolls on hierarchies built by hand. Image tests check Status, the reply code
 * passed to callbacks and the files in the cache folder. Cached rebuilds those file names from the
 * MD5 of the URL. Scroll tests send drags through ExecuteEvents and step frames so the snapping
 * can settle.
 */
using System.IO;
using System.Reflection;
using IxviVio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	/// <summary>Remote images and asset bundles against the backend replacement's media.</summary>
	public class RemoteTests : BackendTest
	{
		IxviVioRemoteTexture NewTexture(float width = 200, float height = 200)
		{
			var go = new GameObject("image");
			// sizeDelta sets the box that AutoFit scales against.
			go.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
			return go.AddComponent<IxviVioRemoteTexture>();
		}

		string Cached(string url, string extension)
		{
			// A cache file lives at temporaryCachePath/ixvivio.<MD5 of the url><extension>; a
			// throwaway texture is made only to reach MD5.
			return Path.Combine(Application.temporaryCachePath, "ixvivio." + NewTexture().MD5(url) + extension);
		}

		[Fact]
		public void ImageIsDownloadedCachedThenRevalidatedWith304()
		{
			string url = Url + "uploads/cover_a.png";
			IxviVioRemoteTexture first = NewTexture();
			int code = 0;
			// The first load gets 200 and writes the cache. The second, with the cache present,
			// gets 304 and still yields the same 160×90 image.
			first.Load(url, (image, c) => code = c);
			StepUntil(() => first.Status == IxviVioRemoteTextureBase.LOAD_STATUS.LOADED);
			Assert.Equal(200, code);
			Assert.Equal(160, first.Image.width);
			Assert.True(File.Exists(Cached(url, ".image")));

			IxviVioRemoteTexture second = NewTexture();
			second.Load(url, (image, c) => code = c);
			StepUntil(() => second.Status == IxviVioRemoteTextureBase.LOAD_STATUS.LOADED);
			Assert.Equal(304, code);
			Assert.Equal(90, second.Image.height);
		}

		[Fact]
		public void ForceCacheServesTheCachedImageWithoutARequest()
		{
			string url = Url + "uploads/logo_b.png";
			IxviVioRemoteTexture first = NewTexture();
			first.LoadForceCache(url);
			StepUntil(() => first.Status == IxviVioRemoteTextureBase.LOAD_STATUS.LOADED);
			Server.Dispose();
			IxviVioRemoteTexture second = NewTexture();
			// With the backend gone, LoadForceCache still loads from the cache file.
			second.LoadForceCache(url);
			StepUntil(() => second.Status != IxviVioRemoteTextureBase.LOAD_STATUS.LOADING);
			Assert.Equal(IxviVioRemoteTextureBase.LOAD_STATUS.LOADED, second.Status);
			Assert.Equal(96, second.Image.width);
		}

		[Fact]
		public void MissingImageFallsBackToThePreloadCacheElseReports404()
		{
			string url = Url + "uploads/missing.png";
			IxviVioRemoteTexture texture = NewTexture();
			int error = 0;
			texture.Load(url, null, (c, message) => error = c);
			StepUntil(() => texture.Status == IxviVioRemoteTextureBase.LOAD_STATUS.ERROR);
			Assert.Equal(404, error);

			string preload = Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "PreloadCache")).FullName;
			// A file named <MD5>.image in streamingAssets/PreloadCache then serves the missing
			// URL, and the load reports 304 with that image.
			File.Copy(Path.Combine(System.AppContext.BaseDirectory, "media/uploads/user_a.png"), Path.Combine(preload, texture.MD5(url) + ".image"));
			int code = 0;
			IxviVioRemoteTexture preloaded = NewTexture();
			preloaded.Load(url, (image, c) => code = c);
			StepUntil(() => preloaded.Status == IxviVioRemoteTextureBase.LOAD_STATUS.LOADED);
			Assert.Equal(304, code);
			Assert.Equal(48, preloaded.Image.width);
		}

		[Fact]
		public void BytesThatAreNoImageAreNeitherShownNorCachedButReported()
		{
			string url = Url + "backend/api/locationEbooks/?format=json";
			IxviVioRemoteTexture texture = NewTexture(), forced = NewTexture();
			texture.Load(url);
			forced.LoadForceCache(url);
			// A JSON reply is no image, so both loaders end in ERROR with no Image and nothing
			// cached.
			StepUntil(() => texture.Status != IxviVioRemoteTextureBase.LOAD_STATUS.LOADING && forced.Status != IxviVioRemoteTextureBase.LOAD_STATUS.LOADING);
			Assert.Null(texture.Image);
			Assert.Null(forced.Image);
			Assert.Equal(IxviVioRemoteTextureBase.LOAD_STATUS.ERROR, texture.Status);
			Assert.Equal(IxviVioRemoteTextureBase.LOAD_STATUS.ERROR, forced.Status);
			Assert.False(File.Exists(Cached(url, ".image")));
		}

		[Fact]
		public void CacheThatCannotBeWrittenIsReportedAsAnError()
		{
			string[] urls = { Url + "uploads/photo_a.png", Url + "uploads/photo_b.png" };
			int errors = 0;
			// A directory at each cache file's path makes writing the cache fail, so each loader
			// reports once through its error callback.
			foreach (string url in urls) Directory.CreateDirectory(Cached(url, ".image"));
			IxviVioRemoteTexture texture = NewTexture(), forced = NewTexture();
			texture.Load(urls[0], null, (c, m) => errors++);
			forced.LoadForceCache(urls[1], null, (c, m) => errors++);
			StepUntil(() => errors == 2);
			Assert.Equal(IxviVioRemoteTextureBase.LOAD_STATUS.ERROR, texture.Status);
			Assert.Equal(IxviVioRemoteTextureBase.LOAD_STATUS.ERROR, forced.Status);
		}

		[Fact]
		public void AutoFitScalesTheBoxToTheImageProportion()
		{
			IxviVioRemoteTexture wide = NewTexture(200, 200);
			wide.AutoFit = true;
			wide.Load(Url + "uploads/cover_a.png");
			IxviVioRemoteTexture tall = NewTexture(200, 200);
			tall.AutoFit = true;
			tall.Load(Url + "uploads/ebooks/cover_red.png");
			StepUntil(() => wide.Status == IxviVioRemoteTextureBase.LOAD_STATUS.LOADED && tall.Status == IxviVioRemoteTextureBase.LOAD_STATUS.LOADED);
			// A 160×90 image in a 200 box keeps x at 1 and scales y to 90/160 = 0.5625; the tall
			// cover keeps height and scales x to 0.75.
			Assert.Equal(90f / 160, wide.transform.localScale.y, 3);
			Assert.Equal(1f, wide.transform.localScale.x);
			Assert.Equal(0.75f, tall.transform.localScale.x, 3);
		}

		[Fact]
		public void LoadWaitingForItsResponseCanBePausedResumedAndStopped()
		{
			// Start has run first, so it does not load again on its own.
			IxviVioRemoteTexture paused = NewTexture(), stopped = NewTexture();
			Step();
			// With the cache off, a real request is made, so the pause falls while the response is
			// still pending.
			paused.UseCache = false;
			paused.Load(Url + "uploads/photo_a.png");
			paused.Pause();
			// Paused for half a second, the texture has no image and stays PAUSED; Resume lets it
			// finish with the 120-wide image.
			StepFor(0.5);
			Assert.Null(paused.Image);
			Assert.Equal(IxviVioRemoteTextureBase.LOAD_STATUS.PAUSED, paused.Status);
			paused.Resume();
			StepUntil(() => paused.Status == IxviVioRemoteTextureBase.LOAD_STATUS.LOADED);
			Assert.Equal(120, paused.Image.width);

			IxviVioRemoteTexture resumed = NewTexture();
			Step();
			resumed.UseCache = false;
			resumed.Load(Url + "uploads/photo_a.png");
			// Pausing and resuming in the same frame must still end in LOADED.
			resumed.Pause();
			resumed.Resume();
			StepUntil(() => resumed.Status != IxviVioRemoteTextureBase.LOAD_STATUS.LOADING);
			Assert.Equal(IxviVioRemoteTextureBase.LOAD_STATUS.LOADED, resumed.Status);

			stopped.UseCache = false;
			bool failed = false;
			stopped.Load(Url + "uploads/photo_b.png", null, (c, m) => failed = true);
			// Stopping ends in CANCELLED with no image and without calling the error callback.
			stopped.Stop();
			StepFor(0.5);
			Assert.Equal(IxviVioRemoteTextureBase.LOAD_STATUS.CANCELLED, stopped.Status);
			Assert.Null(stopped.Image);
			Assert.False(failed);
		}

		[Fact]
		public void RemoteAssetBundleIsInstantiatedWithItsScaleAlsoAfterPauseAndResume()
		{
			var go = new GameObject("model");
			IxviVioRemoteAsset asset = go.AddComponent<IxviVioRemoteAsset>();
			asset.scale = new Vector3(2, 2, 2);
			int code = 0;
			// The png path is loaded as an asset bundle. The model is instantiated as the first
			// child, named with (Clone), and takes asset.scale as its local scale.
			asset.Load(Url + "uploads/logo_a.png", (bundle, c) => code = c);
			StepUntil(() => asset.Status == IxviVioRemoteAssetBase.LOAD_STATUS.LOADED);
			Assert.Equal(200, code);
			Transform model = go.transform.GetChild(0);
			Assert.Equal("logo_a(Clone)", model.name);
			Assert.Equal(2f, model.localScale.x);
			Assert.Equal(-2f, model.position.y);

			IxviVioRemoteAsset resumed = new GameObject("resumed").AddComponent<IxviVioRemoteAsset>();
			Step();
			resumed.UseCache = false;
			int loads = 0;
			resumed.Load(Url + "uploads/logo_b.png", (bundle, c) => loads++);
			resumed.Pause();
			resumed.Resume();
			StepUntil(() => resumed.Status != IxviVioRemoteAssetBase.LOAD_STATUS.LOADING);
			Assert.Equal(IxviVioRemoteAssetBase.LOAD_STATUS.LOADED, resumed.Status);
			// After a pause and resume, the success callback runs exactly once.
			Assert.Equal(1, loads);
		}

		[Fact]
		public void EmptyAssetBundleIsReportedAsAnError()
		{
			string empty = Path.Combine(DataFolder, "empty.unity3d");
			File.WriteAllBytes(empty, new byte[0]);
			IxviVioRemoteAsset asset = new GameObject("model").AddComponent<IxviVioRemoteAsset>();
			bool failed = false;
			asset.Load("file://" + empty, null, (c, m) => failed = true);
			StepUntil(() => asset.Status != IxviVioRemoteAssetBase.LOAD_STATUS.LOADING);
			Assert.Equal(IxviVioRemoteAssetBase.LOAD_STATUS.ERROR, asset.Status);
			Assert.True(failed);
		}
	}

	/// <summary>The paged carousel scroll and the nested scroll that hands drags to its parent.</summary>
	public class ScrollTests : EngineTest
	{
		/// <summary>
		/// Set by Pager so the tests can read the content position after dragging.
		/// </summary>
		RectTransform content;

		IxviVioPaginatedScroll Pager(bool moveAutomatically)
		{
			var root = new GameObject("Canvas");
			// Building under an inactive root holds back the components' enable until content,
			// NumPages and MoveAutomatically are set; the Step after activation lets them start.
			root.SetActive(false);
			var pager = new GameObject("Carousel");
			pager.transform.SetParent(root.transform);
			var scroll = pager.AddComponent<ScrollRectEx>();
			scroll.vertical = false;
			content = new GameObject("Content").GetComponent<RectTransform>();
			content.transform.SetParent(pager.transform);
			// 900 wide over 3 pages puts the pages 300 apart, at x 0, -300 and -600; 400 tall,
			// paged vertically, gives 133.3 per page.
			content.sizeDelta = new Vector2(900, 400);
			scroll.content = content;
			var paged = pager.AddComponent<IxviVioPaginatedScroll>();
			paged.NumPages = 3;
			// MoveAutomatically is private, so it is set by reflection.
			typeof(IxviVioPaginatedScroll).GetField("MoveAutomatically", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(paged, moveAutomatically);
			root.SetActive(true);
			Step();
			return paged;
		}

		static PointerEventData Drag(float x, float y)
		{
			return new PointerEventData(null) { delta = new Vector2(x, y) };
		}

		void DragBy(GameObject target, float dx, int moves)
		{
			// Sends one begin, then moves drag events each followed by a step, then one end, then
			// 120 steps for the snap to settle.
			ExecuteEvents.Execute(target, Drag(dx, 0), ExecuteEvents.beginDragHandler);
			for (int i = 0; i < moves; i++)
			{
				ExecuteEvents.Execute(target, Drag(dx, 0), ExecuteEvents.dragHandler);
				Step();
			}
			ExecuteEvents.Execute(target, Drag(dx, 0), ExecuteEvents.endDragHandler);
			Step(120);
		}

		[Fact]
		public void SlowDragSnapsToTheNearestPageAndAFastFlickMovesOnePage()
		{
			IxviVioPaginatedScroll paged = Pager(false);
			// 21 moves of -20 total -420, nearest page -300, page 2.
			DragBy(paged.gameObject, -20, 21);
			Assert.Equal(-300f, content.anchoredPosition.x, 1);
			Assert.Equal(2, paged.CurrentPage);

			// 3 moves of 20 come back only 60, too short and slow, so it snaps back to -300; one
			// -100 move in a single frame counts as a flick and goes on one page to -600.
			DragBy(paged.gameObject, 20, 3);
			Assert.Equal(-300f, content.anchoredPosition.x, 1);
			DragBy(paged.gameObject, -100, 1);
			Assert.Equal(-600f, content.anchoredPosition.x, 1);
			Assert.Equal(3, paged.CurrentPage);
		}

		[Fact]
		public void AutoAdvanceMovesEveryThreeSecondsAndWrapsToTheFirstPage()
		{
			IxviVioPaginatedScroll paged = Pager(true);
			// One page at 3*60+60 steps, then one more per 3*60 steps; after the last page it
			// wraps to 0 and page 1.
			Step(3 * 60 + 60);
			Assert.Equal(-300f, content.anchoredPosition.x, 1);
			Step(3 * 60);
			Assert.Equal(-600f, content.anchoredPosition.x, 1);
			Step(3 * 60);
			Assert.Equal(0f, content.anchoredPosition.x, 1);
			Assert.Equal(1, paged.CurrentPage);
		}

		[Fact]
		public void AutoAdvanceMovesAVerticalPagerDownAPage()
		{
			IxviVioPaginatedScroll paged = Pager(true);
			// Switched to vertical, auto advance moves the content down one page, 400/3.
			paged.Pagination = IxviVioPaginatedScroll.ORIENTATIONS.VERTICAL;
			Step(3 * 60 + 60);
			Assert.Equal(400f / 3, content.anchoredPosition.y, 1);
			Assert.Equal(2, paged.CurrentPage);
		}

		[Fact]
		public void NestedScrollHandsACrossAxisDragToItsParent()
		{
			var outer = new GameObject("Main").AddComponent<ScrollRect>();
			outer.horizontal = false;
			outer.content = new GameObject("MainLayout").GetComponent<RectTransform>();
			var inner = new GameObject("Carousel").AddComponent<ScrollRectEx>();
			inner.vertical = false;
			inner.content = new GameObject("CarouselLayout").GetComponent<RectTransform>();
			inner.transform.SetParent(outer.content);
			outer.content.transform.SetParent(outer.transform);

			// The first drag (0, -30) runs across the inner horizontal axis and goes to the outer
			// scroll. The second (-40, 5) is mostly horizontal and stays in the inner one, whose
			// vertical is off, so its 5 is dropped.
			foreach (var delta in new[] { new Vector2(0, -30), new Vector2(-40, 5) })
			{
				// initializePotentialDrag comes before each drag, as the event system sends it.
				ExecuteEvents.Execute(inner.gameObject, Drag(0, 0), ExecuteEvents.initializePotentialDrag);
				ExecuteEvents.Execute(inner.gameObject, Drag(delta.x, delta.y), ExecuteEvents.beginDragHandler);
				ExecuteEvents.Execute(inner.gameObject, Drag(delta.x, delta.y), ExecuteEvents.dragHandler);
				ExecuteEvents.Execute(inner.gameObject, Drag(delta.x, delta.y), ExecuteEvents.endDragHandler);
			}
			Assert.Equal(-30f, outer.content.anchoredPosition.y);
			Assert.Equal(0f, outer.content.anchoredPosition.x);
			Assert.Equal(-40f, inner.content.anchoredPosition.x);
			Assert.Equal(0f, inner.content.anchoredPosition.y);
		}
	}
}
