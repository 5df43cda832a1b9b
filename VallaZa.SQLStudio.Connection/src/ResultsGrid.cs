/*
 * Holds one tabular execution result as a titled DataTable; Title and Results are plain
 * auto-properties, so assigning them raises no PropertyChanged notification.
 */
using System.ComponentModel;
using System.Data;

namespace VallaZa.SQLStudio.Connection
{
    public class ResultsGrid : IExecuteResult, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public string Title { get; set; }
        /// <summary>
        /// Stores a reference to the assigned DataTable, so later changes to that table show
        /// through here.
        /// </summary>
        public DataTable Results { get; set; }
    }
}
