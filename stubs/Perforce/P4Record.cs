// Stands in for the Perforce .NET client API (P4API), which is not available here: one record of
// a command's output, as field name -> value.
using System;
using System.Collections.Generic;

namespace P4API
{
    public class P4Record
    {
        public P4Record()
        {
            Fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public IDictionary<string, string> Fields { get; private set; }
    }
}
