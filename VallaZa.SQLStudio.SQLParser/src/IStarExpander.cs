/*
 * Asynchronously turns an entity name into a list of name strings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.SQLParser
{
    public interface IStarExpander
    {
        Task<List<string>> Expand(string entity);
    }
}
