using System.Linq;
using System.Text.RegularExpressions;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// Splits a script into the batches ExecutionHelper runs one by one.
    /// </summary>
    public static class Batches
    {
        /// <summary>
        /// Splits at lines that hold only GO (any case); empty batches are dropped.
        /// </summary>
        public static string[] Split(string sql)
        {
            return Regex.Split(sql ?? "", @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase)
                .Where(b => !string.IsNullOrWhiteSpace(b)).Select(b => b.Trim()).ToArray();
        }
    }
}
