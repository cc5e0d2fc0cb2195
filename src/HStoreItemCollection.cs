/*
 * Keeps HStoreItem pairs by key and converts them from and to hstore text, DataRow columns,
 * dictionaries and NameValueCollections. The Fill methods add to the existing contents, while
 * FillWithString clears first. All of them go through Add, so a repeated key throws. ToString
 * joins the items' hstore forms with commas, optionally with line breaks, and the cast overloads
 * wrap the result as a SQL literal.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Specialized;

namespace UploadFile
{
    internal class HStoreItemCollection
    {
        private Dictionary<string, HStoreItem> hstoreDic = new Dictionary<string, HStoreItem>();

        public HStoreItem Item(string pKey)
        {
            // The lookup is case-sensitive and throws KeyNotFoundException for an unknown key,
            // unlike GetValue.
            return this.hstoreDic[pKey];
        }

        public List<HStoreItem> Items
        {
            // A new list on each read; changing it does not change the collection, though the
            // items inside are shared.
            get { return new List<HStoreItem>(this.hstoreDic.Values); }
        }

        public HStoreItem Add(string pKey, object pValue)
        {
            // Dictionary.Add throws on a duplicate key, and the stored item is returned for
            // chaining.
            this.hstoreDic.Add(pKey, new HStoreItem(pKey, pValue));
            return this.hstoreDic[pKey];
        }

        public HStoreItemCollection()
        { }

        public HStoreItemCollection(IDictionary sourceDictionary)
        {
            this.Fill(sourceDictionary);
        }

        public HStoreItemCollection(NameValueCollection namedCollection)
        {
            this.Fill(namedCollection);
        }

        public HStoreItemCollection FillWithString(string value)
        {
            this.Clear();
            // Keys start with a letter or digit and may contain underscores and spaces. Values
            // take characters from space to ÿ except the double quote, so a quoted value ends at
            // its closing quote. "a"=>"1", b=>2 yields a=1 and b=2, but an unquoted value runs
            // through commas: a=>1, b=>2 yields one item a with value 1, b=>2.
            Regex reg = new Regex(@"\""?(?<key>[a-zA-Z0-9][a-zA-Z0-9_ ]*)\""?\s*=>\s*\""?(?<value>[ !#-ÿ]*)\""?", RegexOptions.Multiline);
            foreach (Match match in reg.Matches(value))
            {
                this.Add(match.Groups["key"].Value, match.Groups["value"].Value);
            }
            return this;
        }

        public HStoreItemCollection FillWithDataRow(DataRow row)
        {
            foreach (DataColumn item in row.Table.Columns)
            {
                // DBNull becomes null so the item renders as an empty hstore value.
                var value = row[item.ColumnName] == System.Convert.DBNull ? null : row[item.ColumnName];
                this.Add(item.ColumnName, value);
            }
            return this;
        }

        public HStoreItemCollection Fill(IDictionary dic)
        {
            foreach (string key in dic.Keys)
            {
                // Values are stored as strings, and a null value stays null.
                this.Add(key, dic[key]?.ToString());
            }
            return this;
        }

        public HStoreItemCollection Fill(NameValueCollection namedCollection)
        {
            // A key that repeats in the source arrives once, with the indexer returning its values
            // joined by commas. A null key, which NameValueCollection allows, makes the dictionary
            // Add throw.
            foreach (string key in namedCollection.Keys)
            {
                this.Add(key, namedCollection[key]);
            }
            return this;
        }

        public override string ToString()
        {
            return this.ToString(false);
        }

        public string ToString(bool usarQuebraLinha)
        {
            StringBuilder sb = new StringBuilder();
            foreach (HStoreItem item in new List<HStoreItem>(this.hstoreDic.Values))
            {
                // The first item gets no separator; each later item is preceded by a comma, or by
                // a line break and a comma when usarQuebraLinha is set.
                if (string.IsNullOrEmpty(sb.ToString()))
                {
                    sb.Append(item.ToString());
                }
                else
                {
                    sb.Append((usarQuebraLinha ? "\r\n," : ",") + item.ToString());
                }
            }
            return sb.ToString();
        }

        public Dictionary<string, object> ToDictionary() 
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (var item in hstoreDic)
            {
                // item.Value is the HStoreItem, and its Value is the raw stored object.
                result.Add(item.Key, item.Value.Value);
            }
            return result;
        }
        
        public string ToString(string pTypeCast)
        {
            return string.Format("'{0}'::{1}", this.ToString(), pTypeCast);
        }

        public string ToString(bool pUsarQuebraLinha, string pTypeCast)
        {
            return string.Format("'{0}'::{1}", this.ToString(pUsarQuebraLinha), pTypeCast);
        }

        public void Clear()
        {
            this.hstoreDic.Clear();
        }

        public string GetValue(string itemKey)
        {
            foreach (HStoreItem item in this.Items)
            {
                // Matching ignores case, and items with a null value are skipped, so a null entry
                // returns null just like a missing key.
                if (string.Equals(item.Key, itemKey, System.StringComparison.InvariantCultureIgnoreCase)
                    && item.Value != null)
                {
                    return System.Convert.ToString(item.Value);
                }
            }
            return null;
        }

    }

}
