/*
 * Describes one table in a query's source: name, alias, join fields, criteria tokens and join
 * type, with joined tables nested as children to form a tree.
 */
using System.Collections.Generic;

namespace VallaZa.SQLStudio.SQLParser
{
    public class SourceTable
    {
        public string Name { get; set; }
        public string Alias { get; set; }
        public string ParentField { get; set; }
        public string JoinField { get; set; }
        public List<string> CriteriaExpression { get; set; }
        public JoinTypes Join { get; set; }
        public List<SourceTable> ChildJoins { get; set; }

        public SourceTable()
        {
            // A new table starts unjoined, with an empty child list.
            Join = JoinTypes.None;
            ChildJoins = new List<SourceTable>();
        }
    }
}
