/*
 * Turns a dotted field reference from the parser stack into a table alias and column. It registers
 * that column in the parser context's required list while parsing. At evaluation it reads the
 * value from the statement context's current record.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using VallaZa.SQLStudio.Connection;
using VallaZa.SQLStudio.SQLParser.Abstractions;

namespace VallaZa.SQLStudio.SQLParser.Expressions
{
    public class EntityFieldExpression : IExpression
    {
        public void AddArgument(IExpression arg)
        {
            throw new NotSupportedException();
        }

        public string TableAlias { get; set; }

        public string Column { get; set; }

        public bool IsNameOf { get; set; }

        public EntityFieldExpression(string TableAlias, string Column)
        {
            this.TableAlias = TableAlias;
            this.Column = Column;
        }

        public EntityFieldExpression(ParserContext context)
        {
            // Only the first stack entry is read, in lower case. For "T.Owner.Name" the split
            // gives t, owner, name: the trailing name sets IsNameOf and is removed, and the
            // remaining two parts give alias t and column owner. A single part such as "x" becomes
            // the column, and TableAlias stays null.
            var split = context.Stack[0].ToLower().Split('.').ToList();
            if (split.Count > 0)
            {
                // More than two parts are needed, so "t.name" is read as alias t with the column
                // name, not as a name flag.
                if (split[split.Count - 1].Is("Name") && split.Count > 2)
                {
                    this.IsNameOf = true;
                    split.RemoveAt(split.Count - 1);
                    this.Column = string.Join(".", split);
                }
                if (split.Count > 1)
                {
                    TableAlias = split[0];
                    Column = split[1];
                }
                else
                    this.Column = split[0];

                // Every parsed reference is added, so the same column can appear more than once in
                // RequiredAttributes.
                context.RequiredAttributes.Add(new QueryColumn() { Alias = this.TableAlias, Name = this.Column, IncludeName = this.IsNameOf });
            }
        }

        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            // Fails with an InfoException whenever no current record is set on the context.
            if (context.ContextOf != null)
                return await Task.FromResult(context.ContextOf.Value(this.TableAlias, this.Column, this.IsNameOf));
            else
                throw new InfoException("Entity '" + TableAlias + "." + Column + "' are not available at this point in the query context");
        }
    }
}
