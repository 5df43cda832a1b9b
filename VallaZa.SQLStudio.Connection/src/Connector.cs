using System.ComponentModel;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// The plumbing the connectors share: their connection details, announced when they change, and a
    /// Reset that resets those details.
    /// </summary>
    public abstract class Connector : IConnect, INotifyPropertyChanged
    {
        public override void Reset()
        {
            IConnectionString.Reset();
        }

        private IConnectionString _IConnectionString;
        public override IConnectionString IConnectionString
        {
            get { return _IConnectionString; }
            set { if (_IConnectionString != value) { _IConnectionString = value; RaisePropertyChanged("IConnectionString"); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
