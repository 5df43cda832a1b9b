/*
 * Expands a "*" column list into the field names that the describe metadata reports for an entity,
 * in describe order. Fields without a label are left out, which matches the column list shown by
 * the metadata tree.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VallaZa.SFDC;
using VallaZa.SQLStudio.SQLParser;

namespace VallaZa.SQLStudio.Connection.SFDC.APIConversion
{
    public class StarExpander : IStarExpander
    {
        public async Task<List<string>> Expand(string entity)
        {
            var t = await VallaZa.SFDC.MetadataCache.Describe(entity);

            var ret=new List<string>();
            foreach (var item in t.fields)
            {
                if (item.label != null)
                {
                    ret.Add(item.name);
                }
            }
            return ret;
        }
    }
}
