/*
 * Kinds of value a variable can hold, with CURSOR alongside the scalar types.
 */
using System;

namespace VallaZa.SQLStudio
{
    public enum VariableType
    {
        String, Int, Long, Decimal, Guid, Date, Bool, CURSOR
    }
}
