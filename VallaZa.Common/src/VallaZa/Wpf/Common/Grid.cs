/*
 * Attached properties that fill a WPF Grid's row and column definitions from XAML values. Each
 * change callback casts the target to System.Windows.Controls.Grid and appends definitions. None
 * of them clears existing ones, so a second assignment adds to the definitions already there.
 * AutoRows adds that many Auto-height rows, while Rows and Columns take a comma- or
 * space-separated list of sizes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VallaZa.Wpf.Common
{
    public static class Grid
    {
        /// <summary>
        /// Defaults are 0 and the empty string, and WPF runs a change callback only when the value
        /// actually changes, so leaving a property unset adds nothing.
        /// </summary>
        public static readonly DependencyProperty AutoRowsProperty = DependencyProperty.RegisterAttached("AutoRows", typeof(int), typeof(Grid), new PropertyMetadata(0, AutoRowsChanged));
        public static readonly DependencyProperty RowsProperty = DependencyProperty.RegisterAttached("Rows", typeof(string), typeof(Grid), new PropertyMetadata("", RowsChanged));
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.RegisterAttached("Columns", typeof(string), typeof(Grid), new PropertyMetadata("", ColumnsChanged));
        public static int GetAutoRows(DependencyObject obj)
        {
            return (int)obj.GetValue(AutoRowsProperty);
        }
        public static void SetAutoRows(DependencyObject obj, int value)
        {
            obj.SetValue(AutoRowsProperty, value);
        }
        private static void AutoRowsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var grid = sender as System.Windows.Controls.Grid;
            // A zero or negative count skips the loop; AutoRows="3" adds three Auto rows.
            for (int i = 0; i < (int)e.NewValue; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            }
        }

        public static string GetRows(DependencyObject obj)
        {
            return (string)obj.GetValue(RowsProperty);
        }
        public static void SetRows(DependencyObject obj, string value)
        {
            obj.SetValue(RowsProperty, value);
        }

        private static void RowsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // RemoveEmptyEntries lets commas and spaces mix: "Auto, *, 20" yields the tokens Auto,
            // * and 20, giving an Auto row, a star row of weight 1 and a 20-pixel row.
            var rows = e.NewValue.ToString().Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var grid = sender as System.Windows.Controls.Grid;
            foreach (var row in rows)
            {
                if (row == "*")
                {
                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                }
                else if (row == "Auto")
                {
                    grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                }
                else
                {
                    // Any other token is read by double.Parse in the current culture as a pixel
                    // height, and matching is case-sensitive, so "auto" or "2*" reach this branch
                    // and throw.
                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(double.Parse(row)) });
                }
            }
        }

        public static string GetColumns(DependencyObject obj)
        {
            return (string)obj.GetValue(ColumnsProperty);
        }
        public static void SetColumns(DependencyObject obj, string value)
        {
            obj.SetValue(ColumnsProperty, value);
        }
        private static void ColumnsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var columns = e.NewValue.ToString().Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var grid = sender as System.Windows.Controls.Grid;
            foreach (var column in columns)
            {
                if (column == "*")
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                }
                else if (column == "Auto")
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                }
                else
                {
                    // Columns follow the same rules as rows: exact "*" or "Auto", otherwise a
                    // pixel width.
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(double.Parse(column)) });
                }
            }
        }
    }
}
