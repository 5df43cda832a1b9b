// Stand-in for AvalonEdit's ICSharpCode.AvalonEdit.Editing and .Rendering (not served here): the editing
// area is a plain WPF TextBox kept in step with the TextDocument, with its caret and text view events.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea : ContentControl
    {
        internal readonly TextBox box = new TextBox
        {
            AcceptsReturn = true, AcceptsTab = true, FontFamily = new FontFamily("Consolas"), BorderThickness = new Thickness(0),
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        private TextDocument document;
        private bool syncing;

        public TextArea()
        {
            Content = box;
            Caret = new Caret(box);
            box.TextChanged += (s, e) => Sync(() => { if (document != null) document.Text = box.Text; });
            box.SelectionChanged += (s, e) => { SelectionChanged?.Invoke(this, EventArgs.Empty); Caret.OnPositionChanged(); };
            box.PreviewTextInput += (s, e) => TextEntering?.Invoke(this, e);
            box.AddHandler(TextInputEvent, new TextCompositionEventHandler((s, e) => TextEntered?.Invoke(this, e)), true);
            box.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((s, e) => TextView.OnVisualLinesChanged()));
        }

        public Caret Caret { get; }
        public TextView TextView { get; } = new TextView();

        public event EventHandler SelectionChanged;
        public event TextCompositionEventHandler TextEntering;
        public event TextCompositionEventHandler TextEntered;

        public TextDocument Document
        {
            get { return document; }
            set
            {
                if (document != null) document.TextChanged -= Document_TextChanged;
                document = value;
                if (document != null) document.TextChanged += Document_TextChanged;
                Document_TextChanged(null, EventArgs.Empty);
            }
        }

        private void Document_TextChanged(object sender, EventArgs e)
        {
            var text = document?.Text ?? "";
            // Any document change rewrites the whole TextBox text and only clamps the old caret
            // index to the new length, so text inserted before the caret leaves it at the same
            // index; AvalonEdit moves its caret along with the change.
            if (box.Text != text) Sync(() => { int caret = box.CaretIndex; box.Text = text; box.CaretIndex = Math.Min(caret, text.Length); });
        }

        private void Sync(Action action)
        {
            if (syncing) return;
            syncing = true;
            try { action(); } finally { syncing = false; }
        }
    }

    public class Caret
    {
        private readonly TextBox box;

        internal Caret(TextBox box) { this.box = box; }

        /// <summary>
        /// Offset is internal and read-only here, while AvalonEdit's Caret.Offset is public and
        /// settable.
        /// </summary>
        internal int Offset => box.CaretIndex;

        public event EventHandler PositionChanged;

        internal void OnPositionChanged() => PositionChanged?.Invoke(this, EventArgs.Empty);
    }
}

namespace ICSharpCode.AvalonEdit.Rendering
{
    /// <summary>The shown lines; VisualLinesChanged is raised when the view scrolls or resizes.</summary>
    public class TextView
    {
        public event EventHandler VisualLinesChanged;

        internal void OnVisualLinesChanged() => VisualLinesChanged?.Invoke(this, EventArgs.Empty);
    }
}
