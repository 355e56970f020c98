// Small working replacement for the ICSharpCode.TextEditor library (not served): the text
// document, line positions, folding, formatting and highlighting colours, with only the members
// 022 XSqlModelGenerator calls. Own code, on Windows Forms.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;

namespace ICSharpCode.TextEditor.Document
{
    /// <summary>
    /// LineSegment is a struct here, so each GetLineSegment call returns a copy holding only
    /// offset, length and delimiter length. In the library LineSegment is a class that also carries
    /// its line number and highlighting words.
    /// </summary>
    public struct LineSegment
    {
        public int Offset, Length, DelimiterLength;
    }

    public class LineCountChangeEventArgs : EventArgs
    {
        public LineCountChangeEventArgs(int lineStart, int linesMoved) { LineStart = lineStart; LinesMoved = linesMoved; }
        public int LineStart { get; }
        public int LinesMoved { get; }
    }

    /// <summary>A change: Length chars removed at Offset, then Text inserted there.</summary>
    public class DocumentEventArgs : EventArgs
    {
        public int Offset, Length;
        public string Text;
    }

    public interface IDocument
    {
        string TextContent { get; set; }
        int TextLength { get; }
        char GetCharAt(int offset);
        string GetText(int offset, int length);
        void Insert(int offset, string text);
        void Remove(int offset, int length);
        void Replace(int offset, int length, string text);
        int TotalNumberOfLines { get; }
        IList<LineSegment> LineSegmentCollection { get; }
        LineSegment GetLineSegment(int line);
        int GetLineNumberForOffset(int offset);
        TextLocation OffsetToPosition(int offset);
        int PositionToOffset(TextLocation p);
        FoldingManager FoldingManager { get; }
        IFormattingStrategy FormattingStrategy { get; set; }
        IHighlightingStrategy HighlightingStrategy { get; set; }
        event EventHandler<LineCountChangeEventArgs> LineCountChanged;
        event EventHandler<DocumentEventArgs> DocumentChanged;
    }

    public class DefaultDocument : IDocument
    {
        readonly StringBuilder text = new StringBuilder();
        readonly List<LineSegment> lines = new List<LineSegment>();

        public DefaultDocument()
        {
            FoldingManager = new FoldingManager(this);
            HighlightingStrategy = new DefaultHighlightingStrategy("Default");
            SplitLines();
        }

        public event EventHandler<LineCountChangeEventArgs> LineCountChanged;
        public event EventHandler<DocumentEventArgs> DocumentChanged;
        public FoldingManager FoldingManager { get; }
        public IFormattingStrategy FormattingStrategy { get; set; }
        public IHighlightingStrategy HighlightingStrategy { get; set; }

        public string TextContent
        {
            get { return text.ToString(); }
            set { Replace(0, text.Length, value ?? ""); }
        }
        public int TextLength { get { return text.Length; } }
        public char GetCharAt(int offset) { return text[offset]; }
        public string GetText(int offset, int length) { return text.ToString(offset, length); }
        public void Insert(int offset, string s) { Replace(offset, 0, s); }
        public void Remove(int offset, int length) { Replace(offset, length, ""); }

        /// <summary>
        /// Unlike the library's DefaultDocument, no undo step is recorded and no
        /// DocumentAboutToBeChanged event is raised. The whole line table is rebuilt from the text
        /// on every change.
        /// </summary>
        public void Replace(int offset, int length, string s)
        {
            int before = lines.Count;
            text.Remove(offset, length).Insert(offset, s);
            SplitLines();
            DocumentChanged?.Invoke(this, new DocumentEventArgs { Offset = offset, Length = length, Text = s });
            if (lines.Count != before)
                LineCountChanged?.Invoke(this, new LineCountChangeEventArgs(GetLineNumberForOffset(offset), lines.Count - before));
        }

        void SplitLines()
        {
            lines.Clear();
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                // Only '\n' ends a line here, and a '\r' just before it is counted into the
                // delimiter. A lone '\r' stays inside the line, whereas the library's line manager
                // also treats a lone '\r' as a line break.
                if (text[i] != '\n') continue;
                int delim = i > start && text[i - 1] == '\r' ? 2 : 1;
                lines.Add(new LineSegment { Offset = start, Length = i + 1 - start - delim, DelimiterLength = delim });
                start = i + 1;
            }
            lines.Add(new LineSegment { Offset = start, Length = text.Length - start });
        }

        public int TotalNumberOfLines { get { return lines.Count; } }
        public IList<LineSegment> LineSegmentCollection { get { return lines.AsReadOnly(); } }
        public LineSegment GetLineSegment(int line) { return lines[line]; }

        public int GetLineNumberForOffset(int offset)
        {
            for (int i = lines.Count - 1; i > 0; i--)
                if (offset >= lines[i].Offset) return i;
            return 0;
        }

        public TextLocation OffsetToPosition(int offset)
        {
            int line = GetLineNumberForOffset(offset);
            return new TextLocation(offset - lines[line].Offset, line);
        }

        /// <summary>Line and column are clamped into the document.</summary>
        public int PositionToOffset(TextLocation p)
        {
            // For a line at or past TotalNumberOfLines, the library's PositionToOffset returns 0
            // instead of clamping to the last line.
            var seg = lines[Math.Max(0, Math.Min(p.Line, lines.Count - 1))];
            return seg.Offset + Math.Max(0, Math.Min(p.Column, seg.Length));
        }
    }

    public class FoldMarker
    {
        public FoldMarker(IDocument document, int startLine, int startColumn, int endLine, int endColumn)
        {
            Offset = document.PositionToOffset(new TextLocation(startColumn, startLine));
            Length = document.PositionToOffset(new TextLocation(endColumn, endLine)) - Offset;
            StartLine = startLine;
            EndLine = endLine;
        }
        public int Offset { get; }
        public int Length { get; }
        public int StartLine { get; }
        public int EndLine { get; }
        public bool IsFolded { get; set; }
    }

    public interface IFoldingStrategy
    {
        /// <summary>null keeps the markers there are (e.g. while the text does not parse).</summary>
        List<FoldMarker> GenerateFoldMarkers(IDocument document, string fileName, object parseInformation);
    }

    public class FoldingManager
    {
        readonly IDocument document;
        internal FoldingManager(IDocument document) { this.document = document; }

        public IFoldingStrategy FoldingStrategy { get; set; }
        public List<FoldMarker> FoldMarker { get; private set; } = new List<FoldMarker>();
        public event EventHandler FoldingsChanged;

        /// <summary>Builds the markers anew; a marker at the same offset stays folded.</summary>
        public void UpdateFoldings(string fileName, object parseInfo)
        {
            var markers = FoldingStrategy?.GenerateFoldMarkers(document, fileName, parseInfo);
            if (markers == null) return;
            foreach (var m in markers)
                m.IsFolded = FoldMarker.Exists(o => o.IsFolded && o.Offset == m.Offset);
            FoldMarker = markers;
            FoldingsChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLineHidden(int line)
        {
            return FoldMarker.Exists(m => m.IsFolded && m.StartLine < line && line <= m.EndLine);
        }
    }

    public interface IFormattingStrategy
    {
        void IndentLines(TextArea textArea, int begin, int end);
    }

    public class HighlightColor
    {
        public HighlightColor(Color color, Color backgroundcolor, bool bold, bool italic)
        {
            Color = color; BackgroundColor = backgroundcolor; Bold = bold; Italic = italic;
        }
        public Color Color { get; }
        public Color BackgroundColor { get; }
        public bool Bold { get; }
        public bool Italic { get; }
    }

    public interface IHighlightingStrategy
    {
        string Name { get; }
        HighlightColor GetColorFor(string name);
    }

    /// <summary>
    /// Named colours: "Default" is text and background; "Markup" is used for XML markup (tags)
    /// in the XML-like modes (XSQL, XML).
    /// </summary>
    public class DefaultHighlightingStrategy : IHighlightingStrategy
    {
        readonly Dictionary<string, HighlightColor> colors = new Dictionary<string, HighlightColor>();
        public DefaultHighlightingStrategy(string name)
        {
            Name = name;
            colors["Default"] = new HighlightColor(SystemColors.WindowText, SystemColors.Window, false, false);
            if (name == "XSQL" || name == "XML")
                colors["Markup"] = new HighlightColor(Color.Blue, Color.Empty, false, false);
        }
        public string Name { get; }
        public void SetColorFor(string name, HighlightColor color) { colors[name] = color; }
        /// <summary>
        /// An unknown name gives null in this stub, while the library's strategy falls back to its
        /// default text colour.
        /// </summary>
        public HighlightColor GetColorFor(string name)
        {
            HighlightColor c;
            return colors.TryGetValue(name, out c) ? c : null;
        }
    }

    public static class HighlightingStrategyFactory
    {
        public static IHighlightingStrategy CreateHighlightingStrategy(string name)
        {
            // Any name builds a fresh strategy with only the colours set in its constructor and no
            // syntax rules. The library looks the name up among its loaded syntax definitions and
            // falls back to its default highlighting when none matches.
            return new DefaultHighlightingStrategy(name);
        }
    }
}

namespace ICSharpCode.XmlEditor
{
    using ICSharpCode.TextEditor;
    using ICSharpCode.TextEditor.Document;

    /// <summary>Folds every XML element that spans more than one line.</summary>
    public class XmlFoldingStrategy : IFoldingStrategy
    {
        public List<FoldMarker> GenerateFoldMarkers(IDocument document, string fileName, object parseInformation)
        {
            var markers = new List<FoldMarker>();
            var open = new Stack<TextLocation>();
            try
            {
                using (var reader = new XmlTextReader(new StringReader(document.TextContent)) { XmlResolver = null, DtdProcessing = DtdProcessing.Ignore })
                {
                    while (reader.Read())
                    {
                        // LinePosition points at the name; the '<' is one before it (1-based).
                        if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                            open.Push(new TextLocation(reader.LinePosition - 2, reader.LineNumber - 1));
                        else if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            var start = open.Pop();
                            int endLine = reader.LineNumber - 1;
                            if (endLine > start.Line)
                                markers.Add(new FoldMarker(document, start.Line, start.Column, endLine, reader.LinePosition + reader.Name.Length));
                        }
                    }
                }
            }
            catch (XmlException)
            {
                return null;
            }
            markers.Sort((a, b) => a.Offset.CompareTo(b.Offset));
            return markers;
        }
    }
}

namespace ICSharpCode.SharpDevelop.DefaultEditor
{
    using ICSharpCode.TextEditor;
    using ICSharpCode.TextEditor.Document;

    /// <summary>
    /// Indents each line by one tab per open element; the lines of a CDATA section sit one level
    /// deeper than its markers. Comments, CDATA text and quoted attribute values are not parsed.
    /// </summary>
    public class XmlFormattingStrategy : IFormattingStrategy
    {
        public void IndentLines(TextArea textArea, int begin, int end)
        {
            var doc = textArea.Document;
            end = Math.Min(end, doc.TotalNumberOfLines - 1);
            var result = new StringBuilder();
            int depth = 0;
            string mode = null; // null, "cdata", "comment", "tag", "pi"
            for (int line = 0; line <= end; line++)
            {
                var seg = doc.GetLineSegment(line);
                string text = doc.GetText(seg.Offset, seg.Length);
                string trimmed = text.Trim();
                int indent = depth - (mode == null && trimmed.StartsWith("</") || mode == "cdata" && trimmed.StartsWith("]]>") ? 1 : 0);
                if (line >= begin && mode != "comment")
                    text = trimmed.Length == 0 ? "" : new string('\t', Math.Max(0, indent)) + trimmed;
                result.Append(text).Append(doc.GetText(seg.Offset + seg.Length, seg.DelimiterLength));
                for (int i = 0; i < trimmed.Length; i++)
                {
                    string rest = trimmed.Substring(i);
                    if (mode == "cdata") { if (rest.StartsWith("]]>")) { mode = null; depth--; i += 2; } }
                    else if (mode == "comment") { if (rest.StartsWith("-->")) { mode = null; i += 2; } }
                    else if (mode == "pi") { if (rest.StartsWith("?>")) { mode = null; i++; } }
                    else if (mode == "tag")
                    {
                        if (trimmed[i] == '"' || trimmed[i] == '\'') { int q = trimmed.IndexOf(trimmed[i], i + 1); i = q < 0 ? trimmed.Length : q; }
                        else if (rest.StartsWith("/>")) { mode = null; depth--; i++; }
                        else if (trimmed[i] == '>') mode = null;
                    }
                    else if (rest.StartsWith("<![CDATA[")) { mode = "cdata"; depth++; i += 8; }
                    else if (rest.StartsWith("<!--")) { mode = "comment"; i += 3; }
                    else if (rest.StartsWith("<?")) { mode = "pi"; i++; }
                    else if (rest.StartsWith("</")) { depth--; i = Math.Max(i, trimmed.IndexOf('>', i)); if (i < 0) i = trimmed.Length; }
                    else if (trimmed[i] == '<') { mode = "tag"; depth++; }
                }
            }
            var lastLine = doc.GetLineSegment(end);
            int done = lastLine.Offset + lastLine.Length + lastLine.DelimiterLength;
            result.Append(doc.GetText(done, doc.TextLength - done));
            if (result.ToString() != doc.TextContent) doc.TextContent = result.ToString();
        }
    }
}
