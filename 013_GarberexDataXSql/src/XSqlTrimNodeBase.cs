/*
 * Removes one separator word, taken from a |-separated trim attribute such as AND|OR|, and
 * compared case-insensitively in the current culture, from the start of a text and then one from
 * its end.
 */
using System;
using System.Collections.Generic;

namespace Garberex.Data.XSql
{
    internal abstract class XSqlTrimNodeBase : XSqlNodeBase, IXSqlTrim
    {
        private string _Trim;
        public string Trim
        {
            get { return _Trim; }
            set { _Trim = value; }
        }

        protected override void Load(System.Xml.XmlNode node)
        {
            _Trim = TryGetAttribute(node, "trim");
        }
        private bool Equals(string[] words, string word)
        {
            foreach (string w in words)
            {
                if (string.Equals(word, w, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }
            return false;
        }
        private bool FindBeginMatch(string[] trims, string source, out int index, out int length)
        {
            // Leading whitespace is skipped; the word ends at the next whitespace, which is
            // counted for removal, or at a character that is neither letter nor digit, which is
            // kept as part of the word.
            length = 0;
            Queue<char> word = new Queue<char>(20);
            for (index = 0; index < source.Length; index++)
            {
                char current = source[index];
                if (char.IsWhiteSpace(current))
                {
                    if (word.Count == 0)
                        continue;
                    length++;
                    break;
                }
                word.Enqueue(current);

                if (!char.IsLetterOrDigit(current))
                {
                    index += word.Count;
                    break;
                }
            }
            string w = new string(word.ToArray());
            if (Equals(trims, w))
            {
                // For "AND a=1" the loop stops at index 3 with length 1, length grows to 4, index
                // drops to -1 and is clamped to 0, so Remove(0, 4) leaves "a=1".
                length += w.Length;
                index -= length;
                if (index < 0)
                    index = 0;
                return true;
            }
            return false;
        }

        private bool FindEndMatch(string[] trims, string source, out int index, out int length)
        {
            length = 0;
            // Scans backwards; the stack returns the characters in reading order, and a whitespace
            // stop is not counted, so the space before the word stays.
            Stack<char> word = new Stack<char>(20);
            for (index = source.Length - 1; index > -1; index--)
            {
                char current = source[index];
                if (char.IsWhiteSpace(current))
                {
                    if (word.Count == 0)
                        continue;
                    break;
                }
                word.Push(current);

                if (!char.IsLetterOrDigit(current))
                {
                    index -= word.Count;
                    break;
                }
            }
            string w = new string(word.ToArray());
            if (Equals(trims, w))
            {
                length += w.Length;
                // For "a=1 AND" the loop stops on the space at index 3, index moves to 4, and
                // Remove(4, 3) leaves "a=1 ".
                index++;
                return true;
            }
            return false;
        }

        protected string TrimText(string source)
        {
            // Null or empty text, or no trim attribute, returns the text unchanged; at most one
            // word is removed at each end.
            if (!string.IsNullOrEmpty(source) && !string.IsNullOrEmpty(_Trim))
            {
                string[] trimWords = _Trim.Split('|');
                int index, length;
                if (FindBeginMatch(trimWords, source, out index, out length))
                    source = source.Remove(index, length);

                // The end search runs on the already shortened text.
                if (FindEndMatch(trimWords, source, out index, out length))
                    source = source.Remove(index, length);
            }

            return source;
        }
    }
}
