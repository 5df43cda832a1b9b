/*
 * Hosts a SQL query editor and its results grid for a bound Document view model, keeping the
 * editor's text, caret, scroll position and selection mirrored into that Document. The
 * MyDataContext binding follows DataContext, and its change callback rebuilds the AvalonEdit
 * TextDocument from Document.Text and restores caret and scroll. From then on, editor events write
 * state back into the Document. Comment toggling, results layout and zoom are driven by Document
 * events and properties. Completion combines regex matching over the current statement with table
 * and column lists from ViewModel.Instance.IMetadata. Keyboard shortcuts, file drops and the
 * syntax highlighting for the current connection are routed to named commands and connection
 * objects.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml;
using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio
{
    /// <summary>
    /// Interaction logic for QueryWindow.xaml
    /// </summary>
    public partial class QueryWindow : UserControl
    {
        /// <summary>
        /// Records errors from file drops and completion, and traces which keyboard shortcut fired.
        /// </summary>
        Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Registered with a change callback so that a new Document reloads the editor text and
        /// moves the PropertyChanged subscription. The constructor binds it with a path-less
        /// Binding, so its value is the DataContext itself.
        /// </summary>
        public static readonly DependencyProperty MyDataContextProperty = 
            DependencyProperty.Register("MyDataContext", typeof(object), typeof(QueryWindow), 
                new PropertyMetadata(new PropertyChangedCallback(MyDataContextChanged))); 

        /// <summary>
        /// Holds the completion popup while it is open, or null otherwise. TextArea_TextEntering
        /// treats a non-null value as "popup open". The field is reset on close, when nothing
        /// matches, and on error.
        /// </summary>
        CompletionWindow completionWindow;

        /// <summary>
        /// The three completion regexes are built on the first OpenIntelliSense call and then
        /// reused. Each has a one-second match timeout.
        /// </summary>
        Regex currentWordRegex;
        Regex intelliSenseTableWanted;
        Regex intelliSenseTablesInDocument;
        
        /// <summary>
        /// Used by Ctrl+T to find which WPF window currently owns activation.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        public QueryWindow()
        {
            InitializeComponent();

            // Gives the editor an empty document before any DataContext exists;
            // MyDataContextChanged replaces it.
            ate.Document = new TextDocument();

            ate.PreviewDrop += Ate_PreviewDrop;
            ate.Drop += Ate_Drop;

            ate.TextArea.SelectionChanged += TextArea_SelectionChanged;
            ate.TextArea.TextEntered += TextArea_TextEntered;
            ate.TextArea.TextEntering += TextArea_TextEntering;
            // A Binding with no path targets the DataContext object itself, so
            // MyDataContextChanged runs each time the DataContext changes.
            SetBinding(QueryWindow.MyDataContextProperty, new Binding());
            DataContextChanged += QueryWindow_DataContextChanged;
            Loaded += QueryWindow_Loaded;
            Unloaded += QueryWindow_Unloaded;
            // Adds AvalonEdit's search and replace panel to this editor.
            SearchReplacePanel.Install(ate);

            // The wheel and caret handlers store VerticalOffset and CaretPosition on the Document,
            // and MyDataContextChanged restores both when the Document is shown again.
            ate.TextArea.MouseWheel += TextArea_MouseWheel;
            ate.TextArea.Caret.PositionChanged += Caret_PositionChanged;
        }

        /// <summary>
        /// Passes each dropped file path to the "Open" command one at a time. The try wraps the
        /// whole loop, so an exception on one file is logged and the remaining files are not
        /// opened.
        /// </summary>
        private void Ate_Drop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    foreach (var file in (string[])e.Data.GetData(DataFormats.FileDrop))
                    {
                        ViewModel.Instance.Commands.Commands["Open"].Execute(file);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Copies the editor's scroll offset into the Document. TextView_VisualLinesChanged also
        /// writes it, so the stored value follows scrolling that does not come from the wheel.
        /// </summary>
        private void TextArea_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var doc = DataContext as Document;
            if (doc != null)
            {
                doc.VerticalOffset = ate.VerticalOffset;
            }
        }

        private void Ate_PreviewDrop(object sender, DragEventArgs e)
        {
            // Focuses the editor before the drop is processed.
            ate.Focus();
        }

        /// <summary>
        /// The pane follows the Document shown: the old one is let go, the new one attached, and
        /// the results pane laid out for it.
        /// </summary>
        private void QueryWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaches from the previous Document so its comment requests no longer reach this
            // editor.
            if (e.OldValue is Document old)
            {
                old.AddComments -= QueryWindow_AddComments;
                old.RemoveComments -= QueryWindow_RemoveComments;
            }

            if (this.DataContext is Document)
            {
                (this.DataContext as Document).AddComments += QueryWindow_AddComments;
                (this.DataContext as Document).RemoveComments += QueryWindow_RemoveComments;
            }
            // Lays out the results row for the incoming Document, or for none.
            ApplyResultsExpansion();
        }

        private void QueryWindow_RemoveComments(object sender, EventArgs e)
        {
            // Only the Document currently shown may edit the text.
            if ((sender as Document) == (this.DataContext as Document))
            {
                // With no selection, start and end are the same offset, so only the caret's line
                // is processed.
                int start = ate.SelectionStart;
                int end = start + ate.SelectionLength;

                DocumentLine startLine = ate.Document.GetLineByOffset(start);
                DocumentLine endLine = ate.Document.GetLineByOffset(end);

                // Uses the current executor's line comment prefix, falling back to "--" when there
                // is no executor.
                string commentChar = ViewModel.Instance.IExecute != null ? ViewModel.Instance.IExecute.LineCommentPrefix : "--";

                // Removes one prefix only when it sits exactly at the start of the line. For
                // example, "--select 1" becomes "select 1", "----x" becomes "--x", and an indented
                // "  --x" is left alone.
                while (true)
                {
                    //eat it up!
                    if (startLine.Length >= commentChar.Length && ate.Document.GetText(startLine.Offset, commentChar.Length) == commentChar)
                        ate.Document.Remove(startLine.Offset, commentChar.Length);

                    // Stops after the line that holds the selection end, or at the last line of
                    // the document.
                    if (startLine == endLine || startLine.NextLine == null)
                        break;

                    startLine = startLine.NextLine;
                }
            }
        }

        /// <summary>
        /// Inserts the comment prefix at column 0 of every non-empty line from the selection-start
        /// line to the selection-end line, so blank lines get no prefix.
        /// </summary>
        private void QueryWindow_AddComments(object sender, EventArgs e)
        {
            if ((sender as Document) == (this.DataContext as Document))
            {
                int start = ate.SelectionStart;
                int end = start + ate.SelectionLength;

                DocumentLine startLine = ate.Document.GetLineByOffset(start);
                DocumentLine endLine = ate.Document.GetLineByOffset(end);

                string commentChar = ViewModel.Instance.IExecute != null ? ViewModel.Instance.IExecute.LineCommentPrefix : "--";

                // BeginUpdate/EndUpdate groups all the inserts into one change, so a single undo
                // reverts the whole block and TextChanged fires once at the end.
                ate.Document.BeginUpdate();
                while (true)
                {
                    if (startLine.Length > 0)
                        ate.Document.Insert(startLine.Offset, commentChar);

                    if (startLine == endLine || startLine.NextLine == null)
                        break;

                    startLine = startLine.NextLine;
                }
                ate.Document.EndUpdate();
            }
        }

        /// <summary>
        /// While the popup is open, typing any character other than a letter, digit or '_' (such as
        /// a space, '(' or ',') commits the selected item before that character is inserted.
        /// Letters and digits keep filtering the list instead.
        /// </summary>
        private void TextArea_TextEntering(object sender, TextCompositionEventArgs e)
        {
            if (e.Text.Length > 0 && completionWindow != null)
            {
                if (!char.IsLetterOrDigit(e.Text[0]) && e.Text[0] != '_')
                {
                    completionWindow.CompletionList.RequestInsertion(e);
                }
            }
        }

        void TextArea_TextEntered(object sender, TextCompositionEventArgs e)
        {
            // Typing "." opens completion so that columns can be offered after an alias, as in
            // "t.".
            if (e.Text == ".")
            {
                OpenIntelliSense(true);
            }
        }

        /// <summary>
        /// Returns the offset of the latest occurrence of select, insert, update or delete before
        /// the caret, or 0 if none occurs. Matching is case-insensitive and plain substring, so
        /// "updated_at" also counts. Example: in "select 1; update t set " with the caret at the
        /// end, the result is the offset of "update".
        /// </summary>
        private int FindStartPoint(TextDocument document, int caret)
        {
            int startPoint = 0;
            //starting point is «select, insert, update, delete». We'll find the closest one from carret start
            string[] startPoints = new[] { "select", "insert", "update", "delete" };
            string textUpToCursor = document.GetText(0, caret);

            for (int i = 0; i < startPoints.Length; i++)
            {
                int pointCandidate = textUpToCursor.LastIndexOf(startPoints[i], textUpToCursor.Length - 1, textUpToCursor.Length, StringComparison.CurrentCultureIgnoreCase);

                if (pointCandidate > -1 && pointCandidate > startPoint)
                {
                    startPoint = pointCandidate;
                }
            }

            return startPoint;
        }

        /// <summary>
        /// Returns the earliest keyword occurrence at or after the caret, or the document length if
        /// there is none. Together with FindStartPoint it bounds the statement around the caret.
        /// </summary>
        private int FindEndPoint(TextDocument document, int caret)
        {
            int endPoint = document.TextLength;
            //end of command to be intellisenced
            string[] endPoints = new[] { "select", "insert", "update", "delete" };
            string textToEnd = document.GetText(caret, document.TextLength - caret);

            for (int i = 0; i < endPoints.Length; i++)
            {
                int pointCandidate = textToEnd.IndexOf(endPoints[i], StringComparison.CurrentCultureIgnoreCase);

                if (pointCandidate > -1 && pointCandidate + caret < endPoint)
                {
                    endPoint = pointCandidate + caret;
                }
            }

            return endPoint;
        }

        /// <summary>
        /// Tries three sources in order: table names after from/join/update/into, columns of the
        /// table behind an alias typed before a dot, and finally columns of every table named
        /// anywhere in the document. The first source that sets options wins.
        /// </summary>
        private async void OpenIntelliSense(bool automatic)
        {
            if (currentWordRegex == null)
            {
                // Captures the run of non-space characters just before the cursor; for "where
                // t.na" it captures "t.na". It can also match an empty string.
                currentWordRegex = new Regex(@"\S*$", RegexOptions.Compiled, TimeSpan.FromSeconds(1));
            }

            if (intelliSenseTableWanted == null)
            {
                // Matches when the statement text ends in a table keyword, whitespace and an
                // optional partial name in group 2. For "select * from cu" the group is "cu", and
                // for "select * from " it is empty.
                intelliSenseTableWanted = new Regex(@"(from|join|update|into)\s+(\S+)?$", RegexOptions.Compiled | RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1));
            }

            if (intelliSenseTablesInDocument == null)
            {
                // Matches a table keyword, optional whitespace, the next token (group 3) and
                // trailing whitespace; it is run over the whole document text.
                intelliSenseTablesInDocument = new Regex(@"((from|join|update|into)\s*(\S+))\s+", RegexOptions.Compiled | RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1));
            }

            try
            {
                if (ViewModel.Instance.IMetadata != null)
                    await ViewModel.Instance.IMetadata.IntellisenseOptions(IntellisenseRequest.Complete, "");

                int offset = ate.CaretOffset;
                // get a collection of options depending on context

                if (ViewModel.Instance.IMetadata != null && offset > 1)
                {
                    completionWindow = new CompletionWindow(ate.TextArea);
                    string filter = null;

                    int start = FindStartPoint(ate.Document, offset);
                    int end = FindEndPoint(ate.Document, offset);
                    // Only the current statement's text up to the caret is matched, so keywords in
                    // other statements are not considered.
                    string textUpToCursor = ate.Document.GetText(start, offset - start);

                    List<Tuple<string, string>> options = null;
                    if (options == null)
                    {
                        //try with table
                        Match m = intelliSenseTableWanted.Match(textUpToCursor);

                        if (m.Success)
                        {
                            // Lowercased for the case-insensitive filter below. StartOffset is
                            // moved back over the partial name so that completion replaces it; for
                            // "cu", StartOffset is the caret minus 2.
                            filter = m.Groups[2].Value.ToLower();
                            completionWindow.StartOffset = offset - (filter.Length);
                            options = await ViewModel.Instance.IMetadata.IntellisenseOptions(IntellisenseRequest.TableList, "");
                        }
                    }

                    if (options == null)
                    {
                        //try columns
                        Match m = currentWordRegex.Match(textUpToCursor);

                        if (m.Success)
                        {
                            filter = m.Value.ToLower();
                            // Splits the typed word on dots: "t.na" gives ["t","na"], and "t."
                            // gives ["t"].
                            string[] components = filter.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                            if (components.Length > 0)
                            {
                                //we will actually show the list of columns of that table, so well see if we detect «from table T where T.» and suggest columns from table T
                                Match tableMatch = Regex.Match(ate.Document.GetText(start, end - start), @"(from|join|update|into)\s*(\S+)\s+([aA][sS](\s*))?" + components[0], RegexOptions.Compiled | RegexOptions.IgnoreCase);
                                if (tableMatch != null && tableMatch.Success && tableMatch.Groups.Count > 3)
                                {
                                    string tableName = tableMatch.Groups[2].Value;

                                    options = await ViewModel.Instance.IMetadata.IntellisenseOptions(IntellisenseRequest.ColumnsForTable, tableName);

                                    // Keeps only the text after the alias as the filter: "t.na"
                                    // gives "na" and StartOffset goes back 2 characters, so "t."
                                    // stays in place. For "t." the filter is empty and StartOffset
                                    // is the caret.
                                    if (components.Length > 1)
                                        filter = String.Join(".", components.Skip(1));
                                    else
                                        filter = "";
                                    completionWindow.StartOffset = offset - (filter.Length);
                                }
                                else
                                {
                                    // No alias was found, so options stays null and the third
                                    // source runs with the whole word, such as "t.na", as its
                                    // filter.
                                    completionWindow.StartOffset = offset - (m.Value.Length);
                                }
                            }
                            else
                            {
                                completionWindow.StartOffset = offset - (m.Value.Length);
                            }
                        }
                    }

                    // Gathers table names from the full document text, not just the statement, and
                    // requests columns for each distinct non-empty name one after another.
                    if (options == null)
                    {
                        //try to list columns for table if just FROM [TABLE] is specified...

                        MatchCollection matches = intelliSenseTablesInDocument.Matches(ate.Document.Text);

                        //distinct table names:
                        List<string> tablesInDocument = new List<string>();
                        foreach (Match m in matches)
                        {
                            if (m.Success && m.Groups.Count > 2)
                            {
                                tablesInDocument.Add(m.Groups[3].Value);
                            }
                        }
                        options = new List<Tuple<string, string>>();

                        foreach (string tableName in tablesInDocument.Distinct())
                        {
                            if (!String.IsNullOrEmpty(tableName))
                            {
                                List<Tuple<string, string>> opts = await ViewModel.Instance.IMetadata.IntellisenseOptions(IntellisenseRequest.ColumnsForTable, tableName);
                                options.AddRange(opts);
                            }
                        }
                    }

                    if (options != null && options.Count > 0)
                    {
                        IList<ICompletionData> data = completionWindow.CompletionList.CompletionData;

                        // Distinct removes duplicate (text, description) pairs. The filter is a
                        // case-insensitive substring test, so "na" keeps both "name" and
                        // "first_name". A null filter keeps everything.
                        foreach (var option in options.Distinct().Where(g => filter == null || (g.Item1.ToLower().Contains(filter))))
                        {
                            data.Add(new MyCompletionData(option.Item1, option.Item2));
                        }

                        if (data.Count > 0)
                        {
                            completionWindow.Show();
                            // Clearing the field on close stops TextArea_TextEntering from
                            // committing to a closed popup.
                            completionWindow.Closed += delegate
                            {
                                completionWindow = null;
                            };
                        }
                        else
                        {
                            // A window that was created but never shown is dropped, so the field
                            // does not suggest an open popup.
                            completionWindow = null;
                        }
                    }
                    else
                    {
                        completionWindow = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the metadata provider or a regex timeout are logged, and the popup
                // is dropped.
                logger.Error(ex);
                completionWindow = null;
            }
        }

        private void TextArea_SelectionChanged(object sender, EventArgs e)
        {
            var doc = DataContext as Document;
            if (doc != null)
            {
                // Null rather than an empty string when nothing is selected.
                doc.SelectedText = ate.SelectionLength > 0 ? ate.SelectedText : null;
            }
        }

        private static void MyDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var window = sender as QueryWindow; 
            // Moves the PropertyChanged subscription from the old value to the new one, so only
            // the shown Document's ResultsExpanded changes re-layout this pane.
            if (e.OldValue is INotifyPropertyChanged old)
                old.PropertyChanged -= window.DataContext_PropertyChanged;
            var observableObject = e.NewValue as INotifyPropertyChanged; 
            if (observableObject != null) 
            { 
                observableObject.PropertyChanged += window.DataContext_PropertyChanged; 
            } 
            var doc = window.DataContext as Document; 
            // A missing Document or null text gives an empty editor.
            if(doc!= null && doc.Text != null)
            {
                // The offset is kept in a local before the editor is rebuilt, because
                // TextView_VisualLinesChanged writes the editor's current offset back into
                // doc.VerticalOffset.
                double offset = doc.VerticalOffset;
                // A fresh TextDocument is created, so the previous TextChanged subscription stays
                // on the old TextDocument. VisualLinesChanged belongs to the text view, which is
                // not replaced, so its handler is removed before it is added again.
                window.ate.Document = new TextDocument(doc.Text); 
                window.ate.CaretOffset = doc.CaretPosition;
                window.ate.ScrollToVerticalOffset(offset);
            }
            else
            {
                window.ate.Document = new TextDocument();
            }            

            // The new TextDocument is hooked every time, so edits keep flowing into Document.Text.
            window.ate.Document.TextChanged += window.Document_TextChanged;
            window.ate.TextArea.TextView.VisualLinesChanged -= window.TextView_VisualLinesChanged;
            window.ate.TextArea.TextView.VisualLinesChanged += window.TextView_VisualLinesChanged;
        }

        private void Caret_PositionChanged(object sender, EventArgs e)
        {
            var doc = DataContext as Document;
            if (doc != null)
            {
                // Stored so that MyDataContextChanged can put the caret back when the Document is
                // shown again.
                doc.CaretPosition = ate.CaretOffset;
            }
        }

        private void TextView_VisualLinesChanged(object sender, EventArgs e)
        {
            var doc = DataContext as Document;
            if (doc != null)
            {
                doc.VerticalOffset = ate.VerticalOffset;
            }
        }

        private void Document_TextChanged(object sender, EventArgs e)
        {
            var doc = DataContext as Document;
            if (doc != null)
            {
                // Copies the entire editor text into the Document on every change.
                doc.Text = ate.Document.Text;
            }
        }

        private void DataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ResultsExpanded affects this pane; other property changes are ignored.
            if (e.PropertyName == "ResultsExpanded")
            {
                ApplyResultsExpansion();
            }
        }

        private void QueryWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed on load and removed on unload, so highlighting follows connection changes
            // only while the pane is in the visual tree.
            ApplicationData.Instance.ViewModel.ConnectionChanged += ViewModel_ConnectionChanged;
            ConfigureSyntaxHighlighting();

            ApplyResultsExpansion();
        }

        private void QueryWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            ApplicationData.Instance.ViewModel.ConnectionChanged -= ViewModel_ConnectionChanged;
        }

        private void ViewModel_ConnectionChanged(object sender, EventArgs e)
        {
            ConfigureSyntaxHighlighting();
        }

        /// <summary>
        /// With no connection the editor shows plain text. Otherwise the connection's XSHD stream
        /// is loaded as the highlighting definition, and both the stream and the reader are
        /// disposed after loading.
        /// </summary>
        private void ConfigureSyntaxHighlighting()
        {
            if (ApplicationData.Instance.ViewModel.IConnect == null)
            {
                ate.SyntaxHighlighting = null;
            }
            else
            {
                using (Stream s = ApplicationData.Instance.ViewModel.IConnect.SyntaxHighlightingConfiguration)
                {
                    using (XmlTextReader reader = new XmlTextReader(s))
                    {
                        // A null XmlResolver keeps the reader from fetching external entities or
                        // DTDs referenced by the definition.
                        reader.XmlResolver = null;
                        ate.SyntaxHighlighting = HighlightingLoader.Load(reader, HighlightingManager.Instance);
                    }
                }
            }
        }

        /// <summary>
        /// Handles shortcuts on key release: Ctrl+R toggles results, Ctrl+J opens completion,
        /// Ctrl+S saves if the command allows it, Ctrl+O opens with no path (a drop passes one),
        /// and Ctrl+T creates a new document. F5 runs the current Document whatever modifiers are
        /// held.
        /// </summary>
        private void TextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (e.Key == Key.R)
                {
                    logger.Trace("Control r");
                    ToggleResults();
                }
                else if (e.Key == Key.J)
                {
                    logger.Trace("Control r");
                    OpenIntelliSense(false);
                }
                else if (e.Key == Key.S)
                {
                    logger.Trace("Control s");
                    if (ViewModel.Instance.Commands.Commands["Save"].CanExecute(null))
                    {
                        ViewModel.Instance.Commands.Commands["Save"].Execute(null);
                    }
                }
                else if (e.Key == Key.O)
                {
                    logger.Trace("Control o");
                    ViewModel.Instance.Commands.Commands["Open"].Execute(null);
                }
                else if (e.Key == Key.T)
                {
                    // Matches the Win32 active window handle against each WPF Window's handle. Its
                    // DataContext is passed to "New" as an IBaseViewModel, which is null if it has
                    // another type.
                    IntPtr activeWindow = GetActiveWindow();

                    var v = Application.Current.Windows.OfType<Window>()
                        .SingleOrDefault(w => new WindowInteropHelper(w).Handle == activeWindow);

                    if (v != null)
                    {
                        var viewModel = v.DataContext as IBaseViewModel;
                        ViewModel.Instance.Commands.Commands["New"].Execute(viewModel);
                    }
                }
            }

            if (e.Key == Key.F5)
            {
                var doc = this.DataContext as Document;

                ViewModel.Instance.Commands.Commands["Execute"].Execute(doc);
            }
        }

        private void ToggleResults()
        {
            logger.Trace("ToggleResults");

            Document doc = this.DataContext as Document;
            // Only flips the flag; the layout changes through DataContext_PropertyChanged when the
            // Document reports ResultsExpanded.
            doc.ResultsExpanded = !doc.ResultsExpanded;
        }

        /// <summary>
        /// Rebuilds the grid rows from scratch on each call, so repeated calls never stack extra
        /// rows.
        /// </summary>
        private void ApplyResultsExpansion()
        {
            Document doc = this.DataContext as Document;

            if (doc != null)
            {
                if (doc.ResultsExpanded)
                {
                    logger.Trace("ApplyResultsExpansion: {0}", doc.ResultsExpanded);

                    grid.RowDefinitions.Clear();
                    RowDefinition rd = new RowDefinition();
                    // The query and results rows bind two-way to QueryHeight and ResultsHeight, so
                    // splitter drags are stored on the Document and restored when it is shown
                    // again. The auto-sized middle row holds the splitter.
                    rd.SetBinding(RowDefinition.HeightProperty, new Binding("QueryHeight") { Source = doc, Mode = BindingMode.TwoWay });
                    grid.RowDefinitions.Add(rd);
                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                    rd = new RowDefinition();
                    rd.SetBinding(RowDefinition.HeightProperty, new Binding("ResultsHeight") { Source = doc, Mode = BindingMode.TwoWay });
                    grid.RowDefinitions.Add(rd);
                    splitter.Visibility = Visibility.Visible;
                    results.Visibility = Visibility.Visible;
                }
                else
                {
                    // With no row definitions the grid has one implicit row, so the editor fills
                    // the pane.
                    grid.RowDefinitions.Clear();
                    splitter.Visibility = Visibility.Collapsed;
                    results.Visibility = Visibility.Collapsed;
                }
            }


        }

        private void ate_DragOver(object sender, DragEventArgs e)
        {
            // Moves the caret under the mouse during a drag, showing where a drop would land. A
            // point outside the text leaves the caret unchanged.
            ICSharpCode.AvalonEdit.TextViewPosition? position = ate.GetPositionFromPoint(Mouse.GetPosition(ate));
            if (position.HasValue)
            {
                ate.CaretOffset = ate.Document.GetOffset(position.Value.Line, position.Value.Column);
            }
        }

        private void tb_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                Document doc = this.DataContext as Document;

                // Each wheel notch changes the zoom by 0.1 whatever the delta's size, with a floor
                // of 0.2. For example, 0.25 minus 0.1 gives 0.15, which is clamped to 0.2.
                decimal factor = doc.ZoomFactor + (e.Delta > 0 ? 0.1M : -0.1M);
                doc.ZoomFactor = Math.Max(0.2M, factor);
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                Document doc = this.DataContext as Document;

                decimal factor = doc.ZoomFactor + (e.Delta > 0 ? 0.1M : -0.1M);
                doc.ZoomFactor = Math.Max(0.2M, factor);

                // Marking the event handled keeps the ScrollViewer from scrolling while the zoom
                // changes.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Replaces each generated header with the DataColumn's Caption, looked up by property name
        /// in the grid's DataView table.
        /// </summary>
        private void DataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            DataView dv = (sender as DataGrid).ItemsSource as DataView;

            if (e.Column is DataGridBoundColumn)
            {
                (e.Column as DataGridBoundColumn).Header = new HeaderTextBlock() { Text = dv.Table.Columns[e.PropertyName].Caption };
            }

            // For DateTime columns, the configured date format, when set, applies to both display
            // and clipboard copy, and nulls display as "NULL".
            if (e.PropertyType == typeof(DateTime) && e.Column is DataGridTextColumn)
            {
                DataGridTextColumn dgtc = e.Column as DataGridTextColumn;

                if (!String.IsNullOrEmpty(Properties.Settings.Default.general_format_date))
                {
                    dgtc.Binding.StringFormat = Properties.Settings.Default.general_format_date;
                    dgtc.ClipboardContentBinding.StringFormat = Properties.Settings.Default.general_format_date;
                }
                
                dgtc.Binding.TargetNullValue = "NULL";
            }
        }

        private void ate_KeyUp(object sender, KeyEventArgs e)
        {
        }

        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

        }

        private void DataGridSelectall_Click(object sender, RoutedEventArgs e)
        {
            // The menu's PlacementTarget is the DataGrid that was right-clicked.
            DataGrid dg = (((sender as System.Windows.Controls.MenuItem).Parent as System.Windows.Controls.ContextMenu).PlacementTarget as System.Windows.Controls.DataGrid);

            if (dg != null)
            {
                dg.SelectAllCells();
            }
        }

        

        /// <summary>
        /// One completion entry: Text is both shown and inserted, and Description appears as the
        /// tooltip. There is no image, and every entry has the same priority of 1.
        /// </summary>
        public class MyCompletionData : ICompletionData
        {
            public MyCompletionData(string text, string description)
            {
                this.Text = text;
                this._Description = description;
            }

            public System.Windows.Media.ImageSource Image
            {
                get { return null; }
            }

            public string Text { get; private set; }

            string _Description { get; set; }

            // Use this property if you want to show a fancy UIElement in the list.
            public object Content
            {
                get { return this.Text; }
            }

            public object Description
            {
                get { return _Description; }
            }

            public double Priority
            {
                get { return 1; }
            }

            public void Complete(ICSharpCode.AvalonEdit.Editing.TextArea textArea, ICSharpCode.AvalonEdit.Document.ISegment completionSegment, EventArgs insertionRequestEventArgs)
            {
                // Replaces the segment from the window's StartOffset to the caret; for "from cu"
                // with StartOffset two characters back, "cu" becomes the chosen table name.
                textArea.Document.Replace(completionSegment, this.Text);
            }
        }
    }
}
