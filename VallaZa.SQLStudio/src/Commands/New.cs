/*
 * Creates an empty query Document with a fresh Guid and a numbered title, adds it to a view
 * model's Documents and selects it.
 */
namespace VallaZa.SQLStudio.Commands
{
    using System;
    using VallaZa.SQLStudio.Connection;
    using VallaZa.Wpf.Common;

    public class New : RelayCommand
    {
        /// <summary>
        /// Shared title counter starting at 1. GenerateName and ExecuteCommand both advance it, so
        /// the first two calls give "SQL Query 1" and "SQL Query 2".
        /// </summary>
        public static int i = 1;

        public New() :
            base(ExecuteCommand, CanExecuteCommand)
        { }

        public static string GenerateName()
        {
            return "SQL Query " + i++;
        }
        public static void ExecuteCommand(object o)
        {
            var viewModel = (IBaseViewModel)ViewModel.Instance;
            // A view model passed as the parameter replaces the default singleton as the target.
            if (o is IBaseViewModel)
            {
                viewModel = (IBaseViewModel)o;
            }

            var doc = new Document(Guid.NewGuid())
            {
                Title = "SQL Query " + i++
            };

            viewModel.Documents.Add(doc);
            viewModel.SelectedDocument = doc;
        }
        public static bool CanExecuteCommand(object o)
        {
            return true;
        }
    }
}
