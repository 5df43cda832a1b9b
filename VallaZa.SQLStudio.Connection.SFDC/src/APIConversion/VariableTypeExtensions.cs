/*
 * Maps a field's type name from the metadata to the query engine's VariableType, so a field's
 * values can be treated as string, integer, boolean, date or decimal. The comparison ignores case
 * because the type name is lower-cased first.
 */
using System;

namespace VallaZa.SQLStudio.Connection.SFDC.APIConversion
{
    public static class VariableTypeExtensions
    {

        public static VariableType Equivalent(this VallaZa.SFDC.Models.fieldmetadata field)
        {
            // For example, "Currency" becomes "currency" and maps to Decimal.
            switch (field.type.ToLower())
            {
                case "id":
                case "string":
                case "picklist":
                case "reference":
                case "phone":
                case "website":
                case "url":
                case "textarea":
                case "email":
                case "masterrecord":
                case "encryptedstring":
                    return VariableType.String;
                case "int":
                    return VariableType.Int;
                case "boolean":
                    return VariableType.Bool;
                case "datetime":
                case "date":
                    return VariableType.Date;
                case "double":
                case "currency":
                case "percent":
                    return VariableType.Decimal;
                // Any type not listed, such as a compound or binary type, stops the query with
                // NotSupportedException instead of guessing a type.
                default:
                    throw new NotSupportedException($"Attribute Type {field.type} not support in query");
            }
        }
    }
}
