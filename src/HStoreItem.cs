/*
 * Holds one key and value and renders them as a PostgreSQL hstore pair, key=>"value", optionally
 * wrapped as a single-quoted literal with a type cast.
 */
using System;

namespace UploadFile
{
    internal class HStoreItem
    {
        private string _key;
        private object _value;

        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public HStoreItem(string pKey, object pValue)
        {
            this._key = pKey;
            this._value = pValue;
        }

        public override string ToString()
        {
            object valor = this._value;
            if (this._value != null)
            {
                if (this._value is decimal)
                {
                    // Decimals become text with any comma separator swapped for a period, e.g. 3,5
                    // under a comma culture becomes 3.5.
                    valor = this._value.ToString().Replace(',', '.');
                }
                else if (this._value is DateTime)
                {
                    // Dates use a fixed culture-independent pattern, e.g. 2000-01-31 14:05:09, so
                    // fractional seconds are dropped.
                    valor = Convert.ToDateTime(this._value).ToString("yyyy-MM-dd HH:mm:ss");
                }
                else
                {
                    // Single quotes are removed so the pair can sit inside the single-quoted
                    // literal built by ToString(pTypeCast).
                    valor = this.Value.ToString().Replace("'", "");
                }
            }
            // A null value renders as key=>"" and the key is written without quotes.
            return string.Format("{0}=>\"{1}\"", this._key, valor);
        }

        public string ToString(string pTypeCast)
        {
            // For example, a key a with value 1 and the cast "hstore" gives 'a=>"1"'::hstore.
            return string.Format("'{0}'::{1}", this.ToString(), pTypeCast);
        }
    }
}
