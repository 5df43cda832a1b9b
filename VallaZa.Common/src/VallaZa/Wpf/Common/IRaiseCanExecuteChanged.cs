namespace VallaZa.Wpf.Common
{
    /// <summary>
    /// An interface that allows for the refresh of CommandBindings
    /// </summary>
    /// <remarks>http://stackoverflow.com/questions/2211148/refresh-radiobuttons-ischeckedproperty-binding-in-mvvm</remarks>
    public interface IRaiseCanExecuteChanged
    {
        /// <summary>
        /// Implementers raise CanExecuteChanged so that bound commands re-query whether they can
        /// run.
        /// </summary>
        void RaiseCanExecuteChanged();
    }
}
