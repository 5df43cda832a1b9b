using System;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// Immutable: the message is set once in the constructor and exposed read-only.
    /// </summary>
    public sealed class InfoMessageEventArgs : EventArgs
    {
        private readonly string _Message;

        public string Message
        {
            get { return _Message; }
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="InfoMessageEventArgs"/> class.
        /// </summary>
        /// <param name="message">The info message.</param>
        public InfoMessageEventArgs(string message)
        {
            _Message = message;
        }
    }
}
