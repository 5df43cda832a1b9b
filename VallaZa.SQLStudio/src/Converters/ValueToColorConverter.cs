/*
 * Picks a cell background for a WPF DataGrid bound to DataRowView rows. A cell whose value is
 * null, DBNull or NullToken.Value gets Cornsilk, and every other cell gets white. The binding is
 * expected to pass the DataGridCell itself, from which the converter reads both the row and the
 * column.
 */
namespace VallaZa.SQLStudio.Converters
{
    using System;
    using System.Data;
    using System.Globalization;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using VallaZa.SQLStudio.Connection;

    public class ValueToColorConverter : IValueConverter
    {
        /// <summary>
        /// Brushes are shared static instances, so each conversion returns one of two existing
        /// objects instead of allocating a new brush.
        /// </summary>
        private static readonly SolidColorBrush white = new SolidColorBrush(Colors.White);

        private static readonly SolidColorBrush corn = new SolidColorBrush(Colors.Cornsilk);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var cell = value as DataGridCell;
            var dataRowView = cell != null ? cell.DataContext as DataRowView : null;

            if (cell != null && dataRowView != null)
            {
                var column = cell.Column as DataGridBoundColumn;
                if (column != null)
                {
                    var bind = column.Binding as System.Windows.Data.Binding;
                    if (bind != null && bind.Path != null)
                    {
                        // The column's binding path doubles as the row's column name; for example,
                        // a path "Name" reads row["Name"].
                        var cellValue = dataRowView[bind.Path.Path];
                        if (cellValue == null || cellValue == DBNull.Value || cellValue == NullToken.Value)
                        {
                            return corn;
                        }
                    }
                }
            }

            // Anything that is not a bound cell over a DataRowView, including null input, falls
            // back to white.
            return white;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter supports one-way binding only.
            throw new System.NotImplementedException();
        }
    }
}
