/*
 * Shows a modal error window with a title, a message and detail text, optionally with a button
 * that posts an ErrorReportData to the errorreport endpoint. Both public Open overloads funnel
 * into ShowError. The report object is stored on the dialog only when reporting is allowed, and
 * its presence alone decides whether the button appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VallaZa.Wpf.Common.WebAPI;

namespace VallaZa.Wpf.Common.Controls
{
    /// <summary>
    /// Interaction logic for ErrorDialog.xaml: an error message with its details and, when
    /// allowed, a button that sends the report to the errorreport endpoint.
    /// </summary>
    public partial class ErrorDialog : MahApps.Metro.Controls.MetroWindow
    {
        private ErrorReportData data;

        public ErrorDialog()
        {
            InitializeComponent();
        }

        public static void Open(Window owner, ErrorReportData data, bool allowReport)
        {
            // Passing null as the report hides the report button when allowReport is false.
            ShowError(owner, data.Title, data.Message, data.Details, allowReport ? data : null);
        }

        public static void Open(Window owner, string title, string message, List<KeyValuePair<string, string>> details)
        {
            // Each pair becomes one line, e.g. the pair Code and 42 gives "Code: 42"; a null list
            // gives empty details.
            ShowError(owner, title, message, details == null ? null : string.Join(Environment.NewLine, details.Select(d => d.Key + ": " + d.Value)), null);
        }

        private static void ShowError(Window owner, string title, string message, string details, ErrorReportData report)
        {
            var dlg = new ErrorDialog();
            if (owner != null)
            {
                dlg.Owner = owner;
                dlg.Icon = owner.Icon;
            }
            dlg.Title = title;
            dlg.tbMessage.Text = message;
            dlg.tbDetails.Text = details ?? "";
            dlg.data = report;
            dlg.btnReport.Visibility = report != null ? Visibility.Visible : Visibility.Collapsed;
            dlg.ShowDialog();
        }

        private async void Report_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while the post runs so a second click cannot send a duplicate. It stays
            // disabled after success and is re-enabled only on failure, so the user can retry.
            btnReport.IsEnabled = false;
            try
            {
                await HttpService.HttpPostAsync<object>(data, HttpService.endpoint.errorreport);
                tbStatus.Text = "Report sent.";
            }
            catch (Exception ex)
            {
                tbStatus.Text = "The report could not be sent: " + ex.Message;
                btnReport.IsEnabled = true;
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
