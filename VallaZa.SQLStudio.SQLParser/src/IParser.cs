/*
 * Clause parser contract; the implementations here consume recognised tokens from the front of the
 * list.
 */
using System.Collections.Generic;

namespace VallaZa.SQLStudio.SQLParser
{
    public interface IParser
    {
        void Parse(List<string> stack);

    }
}
