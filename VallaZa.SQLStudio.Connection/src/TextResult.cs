using System;
using System.ComponentModel;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// Where a PRINT statement output (or similar) are stored. Raises an event to tell the view to update.
    /// </summary>
    public class TextResult : IExecuteResult, INotifyPropertyChanged
    {
        // Text that is appended as we go.
        private string _Text = "";

        // The text we've saved as of right now, plus we raise an event on edits.
        private void RaiseTextAppended(string text) { if (TextAppended != null) { TextAppended(this, new PropertyChangedEventArgs(text)); } }
        public string Text { get { return _Text; } }

        /// <summary>
        /// Add some text and raise an event
        /// </summary>
        /// <param name="text">The text to add</param>
        public void AddText(string text)
        {
            // _Text starts as "", so Text is never null. Each append copies the whole text so far.
            _Text += text;
            RaisePropertyChanged("Text");
            // PropertyName carries only the new piece, so a view can append it instead of
            // re-reading all of Text.
            RaiseTextAppended(text);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public event EventHandler<PropertyChangedEventArgs> TextAppended;

        private string _title;
        public string Title { get { return _title; } }
        /// <summary>
        /// Title has no setter, so it stays fixed after construction.
        /// </summary>
        public TextResult(string title) { _title = title; }
    }
}
