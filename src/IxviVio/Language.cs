/*
 * Loads a gettext-style .po file from Unity Resources into a key-to-text dictionary and serves
 * translations from it through a lazily created singleton. The first access to Instance builds a
 * code from the device's system language through LibLanguage, loads that file, and falls back to
 * the default language if it is not found. Translate then reads whatever dictionary the last
 * LoadLanguage call built. SelectedLanguageISO is set only when a file loads, and SelectedLocale
 * and SelectedLanguage split it into its two halves.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxviVio
{
	public class Language
	{
		private static Language instance;

		/// <summary>
		/// Fallback code for a missing file; LoadLanguage does not fall back again when this file
		/// is missing, which ends the recursion.
		/// </summary>
		public static string DefaultLanguage = "en_US";

		/// <summary>
		/// Static and public, so any code can read or set it; stays null until a file has loaded.
		/// </summary>
		public static string SelectedLanguageISO;

		private Dictionary<string, string>	languageDicctionary = new Dictionary<string, string>();

		private Language() {
			string language = LibLanguage.GetLanguage();
			// Both halves come from the same two-letter code, so Spanish gives es_ES and English
			// gives en_EN, the same as LibLanguage.GetLanguageISO.
			string languageISO = language.ToLower() + "_" + LibLanguage.GetLanguage().ToUpper();
			Debug.Log("Detected device language " + languageISO);
			this.LoadLanguage(languageISO);
		}

		public static Language Instance
		{
			get
			{
				// If the instance is nulled create it
				if (instance == null)
				{
					instance = new Language();
				}
				return instance;
			}

			// Assignments to Instance are ignored; only the lazy getter ever sets the singleton.
			set
			{

			}
		}

		public static string SelectedLocale
		{
			get
			{
				// Takes the part before the underscore, e.g. en_US gives en; gives an empty string
				// before any load.
				return (SelectedLanguageISO != null)?SelectedLanguageISO.Substring(0, 2):string.Empty;
			}
		}

		public static string SelectedLanguage
		{
			get
			{
				// Takes everything after the underscore, e.g. en_US gives US.
				return (SelectedLanguageISO != null)?SelectedLanguageISO.Substring(3):string.Empty;
			}
		}

		/// <summary>
		/// Translate a piece of text with the loaded language
		/// </summary>
		public string Translate (string key) {
			// Missing keys, including entries whose translation was empty, return the key itself,
			// so untranslated text still shows.
			if (languageDicctionary.ContainsKey(key)) {
				return languageDicctionary[key];
			}
			
			return key;				
		}

		public bool LoadLanguage(string language)
		{
			string languageFile = "Languages/language_" + language + ".po";
			
			// Reset before the lookup, so a failed load leaves an empty dictionary rather than the
			// previous language's.
			languageDicctionary = new Dictionary<string, string>();

			// Load and convert the nessage from po in system text
			TextAsset textAsset = (TextAsset)Resources.Load(languageFile, typeof(TextAsset));
			if (textAsset == null) {
				if (language.CompareTo(Language.DefaultLanguage) == 0) {
					Debug.Log("Error reading language file " + languageFile);
				} else {
					// Still returns false to the caller, but a successful fallback sets the
					// dictionary and SelectedLanguageISO to the default language.
					this.LoadLanguage(Language.DefaultLanguage);
				}
				
				return false;
			}
			
			// Splitting on CR and LF separately leaves empty strings between CRLF pairs; these
			// match no prefix and are skipped, as are # comment lines.
			string[]	lines = textAsset.text.Split (new char[] {'\r', '\n'});			
			
			string msgid  = string.Empty;
			string msgstr = string.Empty;
			
			languageDicctionary = new Dictionary<string, string>();
			
			bool readingmsgid = false;
			
			foreach (string line in lines) {			
					
				// A multi-line msgstr has no end marker, so its pending pair is stored when the
				// next msgid line appears.
				if (line.StartsWith("msgid ")  && readingmsgid == true) {		
					if (msgstr.Length > 0 && msgid.Length > 0) {
						if (!languageDicctionary.ContainsKey(msgid)) {
							languageDicctionary.Add(msgid, msgstr.Replace("\\\"", "\"").Replace("\\n", "\n"));
						}
						msgstr = string.Empty;
						msgid = string.Empty;
					}
				}			
				
				// msgid "" starts a multi-line key: the quoted lines that follow are appended to
				// msgid until msgstr "" switches them to msgstr.
				if (line.StartsWith("msgid \"\"")) {
					readingmsgid = false;
					msgid = string.Empty;
				}
				else if (line.StartsWith("msgstr \"\"")) {
					readingmsgid = true;
					msgstr = string.Empty;
				}
				else {
					if (line.StartsWith("\"")) {
						// Drops the first and last characters, i.e. the surrounding quotes.
						string	 cleanLine = line.Substring(1, line.Length-2);
						
						if (readingmsgid) {
							msgstr += cleanLine;
						}
						else {
							msgid += cleanLine;
						}
					}
					
					if (line.StartsWith("msgid ")) {
						readingmsgid = true;		
						// Index 7 skips msgid, the space and the opening quote, and length minus 8
						// also drops the closing quote, so msgid "Save" gives Save.
						msgid = line.Substring(7, line.Length-8);
					}
					else if (line.StartsWith("msgstr ")) {
						// Same trimming for msgstr; a one-line pair is stored here and the state
						// resets, while msgstr "" takes the multi-line path instead.
						msgstr = line.Substring(8, line.Length-9);
						
						if (msgstr.Length > 0 && msgid.Length > 0) {
							
							// On a duplicate key the first translation wins; the escapes \" and \n
							// become a quote and a newline.
							if (!languageDicctionary.ContainsKey(msgid)) {
								languageDicctionary.Add(msgid, msgstr.Replace("\\\"", "\"").Replace("\\n", "\n"));
							}
							
							readingmsgid = false;
							msgstr = string.Empty;
							msgid = string.Empty;
						}
					}		
				}
			}

			// Stores the final multi-line entry, which has no later msgid line to trigger it.
			if (readingmsgid == true && msgstr.Length > 0 && msgid.Length > 0 && !languageDicctionary.ContainsKey(msgid)) {
				languageDicctionary.Add(msgid, msgstr.Replace("\\\"", "\"").Replace("\\n", "\n"));
			}	
			
			SelectedLanguageISO = language;	
		
			return true;
		}
	}


	public class LibLanguage
	{
		public LibLanguage()
		{
		}
		 
		public static string		GetLanguage() {
			// Unknown and any language not listed fall through to en.
			switch (Application.systemLanguage) {
		    case SystemLanguage.Afrikaans: return "af";
		    case SystemLanguage.Arabic: return "ar";
		    case SystemLanguage.Basque: return "eu";
		    case SystemLanguage.Belarusian: return "be";
		    case SystemLanguage.Bulgarian: return "bg";
		    case SystemLanguage.Catalan: return "ca";
		    case SystemLanguage.Chinese: return "zh";
		    case SystemLanguage.Czech: return "cs";
		    case SystemLanguage.Danish: return "da";
		    case SystemLanguage.Dutch: return "nl";
		    case SystemLanguage.English: return "en";
		    case SystemLanguage.Estonian: return "et";
		    case SystemLanguage.Faroese: return "fo";
		    case SystemLanguage.Finnish: return "fi";
		    case SystemLanguage.French: return "fr";
		    case SystemLanguage.German: return "de";
		    case SystemLanguage.Greek: return "el";
		    case SystemLanguage.Hebrew: return "he";
		    case SystemLanguage.Hungarian: return "hu";
		    case SystemLanguage.Icelandic: return "is";
		    case SystemLanguage.Indonesian: return "id";
		    case SystemLanguage.Italian: return "it";
		    case SystemLanguage.Japanese: return "ja";
		    case SystemLanguage.Korean: return "ko";
		    case SystemLanguage.Latvian: return "lv";
		    case SystemLanguage.Lithuanian: return "lt";
		    case SystemLanguage.Norwegian: return "nb";
		    case SystemLanguage.Polish: return "pl";
		    case SystemLanguage.Portuguese: return "pt";
		    case SystemLanguage.Romanian: return "ro";
		    case SystemLanguage.Russian: return "ru";
		    case SystemLanguage.SerboCroatian: return "sr";
		    case SystemLanguage.Slovak: return "sk";
		    case SystemLanguage.Slovenian: return "sl";
		    case SystemLanguage.Spanish: return "es";
		    case SystemLanguage.Swedish: return "sv";
		    case SystemLanguage.Thai: return "th";
		    case SystemLanguage.Turkish: return "tr";
		    case SystemLanguage.Ukrainian: return "uk";
		    case SystemLanguage.Vietnamese: return "vi";
		    case SystemLanguage.Unknown: return "en";
		
		    default:
		    	return "en";
		    }
		}

		public static string		GetLocale() {
		    return GetLanguage().ToUpper();
		}

		public static string		GetLanguageISO() {
		    return GetLanguage() + "_" + GetLocale();
		}
	}
}
