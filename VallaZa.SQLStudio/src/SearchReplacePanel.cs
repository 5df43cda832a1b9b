/*
 * Adds keyboard find and replace to an AvalonEdit editor through its PreviewKeyDown event. Ctrl+F
 * and Ctrl+H ask for the search text, F3 reuses it, and all of them share one captured string per
 * editor.
 */
namespace VallaZa.SQLStudio
{
    using System;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Input;
    using ICSharpCode.AvalonEdit;
    using VallaZa.Wpf.Common.Controls;

    /// <summary>
    /// Find and replace for an editor: Ctrl+F asks for a text and selects its next match (F3 finds
    /// the next again), Ctrl+H asks for a text and its replacement and replaces every match. Matching
    /// ignores case.
    /// </summary>
    public static class SearchReplacePanel
    {
        public static void Install(TextEditor editor)
        {
            // This lives in the closure, so each installed editor keeps its own last search text.
            string find = null;
            editor.PreviewKeyDown += (s, e) =>
            {
                bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                var owner = Window.GetWindow(editor);
                if (ctrl && (e.Key == Key.F || e.Key == Key.H))
                {
                    // A null answer keeps the previous search text.
                    find = InputDialog.Open(owner, e.Key == Key.F ? "Find" : "Replace", "Find what") ?? find;
                    if (e.Key == Key.H && !string.IsNullOrEmpty(find))
                    {
                        var replace = InputDialog.Open(owner, "Replace", "Replace with");
                        // Escaping the search text and doubling $ in the replacement make both
                        // literal, so a replacement of $1 is inserted as written.
                        if (replace != null)
                            editor.Document.Text = Regex.Replace(editor.Document.Text, Regex.Escape(find), replace.Replace("$", "$$"), RegexOptions.IgnoreCase);
                        e.Handled = true;
                        return;
                    }
                }
                else if (e.Key != Key.F3)
                    return;
                e.Handled = true;
                if (string.IsNullOrEmpty(find))
                    return;
                var text = editor.Document.Text;
                // The search starts after the selection: with start 5 and length 3 it begins at
                // index 8, clamped to the text length.
                int at = text.IndexOf(find, Math.Min(editor.SelectionStart + editor.SelectionLength, text.Length), StringComparison.OrdinalIgnoreCase);
                // With no match after the selection, the search wraps to the start.
                if (at < 0)
                    at = text.IndexOf(find, StringComparison.OrdinalIgnoreCase);
                if (at >= 0)
                    editor.Select(at, find.Length);
            };
        }
    }
}
