using System;
using System.Linq;

namespace VallaZa.SQLStudio.Connection.MSCRM.APIConversion
{
    public static class VariableTypeExtensions
    {
        /// <summary>
        /// Maps a CRM attribute type to the SQL type used in queries; any type not listed throws
        /// NotSupportedException.
        /// </summary>
        public static VariableType Equivalent(this VallaZa.Wpf.Crm2011.Models.AttributeTypeCode attributeType)
        {
            switch (attributeType)
            {

                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Memo:
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.String:
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.EntityName:
                    return VariableType.@char;
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Integer:
                    return VariableType.@int;
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.DateTime:
                    return VariableType.dateTime;
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.BigInt:
                    return VariableType.bigint;
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Boolean:
                    return VariableType.boolean;
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Decimal:
                    return VariableType.numeric;
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Double:
                    return VariableType.numeric;
                // Lookup, owner, customer and id fields map to char because references are handled
                // as text values.
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Customer:
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Lookup:
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Owner:
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Uniqueidentifier:
                    return VariableType.@char;
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Money:
                    return VariableType.numeric;
                // Picklist, status and state map to int, matching the integer IRecordWrapper
                // returns for an OptionSetValue.
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Picklist:
                    return VariableType.@int;
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Status:
                    return VariableType.@int;
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.State:
                    return VariableType.@int;
                default:
                    throw new NotSupportedException($"Attribute Type {attributeType} not support in query");
            }
        }
    }
}
