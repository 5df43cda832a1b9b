/*
 * Parses a table-reference clause by consuming tokens from the front of the list. It reads an
 * optional label keyword, an entity name and an optional alias. It then reads a chain of "INNER
 * JOIN" or "LEFT JOIN" entries of the form "name [AS] [alias] ON x.f = y.g [AND ...]". The result
 * is a tree of SourceTable objects: the primary record is Source, and each joined table hangs off
 * the table it joins to in ChildJoins. Every Parse call moves to the next label. A later call must
 * name the same primary record as the one before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Commands.Clauses
{
    public class EntityNameClauseParser : IParser
    {
        /// <summary>
        /// Each Parse call reads the entry at parseIndex, so there must be at least as many entries
        /// as calls. An empty entry means no keyword is expected and the first token is taken as
        /// the name.
        /// </summary>
        string[] label;
        /// <summary>
        /// A single label becomes a one-entry array. By default both INNER and LEFT joins are
        /// allowed.
        /// </summary>
        public EntityNameClauseParser(string label, JoinTypes SupportedJoin = JoinTypes.INNER | JoinTypes.LEFT)
        {
            this.label = new string[] { label };
            this.SupportedJoin = SupportedJoin;

        }

        public EntityNameClauseParser(string[] label, JoinTypes SupportedJoin = JoinTypes.INNER | JoinTypes.LEFT)
        {
            this.label = label;
            this.SupportedJoin = SupportedJoin;
        }
        /// <summary>
        /// Root of the parsed table tree. Each successful parse replaces it, and the previous value
        /// is checked against the new one.
        /// </summary>
        public SourceTable Source { get; set; }
        JoinTypes SupportedJoin;
        /// <summary>
        /// Starts at -1 so the first call reads label 0. It advances on every call, even when the
        /// stack is empty or the label does not match.
        /// </summary>
        int parseIndex = -1;
        void 
            IParser.Parse(List<string> stack)
        {
            parseIndex++;
            if (stack.Count > 0)
            {
                string name = null;
                // With no label, the first token is taken as the name as it stands, without
                // removing quotes.
                if (String.IsNullOrEmpty(this.label[parseIndex]))
                {
                    name = stack[0];
                    stack.RemoveAt(0);
                }
                else if (stack[0].Is(this.label[parseIndex]))
                {
                    stack.RemoveAt(0);
                    if (stack.Count == 0)
                    {
                        throw new InfoException($"{this.label[parseIndex]} requires an entity name");
                    }
                    name = stack[0];
                    if (name.IsQuoted())
                    {
                        name = name.RemoveQuotes();
                    }

                    stack.RemoveAt(0);
                }
                else
                {
                    // The label did not match, so the stack is left untouched. The label index has
                    // still moved on.
                    return;
                }

                List<SourceTable> tableList = new List<SourceTable>();

                // Keeps the previous call's root so the primary record can be checked below.
                var oldSource = this.Source;            
                this.Source = new SourceTable() { Name = name };
                tableList.Add(this.Source);

                
                if (stack.Count > 0 && stack[0].Is("as"))
                {
                    stack.RemoveAt(0);
                }
                // The next token becomes the alias unless it starts another clause, a join, a
                // parenthesis or a list.
                if (stack.Count > 0 && !(stack[0].Is("WHERE", "ORDER", "INNER", "LEFT", "JOIN", "SET", "(", ",")))
                {
                    this.Source.Alias = stack[0];
                    stack.RemoveAt(0);
                }

                // The earlier primary record's name must equal the new entity's name or alias. For
                // example, "a" followed by "Account a" passes.
                if (oldSource != null && !oldSource.Name.Is(this.Source.Name, this.Source.Alias))
                {
                    throw new InfoException($"Primary record must be the first in the {this.label[parseIndex]}");
                }

                

                // The loop needs at least three tokens and matches only the pairs "inner join" or
                // "left join". A bare JOIN ends the loop.
                while (stack.Count > 2 && ((stack[0].Is("inner") || stack[0].Is("left")) && stack[1].Is("join")))
                {
                    var inner = stack[0].Is("inner");
                   
                    // Each join kind is accepted only if its flag is set in SupportedJoin.
                    if (inner && (this.SupportedJoin & JoinTypes.INNER) != JoinTypes.INNER)
                    {
                        throw new InfoException($"INNER JOINS are not supported");

                    }
                    if (!inner && (this.SupportedJoin & JoinTypes.LEFT) != JoinTypes.LEFT)
                    {
                        throw new InfoException($"LEFT JOINS are not supported");
                    }

                    stack.RemoveAt(0);
                    stack.RemoveAt(0);
                    SourceTable joinTo = new SourceTable();
                    joinTo.Join = inner ? JoinTypes.INNER :  JoinTypes.LEFT;
                    // The joined table name is taken as-is, without quote removal.
                    joinTo.Name = stack[0];

                    stack.RemoveAt(0);

                    if (stack.Count > 0 && stack[0].Is("as"))
                    {
                        stack.RemoveAt(0);
                    }

                    // Any token other than ON is taken as the alias. After that, ON is mandatory.
                    if (stack.Count >0 && !stack[0].Is("on"))
                    {
                        joinTo.Alias = stack[0];
                        stack.RemoveAt(0);
                    }

                    if(stack.Count == 0 || !stack[0].Is("on"))
                        throw new InfoException("syntax error");

                    stack.RemoveAt(0);
                    // Alias-or-name must be unique among the tables read so far. This uses ==,
                    // unlike the Is lookups below.
                    if (tableList.Any(g => (g.Alias ?? g.Name) == (joinTo.Alias ?? joinTo.Name)))
                    {
                        throw new InfoException("Can not have the same alias: " + (joinTo.Alias ?? joinTo.Name));
                    }
                    tableList.Add(joinTo);
                    if (stack.Count == 0)
                    {
                        throw new InfoException("syntax error");
                    }
                    // The condition needs exactly the form left, "=", right as three tokens.
                    if (stack.Count < 3)
                    { 
                        throw new InfoException("syntax error near: " + stack[0]);
                    }
                    if (stack[1] != "=")
                    {
                        throw new InfoException("syntax error near: " + stack[1]);
                    }
                    // Each side must be qualified as alias.field. For example, "c.AccountId" gives
                    // ["c","AccountId"], while "Id" alone is rejected below.
                    var left = stack[0].Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    var right = stack[2].Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                    if (left.Length == 1)
                    {
                        throw new InfoException("Must explicitly declare alias: " + left[0]);
                    }
                    if (right.Length == 1)
                    {
                        throw new InfoException("Must explicitly declare alias: " + right[0]);
                    }
                    var leftTable = tableList.FirstOrDefault(g => (g.Alias ?? g.Name).Is(left[0]));
                    var rightTable = tableList.FirstOrDefault(g => (g.Alias ?? g.Name).Is(right[0]));
                    // Both sides resolving to the same table is rejected. This includes the case
                    // where neither alias is found and both lookups are null.
                    if (leftTable == rightTable)
                    {
                        throw new InfoException("Cann't join to self : " + left[0]);
                    }

                    // One side must be the new join and the other an earlier table, which becomes
                    // the parent. For "c.AccountId = a.Id" with c new, ParentField is Id,
                    // JoinField is AccountId, and c is added to a's ChildJoins.
                    if (leftTable == joinTo && rightTable != null)
                    {
                        joinTo.ParentField = right[1];
                        joinTo.JoinField = left[1];
                        rightTable.ChildJoins.Add(joinTo);
                    }
                    else if (rightTable == joinTo && leftTable != null)
                    {
                        joinTo.ParentField = left[1];
                        joinTo.JoinField = right[1];
                        leftTable.ChildJoins.Add(joinTo);
                    }
                    else
                    {
                        throw new InfoException("Invalid Join Criteria");
                    
                    }
                    // Drops the three condition tokens only after they have been validated.
                    stack.RemoveAt(0);
                    stack.RemoveAt(0);
                    stack.RemoveAt(0);

                    // After AND, the raw tokens up to the next clause or join keyword are stored
                    // unparsed as the join's extra criteria.
                    if (stack.Count > 0 && stack[0].Is("AND"))
                    {
                        stack.RemoveAt(0);
                        List<string> exp = new List<string>();
                        while (stack.Count> 0 && !stack[0].Is("WHERE", "INNER", "LEFT", "JOIN", "ORDER"))
                        {
                            exp.Add(stack[0]);
                            stack.RemoveAt(0);
                        }

                        joinTo.CriteriaExpression = exp;
                    }
                }
            }
        }

    }
}
