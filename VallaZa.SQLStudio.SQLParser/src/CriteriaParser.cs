/*
 * Turns a WHERE clause, given as a list of tokens, into a tree of criteria: groups joined by OR,
 * each holding terms joined by AND, with bracketed parts nested as child groups. ParseExpressions
 * reads and removes tokens from the front of the list it is given. As brackets, AND and OR appear,
 * it moves a pointer to the active AND group up and down the tree. Each term is a column name, an
 * operator and any values, and the values are read by ExpressionParser from the same list. The
 * finished tree goes through Flatten, which drops wrapper groups that hold one child and no terms.
 */
namespace VallaZa.SQLStudio.SQLParser
{
    using System;
    using System.Collections.Generic;
    using SQLStudio.SQLParser.Models;
    using VallaZa.SQLStudio.Connection;

    /// <summary>
    /// Holds the WHERE tokens and the source table given by the caller; parsing itself runs on
    /// whatever token list is passed to ParseExpressions.
    /// </summary>
    public class CriteriaParser
    {
        /// <summary>
        /// Table whose alias, or whose name when it has no alias, marks a qualified column as its
        /// own, so such columns are stored without a table alias.
        /// </summary>
        protected SourceTable Source;
        protected List<string> whereTokens;

        public CriteriaParser(List<string> whereTokens, SourceTable Source)
        {
            this.whereTokens = whereTokens;
            this.Source = Source;
        }

        /// <summary>
        /// The list is consumed: every branch removes the tokens it has used, and the loop ends
        /// when none are left. With no tokens the result is the empty AND group, because Flatten
        /// unwraps the root OR that holds it.
        /// </summary>
        protected CriteriaExpression ParseExpressions(List<string> tokens, IStatementContext context)
        {
            // Each group is an OR of AND children, so AND binds tighter than OR: terms go into the
            // active AND child.
            CriteriaExpression Expression = new CriteriaExpression { LogicalOperator = LogicalOperator.OR };
            // Terms are never added to the root itself; this first AND child receives them until
            // an OR starts another.
            var ActiveExpression = Expression.AddChild(LogicalOperator.AND);
            if (tokens.Count > 0)
            {
                var expressionParser = new ExpressionParser();

                while (tokens.Count > 0)
                {
                    var token = tokens[0];
                    // Look-ahead of up to three tokens, read before anything is removed; missing
                    // positions become empty strings, so the multi-word operator checks fail
                    // instead of indexing past the end.
                    var nextToken = tokens.Count > 1 ? tokens[1] : string.Empty;
                    var nextNextToken = tokens.Count > 2 ? tokens[2] : string.Empty;
                    var nextNextNextToken = tokens.Count > 3 ? tokens[3] : string.Empty;

                    if (token == "(")
                    {
                        // An opening bracket starts a nested OR group with its first AND child.
                        ActiveExpression = ActiveExpression.AddChild(LogicalOperator.OR).AddChild(LogicalOperator.AND);
                        tokens.RemoveAt(0);
                    }
                    else if (token == ")")
                    {
                        // A '(' puts the active group two levels below the AND group that held it,
                        // so ')' climbs back by two; when that grandparent is null the ')' has no
                        // matching '('.
                        if (ActiveExpression.Parent.Parent == null)
                        {
                            throw new Exception("Unbalanced Brackets");
                        }
                        ActiveExpression = ActiveExpression.Parent.Parent;
                        tokens.RemoveAt(0);
                    }
                    else if (string.Equals(token, "AND", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Further terms join the active AND child.
                        tokens.RemoveAt(0);
                    }
                    else if (string.Equals(token, "OR", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // OR starts the next AND child of the enclosing group.
                        ActiveExpression = ActiveExpression.Parent.AddChild(LogicalOperator.AND);
                        tokens.RemoveAt(0);
                    }
                    else
                    {
                        var currentCriteriaToken = new CriteriaToken();
                        ActiveExpression.Tokens.Add(currentCriteriaToken);

                        // Splitting on '.': 'price' stays unqualified, 't.price' gives table part
                        // t and column price, and 'a.b.c' is rejected as invalid syntax.
                        var split = token.Split(new char[] { '.' });
                        if (split.Length == 1)
                        {
                            currentCriteriaToken.Attribute = token;
                        }
                        else if (split.Length == 2)
                        {
                            // A qualifier naming the main source table is dropped so the term
                            // reads as an unqualified column; any other qualifier is kept as
                            // TableAlias.
                            if (split[0].Is(Source.Alias ?? Source.Name))
                            {
                                currentCriteriaToken.Attribute = split[1];
                            }
                            else
                            {
                                currentCriteriaToken.TableAlias = split[0];
                                currentCriteriaToken.Attribute = split[1];
                            }
                        }
                        else
                        {
                            throw new InfoException("Invalid syntax: " + token);
                        }
                        // Only the column token is removed here; nextToken and its followers were
                        // read earlier, so tokens[0] is now the operator.
                        tokens.RemoveAt(0);

                        // Each comparison removes its operator token and hands the rest of the
                        // list to ExpressionParser, whose result becomes the term's single value.
                        if (nextToken == "=")
                        {
                            currentCriteriaToken.Operator = Operator.Equal;
                            tokens.RemoveAt(0);
                            var parsed = expressionParser.Parse(tokens);
                            currentCriteriaToken.Values.Add(parsed);
                        }
                        else if (nextToken == "!=" || nextToken == "<>")
                        {
                            currentCriteriaToken.Operator = Operator.NotEqual;
                            tokens.RemoveAt(0);
                            var parsed = expressionParser.Parse(tokens);
                            currentCriteriaToken.Values.Add(parsed);

                        }
                        else if (nextToken == "<")
                        {
                            currentCriteriaToken.Operator = Operator.LessThen;
                            tokens.RemoveAt(0);
                            var parsed = expressionParser.Parse(tokens);
                            currentCriteriaToken.Values.Add(parsed);
                        }
                        else if (nextToken == "<=")
                        {
                            currentCriteriaToken.Operator = Operator.LessThenOrEquals;
                            tokens.RemoveAt(0);
                            var parsed = expressionParser.Parse(tokens);
                            currentCriteriaToken.Values.Add(parsed);
                        }
                        else if (nextToken == ">=")
                        {
                            currentCriteriaToken.Operator = Operator.GreaterThenOrEquals;
                            tokens.RemoveAt(0);
                            var parsed = expressionParser.Parse(tokens);
                            currentCriteriaToken.Values.Add(parsed);
                        }
                        else if (nextToken == ">")
                        {
                            currentCriteriaToken.Operator = Operator.GreaterThen;
                            tokens.RemoveAt(0);
                            var parsed = expressionParser.Parse(tokens);
                            currentCriteriaToken.Values.Add(parsed);
                        }
                        else if (string.Equals(nextToken, "LIKE", StringComparison.InvariantCultureIgnoreCase))
                        {
                            currentCriteriaToken.Operator = Operator.Like;
                            tokens.RemoveAt(0);
                            var parsed = expressionParser.Parse(tokens);
                            currentCriteriaToken.Values.Add(parsed);
                        }
                        else if (nextToken.Is("NOT") && nextNextToken.Is("LIKE"))
                        {
                            currentCriteriaToken.Operator = Operator.NotLike;
                            tokens.RemoveAt(0);
                            tokens.RemoveAt(0);
                            currentCriteriaToken.Values.Add(expressionParser.Parse(tokens));
                        }
                        else if (string.Equals(nextToken, "IS", StringComparison.InvariantCultureIgnoreCase) &&
                                 string.Equals(nextNextToken, "NULL", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // IS NULL and IS NOT NULL take no value, so Values stays empty and
                            // only their keyword tokens are removed.
                            currentCriteriaToken.Operator = Operator.Null;
                            tokens.RemoveAt(0);
                            tokens.RemoveAt(0);
                        }
                        else if (string.Equals(nextToken, "IS", StringComparison.InvariantCultureIgnoreCase) &&
                                 string.Equals(nextNextToken, "NOT", StringComparison.InvariantCultureIgnoreCase) &&
                                 string.Equals(nextNextNextToken, "NULL", StringComparison.InvariantCultureIgnoreCase))
                        {
                            currentCriteriaToken.Operator = Operator.NotNull;
                            tokens.RemoveAt(0);
                            tokens.RemoveAt(0);
                            tokens.RemoveAt(0);
                        }
                        else if (string.Equals(nextToken, "in", StringComparison.InvariantCultureIgnoreCase) &&
                                 nextNextToken == "(")
                        {
                            // For 'id IN ( 1 , 2 )' the column, IN and '(' are removed, values are
                            // parsed one after another with commas skipped, and the ')' left at
                            // the front ends the loop and is removed.
                            currentCriteriaToken.Operator = Operator.In;
                            tokens.RemoveAt(0);
                            if (tokens[0] != "(")
                            {
                                throw new Exception("Opening bracket required");
                            }
                            tokens.RemoveAt(0);
                            // This only checks that some ')' follows; it need not be the one that
                            // closes this list.
                            if (tokens.IndexOf(")") == -1)
                            {
                                throw new Exception("Unclosed brackets");
                            }

                            while (tokens.Count > 0 && tokens[0] != ")")
                            {
                                var parsed = expressionParser.Parse(tokens);
                                currentCriteriaToken.Values.Add(parsed);

                                if (tokens[0] == ",")
                                {
                                    tokens.RemoveAt(0);
                                }
                            }
                            tokens.RemoveAt(0);
                        }
                        else if (string.Equals(nextToken, "NOT", StringComparison.InvariantCultureIgnoreCase) &&
                                 string.Equals(nextNextToken, "in", StringComparison.InvariantCultureIgnoreCase) &&
                                 nextNextNextToken == "(")
                        {
                            // Same steps as IN, with NOT removed as well before the bracket.
                            currentCriteriaToken.Operator = Operator.NotIn;
                            tokens.RemoveAt(0);
                            tokens.RemoveAt(0);

                            if (tokens[0] != "(")
                            {
                                throw new Exception("Opening bracket required");
                            }
                            tokens.RemoveAt(0);
                            if (tokens.IndexOf(")") == -1)
                            {
                                throw new Exception("Unclosed brackets");
                            }

                            while (tokens.Count > 0 && tokens[0] != ")")
                            {
                                var parsed = expressionParser.Parse(tokens);
                                currentCriteriaToken.Values.Add(parsed);

                                if (tokens[0] == ",")
                                {
                                    tokens.RemoveAt(0);
                                }
                            }
                            tokens.RemoveAt(0);
                        }
                        else
                        {
                            throw new InfoException("Unknown Operator: " + nextToken);
                        }
                    }
                }
            }

            // Flatten unwraps the root OR when it has a single AND child, so 'a = 1 AND b = 2'
            // comes back as one AND group with two terms rather than an OR around it.
            return Flatten(Expression);
        }

        /// <summary>
        /// Depth-first search from parent through ChildJoins for the table whose alias, or whose
        /// name when it has no alias, matches; the first match in that order wins, and null means
        /// no table in the tree matches.
        /// </summary>
        protected SourceTable FindAlias(SourceTable parent, string match)
        {
            if (match.Is(parent.Alias ?? parent.Name))
            {
                return parent;
            }

            foreach (var child in parent.ChildJoins)
            {
                var childMatch = FindAlias(child, match);
                if (childMatch != null)
                {
                    return childMatch;
                }
            }

            return null;
        }

        /// <summary>
        /// Strips wrapper groups that hold no terms and exactly one child, repeatedly. A group with
        /// terms, or with two or more children, is returned as is.
        /// </summary>
        CriteriaExpression Flatten(CriteriaExpression e)
        {
            if (e.Tokens.Count == 0 && e.Expressions.Count == 1)
            {
                return Flatten(e.Expressions[0]);
            }
            return e;
        }
    }
}
