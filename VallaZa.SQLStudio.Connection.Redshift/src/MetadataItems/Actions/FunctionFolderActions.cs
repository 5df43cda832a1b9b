/*
 * Gives the functions folder one action, which returns a CREATE FUNCTION template for a Python
 * function with placeholders for the caller to fill in.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection.MetadataModels;

namespace VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Actions
{
    public class FunctionFolderActions : IMetadataActionSource
    {
        public List<MetadataAction> Actions(IMetadataItem trigger)
        {
            return new List<MetadataAction>()
            {
                new MetadataAction("Create Function",
                    async () => await ScriptCreateFunction())
            };
        }

        private async Task<string> ScriptCreateFunction()
        {
            // The doubled braces in this interpolated string come out as single braces, so the
            // template shows {VOLATILE | STABLE | IMMUTABLE }.
            return await Task.FromResult($@"
CREATE [ OR REPLACE ] FUNCTION f_function_name 
( [argument_name data_type [ , ... ] ] )
RETURNS data_type
{{VOLATILE | STABLE | IMMUTABLE }}   
AS $$
  python_program
$$ LANGUAGE plpythonu;");
        }
    }
}
