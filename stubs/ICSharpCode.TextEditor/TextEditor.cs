// Small working replacement for the ICSharpCode.TextEditor library (not served): an editor
// control on Windows Forms that edits text, keeps a caret by offset and line/column, shows and
// toggles folded XML elements, with only the members 022 XSqlModelGenerator calls. Own code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ICSharpCode.TextEditor.Document;

namespace ICSharpCode.TextEditor
{
    /// <summary>Column and line, both 0-based.</summary>
    public struct TextLocation
    {
        public TextLocation(int column, int line) { Column = column; Line = line; }
        public int Column { get; set; }
        public int Line { get; set; }
        public override string ToString() { return "(Line " + Line + ", Col " + Column + ")"; }
    }

    /// <summary>Returns true when the key is handled and must not be typed.</summary>
    public delegate bool KeyEventHandler(char ch);

    public class Caret
    {
        readonly TextArea area;
        int offset;
        internal Caret(TextArea area) { this.area = area; }

        public event EventHandler PositionChanged;

        public int Offset
        {
            get { return offset; }
            set
            {
                offset = Math.Max(0, Math.Min(value, area.Document.TextLength));
                // A caret inside a folded element opens it.
                foreach (var m in area.Document.FoldingManager.FoldMarker)
                    if (m.IsFolded && offset > m.Offset && offset < m.Offset + m.Length) m.IsFolded = false;
                PositionChanged?.Invoke(this, EventArgs.Empty);
                area.Invalidate();
            }
        }

        public TextLocation Position
        {
            get { return area.Document.OffsetToPosition(offset); }
            set { Offset = area.Document.PositionToOffset(value); }
        }
        public int Line { get { return Position.Line; } }
        public int Column { get { return Position.Column; } }

        internal void Moved(DocumentEventArgs e)
        {
            // Text inserted or removed before the caret moves it; text inserted at it does not.
            if (e.Offset < offset) offset = Math.Max(e.Offset, offset - e.Length) + (offset >= e.Offset + e.Length ? e.Text.Length : 0);
            offset = Math.Min(offset, area.Document.TextLength);
        }
    }

    public class TextArea : Control
    {
        const int Gutter = 14;
        readonly TextEditorControl editor;
        readonly VScrollBar scroll = new VScrollBar { Dock = DockStyle.Right, SmallChange = 1 };
        List<int> visible = new List<int>();

        internal TextArea(TextEditorControl editor)
        {
            this.editor = editor;
            Caret = new Caret(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.Selectable, true);
            Cursor = Cursors.IBeam;
            Controls.Add(scroll);
            scroll.ValueChanged += (s, e) => Invalidate();
        }

        public IDocument Document { get { return editor.Document; } }
        public Caret Caret { get; }
        public TextEditorControl MotherTextEditorControl { get { return editor; } }
        public event KeyEventHandler KeyEventHandler;
        /// <summary>Sees the editing keys first (the completion list uses it); true consumes the key.</summary>
        internal event Func<Keys, bool> DialogKeyFilter;

        int LineHeight { get { return editor.TextEditorProperties.Font.Height; } }

        public void InsertString(string text)
        {
            int offset = Caret.Offset;
            Document.Insert(offset, text);
            Caret.Offset = offset + text.Length;
        }

        internal void Refold()
        {
            visible = new List<int>();
            for (int line = 0; line < Document.TotalNumberOfLines; line++)
                if (!Document.FoldingManager.IsLineHidden(line)) visible.Add(line);
            int rows = Math.Max(1, ClientSize.Height / LineHeight);
            scroll.LargeChange = rows;
            scroll.Maximum = Math.Max(0, visible.Count - 1);
            Invalidate();
        }

        static string Expand(string text)
        {
            // Each tab becomes four spaces wherever it stands, so text after a tab does not line
            // up on tab stops. The library uses its TabIndent setting and advances to the next
            // stop.
            return text.Replace("\t", "    ");
        }

        /// <summary>The x of a column; text is drawn and the caret shown there.</summary>
        int ColumnX(string line, int column)
        {
            // Mono measures no trailing white space, so a mark after the text is measured and taken off.
            var font = editor.TextEditorProperties.Font;
            var flags = TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix;
            return Gutter + TextRenderer.MeasureText(Expand(line.Substring(0, Math.Min(column, line.Length))) + "|", font, Size.Empty, flags).Width
                - TextRenderer.MeasureText("|", font, Size.Empty, flags).Width;
        }

        string LineText(int line)
        {
            var seg = Document.GetLineSegment(line);
            return Document.GetText(seg.Offset, seg.Length);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (visible.Count == 0 || visible[visible.Count - 1] >= Document.TotalNumberOfLines) Refold();
            var def = Document.HighlightingStrategy.GetColorFor("Default");
            var markup = Document.HighlightingStrategy.GetColorFor("Markup");
            var font = editor.TextEditorProperties.Font;
            e.Graphics.Clear(def.BackgroundColor.IsEmpty ? BackColor : def.BackgroundColor);
            var flags = TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix;
            int caretLine = Caret.Line;
            for (int i = scroll.Value, y = 0; i < visible.Count && y < ClientSize.Height; i++, y += LineHeight)
            {
                int line = visible[i];
                string text = LineText(line);
                var marker = Document.FoldingManager.FoldMarker.Find(m => m.StartLine == line);
                if (marker != null)
                {
                    e.Graphics.DrawRectangle(Pens.Gray, 2, y + LineHeight / 2 - 4, 8, 8);
                    e.Graphics.DrawLine(Pens.Black, 4, y + LineHeight / 2, 8, y + LineHeight / 2);
                    if (marker.IsFolded) e.Graphics.DrawLine(Pens.Black, 6, y + LineHeight / 2 - 2, 6, y + LineHeight / 2 + 2);
                }
                // Markup ('<' to '>') in its own colour, the rest in the default colour.
                int x = Gutter, start = 0;
                for (int p = 0; p <= text.Length; p++)
                {
                    bool boundary = p == text.Length || (markup != null && (text[p] == '<' || (p > 0 && text[p - 1] == '>')));
                    if (!boundary || p == start) continue;
                    string part = Expand(text.Substring(start, p - start));
                    bool isMarkup = markup != null && part.StartsWith("<");
                    TextRenderer.DrawText(e.Graphics, part, font, new Point(x, y), isMarkup ? markup.Color : def.Color, flags);
                    x = ColumnX(text, p);
                    start = p;
                }
                if (marker != null && marker.IsFolded)
                    TextRenderer.DrawText(e.Graphics, " [...]", font, new Point(x, y), Color.Gray, flags);
                if (line == caretLine && Focused)
                {
                    int cx = ColumnX(text, Caret.Column);
                    e.Graphics.DrawLine(Pens.Black, cx, y, cx, y + LineHeight - 1);
                }
            }
        }

        protected override void OnResize(EventArgs e) { base.OnResize(e); Refold(); }
        protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); Invalidate(); }
        protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); Invalidate(); }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // The view moves three lines per wheel event, whatever the delta or the system
            // setting. The library scrolls by SystemInformation.MouseWheelScrollLines.
            scroll.Value = Math.Max(0, Math.Min(scroll.Maximum, scroll.Value - Math.Sign(e.Delta) * 3));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            int i = scroll.Value + e.Y / LineHeight;
            if (i >= visible.Count) i = visible.Count - 1;
            if (i < 0) return;
            int line = visible[i];
            var marker = Document.FoldingManager.FoldMarker.Find(m => m.StartLine == line);
            if (e.X < Gutter && marker != null)
            {
                marker.IsFolded = !marker.IsFolded;
                Refold();
                return;
            }
            string text = LineText(line);
            int column = 0;
            while (column < text.Length && (ColumnX(text, column) + ColumnX(text, column + 1)) / 2 < e.X) column++;
            Caret.Position = new TextLocation(column, line);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right: case Keys.Tab: case Keys.Enter: case Keys.Escape:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        /// <summary>Every character goes to the editor while it has the focus, none to a menu mnemonic.</summary>
        protected override bool IsInputChar(char charCode) { return true; }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            // Tab arrives here as the '\t' char and is typed as it is. The library's Tab action
            // inserts indentation according to its settings or indents the selected lines.
            if (e.KeyChar < ' ' && e.KeyChar != '\t' || editor.IsReadOnly) return;
            e.Handled = true;
            if (KeyEventHandler != null && KeyEventHandler(e.KeyChar)) return;
            InsertString(e.KeyChar.ToString());
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (DialogKeyFilter != null && DialogKeyFilter(e.KeyCode)) { e.Handled = true; e.SuppressKeyPress = true; return; }
            var doc = Document;
            var pos = Caret.Position;
            int offset = Caret.Offset;
            int row = Math.Max(0, visible.IndexOf(pos.Line));
            int page = Math.Max(1, ClientSize.Height / LineHeight);
            // There is no selection, clipboard, undo or word-wise movement, so Shift and Ctrl are
            // ignored on the arrow keys and only Home and End read Ctrl. The library's text area
            // handles all of these.
            switch (e.KeyCode)
            {
                case Keys.Left:
                    if (offset > 0) Caret.Offset = pos.Column == 0 && pos.Line > 0 ? doc.PositionToOffset(new TextLocation(int.MaxValue, pos.Line - 1)) : offset - 1;
                    break;
                case Keys.Right:
                    var seg = doc.GetLineSegment(pos.Line);
                    Caret.Offset = pos.Column >= seg.Length ? offset + seg.DelimiterLength : offset + 1;
                    break;
                case Keys.Up: case Keys.Down: case Keys.PageUp: case Keys.PageDown:
                    int step = e.KeyCode == Keys.Up ? -1 : e.KeyCode == Keys.Down ? 1 : e.KeyCode == Keys.PageUp ? -page : page;
                    row = Math.Max(0, Math.Min(visible.Count - 1, row + step));
                    Caret.Position = new TextLocation(pos.Column, visible[row]);
                    break;
                case Keys.Home:
                    Caret.Offset = e.Control ? 0 : doc.PositionToOffset(new TextLocation(0, pos.Line));
                    break;
                case Keys.End:
                    Caret.Offset = e.Control ? doc.TextLength : doc.PositionToOffset(new TextLocation(int.MaxValue, pos.Line));
                    break;
                case Keys.Back:
                    if (editor.IsReadOnly || offset == 0) return;
                    int back = pos.Column == 0 ? doc.GetLineSegment(pos.Line - 1).DelimiterLength : 1;
                    doc.Remove(offset - back, back);
                    Caret.Offset = offset - back;
                    break;
                case Keys.Delete:
                    if (editor.IsReadOnly || offset >= doc.TextLength) return;
                    var cur = doc.GetLineSegment(pos.Line);
                    doc.Remove(offset, pos.Column >= cur.Length ? cur.DelimiterLength : 1);
                    break;
                // Enter always inserts "\r\n" and copies the current line's leading white space.
                // The library inserts the line terminator from its properties and then calls the
                // document's FormattingStrategy.FormatLine, which this stub never calls.
                case Keys.Enter:
                    if (editor.IsReadOnly) return;
                    // The new line keeps the indentation of the current one.
                    string text = LineText(pos.Line);
                    InsertString("\r\n" + text.Substring(0, text.Length - text.TrimStart().Length));
                    break;
                default:
                    return;
            }
            e.Handled = true;
            ScrollToCaret();
        }

        internal void ScrollToCaret()
        {
            Refold();
            int row = visible.IndexOf(Caret.Line);
            int rows = Math.Max(1, ClientSize.Height / LineHeight);
            if (row < scroll.Value) scroll.Value = row;
            else if (row >= scroll.Value + rows) scroll.Value = Math.Min(scroll.Maximum, row - rows + 1);
        }

        /// <summary>Screen point below the caret (where a completion list opens).</summary>
        internal Point CaretPoint()
        {
            var pos = Caret.Position;
            int row = Math.Max(0, visible.IndexOf(pos.Line) - scroll.Value);
            return new Point(ColumnX(LineText(pos.Line), pos.Column), (row + 1) * LineHeight);
        }
    }

    public class TextAreaControl : Panel
    {
        internal TextAreaControl(TextEditorControl editor)
        {
            TextArea = new TextArea(editor) { Dock = DockStyle.Fill };
            Controls.Add(TextArea);
        }
        public TextArea TextArea { get; }
        public Caret Caret { get { return TextArea.Caret; } }
    }

    public class TextEditorProperties
    {
        Font font = new Font(FontFamily.GenericMonospace, 10);
        /// <summary>A font that is not installed falls back to the monospace one of that size.</summary>
        public Font Font
        {
            get { return font; }
            set { font = value.Name == value.OriginalFontName ? value : new Font(FontFamily.GenericMonospace, value.Size); }
        }
    }

    public class TextEditorControl : UserControl
    {
        public TextEditorControl()
        {
            Document = new DefaultDocument();
            ActiveTextAreaControl = new TextAreaControl(this) { Dock = DockStyle.Fill };
            Controls.Add(ActiveTextAreaControl);
            Document.DocumentChanged += (s, e) =>
            {
                ActiveTextAreaControl.Caret.Moved(e);
                ActiveTextAreaControl.TextArea.Refold();
                OnTextChanged(EventArgs.Empty);
            };
            Document.FoldingManager.FoldingsChanged += (s, e) => ActiveTextAreaControl.TextArea.Refold();
        }

        public IDocument Document { get; }
        public TextAreaControl ActiveTextAreaControl { get; }
        public TextEditorProperties TextEditorProperties { get; } = new TextEditorProperties();
        /// <summary>
        /// This flag only stops keys typed into the text area; Insert, Remove and Replace on the
        /// document still change it. In the library the property sets Document.ReadOnly, which
        /// makes those document calls do nothing.
        /// </summary>
        public bool IsReadOnly { get; set; }
        /// <summary>
        /// The value is only stored and no ruler is drawn, whereas the library draws the vertical
        /// ruler when it is true.
        /// </summary>
        public bool ShowVRuler { get; set; }

        public override string Text
        {
            get { return Document.TextContent; }
            set { Document.TextContent = value; }
        }

        /// <summary>Sets the highlighting by name ("C#", "XSQL", ...).</summary>
        public void SetHighlighting(string name)
        {
            Document.HighlightingStrategy = HighlightingStrategyFactory.CreateHighlightingStrategy(name);
            ActiveTextAreaControl.TextArea.Invalidate();
        }
    }
}

namespace ICSharpCode.TextEditor.Actions
{
    /// <summary>Folds all markers when none is folded, else opens all.</summary>
    public class ToggleAllFoldings
    {
        public void Execute(TextArea textArea)
        {
            var markers = textArea.Document.FoldingManager.FoldMarker;
            bool fold = !markers.Exists(m => m.IsFolded);
            foreach (var m in markers) m.IsFolded = fold;
            textArea.Refold();
        }
    }
}
