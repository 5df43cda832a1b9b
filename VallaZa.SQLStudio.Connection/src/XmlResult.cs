/*
 * Subclass of TextResult that passes its title to the base and adds no members.
 */
namespace VallaZa.SQLStudio.Connection
{
    public class XmlResult : TextResult
    {
        public XmlResult(string title)
               : base(title)
        { }
    }
}
