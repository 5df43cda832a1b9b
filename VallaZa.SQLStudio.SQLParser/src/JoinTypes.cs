/*
 * Bit flags, so INNER | LEFT (value 3) allows both join kinds, which is the parser's default.
 */
using System;

namespace VallaZa.SQLStudio.SQLParser
{
    [Flags]
    public enum JoinTypes
    {
        None = 0,
        INNER = 1,
        LEFT = 2

    }
}
