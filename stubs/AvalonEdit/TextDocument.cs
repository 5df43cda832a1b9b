// Stand-in for AvalonEdit's ICSharpCode.AvalonEdit.Document (not served here): the editor's text and its
// lines. A line keeps its object while the document changes, so callers may compare lines by reference.
using System;
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>A range of a document's text.</summary>
    public interface ISegment
    {
        int Offset { get; }
        int Length { get; }
    }

    /// <summary>One line: where it starts and its length without the line break.</summary>
    public sealed class DocumentLine : ISegment
    {
        internal TextDocument document;
        internal int index;

        public int Offset { get; internal set; }
        public int Length { get; internal set; }
        public DocumentLine NextLine => index + 1 < document.lines.Count ? document.lines[index + 1] : null;
    }

    /// <summary>
    /// The text; TextChanged is raised after each change, or once at EndUpdate for the changes made
    /// between BeginUpdate and EndUpdate.
    /// </summary>
    public class TextDocument
    {
        private static readonly char[] breaks = { '\r', '\n' };
        private string text;
        internal readonly List<DocumentLine> lines = new List<DocumentLine>();
        private int updates;
        private bool changed;

        public TextDocument() : this("") { }

        public TextDocument(string text) { SetText(text ?? ""); }

        public event EventHandler TextChanged;

        public string Text { get { return text; } set { Replace(0, text.Length, value ?? ""); } }

        public int TextLength => text.Length;

        public DocumentLine GetLineByOffset(int offset)
        {
            if (offset < 0 || offset > text.Length) throw new ArgumentOutOfRangeException(nameof(offset));
            int lo = 0, hi = lines.Count - 1;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (lines[mid].Offset <= offset) lo = mid; else hi = mid - 1;
            }
            return lines[lo];
        }

        /// <summary>Line and column count from 1; both are kept inside the document.</summary>
        public int GetOffset(int line, int column)
        {
            var l = lines[Math.Max(1, Math.Min(line, lines.Count)) - 1];
            return l.Offset + Math.Max(0, Math.Min(column - 1, l.Length));
        }

        public string GetText(int offset, int length) => text.Substring(offset, length);

        public void Insert(int offset, string s) => Replace(offset, 0, s);

        public void Remove(int offset, int length) => Replace(offset, length, "");

        public void Replace(ISegment segment, string s) => Replace(segment.Offset, segment.Length, s);

        private void Replace(int offset, int length, string s)
        {
            if (offset < 0 || length < 0 || offset + length > text.Length) throw new ArgumentOutOfRangeException(nameof(offset));
            SetText(text.Substring(0, offset) + s + text.Substring(offset + length));
        }

        public void BeginUpdate() => updates++;

        public void EndUpdate()
        {
            if (--updates == 0 && changed) OnChanged();
        }

        private void SetText(string value)
        {
            text = value;
            int start = 0, n = 0;
            while (true)
            {
                int br = text.IndexOfAny(breaks, start);
                if (n == lines.Count) lines.Add(new DocumentLine { document = this, index = n });
                lines[n].Offset = start;
                lines[n++].Length = (br < 0 ? text.Length : br) - start;
                if (br < 0) break;
                start = br + (text[br] == '\r' && br + 1 < text.Length && text[br + 1] == '\n' ? 2 : 1);
            }
            lines.RemoveRange(n, lines.Count - n);
            changed = true;
            if (updates == 0) OnChanged();
        }

        private void OnChanged()
        {
            changed = false;
            TextChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
