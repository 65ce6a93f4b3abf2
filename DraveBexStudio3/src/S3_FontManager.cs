/*
 * Resolves font family names to SkiaSharp typefaces. The fonts table maps each known name to an
 * empty string for an installed family, to "GF:" plus a match name from the bundled CSV table, or
 * to a file URL from the Google Fonts web API catalogue; GetAvailableFonts and GetGoogleFonts fill
 * it, and FindTypeface reads it when the system font manager finds nothing.
 * GetTypefaceFromResource loads a typeface embedded in an assembly instead.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SkiaSharp;
using System.Reflection;
using System.IO;
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace DraveBex.Studio3
{
    public class S3_FontManager
    {
        /// <summary>
        /// Keys are family names, or "family.variant" for catalogue entries; the first character of
        /// the value selects how FindTypeface resolves it.
        /// </summary>
        private Dictionary<string, string> fonts = new Dictionary<string, string>();
        /// <summary>
        /// Catalogue entries only: "family.variant" to file URL.
        /// </summary>
        private Dictionary<string, string> googleFonts = new Dictionary<string, string>();
        /// <summary>
        /// CSV table: family name to its match name, without the "GF:" prefix.
        /// </summary>
        private Dictionary<string, string> googleFontMatch = new Dictionary<string, string>();
        private Dictionary<string, SKTypeface> fontTypefaces = new Dictionary<string, SKTypeface>();
        private SKFontManager fontManager = SKFontManager.CreateDefault();
        private JObject GoogleFonts = null;
        public S3_FontManager()
        {
        }


        private string FindSystemFontEquivalent(string valueVar)
        {
            foreach(string k in googleFonts.Keys)
            {
                if(googleFontMatch[k] == valueVar)
                {
                    return k;
                }
            }
            return null;
        }

        public string MatchSystemFontWithGoogleFont(string fontName)
        {

            return "";
        }



        public void GetAvailableFonts(Assembly callAssembly)
        {
            // Dictionary.Add throws ArgumentException on a duplicate key. A name that appears
            // twice in the match table, or a catalogue name already held, ends that load at that
            // point; a match table name that is also a system font keeps its system entry.
            foreach (string s in fontManager.GetFontFamilies())
            {
                fonts.Add(s, "");
            }

            // The resource must exist: a null stream makes the StreamReader constructor throw
            // ArgumentNullException.
            using (Stream textStream = callAssembly.GetManifestResourceStream("DraveBex.Resources.FontMatchDB.txt"))
            {
                using StreamReader streamReader = new StreamReader(textStream);
                if (streamReader != null)
                {
                    using CsvReader csv = new CsvReader(streamReader, CultureInfo.InvariantCulture);

                    while (csv.Read())
                    {
                        // Column 0 is the family and column 1 its match, both with surrounding
                        // spaces trimmed; the "GF:" prefix lets FindTypeface tell this value from
                        // an empty system entry or a URL.
                        var familyName = csv.GetField<string>(0).Trim(' ');
                        var googleMatch = csv.GetField<string>(1).Trim(' ');
                        googleFontMatch.Add(familyName, googleMatch);
                        fonts.TryAdd(familyName, "GF:" + googleMatch);
                    }



                }
            }

        }


        public async Task<SKTypeface> FetchGoogleFont(string url)
        {
            SKTypeface typeface = null;


            using HttpClient client = new HttpClient();



            try
            {
                // Any exception, including the 40 second timeout, is caught and the method returns
                // typeface instead of throwing.
                client.Timeout = TimeSpan.FromSeconds(40);
                using HttpResponseMessage response = await client.GetAsync(url);

            }
            catch (Exception e)
            {
                return typeface;

            }
            finally
            {
                client.Dispose();
            }
            return typeface;
        }

        public async Task GetGoogleFonts()
        {

            using HttpClient client = new HttpClient();
            try
            {
                // Every failure here (network, timeout, bad JSON, a missing field, a duplicate
                // key) ends in the empty catch; entries added before it stay in both tables.
                client.Timeout = TimeSpan.FromSeconds(40);
                using HttpResponseMessage response = await client.GetAsync("https://www.googleapis.com/webfonts/v1/webfonts?key=YOUR_API_KEY");
                string body = await response.Content.ReadAsStringAsync();
                GoogleFonts = JObject.Parse(body);
                string kind = (string)GoogleFonts["kind"];
                JArray items = (JArray)GoogleFonts["items"];
                int count = items.Count;
                foreach (JToken item in items)
                {
                    string kind2 = (string)item["kind"];
                    string family = (string)item["family"];
                    JObject files = (JObject)item["files"];
                    JArray subsets = ((JArray)item["subsets"]);
                    JArray variants = ((JArray)item["variants"]);
                    string version = (string)item["version"];
                    string lastModified = (string)item["lastModified"];
                    // files maps each variant name to its URL; e.g. family "X" with variant
                    // "regular" becomes the key "X.regular".
                    foreach (var x in files)
                    {
                        googleFonts.Add(family + "." + x.Key, (string)x.Value);
                        fonts.Add(family + "." + x.Key, (string)x.Value);
                    }

                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                client.Dispose();
            }

        }



        public async Task<SKTypeface> FindTypeface(string familyName, string style)
        {
            // The installed family is tried first; the tables are consulted only when MatchFamily
            // yields null.
            SKTypeface typeface = fontManager.MatchFamily(familyName);
            if (typeface == null)
                if (fonts.ContainsKey(familyName))
                {
                    string val = "";
                    fonts.TryGetValue(familyName, out val);
                    string matchName = familyName;
                    // A value starting with 'G' is "GF:" plus a match name: Substring(3) strips
                    // the prefix and the match name is looked up again. E.g. fonts["A"] = "GF:B"
                    // gives matchName "B"; if "B" is not a key, TryGetValue sets val to null and
                    // MatchFamily("B") is tried.
                    if (!string.IsNullOrEmpty(val) && val[0] == 'G')
                    {
                        matchName = val.Substring(3);
                        fonts.TryGetValue(matchName, out val);
                    }

                    // A value starting with "http" is a catalogue URL and is fetched; any other
                    // non-empty value leaves typeface null.
                    if (string.IsNullOrEmpty(val))
                        typeface = fontManager.MatchFamily(matchName);
                    else if (val[0] == 'h')
                    {
                        string url = val;
                        if (url.StartsWith("http"))
                        {
                            typeface = await this.FetchGoogleFont(url);
                        }
                    }
                }
            return typeface;
        }

        public SKTypeface GetTypefaceFromResource(Assembly callerAssembly, String fullFontName)
        {

            SKTypeface typeface = null;
            // A null assembly or a missing resource yields null rather than an exception.
            if (callerAssembly == null)
                return typeface;

            // The resource name is "DraveBex.Resources.Font." followed by fullFontName, so
            // fullFontName must match the rest of the resource name exactly.
            using (Stream stream = callerAssembly.GetManifestResourceStream("DraveBex.Resources.Font." + fullFontName))
            {
                if (stream != null)
                {

                    typeface = SKTypeface.FromStream(stream);

                }

            }
            return typeface;
        }

    }
}
