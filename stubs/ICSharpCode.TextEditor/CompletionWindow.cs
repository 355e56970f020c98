// Small working replacement for the ICSharpCode.TextEditor library (not served): the completion
// list that opens below the caret, narrows to the typed text and inserts the chosen item, with
// only the members 022 XSqlModelGenerator calls. Own code, on Windows Forms.
using System;
using System.Drawing;
using System.Windows.Forms;
using ICSharpCode.TextEditor.Document;

namespace ICSharpCode.TextEditor.Gui.CompletionWindow
{
    public enum CompletionDataProviderKeyResult
    {
        /// <summary>The key is typed and narrows the list.</summary>
        NormalKey,
        /// <summary>The key is typed and the list stays as it is.</summary>
        BeforeStartKey,
        /// <summary>The key inserts the selected item.</summary>
        InsertionKey
    }

    public interface ICompletionData
    {
        string Text { get; }
        string Description { get; }
        int ImageIndex { get; }
        bool InsertAction(TextArea textArea, char ch);
    }

    public class DefaultCompletionData : ICompletionData
    {
        public DefaultCompletionData(string text, int imageIndex) : this(text, null, imageIndex) { }
        public DefaultCompletionData(string text, string description, int imageIndex)
        {
            Text = text; Description = description; ImageIndex = imageIndex;
        }
        public string Text { get; set; }
        public string Description { get; }
        public int ImageIndex { get; }

        /// <summary>Inserts the text at the caret; true would mean the key is consumed.</summary>
        public virtual bool InsertAction(TextArea textArea, char ch)
        {
            textArea.InsertString(Text);
            return false;
        }
        public override string ToString() { return Text; }
    }

    public interface ICompletionDataProvider
    {
        ImageList ImageList { get; }
        string PreSelection { get; }
        int DefaultIndex { get; }
        CompletionDataProviderKeyResult ProcessKey(char key);
        bool InsertAction(ICompletionData data, TextArea textArea, int insertionOffset, char key);
        ICompletionData[] GenerateCompletionData(string fileName, TextArea textArea, char charTyped);
    }

    /// <summary>
    /// A list shown inside the text area below the caret; the text area keeps the keyboard. The
    /// text typed between StartOffset and EndOffset selects the first item starting with it.
    /// </summary>
    public class CodeCompletionWindow : IDisposable
    {
        readonly ICompletionDataProvider provider;
        readonly TextArea area;
        readonly ListBox list = new ListBox { DrawMode = DrawMode.OwnerDrawFixed, TabStop = false, IntegralHeight = false };
        bool closed, chosen;

        public int StartOffset { get; set; }
        public int EndOffset { get; set; }
        public event EventHandler Closed;

        CodeCompletionWindow(ICompletionDataProvider provider, ICompletionData[] data, TextArea area)
        {
            this.provider = provider;
            this.area = area;
            StartOffset = EndOffset = area.Caret.Offset + 1; // after the key that opened it
            list.Items.AddRange(data);
            list.ItemHeight = Math.Max(16, area.Font.Height + 2);
            list.Size = new Size(260, Math.Min(data.Length, 8) * list.ItemHeight + 4);
            list.Location = area.CaretPoint();
            list.DrawItem += DrawItem;
            list.MouseDoubleClick += (s, e) => InsertSelectedItem('\0');
            list.MouseUp += (s, e) => area.Focus();
            int index = provider.PreSelection == null ? provider.DefaultIndex : list.FindString(provider.PreSelection);
            list.SelectedIndex = Math.Max(0, Math.Min(index, data.Length - 1));
            area.Document.DocumentChanged += DocumentChanged;
            area.Caret.PositionChanged += CaretChanged;
            area.DialogKeyFilter += DialogKey;
            area.Controls.Add(list);
            list.BringToFront();
        }

        public static CodeCompletionWindow ShowCompletionWindow(Form parent, TextEditorControl control, string fileName, ICompletionDataProvider provider, char firstChar, bool showDeclarationWindow, bool fixedListViewWidth)
        {
            var area = control.ActiveTextAreaControl.TextArea;
            var data = provider.GenerateCompletionData(fileName, area, firstChar);
            if (data == null || data.Length == 0) return null;
            return new CodeCompletionWindow(provider, data, area);
        }

        public ICompletionData SelectedCompletionData { get { return list.SelectedItem as ICompletionData; } }

        void DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index < 0) return;
            var item = (ICompletionData)list.Items[e.Index];
            var images = provider.ImageList;
            if (images != null && item.ImageIndex >= 0 && item.ImageIndex < images.Images.Count)
                e.Graphics.DrawImage(images.Images[item.ImageIndex], e.Bounds.Left + 1, e.Bounds.Top + 1, 14, 14);
            TextRenderer.DrawText(e.Graphics, item.Text, e.Font, new Point(e.Bounds.Left + 18, e.Bounds.Top + 1), e.ForeColor, TextFormatFlags.NoPrefix);
        }

        void DocumentChanged(object sender, DocumentEventArgs e)
        {
            if (e.Offset >= StartOffset && e.Offset <= EndOffset)
                EndOffset = Math.Max(StartOffset, EndOffset - e.Length) + e.Text.Length;
        }

        void CaretChanged(object sender, EventArgs e)
        {
            int offset = area.Caret.Offset;
            if (offset < StartOffset || offset > EndOffset) { Close(); return; }
            string typed = area.Document.GetText(StartOffset, offset - StartOffset);
            int index = typed.Length == 0 ? -1 : list.FindString(typed);
            if (index >= 0) list.SelectedIndex = index;
            chosen = index >= 0;
        }

        bool DialogKey(Keys key)
        {
            switch (key)
            {
                case Keys.Up: case Keys.Down: case Keys.PageUp: case Keys.PageDown:
                    int step = key == Keys.Up ? -1 : key == Keys.Down ? 1 : key == Keys.PageUp ? -8 : 8;
                    list.SelectedIndex = Math.Max(0, Math.Min(list.Items.Count - 1, list.SelectedIndex + step));
                    chosen = true;
                    return true;
                case Keys.Enter: case Keys.Tab:
                    InsertSelectedItem('\n');
                    return true;
                case Keys.Escape:
                    Close();
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Called with each typed char; true means the char is consumed. An insertion key inserts the
        /// item only once one is chosen, by typing its start or with the arrow keys; before that it
        /// closes the list and is typed as it is (so "&lt;/" stays "&lt;/").
        /// </summary>
        public bool ProcessKeyEvent(char ch)
        {
            if (provider.ProcessKey(ch) != CompletionDataProviderKeyResult.InsertionKey)
                return false;
            if (chosen)
                return InsertSelectedItem(ch);
            Close();
            return false;
        }

        bool InsertSelectedItem(char ch)
        {
            var data = SelectedCompletionData;
            bool result = false;
            if (data != null && !closed)
            {
                if (EndOffset > StartOffset) area.Document.Remove(StartOffset, EndOffset - StartOffset);
                result = provider.InsertAction(data, area, StartOffset, ch);
            }
            Close();
            return result;
        }

        public void Close()
        {
            if (closed) return;
            closed = true;
            area.Document.DocumentChanged -= DocumentChanged;
            area.Caret.PositionChanged -= CaretChanged;
            area.DialogKeyFilter -= DialogKey;
            area.Controls.Remove(list);
            area.Focus();
            Closed?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Close();
            list.Dispose();
        }
    }
}
