using System;

namespace VallaZa.Wpf.Common
{
    /// <summary>
    /// RelayCommand whose parameter is cast to T.
    /// </summary>
    public class RelayCommand<T> : RelayCommand
    {
        public RelayCommand(Action<T> execute, Predicate<T> canExecute = null)
            : base(o => execute((T)o), canExecute == null ? (Predicate<object>)null : o => canExecute((T)o))
        {
        }
    }
}
