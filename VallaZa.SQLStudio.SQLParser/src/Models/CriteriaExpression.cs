using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace VallaZa.SQLStudio.SQLParser.Models
{
    /// <summary>
    /// Contains a expressions in query
    /// </summary>
    public class CriteriaExpression
    {
        #region XmlIgnored

        /// <summary>
        /// parent element of current
        /// </summary>
        [XmlIgnore]
        public CriteriaExpression Parent { get; set; }

        #endregion

        /// <summary>
        /// The operator, how current element is linked with the previous one
        /// </summary>
        public LogicalOperator LogicalOperator { get; set; }

        /// <summary>
        /// Tokens, anlytics in for this expression
        /// </summary>
        public List<CriteriaToken> Tokens { get; set; }

        /// <summary>
        /// Sub-expressions for this expression
        /// </summary>
        public List<CriteriaExpression> Expressions { get; set; }

        /// <summary>
        /// New CriteriaExpression
        /// </summary>
        public CriteriaExpression()
        {
            Tokens = new List<CriteriaToken>();
            Expressions = new List<CriteriaExpression>();
        }

        /// <summary>
        /// Add new expression as a child
        /// </summary>
        /// <param name="lo">LogicalOperator</param>
        /// <returns>CriteriaExpression</returns>
        public CriteriaExpression AddChild(LogicalOperator lo)
        {
            // The new child starts with empty token and sub-expression lists and points back to
            // this node, so walking up from it reaches the caller.
            var e = new CriteriaExpression();
            e.LogicalOperator = lo;
            e.Parent = this;
            Expressions.Add(e);
            return e;
        }

        /// <summary>
        /// Shifts current element into one level lower, to properly extend
        /// </summary>
        public void MakeCurrentIntoChild()
        {
            // The copy takes over this node's operator, tokens and sub-expressions, and this node
            // is left holding only the copy. A node with tokens [a, b] becomes a node whose single
            // child holds [a, b], so new siblings can be added beside the old content.
            var e = new CriteriaExpression();
            e.LogicalOperator = this.LogicalOperator;
            e.Parent = this;
            // ToList copies the lists before they are cleared below; handing over the same list
            // objects would empty the child as well.
            e.Expressions = Expressions.ToList();
            e.Tokens = Tokens.ToList();
            // Moved sub-expressions must point to the new child, not to this node, or walking up
            // via Parent would skip a level.
            foreach (var expression in e.Expressions) expression.Parent = e;
            Expressions.Clear();
            Tokens.Clear();
            Expressions.Add(e);
        }
    }

    /// <summary>
    /// Contains token inside criteria expression
    /// </summary>
    public class CriteriaToken
    {

        /// <summary>
        /// Table alias, the token is related to
        /// </summary>
        public string TableAlias { get; set; }

        /// <summary>
        /// Attribute, the token is related to
        /// </summary>
        public string Attribute { get; set; }

        /// <summary>
        /// Operator to evaluate attribute and values
        /// </summary>
        public Operator Operator { get; set; }

        /// <summary>
        /// List of values for comparison
        /// </summary>
        public List<IExpression> Values { get; set; }

        /// <summary>
        /// New CriteriaToken
        /// </summary>
        public CriteriaToken()
        {
            // Values starts empty rather than null, so ToString and callers can enumerate it at
            // once.
            Values = new List<IExpression>();
        }

        /// <summary>
        /// see <see cref="object.ToString()"/>
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // With no values this prints empty brackets, for example "Name Equal []".
            return string.Format("{0} {1} [{2}]", Attribute, Operator, string.Join(",", Values));
        }



    }

}
