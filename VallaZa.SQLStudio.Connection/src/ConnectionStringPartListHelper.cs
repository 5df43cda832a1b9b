/*
 * Looks up a connection-string part by name, ignoring case under invariant culture, and returns
 * the first match's value, or null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaZa.SQLStudio.Connection
{
    public static class ConnectionStringPartListHelper
    {
        public static string Find(this IEnumerable<ConnectionStringPart> list, string name)
        {
            var r = list.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.InvariantCultureIgnoreCase));
            if (r != null)
                return r.Value;
            return null;
        }
    }
}
