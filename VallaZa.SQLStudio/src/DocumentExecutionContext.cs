namespace VallaZa.SQLStudio
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows.Input;
    using System.Windows.Threading;
    using VallaZa.SQLStudio.Connection;

    /// <summary>
    /// One execution of a document: its results, one tab each, with the Messages text last. Results
    /// and messages may come from any thread; they are passed to the dispatcher of the WPF thread
    /// that created the context, when there is one (there is none without a running program).
    /// </summary>
    public class DocumentExecutionContext : IDocumentExecutionContext, INotifyPropertyChanged
    {
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly Dispatcher dispatcher = SynchronizationContext.Current is DispatcherSynchronizationContext ? Dispatcher.CurrentDispatcher : null;
        private bool _IsExecuting = true;

        public DocumentExecutionContext(string sql, bool isDebug)
        {
            SQL = sql;
            IsDebug = isDebug;
            Results.Add(Messages);
        }

        public string SQL { get; }
        public bool IsDebug { get; }
        public CancellationToken CancellationToken => cancellation.Token;
        public ObservableCollection<IExecuteResult> Results { get; } = new ObservableCollection<IExecuteResult>();
        public TextResult Messages { get; } = new TextResult("Messages");

        /// <summary>
        /// The results so far, not counting Messages.
        /// </summary>
        public int NumberofResults => Results.Count - 1;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsExecuting
        {
            get { return _IsExecuting; }
            internal set
            {
                _IsExecuting = value;
                OnDispatcher(() =>
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExecuting)));
                    if (dispatcher != null) Requery();
                });
            }
        }

        public void Cancel() => cancellation.Cancel();

        public void InfoMessage(string message) => OnDispatcher(() => Messages.AddText(message + Environment.NewLine));

        public void AddResult(IExecuteResult result) => OnDispatcher(() => Results.Add(result));

        public void AddBeforeLast(IExecuteResult result) => OnDispatcher(() => Results.AddBeforeLast(result));

        private void OnDispatcher(Action action)
        {
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        /// <summary>
        /// Kept apart: WPF's CommandManager loads only where WPF runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Requery() => CommandManager.InvalidateRequerySuggested();
    }
}
