using System;
using System.Collections.Generic;
using System.Globalization;

namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// Named settings and results carried by a package or a package file, stored as invariant
    /// culture strings. The indexer throws for a missing key; GetValue returns the default.
    /// </summary>
    public class PackageProperties : Dictionary<string, string>
    {
        public void SetValue(string key, object value)
        {
            this[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public double GetValue(string key, double defaultValue)
        {
            string value;
            return TryGetValue(key, out value) ? double.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        public bool GetValue(string key, bool defaultValue)
        {
            string value;
            return TryGetValue(key, out value) ? bool.Parse(value) : defaultValue;
        }

        public string GetValue(string key, string defaultValue)
        {
            string value;
            return TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}
