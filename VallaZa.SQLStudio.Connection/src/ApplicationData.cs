using System.Windows;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// To be used for strongly typed data in Views due to using DataContextPorxy approach for databing.
    /// </summary>
    public class ApplicationData
    {
        public ApplicationData() { }

        /// <summary>
        /// Single shared instance in a public static field that any code can replace; ViewModel,
        /// Settings and MainWindow stay null until some caller assigns them.
        /// </summary>
        public static ApplicationData Instance = new ApplicationData();

        #region ViewModel
        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>The model.</value>
        public IViewModel ViewModel { get; set; }
        #endregion

        #region Settings
        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public IApplicationSettings Settings { get; set; }
        #endregion

        #region MainWindow
        /// <summary>
        /// Gets or sets the main window.
        /// </summary>
        /// <value>The main window.</value>
        public Window MainWindow { get; set; }
        #endregion
    }
}
