/*
 * Parses by recursive descent over one string with a position passed by ref. ParseValue picks a
 * parser from the next non-space character, each parser leaves the index just past what it
 * consumed, and any error sets the shared success flag to false. JsonDecode then also requires
 * that only whitespace remains. Encoding walks the value recursively into one StringBuilder and
 * gives up on the first unsupported type. Integral numbers decode as int and others as float, and
 * floating values are written with a point or exponent so they decode as float again.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace IxviVio
{
	/// <summary>
	/// Decodes JSON text into Hashtable, ArrayList, string, int (integral numbers), float (other
	/// numbers), bool and null, and encodes those types back to text.
	/// </summary>
	public class JSON
	{
		/// <summary>
		/// Returns null when the text is not well-formed JSON.
		/// </summary>
		public static object JsonDecode(string json)
		{
			if (json == null)
				return null;
			int index = 0;
			bool success = true;
			object value = ParseValue(json, ref index, ref success);
			SkipWhitespace(json, ref index);
			// Trailing text fails the whole decode: for "[1] x" parsing stops at 'x', the index
			// falls short of the length, and the result is null. A valid "null" also decodes to
			// null, so a caller cannot tell it from bad text.
			if (!success || index != json.Length)
				return null;
			return value;
		}

		/// <summary>
		/// Returns null when a value is not one of the JSON types.
		/// </summary>
		public static string JsonEncode(object json)
		{
			StringBuilder builder = new StringBuilder();
			return SerializeValue(json, builder) ? builder.ToString() : null;
		}

		static void SkipWhitespace(string json, ref int index)
		{
			while (index < json.Length && char.IsWhiteSpace(json[index]))
				index++;
		}

		static object ParseValue(string json, ref int index, ref bool success)
		{
			SkipWhitespace(json, ref index);
			if (index >= json.Length) {
				success = false;
				return null;
			}
			char c = json[index];
			if (c == '{')
				return ParseObject(json, ref index, ref success);
			if (c == '[')
				return ParseArray(json, ref index, ref success);
			if (c == '"')
				return ParseString(json, ref index, ref success);
			if (c == '-' || char.IsDigit(c))
				return ParseNumber(json, ref index, ref success);
			// CompareOrdinal compares at most the characters that remain, so a cut-off "tru"
			// fails; "trueX" matches "true" and leaves 'X' for the caller to reject.
			foreach (string word in new string[] { "true", "false", "null" }) {
				if (string.CompareOrdinal(json, index, word, 0, word.Length) == 0) {
					index += word.Length;
					return word == "null" ? null : (object)(word == "true");
				}
			}
			success = false;
			return null;
		}

		static Hashtable ParseObject(string json, ref int index, ref bool success)
		{
			Hashtable table = new Hashtable();
			index++;
			SkipWhitespace(json, ref index);
			if (index < json.Length && json[index] == '}') {
				index++;
				return table;
			}
			// Each pass reads one "name": value pair, and leaving by break marks failure. A
			// trailing comma, as in {"a":1,}, leaves '}' where a key's quote is needed and fails.
			// A repeated key keeps its last value.
			while (success) {
				SkipWhitespace(json, ref index);
				if (index >= json.Length || json[index] != '"')
					break;
				string name = ParseString(json, ref index, ref success);
				SkipWhitespace(json, ref index);
				if (!success || index >= json.Length || json[index] != ':')
					break;
				index++;
				object value = ParseValue(json, ref index, ref success);
				table[name] = value;
				SkipWhitespace(json, ref index);
				if (index < json.Length && json[index] == ',') {
					index++;
				} else if (index < json.Length && json[index] == '}') {
					index++;
					return table;
				} else {
					break;
				}
			}
			success = false;
			return null;
		}

		static ArrayList ParseArray(string json, ref int index, ref bool success)
		{
			ArrayList array = new ArrayList();
			index++;
			SkipWhitespace(json, ref index);
			if (index < json.Length && json[index] == ']') {
				index++;
				return array;
			}
			while (success) {
				// A failed element can still let the loop see a closing bracket, as in [1,], where
				// ParseValue stops at ']'; the partial list is then returned with success false,
				// so callers must check the flag rather than the return value. ParseObject behaves
				// the same way for a failed value.
				array.Add(ParseValue(json, ref index, ref success));
				SkipWhitespace(json, ref index);
				if (index < json.Length && json[index] == ',') {
					index++;
				} else if (index < json.Length && json[index] == ']') {
					index++;
					return array;
				} else {
					break;
				}
			}
			success = false;
			return null;
		}

		static string ParseString(string json, ref int index, ref bool success)
		{
			StringBuilder builder = new StringBuilder();
			index++;
			while (index < json.Length) {
				char c = json[index++];
				if (c == '"')
					return builder.ToString();
				if (c != '\\') {
					builder.Append(c);
					continue;
				}
				if (index >= json.Length)
					break;
				c = json[index++];
				switch (c) {
					case '"': case '\\': case '/': builder.Append(c); break;
					case 'b': builder.Append('\b'); break;
					case 'f': builder.Append('\f'); break;
					case 'n': builder.Append('\n'); break;
					case 'r': builder.Append('\r'); break;
					case 't': builder.Append('\t'); break;
					case 'u':
						int code;
						// The escape needs four hex digits and yields one UTF-16 char, so a
						// surrogate pair arrives as two escapes appended in order.
						if (index + 4 > json.Length || !int.TryParse(json.Substring(index, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)) {
							success = false;
							return null;
						}
						builder.Append((char)code);
						index += 4;
						break;
					default:
						success = false;
						return null;
				}
			}
			success = false;
			return null;
		}

		static object ParseNumber(string json, ref int index, ref bool success)
		{
			int start = index;
			while (index < json.Length && "0123456789+-.eE".IndexOf(json[index]) >= 0)
				index++;
			string number = json.Substring(start, index - start);
			int integer;
			float real;
			// Worked cases: "42" gives int 42; "4.2" and "1e3" give floats; "3000000000" has no
			// '.', 'e' or 'E' but overflows int, so it falls through to float. A scanned run such
			// as "1-2" fails both parses.
			if (number.IndexOfAny(new char[] { '.', 'e', 'E' }) < 0 && int.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out integer))
				return integer;
			if (float.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
				return real;
			success = false;
			return null;
		}

		static bool SerializeValue(object value, StringBuilder builder)
		{
			if (value == null) {
				builder.Append("null");
			} else if (value is string) {
				SerializeString((string)value, builder);
			} else if (value is bool) {
				builder.Append((bool)value ? "true" : "false");
			} else if (value is IDictionary) {
				IDictionary table = (IDictionary)value;
				builder.Append('{');
				bool first = true;
				foreach (DictionaryEntry entry in table) {
					if (!first)
						builder.Append(',');
					SerializeString(entry.Key.ToString(), builder);
					builder.Append(':');
					if (!SerializeValue(entry.Value, builder))
						return false;
					first = false;
				}
				builder.Append('}');
			} else if (value is IList) {
				builder.Append('[');
				bool first = true;
				foreach (object item in (IList)value) {
					if (!first)
						builder.Append(',');
					if (!SerializeValue(item, builder))
						return false;
					first = false;
				}
				builder.Append(']');
			} else if (value is int || value is long || value is short || value is byte) {
				// long values are written in full, but one outside int range decodes back as
				// float.
				builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
			} else if (value is float || value is double || value is decimal) {
				// A decimal point is kept, so the number decodes as float again.
				string number = Convert.ToString(value, CultureInfo.InvariantCulture);
				// For example 3f prints "3" and is written "3.0", while 1E+20 already has 'E' and
				// stays as it is.
				builder.Append(number.IndexOfAny(new char[] { '.', 'E' }) < 0 ? number + ".0" : number);
			} else {
				return false;
			}
			return true;
		}

		static void SerializeString(string text, StringBuilder builder)
		{
			builder.Append('"');
			foreach (char c in text) {
				switch (c) {
					case '"': builder.Append("\\\""); break;
					case '\\': builder.Append("\\\\"); break;
					case '\b': builder.Append("\\b"); break;
					case '\f': builder.Append("\\f"); break;
					case '\n': builder.Append("\\n"); break;
					case '\r': builder.Append("\\r"); break;
					case '\t': builder.Append("\\t"); break;
					default:
						if (c < ' ')
							builder.Append("\\u" + ((int)c).ToString("x4"));
						else
							builder.Append(c);
						break;
				}
			}
			builder.Append('"');
		}
	}
}
