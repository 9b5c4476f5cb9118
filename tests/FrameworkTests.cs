/*
 * Tests three framework pieces on their own, without the app. The JSON coder is checked for the
 * types it returns, for null on bad input and for independence from the current culture. The .po
 * language loader is checked for its file lookup, its fallback to en_US and its rules for entries.
 * The frame-driven animation is checked for delay, fractional repeat, ping-pong and stopping.
 * Language tests write their own files and clear the private singleton, so each Instance read
 * loads them again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using IxviVio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class JsonTests
	{
		[Fact]
		public void DecodeGivesTablesListsIntsFloatsAndUnescapedStrings()
		{
			var table = (Hashtable)JSON.JsonDecode("{\"a\": [1, -2.5, \"q\\\"\\n\\u0041\\/\", true, false, null], \"b\": {\"c\": 3e2, \"d\": {}}}");
			var list = (ArrayList)table["a"];
			Assert.Equal(new object[] { 1, -2.5f, "q\"\nA/", true, false, null }, list.ToArray());
			Assert.IsType<int>(list[0]);
			var inner = (Hashtable)table["b"];
			Assert.Equal(300f, inner["c"]);
			Assert.Empty((Hashtable)inner["d"]);
		}

		[Theory]
		[InlineData("{\"a\":1")]
		[InlineData("[1,]")]
		[InlineData("{a:1}")]
		[InlineData("tru")]
		[InlineData("\"open")]
		[InlineData("1 2")]
		[InlineData("\"bad \\x escape\"")]
		public void DecodeGivesNullForMalformedText(string text)
		{
			// Each input breaks one rule: an unclosed object, a trailing comma, an unquoted key, a
			// cut-off literal, an unclosed string, a second top-level value, an unknown escape.
			// Each must give null, not throw.
			Assert.Null(JSON.JsonDecode(text));
		}

		[Fact]
		public void EncodeRoundTripsJsonTypesInTheInvariantCulture()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			// de-DE writes decimals with a comma, so encoding under it checks that numbers come
			// out with a dot; the finally restores the culture for later tests.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				var table = new Hashtable { { "s", "a\"b\\c\n\t" }, { "i", 7 }, { "f", 1.5f }, { "whole", 40f }, { "l", new ArrayList { true, null, new Hashtable() } } };
				string text = JSON.JsonEncode(table);
				var back = (Hashtable)JSON.JsonDecode(text);
				Assert.Equal("a\"b\\c\n\t", back["s"]);
				Assert.Equal(7, back["i"]);
				Assert.Equal(1.5f, back["f"]);
				// 40f must come back as a float and not the int 40, so whole floats are written in
				// a form the decoder still reads as float.
				Assert.Equal(40f, back["whole"]);
				Assert.Equal(3, ((ArrayList)back["l"]).Count);
			}
			finally { CultureInfo.CurrentCulture = culture; }
		}

		[Fact]
		public void EncodeGivesNullForAValueThatIsNoJsonType()
		{
			// A Community object is no JSON type, so the whole encode gives null instead of
			// partial text.
			Assert.Null(JSON.JsonEncode(new ArrayList { new Community() }));
		}
	}

	public class LanguageTests : EngineTest
	{
		/// <summary>
		/// Language keeps its singleton in this private static field; setting it to null makes the
		/// next Instance read build a new one that loads the files again.
		/// </summary>
		static readonly FieldInfo instance = typeof(Language).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);

		void WriteLanguage(string iso, string text)
		{
			// Files go under DataFolder/Resources/Languages as language_<iso>.po.txt, and
			// ResourcesFolder is pointed at that Resources folder so the loader finds them.
			string folder = Directory.CreateDirectory(Path.Combine(DataFolder, "Resources", "Languages")).FullName;
			File.WriteAllText(Path.Combine(folder, "language_" + iso + ".po.txt"), text);
			EngineHost.ResourcesFolder = Path.Combine(DataFolder, "Resources");
		}

		public override void Dispose()
		{
			// Points ResourcesFolder back at the shipped files and clears the singleton, so later
			// tests do not see this test's language.
			EngineHost.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
			instance.SetValue(null, null);
			base.Dispose();
		}

		[Theory]
		[InlineData("\n")]
		[InlineData("\r\n")]
		public void PoFileGivesSingleAndMultiLineEntriesFirstDuplicateWins(string lineEnd)
		{
			// Guards a mended slip: the header's text led the next multi-line msgstr, and an
			// untranslated msgid led the next multi-line msgid.
			WriteLanguage("de_DE", ("msgid \"\"\nmsgstr \"\"\n\"Language: de_DE\\n\"\n\nmsgid \"Welcome\"\nmsgstr \"\"\n\"Willkommen\"\n\nmsgid \"Untranslated\"\nmsgstr \"\"\n\n" +
				"msgid \"\"\n\"Two \"\n\"lines\"\nmsgstr \"\"\n\"Zwei \"\n\"Zeilen \\\"hier\\\"\\n\"\n\nmsgid \"Hello\"\nmsgstr \"Hallo\"\n\nmsgid \"Hello\"\nmsgstr \"Servus\"\n").Replace("\n", lineEnd));
			Assert.True(Language.Instance.LoadLanguage("de_DE"));
			Assert.Equal("Willkommen", Language.Instance.Translate("Welcome"));
			// The second Hello entry is ignored, so the first of two duplicates wins.
			Assert.Equal("Hallo", Language.Instance.Translate("Hello"));
			// Continuation lines are joined in order, with \" and \n unescaped.
			Assert.Equal("Zwei Zeilen \"hier\"\n", Language.Instance.Translate("Two lines"));
			// An entry whose msgstr is empty translates to its own key.
			Assert.Equal("Untranslated", Language.Instance.Translate("Untranslated"));
			// de_DE is split at the underscore into locale de and language DE.
			Assert.Equal("de", Language.SelectedLocale);
			Assert.Equal("DE", Language.SelectedLanguage);
		}

		[Fact]
		public void DeviceLanguageIsPickedAndAMissingFileFallsBackToEnUs()
		{
			WriteLanguage("de_DE", "msgid \"Hello\"\nmsgstr \"Hallo\"\n");
			WriteLanguage("en_US", "msgid \"Hello\"\nmsgstr \"Hello!\"\n");
			CultureInfo culture = CultureInfo.CurrentUICulture;
			try
			{
				// de-AT has no file of its own yet de_DE is picked. fr-FR has no match at all, so
				// it falls back to en_US.
				CultureInfo.CurrentUICulture = new CultureInfo("de-AT");
				instance.SetValue(null, null);
				Assert.Equal("Hallo", Language.Instance.Translate("Hello"));
				Assert.Equal("de_DE", Language.SelectedLanguageISO);

				CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
				instance.SetValue(null, null);
				Assert.Equal("Hello!", Language.Instance.Translate("Hello"));
				Assert.Equal("en_US", Language.SelectedLanguageISO);
				// A missing file makes LoadLanguage return false.
				Assert.False(Language.Instance.LoadLanguage("it_IT"));
			}
			finally { CultureInfo.CurrentUICulture = culture; }
		}

		[Fact]
		public void ShippedEnUsFileLoadsAndLeavesKeysAsTheyAre()
		{
			EngineHost.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
			// The shipped en_US file must load and give each key back unchanged.
			Assert.True(Language.Instance.LoadLanguage("en_US"));
			Assert.Equal("Filter by Country", Language.Instance.Translate("Filter by Country"));
		}
	}

	public class AnimationTests : EngineTest
	{
		readonly IxviVioBehaviour behaviour;
		readonly List<float[]> ticks = new List<float[]>();
		int ends;

		public AnimationTests()
		{
			behaviour = new GameObject("Animated").AddComponent<IxviVioBehaviour>();
		}

		GenericAnimation Animate(IXVIVIO_ANIMATION_TYPE type, float delay, float duration, float repeat, bool withEnd)
		{
			// The LINEAR curve makes the value the plain fraction of the duration; each callback
			// is recorded as dt, value and loop, and withEnd false passes a null end delegate.
			return behaviour.Animate(type, IXVIVIO_CURVE.LINEAR, delay, duration, repeat,
				(dt, value, loop) => ticks.Add(new[] { dt, value, loop }), withEnd ? () => ends++ : (EndDelegate)null);
		}

		[Fact]
		public void TimeLeftOverAfterTheDelayIsUsedInTheSameFrame()
		{
			// A 0.1 s delay inside a 0.25 s step leaves 0.15 s, which is used as dt in the same
			// frame and, over a 1 s duration, gives the value 0.15.
			Animate(IXVIVIO_ANIMATION_TYPE.NORMAL, 0.1f, 1f, 1f, true);
			Step(1, 0.25f);
			Assert.Single(ticks);
			Assert.Equal(0.15f, ticks[0][0], 3);
			Assert.Equal(0.15f, ticks[0][1], 3);
		}

		[Fact]
		public void FractionalRepeatRunsHalfALoopMoreThenEndsOnce()
		{
			// With a repeat of 1.5 over 1 s, the sixth 0.25 s step reaches 1.5 s and ends the
			// animation once without a new tick; four more steps do not end it again.
			Animate(IXVIVIO_ANIMATION_TYPE.NORMAL, 0f, 1f, 1.5f, true);
			Step(5, 0.25f);
			Assert.Equal(new[] { 0.5f, 1f }, new[] { ticks[3][1], ticks[3][2] });
			Assert.Equal(0.75f, ticks[4][1], 3);
			Step(1, 0.25f);
			Assert.Equal(1, ends);
			Assert.Equal(5, ticks.Count);
			Step(4, 0.25f);
			Assert.Equal(1, ends);
		}

		[Fact]
		public void PingPongPeaksHalfwayThroughEachLoop()
		{
			// The value rises to 1 at half a loop and falls back: 0.25 s gives 0.5, 0.5 s gives 1
			// and 0.75 s gives 0.5. The fifth tick is in loop 1, and an infinite repeat never
			// ends.
			Animate(IXVIVIO_ANIMATION_TYPE.PINGPONG, 0f, 1f, float.PositiveInfinity, true);
			Step(3, 0.25f);
			Assert.Equal(new[] { 0.5f, 1f, 0.5f }, ticks.ConvertAll(t => (float)Math.Round(t[1], 3)));
			Step(2, 0.25f);
			Assert.Equal(1f, ticks[4][2]);
			Assert.Equal(0, ends);
		}

		[Fact]
		public void AnimationWithoutEndStopsAfterItsDurationAndCanBeStopped()
		{
			// A 0.5 s animation without an end delegate gives one tick across ten steps. A second
			// one, stopped after one tick, adds no more ticks and reports Ended.
			Animate(IXVIVIO_ANIMATION_TYPE.NORMAL, 0f, 0.5f, 1f, false);
			Step(10, 0.25f);
			Assert.Single(ticks);
			GenericAnimation running = Animate(IXVIVIO_ANIMATION_TYPE.NORMAL, 0f, 10f, 1f, false);
			Step(1, 0.25f);
			behaviour.StopAnimation(running);
			Step(4, 0.25f);
			Assert.Equal(2, ticks.Count);
			Assert.True(running.Ended);
		}
	}
}
