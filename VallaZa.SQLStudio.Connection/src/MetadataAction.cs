/*
 * Pairs a display name with one of two async delegates: Function yields a string and Action yields
 * nothing. Each constructor sets only its own delegate and leaves the other null, so callers have
 * to check which one is set.
 */
using System;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// Provides a Metadataacess Tab for database Metadata details
    /// </summary>
    public class MetadataAction
    {
        public string DisplayName { get; set; }
        public Func<Task<string>> Function { get; set; }
        public Func<Task> Action { get; set; }

        public MetadataAction() { }
        public MetadataAction(string DisplayName, Func<Task<string>> Function)
        {
            this.DisplayName = DisplayName;
            this.Function = Function;
        }
        public MetadataAction(string DisplayName, Func<Task> Action)
        {
            this.DisplayName = DisplayName;
            this.Action = Action;
        }
    }
}
