/*
 * Base for nodes that strip a leading and a trailing keyword from generated SQL. The trim
 * attribute holds a '|'-separated list, and TrimText checks the first and the last word-like token
 * of the text against it, ignoring case. Each token that matches is removed together with one
 * adjacent whitespace character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Garberex.Data.XSql
{
	internal abstract class XSqlTrimNodeBase : XSqlNodeBase, IXSqlTrim
	{
		string _Trim;
		public string Trim
		{
			get { return _Trim; }
			set { _Trim = value; }
		}
		protected override void Load(System.Xml.Linq.XNode node)
		{
			_Trim = TryGetAttribute(node, "trim");
		}
		bool Equals(string[] words, string word)
		{
			foreach (var w in words)
			{
				// Compared with the current culture, ignoring case, so "and" matches "AND".
				if (String.Equals(word, w, StringComparison.CurrentCultureIgnoreCase))
					return true;
			}
			return false;
		}
		/// <summary>
		/// For " AND a=1" with trims "AND|OR": the leading space is skipped, "AND" is gathered, the
		/// following space adds 1 to length, then index moves back to 0 and length becomes 4, so "
		/// AND" is removed. A leading "," becomes a one-character token by itself.
		/// </summary>
		bool FindBeginMatch(string[] trims, string source, out int index, out int length)
		{
			length = 0;
			Queue<char> chars = new Queue<char>(20);
			index = 0;
			while (index < source.Length)
			{
				var ch = source[index];
				if (Char.IsWhiteSpace(ch))
				{
					if (chars.Count != 0)
					{
						length += 1;
						break;
					}
				}
				else
				{
					chars.Enqueue(ch);
					if (!Char.IsLetterOrDigit(ch))
					{
						index += chars.Count;
						break;
					}
				}
				index += 1;
			}
			var trimsource = new String(chars.ToArray());
			if (Equals(trims, trimsource))
			{
				length += trimsource.Length;
				index -= length;
				if (index < 0)
					index = 0;
				return true;
			}
			return false;
		}
		/// <summary>
		/// For "a=1 OR " the scan starts at the end, skips the space, pushes R then O, and stops on
		/// the space at index 3. Popping order gives "OR", and removing 3 characters from index 3
		/// leaves "a=1 ".
		/// </summary>
		bool FindEndMatch(string[] trims, string source, out int index, out int length)
		{
			length = 0;
			Stack<char> chars = new Stack<char>(20);
			index = source.Length - 1;
			while (index > -1)
			{
				var ch = source[index];
				if (Char.IsWhiteSpace(ch))
				{
					if (chars.Count != 0)
					{
						length += 1;
						break;
					}
				}
				else
				{
					chars.Push(ch);
					if (!Char.IsLetterOrDigit(ch))
					{
						break;
					}
				}
				index -= 1;
			}
			var trimsource = new String(chars.ToArray());
			if (Equals(trims, trimsource))
			{
				length += trimsource.Length;
				if (index < 0)
					index = 0;
				return true;
			}
			return false;
		}
		protected string TrimText(string source)
		{
			// Null or empty text, or no trim list, returns the source unchanged.
			if (!String.IsNullOrEmpty(source) && !String.IsNullOrEmpty(_Trim))
			{
				var trims = _Trim.Split('|');
				int index, length;
				if (FindBeginMatch(trims, source, out index, out length))
					source = source.Remove(index, length);
				// The end is searched in the already shortened text, so both ends can be trimmed
				// in one call.
				if (FindEndMatch(trims, source, out index, out length))
					source = source.Remove(index, length);
			}
			return source;
		}
	}
}
