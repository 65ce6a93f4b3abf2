/*
 * Parses a search query into keywords and tests CloudEntry names or their "keywords" variable
 * against them. A query made only of digits, optionally prefixed by '#', becomes an id plus a
 * single keyword. Any other query splits into quoted phrases and space-separated words. An entry
 * matches on an equal id, or when every keyword is found at a delimiter boundary.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace ValdaNex
{
    public class QueryCloudEntryFilter : ICloudEntryFilter
    {
        public string[] Keywords { get; }
        public string[] Keyphrases { get; }
        private static char[] delimiters = new [] { ',', ' ', ';', '.' };
        private static char[] keywordsDelimiters = new[] { ',' };

        /// <summary>
        /// Group 1 captures a quoted phrase's inner text, otherwise the match is a run without
        /// quotes or spaces; e.g. red "big cat" gives red and big cat, the second a phrase.
        /// </summary>
        Regex re = new Regex(@"\""([^\""]*)\""|[^\"" ]+");
        Regex idRe = new Regex(@"^\s*(#?([0-9]+))\s*$");

        string id;
        Match[] matches;

        public QueryCloudEntryFilter(string query)
        {
            var m = idRe.Match(query);
            if (m.Success)
            {
                // E.g. " #123 " gives id 123 and the single keyword #123.
                id = m.Groups[2].Value;
                matches = null;
                Keywords = new[] { m.Groups[1].Value };
                return;
            }

            matches = re.Matches(query).Cast<Match>().ToArray();
            Keywords = matches.Select(x => x.Groups[1].Success ? x.Groups[1].Value : x.Value).ToArray();
        }

        public bool HasId => id != null;

        public bool HasPhraseAt(int index)
        {
            // Id queries leave matches null, so this is false for them.
            return matches != null && matches[index].Groups[1].Success;
        }

        private bool MatchKeywords(string text, bool phrase, char[] delimiters)
        {
            for (int i = 0; i < Keywords.Length; i++)
            {
                string k = Keywords[i];
                int j = text.IndexOf(k, System.StringComparison.CurrentCultureIgnoreCase);

                // Only the first occurrence is checked and it must start the text or follow a
                // delimiter; e.g. cat fails in "bobcat, cat" because the first hit follows b.
                if (j == -1 || (j > 0 && Array.IndexOf(delimiters, text[j - 1]) == -1))
                    return false;

                // Phrases and keyword-variable searches must also end at a delimiter or the text
                // end, while plain name words may be prefixes, e.g. flow matches "flower box".
                if (phrase || HasPhraseAt(i))
                {
                    if (j + k.Length < text.Length && Array.IndexOf(delimiters, text[j + k.Length]) == -1)
                        return false;
                }
            }

            return true;
        }

        public bool Match(CloudEntry entry)
        {
            if (id != null && entry.Id == id)
                return true;

            var k = entry.GetVariable("keywords");

            // Names split on comma, space, semicolon or period; the keywords variable only on
            // commas.
            return (MatchKeywords(entry.Name, false, delimiters)) || (k != null && MatchKeywords(k, true, keywordsDelimiters));
        }
    }
}
