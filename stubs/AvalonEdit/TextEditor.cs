// Stand-in for AvalonEdit's ICSharpCode.AvalonEdit.TextEditor (not served here): the editor control over
// the TextArea stand-in, under AvalonEdit's CLR and XAML namespaces.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]
[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit.Editing")]
[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit.Highlighting")]

namespace ICSharpCode.AvalonEdit
{
    /// <summary>A place in the text; line and column count from 1.</summary>
    public struct TextViewPosition
    {
        public TextViewPosition(int line, int column) { Line = line; Column = column; }
        public int Line { get; }
        public int Column { get; }
    }

    public class TextEditor : ContentControl
    {
        public TextEditor()
        {
            TextArea = new TextArea { Document = new TextDocument() };
            Content = TextArea;
        }

        public TextArea TextArea { get; }
        private TextBox Box => TextArea.box;

        public TextDocument Document { get { return TextArea.Document; } set { TextArea.Document = value; } }

        public int SelectionStart => Box.SelectionStart;
        public int SelectionLength => Box.SelectionLength;
        public string SelectedText => Box.SelectedText;
        public int CaretOffset { get { return Box.CaretIndex; } set { Box.CaretIndex = value; } }
        public double VerticalOffset => Box.VerticalOffset;

        /// <summary>Kept for the editor; the TextBox stand-in shows the text without colours.</summary>
        public IHighlightingDefinition SyntaxHighlighting { get; set; }

        public void ScrollToVerticalOffset(double offset) => Box.ScrollToVerticalOffset(offset);

        public void Select(int start, int length)
        {
            Box.Focus();
            Box.Select(start, length);
        }

        /// <summary>The text position under a point of this control, or null where there is no text.</summary>
        public TextViewPosition? GetPositionFromPoint(Point point)
        {
            int index = Box.GetCharacterIndexFromPoint(TranslatePoint(point, Box), true);
            if (index < 0) return null;
            int line = Box.GetLineIndexFromCharacterIndex(index);
            return new TextViewPosition(line + 1, index - Box.GetCharacterIndexFromLineIndex(line) + 1);
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this) Box.Focus();
        }
    }
}
