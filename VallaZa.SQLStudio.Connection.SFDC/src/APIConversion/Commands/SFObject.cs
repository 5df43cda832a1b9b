/*
 * Query rows deserialize into this shape, which holds only the Id that deletion needs.
 */
namespace VallaZa.SQLStudio.Connection.SFDC.APIConversion.Commands
{
    public class SFObject
    {
        public string Id { get; set; }
    }
}
