/*
 * Parses URL query strings into an ordered list of key/value pairs and writes such a list back out
 * as a query string. ParseQueryString removes a leading '?' and passes the rest to
 * HttpValueCollection, whose FillFromString splits it into pairs and percent-decodes them. The
 * collection keeps insertion order and allows repeated keys, and its key lookups ignore case and
 * scan the whole list. ToString reverses the parse, joining pairs with '&' and escaping keys and
 * values when asked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace ElneTia.Utilities
{
    public sealed class HttpUtility
    {
        /// <summary>
        /// A null query throws, while "" or a lone "?" gives an empty collection because the
        /// constructor skips empty input.
        /// </summary>
        public static HttpValueCollection ParseQueryString(string query)
        {
            if (query == null)
                throw new ArgumentNullException("query");

            // Only one leading '?' is removed.
            if (query.Length > 0 && query[0] == '?')
                query = query.Substring(1);

            return new HttpValueCollection(query, true);
        }
    }

    public sealed class HttpValue
    {
        public HttpValue() { }

        public HttpValue(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }

        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Because this is a plain list, the same key can appear more than once and pairs stay in the
    /// order they were added.
    /// </summary>
    public class HttpValueCollection : Collection<HttpValue>
    {
        public HttpValueCollection() { }
        /// <summary>
        /// Decoding is on by default, matching ParseQueryString.
        /// </summary>
        public HttpValueCollection(string query) : this(query, true) { }
        public HttpValueCollection(string query, bool urlencoded)
        {
            if (!string.IsNullOrEmpty(query))
            {
                this.FillFromString(query, urlencoded);
            }
        }
        /// <summary>
        /// Lookup ignores case and returns the first match, or null. Setting a value updates the
        /// first match or appends a new pair.
        /// </summary>
        public string this[string key]
        {
            get
            {
                return this.FirstOrDefault(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase))?.Value;
            }
            set
            {
                var item = this.FirstOrDefault(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase));

                if (item != null)
                    item.Value = value;
                else
                    Add(key, value);
            }
        }

        /// <summary>
        /// Appends even when the key already exists, unlike the indexer setter, which overwrites
        /// the first match.
        /// </summary>
        public void Add(string key, string value)
        {
            base.Add(new HttpValue(key, value));
        }

        public bool ContainsKey(string key) => this.Any(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Returns every value for the key in insertion order, or an empty array when the key is
        /// absent.
        /// </summary>
        public string[] GetValues(string key) => this
            .Where(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase))
            .Select(x => x.Value)
            .ToArray();

        /// <summary>
        /// The matches are copied to a list first because removing items while the collection is
        /// being enumerated would throw.
        /// </summary>
        public void Remove(string key)
        {
            foreach (var item in this.Where(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).ToList())
                base.Remove(item);
        }

        public override string ToString()
        {
            return this.ToString(true);
        }

        public virtual string ToString(bool urlencoded)
        {
            return this.ToString(urlencoded, null);
        }

        /// <summary>
        /// For example, pairs ("a", "x y") and ("b", null) with encoding on give "a=x%20y&amp;b=".
        /// An excluded pair writes nothing, not even a separator.
        /// </summary>
        public virtual string ToString(bool urlEncoded, IDictionary excludeKeys)
        {
            if (this.Count == 0)
                return string.Empty;

            StringBuilder builder = new StringBuilder();
            foreach (var item in this)
            {
                string key = item.Key;

                // excludeKeys is checked against the raw key, before escaping.
                if (excludeKeys == null || !excludeKeys.Contains(key))
                {
                    string value = item.Value;

                    if (urlEncoded && key != null)
                        key = Uri.EscapeDataString(key);

                    if (builder.Length > 0)
                        builder.Append('&');

                    // A pair without a key writes only its value, with no '='.
                    builder.Append(key != null ? (key + "=") : string.Empty);

                    // A null or empty value still leaves the "key=" written above, so the key
                    // round-trips with an empty value.
                    if (value != null && value.Length > 0)
                    {
                        if (urlEncoded)
                            value = Uri.EscapeDataString(value);

                        builder.Append(value);
                    }
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Splits the query on '&amp;'. A part with no '=' becomes a pair with a null key, and only
        /// the first '=' separates key from value.
        /// </summary>
        private void FillFromString(string query, bool urlencoded)
        {
            int length = (query != null) ? query.Length : 0;
            // The inner loop leaves i on the '&' or at the end, and the outer i++ steps past that
            // '&' to the next part.
            for (int i = 0; i < length; i++)
            {
                // Consecutive '&' produce an empty part, so "a&&b" gives three pairs, the middle
                // one with a null key and an empty value.
                int start = i;
                int equalsIndex = -1;
                // Scans to the next '&', recording only the first '=' so later ones stay in the
                // value.
                while (i < length)
                {
                    char ch = query[i];
                    if (ch == '=')
                    {
                        if (equalsIndex < 0)
                        {
                            equalsIndex = i;
                        }
                    }
                    else if (ch == '&')
                    {
                        break;
                    }
                    i++;
                }
                string key = null;
                string value = null;
                // For example, "flag" with no '=' becomes a pair with a null key and the value
                // "flag".
                if (equalsIndex < 0)
                {
                    value = query.Substring(start, i - start);
                }
                else
                {
                    key = query.Substring(start, equalsIndex - start);
                    // For example, "a=b=c" gives key "a" and value "b=c".
                    value = query.Substring(equalsIndex + 1, (i - equalsIndex) - 1);
                }
                if (urlencoded)
                {
                    // A '+' is not turned into a space. Only percent escapes are decoded.
                    this.Add(key != null ? Uri.UnescapeDataString(key) : null, Uri.UnescapeDataString(value));
                }
                else
                {
                    this.Add(key, value);
                }
                // A trailing '&' adds one final pair with a null key and an empty value.
                if (i == (length - 1) && query[i] == '&')
                {
                    this.Add(null, string.Empty);
                }
            }
        }
    }
}
