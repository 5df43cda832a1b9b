using System;
using System.Windows;
using System.Windows.Input;

namespace VallaZa.Wpf.Common.Commands
{
    /// <summary>
    /// View the About box
    /// </summary>
    public class About : ICommand
    {
        /// <summary>
        /// The about box can always be shown.
        /// </summary>
        /// <param name="parameter">Parameter from Xaml</param>
        public bool CanExecute(object parameter)
        {
            // This result never changes, so CanExecuteChanged has no reason to fire.
            return true;
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Raises the <see cref="CanExecuteChanged"/> event.
        /// </summary>
        private void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shows the about box as a dialog owned by the first application window.
        /// </summary>
        /// <param name="parameter">Parameter from Xaml</param>
        public void Execute(object parameter)
        {
            // Owned by the first open application window, so at least one must be open. ShowDialog
            // blocks until the box closes. The parameter is ignored.
            Window _view = new Controls.AboutBox();
            _view.Owner = Application.Current.Windows[0];
            _view.ShowDialog();
        }
    }
}
