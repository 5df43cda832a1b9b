// Stand-in for AvalonEdit's ICSharpCode.AvalonEdit.CodeCompletion (not served here): a borderless window
// under the caret listing the completion data; Up/Down choose, Enter/Tab or a double click insert,
// Escape closes. The keyboard stays with the editor.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    public interface ICompletionData
    {
        ImageSource Image { get; }
        string Text { get; }
        object Content { get; }
        object Description { get; }
        double Priority { get; }
        void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
    }

    public class CompletionList : ContentControl
    {
        internal readonly ListBox list = new ListBox { MaxHeight = 300, MinWidth = 200, DisplayMemberPath = "Content" };

        public CompletionList()
        {
            list.ItemsSource = CompletionData;
            list.ItemContainerStyle = new Style(typeof(ListBoxItem)) { Setters = { new Setter(ToolTipProperty, new Binding("Description")) } };
            list.MouseDoubleClick += (s, e) => RequestInsertion(e);
            Content = list;
        }

        public IList<ICompletionData> CompletionData { get; } = new ObservableCollection<ICompletionData>();

        internal event EventHandler InsertionRequested;

        /// <summary>Inserts the chosen entry, or the first when none is chosen.</summary>
        public void RequestInsertion(EventArgs e) => InsertionRequested?.Invoke(this, e);
    }

    public class CompletionWindow : Window
    {
        public CompletionWindow(TextArea textArea)
        {
            TextArea = textArea;
            Content = CompletionList = new CompletionList();
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            ShowActivated = false;
            Owner = GetWindow(textArea);
            StartOffset = textArea.Caret.Offset;
            var box = textArea.box;
            var source = PresentationSource.FromVisual(box);
            if (source != null)
            {
                var p = source.CompositionTarget.TransformFromDevice.Transform(box.PointToScreen(box.GetRectFromCharacterIndex(StartOffset).BottomLeft));
                Left = p.X;
                Top = p.Y;
            }
            CompletionList.InsertionRequested += CompletionList_InsertionRequested;
            textArea.PreviewKeyDown += TextArea_PreviewKeyDown;
            textArea.Caret.PositionChanged += Caret_PositionChanged;
            Closed += (s, e) => { textArea.PreviewKeyDown -= TextArea_PreviewKeyDown; textArea.Caret.PositionChanged -= Caret_PositionChanged; };
        }

        private TextArea TextArea { get; }
        public CompletionList CompletionList { get; }

        /// <summary>Where the text that the completion replaces starts; it ends at the caret.</summary>
        public int StartOffset { get; set; }

        private void CompletionList_InsertionRequested(object sender, EventArgs e)
        {
            var list = CompletionList.list;
            // With nothing selected, the first entry is inserted here, where AvalonEdit inserts
            // nothing.
            var item = (list.SelectedItem ?? (list.Items.Count > 0 ? list.Items[0] : null)) as ICompletionData;
            int end = Math.Max(StartOffset, TextArea.Caret.Offset);
            Close();
            item?.Complete(TextArea, new Segment { Offset = StartOffset, Length = end - StartOffset }, e);
        }

        private void Caret_PositionChanged(object sender, EventArgs e)
        {
            // Only a caret moved before StartOffset closes the window here, and typing never
            // filters or reselects entries; AvalonEdit also closes when the caret passes the end
            // of the completed text and selects the entry that matches the typed text.
            if (TextArea.Caret.Offset < StartOffset) Close();
        }

        private void TextArea_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var list = CompletionList.list;
            if (e.Key == Key.Down) list.SelectedIndex = Math.Min(list.SelectedIndex + 1, list.Items.Count - 1);
            else if (e.Key == Key.Up) list.SelectedIndex = Math.Max(list.SelectedIndex - 1, 0);
            else if (e.Key == Key.Enter || e.Key == Key.Tab) CompletionList.RequestInsertion(e);
            else if (e.Key == Key.Escape) Close();
            else return;
            if (list.SelectedItem != null) list.ScrollIntoView(list.SelectedItem);
            e.Handled = true;
        }

        private sealed class Segment : ISegment
        {
            public int Offset { get; set; }
            public int Length { get; set; }
        }
    }
}
