using System;
using System.ComponentModel;
using System.Windows.Input;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// Base for open documents. Each setter raises PropertyChanged only when the value actually
    /// differs, so assigning the same value again notifies nobody.
    /// </summary>
    public abstract class IAbstractDocument : IDocument, INotifyPropertyChanged
    {
        // Whether or not the document is dirty, throws an event.
        private bool _Dirty;
        public bool Dirty { get { return _Dirty; } set { if (_Dirty != value) { _Dirty = value; RaisePropertyChanged("Dirty"); } } }

        // The title of the document,
        private string _Title;
        public string Title { get { return _Title; } set { if (_Title != value) { _Title = value; RaisePropertyChanged("Title"); } } }

        // For ToString on the UI
        public override string ToString() { return Title; }

        /// <summary>
        /// Changes here notify the view that this document gained or lost focus.
        /// </summary>
        private bool _IsActive;
        public bool IsActive { get { return _IsActive; } set { if (_IsActive != value) { _IsActive = value; RaisePropertyChanged("IsActive"); } } }

        // The id of the document's backup, if it is backed up.
        public abstract Guid? BackupId { get; }

        // Comamnd to close this Document.
        public abstract ICommand CloseCommand { get; }

        /// <summary>
        /// Raise the PropertyChanged event.
        /// </summary>
        /// <param name="name">Name of the property we're changing.</param>
        protected void RaisePropertyChanged(string name)
        {
            // The null-conditional reads the handler once, so a subscriber leaving between check
            // and call cannot cause a null call.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
