/*
 * Maps a CRM attribute type code to the parser's variable type through a single switch.
 */
using System;
using System.Linq;

namespace VallaZa.SQLStudio.Connection.MSCRM.APIConversion
{
    public static class VariableTypeExtensions
    {
        public static VariableType Equivalent(this VallaZa.Wpf.Crm2011.Models.AttributeTypeCode attributeType)
        {
            switch (attributeType)
            {

                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Memo:
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.String:
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.EntityName:
                    return VariableType.String;
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Integer:
                    return VariableType.Int;
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.DateTime:
                    return VariableType.Date;
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.BigInt:
                    return VariableType.Long;
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Boolean:
                    return VariableType.Bool;
                // Decimal, Double and Money all map to Decimal, so floating-point attributes are
                // handled as decimals.
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Decimal:
                    return VariableType.Decimal;
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Double:
                    return VariableType.Decimal;
                // Reference-like types (Customer, Lookup, Owner and Uniqueidentifier) are treated
                // as strings rather than Guid values.
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Customer:
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Lookup:
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Owner:
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Uniqueidentifier:
                    return VariableType.String;
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Money:
                    return VariableType.Decimal;
                // Option-set style types Picklist, Status and State map to Int, matching their
                // integer option values.
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Picklist:
                    return VariableType.Int;
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.Status:
                    return VariableType.Int;
                case VallaZa.Wpf.Crm2011.Models.AttributeTypeCode.State:
                    return VariableType.Int;
                // Any type not listed here, such as a Virtual attribute, throws
                // NotSupportedException instead of returning a default.
                default:
                    throw new NotSupportedException($"Attribute Type {attributeType} not support in query");
            }
        }
    }
}
