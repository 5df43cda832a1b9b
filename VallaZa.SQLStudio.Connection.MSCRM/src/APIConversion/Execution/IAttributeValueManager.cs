using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using VallaZa.SQLStudio.SQLParser;

namespace VallaZa.SQLStudio.Connection.MSCRM.APIConversion.Execution
{
    /// <summary>
    /// Applies SET pairs (attribute = expression) to a record or to a list-membership request.
    /// </summary>
    public interface IAttributeValueManager
    {
        List<KeyValuePair> Pairs { get; set; }
        Task UpdateEntity(Entity entity, List<KeyValuePair> tokens, IStatementContext context);
        Task UpdateRequest(AddListMembersListRequest req, List<KeyValuePair> tokens, IStatementContext context);
    }
}
