/*
 * Reads JSON text by recursive descent over one index passed by ref, building JSONClass objects,
 * JSONArray arrays, JSONData values and a null node for JSON null. Parse calls ParseValue, which
 * calls itself for nested values, while Next and At skip whitespace and throw FormatException at
 * the end of input. Each reader leaves the index just past what it consumed. The subclasses write
 * compact JSON back through Write and Quote, and FormatJson then indents that compact text in a
 * separate pass over its characters.
 */
using System;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	/// <summary>
	/// Base of the JSON nodes: reads JSON text into nodes and lays compact JSON out on indented lines.
	/// A JSON null is read as a null node.
	/// </summary>
	public abstract class JSONNode
	{
		// An escape letter and the character it stands for share an index; '/' is read but never written.
		const string Escaped = "\"\\bfnrt/";
		const string Unescaped = "\"\\\b\f\n\r\t/";

		/// <summary>
		/// Only JSONClass overrides this, so a lookup on an array or a value gives null, as does a
		/// missing key.
		/// </summary>
		public virtual JSONNode this[string key] => null;

		public JSONArray AsArray => this as JSONArray;

		public virtual void Add(string key, JSONNode item)
		{
			throw new InvalidOperationException("Only an object takes members");
		}

		public static explicit operator string(JSONNode node)
		{
			// A JSONData gives its raw text, with no quotes and no escapes; any other node gives
			// its JSON, and a null node gives null.
			return node is JSONData data ? data.Value : node?.ToString();
		}

		internal static string Write(JSONNode node)
		{
			return node == null ? "null" : node.ToString();
		}

		internal static string Quote(string text)
		{
			StringBuilder result = new StringBuilder("\"");
			foreach(char c in text)
			{
				// Only the first seven entries are searched, so '/' is copied as itself; a newline
				// is found at index 4 and written as backslash plus Escaped[4], 'n'.
				int k = Unescaped.IndexOf(c, 0, 7);
				if(k >= 0)
				{
					result.Append('\\').Append(Escaped[k]);
				}
				else if(c < ' ')
				{
					result.Append("\\u").Append(((int) c).ToString("x4"));
				}
				else
				{
					result.Append(c);
				}
			}
			return result.Append('"').ToString();
		}

		public static JSONNode Parse(string json)
		{
			int i = 0;
			JSONNode result = ParseValue(json, ref i);
			// Only whitespace may follow the value, so "1 2" fails at index 2.
			for(; i < json.Length; i++)
			{
				if(!char.IsWhiteSpace(json[i]))
				{
					throw new FormatException("Text after the JSON value at " + i);
				}
			}
			return result;
		}

		static char At(string json, int i)
		{
			if(i >= json.Length)
			{
				throw new FormatException("Unexpected end of JSON");
			}
			return json[i];
		}

		static char Next(string json, ref int i)
		{
			while(char.IsWhiteSpace(At(json, i)))
			{
				i++;
			}
			return json[i];
		}

		// Steps over ',' and returns true, or over the closing bracket and returns false.
		static bool MoreItems(string json, ref int i, char close)
		{
			char c = Next(json, ref i);
			if(c != ',' && c != close)
			{
				throw new FormatException("Expected ',' or '" + close + "' at " + i);
			}
			i++;
			return c == ',';
		}

		static JSONNode ParseValue(string json, ref int i)
		{
			char c = Next(json, ref i);
			if(c == '{')
			{
				JSONClass result = new JSONClass();
				i++;
				// Handles the empty object here, because the loop below needs a key before it
				// tests for '}'.
				if(Next(json, ref i) == '}')
				{
					i++;
					return result;
				}
				do
				{
					if(Next(json, ref i) != '"')
					{
						throw new FormatException("Expected a key at " + i);
					}
					string key = ParseString(json, ref i);
					if(Next(json, ref i) != ':')
					{
						throw new FormatException("Expected ':' at " + i);
					}
					i++;
					// A repeated key replaces the earlier value in place, through JSONClass.Add.
					result.Add(key, ParseValue(json, ref i));
				}
				while(MoreItems(json, ref i, '}'));
				return result;
			}
			if(c == '[')
			{
				JSONArray result = new JSONArray();
				i++;
				if(Next(json, ref i) == ']')
				{
					i++;
					return result;
				}
				do
				{
					result.items.Add(ParseValue(json, ref i));
				}
				while(MoreItems(json, ref i, ']'));
				return result;
			}
			if(c == '"')
			{
				return new JSONData(ParseString(json, ref i));
			}
			int start = i;
			// A bare token runs over letters, digits and "+-." and then has to match null, true,
			// false or a number.
			while(i < json.Length && (char.IsLetterOrDigit(json[i]) || "+-.".IndexOf(json[i]) >= 0))
			{
				i++;
			}
			string token = json.Substring(start, i - start);
			if(token == "null")
			{
				return null;
			}
			// A number must end in a digit and parse as an invariant-culture double; it keeps its
			// text, so "-1.5e3" and "1.50" are written back unchanged.
			if(token != "true" && token != "false" && (token.Length == 0 || !char.IsDigit(token[token.Length - 1])
				|| !double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
			{
				throw new FormatException("Unexpected text at " + start);
			}
			return new JSONData(token, false);
		}

		static string ParseString(string json, ref int i)
		{
			StringBuilder result = new StringBuilder();
			// Enters with i on the opening quote; the pre-increment steps over it, and each
			// decoded character is appended after the body runs.
			for(char c; (c = At(json, ++i)) != '"'; result.Append(c))
			{
				if(c == '\\')
				{
					c = At(json, ++i);
					if(c == 'u')
					{
						// Input that ends before the fourth hex digit throws here, and a non-hex
						// digit makes int.Parse throw.
						At(json, i + 4); // the four hex digits must all be there
						c = (char) int.Parse(json.Substring(i + 1, 4), NumberStyles.AllowHexSpecifier);
						// Leaves i on the last hex digit, because the loop's ++i moves past it.
						i += 4;
					}
					else if(Escaped.IndexOf(c) >= 0)
					{
						c = Unescaped[Escaped.IndexOf(c)];
					}
					else
					{
						throw new FormatException("Unknown escape '\\" + c + "' at " + i);
					}
				}
			}
			// Steps past the closing quote.
			i++;
			return result.ToString();
		}

		/// <summary>
		/// Puts each member and element of a compact JSON text on its own line, indented once per level.
		/// </summary>
		public static string FormatJson(string json, string indent)
		{
			StringBuilder result = new StringBuilder();
			int level = 0;
			bool inString = false;
			void NewLine()
			{
				result.Append('\n');
				for(int k = 0; k < level; k++)
				{
					result.Append(indent);
				}
			}
			for(int i = 0; i < json.Length; i++)
			{
				char c = json[i];
				// The backslash and the character after it are copied as they stand, so an escaped
				// quote does not end the string.
				if(inString && c == '\\')
				{
					result.Append(c);
					c = json[++i];
				}
				else if(c == '"')
				{
					inString = !inString;
				}
				else if(!inString && (c == '{' || c == '[') && json[i + 1] != '}' && json[i + 1] != ']')
				{
					result.Append(c);
					level++;
					NewLine();
					continue;
				}
				else if(!inString && (c == '}' || c == ']') && json[i - 1] != '{' && json[i - 1] != '[')
				{
					// Lowers the level before the line break, so the closing bracket lines up with
					// the line of its opening one.
					level--;
					NewLine();
				}
				else if(!inString && c == ',')
				{
					result.Append(c);
					NewLine();
					continue;
				}
				else if(!inString && c == ':')
				{
					result.Append(c);
					// ':' is followed by one space, so "a":1 is laid out as "a": 1.
					c = ' ';
				}
				result.Append(c);
			}
			return result.ToString();
		}
	}
}
