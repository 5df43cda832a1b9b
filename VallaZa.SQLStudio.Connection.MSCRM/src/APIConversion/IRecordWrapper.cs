/*
 * Adapts a CRM SDK Entity row to the parser's IRecord so that SQL column references can be read
 * from it. Both methods first turn a table alias and column name into an attribute key. They then
 * look that key up either as a display value (NameOf) or as a plain value with the SDK wrapper
 * types unwrapped.
 */
using Microsoft.Xrm.Sdk;
using System;
using System.Collections.Generic;
using System.Linq;
using VallaZa.SQLStudio.SQLParser;

namespace VallaZa.SQLStudio.Connection.MSCRM.APIConversion
{
	public class IRecordWrapper : VallaZa.SQLStudio.SQLParser.IRecord
	{
		public SourceTable Source { get; }

		private Microsoft.Xrm.Sdk.Entity ContextOf;
		public IRecordWrapper(SourceTable Source, Microsoft.Xrm.Sdk.Entity e)
		{ this.Source = Source; this.ContextOf = e; }

		public bool ContainsValue(String tablealias, String name, bool NameOf)
		{
			// Columns of the source table use the bare name, and any other alias gives
			// "alias.name". For example, alias c with column fullname looks up "c.fullname".
			String key = string.IsNullOrEmpty(tablealias) || tablealias.Is(Source.Alias ?? Source.Name) ? name : string.Format("{0}.{1}", tablealias, name);
			if (NameOf)
			{
				if (ContextOf.FormattedValues.ContainsKey(key)) { return true; }
				if (ContextOf.Attributes.ContainsKey(key))
				{
					if (ContextOf.Attributes[key] is Microsoft.Xrm.Sdk.EntityReference) { return true; }
				}
				return false;
			}
			return ContextOf.Attributes.ContainsKey(key);
		}

		public Object Value(String tablealias, String name, bool NameOf)
		{
			String key = string.IsNullOrEmpty(tablealias) || tablealias.Is(Source.Alias ?? Source.Name) ? name : string.Format("{0}.{1}", tablealias, name);

			if (NameOf) //For Option Sets so you can get the actual text version
			{
				if (ContextOf.FormattedValues.ContainsKey(key)) { return ContextOf.FormattedValues[key]; }
				if (ContextOf.Attributes.ContainsKey(key))
				{
					if (ContextOf.Attributes[key] is Microsoft.Xrm.Sdk.EntityReference)
					{
						return (ContextOf.Attributes[key] as Microsoft.Xrm.Sdk.EntityReference).Name;
					}
					else
					{
						Microsoft.Xrm.Sdk.AliasedValue aliased = ContextOf.Attributes[key] as Microsoft.Xrm.Sdk.AliasedValue;
						if (aliased?.Value is Microsoft.Xrm.Sdk.EntityReference)
						{
							return (aliased.Value as Microsoft.Xrm.Sdk.EntityReference).Name;
						}
					}
				}
				return null;
			}
			else
			{
				if (ContextOf.Attributes.ContainsKey(key))
				{
					// Unwraps SDK types to plain values: EntityReference to its Id, OptionSetValue
					// to its int, and Money to its decimal. An AliasedValue is unwrapped one level
					// in the same way.
					Object result = ContextOf.Attributes[key];
					if (result is Microsoft.Xrm.Sdk.EntityReference) { return ((Microsoft.Xrm.Sdk.EntityReference)result).Id; }
					else if (result is Microsoft.Xrm.Sdk.OptionSetValue) { return ((Microsoft.Xrm.Sdk.OptionSetValue)result).Value; }
					else if (result is Microsoft.Xrm.Sdk.Money) { return ((Microsoft.Xrm.Sdk.Money)result).Value; }
					else if (result is Microsoft.Xrm.Sdk.AliasedValue)
					{
						Microsoft.Xrm.Sdk.AliasedValue aliased = result as Microsoft.Xrm.Sdk.AliasedValue;

						if (aliased.Value is Microsoft.Xrm.Sdk.EntityReference) { return ((Microsoft.Xrm.Sdk.EntityReference)aliased.Value).Id; }
						else if (aliased.Value is Microsoft.Xrm.Sdk.OptionSetValue) { return ((Microsoft.Xrm.Sdk.OptionSetValue)aliased.Value).Value; }
						else if (aliased.Value is Microsoft.Xrm.Sdk.Money) { return ((Microsoft.Xrm.Sdk.Money)aliased.Value).Value; }
						return aliased.Value;

					}
					else if (result is Microsoft.Xrm.Sdk.EntityCollection)
					{
						Microsoft.Xrm.Sdk.EntityCollection ec = (Microsoft.Xrm.Sdk.EntityCollection)result;
						// Activity party lists become one string of "logicalname:id" pairs joined
						// by commas. Parties without a partyid are skipped, and other collections
						// are returned unchanged.
						if (ec.EntityName == "activityparty")
						{
							List<String> resultsids = ec.Entities.Where(g => g.Contains("partyid")).Select(g => g.GetAttributeValue<Microsoft.Xrm.Sdk.EntityReference>("partyid")).Select(g => String.Format("{0}:{1}", g.LogicalName, g.Id)).ToList();
							return string.Join(",", resultsids);
						}
						else
						{
							return result;
						}
					}
					else { return result; }

				}
				// A missing attribute reads as null, as it also does in the NameOf branch.
				return null;
			}
		}
	}
}
