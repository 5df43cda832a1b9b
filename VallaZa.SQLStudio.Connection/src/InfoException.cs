/*
 * Exception that carries only a message and adds no other members.
 */
using System;

namespace VallaZa.SQLStudio.Connection
{
    public class InfoException : Exception
    {
        public InfoException(string message)
            : base(message)
        { }
    }
}
