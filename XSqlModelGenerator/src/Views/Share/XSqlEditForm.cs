/*
 * A WinForms editor for one XSql text file, built on an ICSharpCode text editor with XML folding,
 * formatting and highlighting. The constructor only styles the editor and prepares the folding
 * timer; InitPath must then be called to load a file, highlight, indent and fold it, and only
 * afterwards hook TextChanged so loading does not mark the document dirty. The first edit sets a
 * dirty flag that adds an asterisk to the title; a successful save writes the text back and clears
 * it. Closing with unsaved edits asks whether to save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.TextEditor.Document;
using ICSharpCode.XmlEditor;
using ICSharpCode.TextEditor.Actions;
using ICSharpCode.SharpDevelop.DefaultEditor;
using Garberex;
using System.IO;
using Garberex.Data.XSql;
using Garberex.Data;

namespace XSqlModelGenerator.Views.Share
{
    public partial class XSqlEditForm : FormBase
    {
        internal TableSetting Table;
        /// <summary>
        /// Base title captured before ResetChanged appends the file name, so each reset rebuilds
        /// the title from it instead of stacking suffixes.
        /// </summary>
        private string oldText;

        public XSqlEditForm()
        {
            InitializeComponent();
            // The same grey goes on the control, its text area control and the text area;
            // InnerInit gives the highlighter's Default colour this grey too.
            textEditorControl1.BackColor = Color.FromArgb(246, 246, 246);
            textEditorControl1.ActiveTextAreaControl.BackColor = Color.FromArgb(246, 246, 246);
            textEditorControl1.ActiveTextAreaControl.TextArea.BackColor = Color.FromArgb(246, 246, 246);

            textEditorControl1.TextEditorProperties.Font = new Font("YaHei Consolas Hybrid", 10);
            textEditorControl1.Document.FoldingManager.FoldingStrategy = new XmlFoldingStrategy();
            textEditorControl1.Document.FormattingStrategy = new XmlFormattingStrategy();
            // No file is loaded yet, so InitPath repeats this indenting through FormattingLines
            // after reading the text.
            textEditorControl1.Document.FormattingStrategy.IndentLines(textEditorControl1.ActiveTextAreaControl.TextArea, 0, textEditorControl1.Document.LineSegmentCollection.Count);
            textEditorControl1.Document.LineCountChanged += new EventHandler<LineCountChangeEventArgs>(Document_LineCountChanged);
            UpdateFoldingsTimer = new Timer();
            UpdateFoldingsTimer.Interval = 300;
            UpdateFoldingsTimer.Tick += new EventHandler(UpdateFoldingsTimer_Tick);

            oldText = Text;

        }

        #region ========= 自动折叠 Document_LineCountChanged 定时函数及 =========

        /// <summary>
        /// Debounces folding updates: changes only start it and the first tick stops it, so lines
        /// added at 0, 100 and 250 ms cause one update near 300 ms.
        /// </summary>
        private readonly Timer UpdateFoldingsTimer;

        void Document_LineCountChanged(object sender, LineCountChangeEventArgs e) {
            // Not restarting a running timer makes the update follow the first change of a burst,
            // not the last.
            if( !UpdateFoldingsTimer.Enabled ) UpdateFoldingsTimer.Start();
        }

        private void UpdateFoldingsTimer_Tick(object sender, EventArgs e) {
            UpdateFoldingsTimer.Stop();
            IDocument document = textEditorControl1.Document;
            document.FoldingManager.UpdateFoldings(null, null);
        }

        #endregion 自动折叠 Document_LineCountChanged 定时函数及

        /// <summary>
        /// True from the first edit after a load or save until the next successful save; it drives
        /// the title asterisk, saving and the close prompt.
        /// </summary>
        private bool _documentChanged = false;
        private void textEditorControl1_TextChanged(object sender, EventArgs e)
        {
            // The outer test skips the lock once dirty; the inner one keeps the asterisk from
            // being appended twice.
            if (_documentChanged) return;
            lock (this)
            {
                if (_documentChanged) return;
                _documentChanged = true;
                this.Text += " *";
            }
        }

        private void InnerInit(string codeName)
        {
            // Only a DefaultHighlightingStrategy gets its Default colour set to black on the
            // editor grey; other strategies are used as returned.
            IHighlightingStrategy strategy = HighlightingStrategyFactory.CreateHighlightingStrategy(codeName);
            DefaultHighlightingStrategy dhs = strategy as DefaultHighlightingStrategy;
            if (dhs != null)
                dhs.SetColorFor("Default", new HighlightColor(Color.Black, Color.FromArgb(246, 246, 246), false, false));
            textEditorControl1.Document.HighlightingStrategy = strategy;
        }

        private void ResetChanged()
        {
            _documentChanged = false;
            // For a file Orders.xsql the title becomes the base title plus " - Orders.xsql",
            // dropping any " *".
            Text = oldText + " - " + Path.GetFileName(FilePath);
        }

        private string FilePath;
        /// <summary>
        /// Removing TextChanged before adding it back keeps a repeated call from doubling the
        /// handler.
        /// </summary>
        public void InitPath(TableSetting table, string codePath)
        {
            FilePath = codePath;
            Table = table;
            ResetChanged();
            textEditorControl1.TextChanged -= new EventHandler(textEditorControl1_TextChanged);
            XmlKeyHandler = XmlCompletionKeyHandler.Attach(this, textEditorControl1);
            // Reads with Encoding.Default, the encoding the save handler writes with; a missing or
            // unreadable file throws to the caller.
            textEditorControl1.Text = File.ReadAllText(codePath, Encoding.Default);
            InnerInit("XSQL");
            // Indenting runs before foldings are built so the markers match the final text.
            FormattingLines();
            textEditorControl1.Document.FoldingManager.UpdateFoldings(null, null);
            new ToggleAllFoldings().Execute(textEditorControl1.ActiveTextAreaControl.TextArea);
            IList<FoldMarker> foldList = textEditorControl1.Document.FoldingManager.FoldMarker;
            // The Count check covers text with no fold markers; otherwise the first marker is
            // unfolded after the toggle so its contents show.
            if (foldList.Count > 0)
                foldList[0].IsFolded = false;
            // Subscribed only now, so the text changes made while loading and formatting leave the
            // dirty flag false.
            textEditorControl1.TextChanged += new EventHandler(textEditorControl1_TextChanged);
        }

        private void FormattingLines()
        {
            textEditorControl1.Document.FormattingStrategy.IndentLines(textEditorControl1.ActiveTextAreaControl.TextArea, 0, textEditorControl1.Document.LineSegmentCollection.Count);
        }

        private void formattingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FormattingLines();
            // Reindenting keeps the line count, so LineCountChanged would not start the timer; it
            // is started here instead.
            UpdateFoldingsTimer.Start();
        }

        private void toggleFoldingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Markers are rebuilt first so the toggle acts on folds matching the current text.
            textEditorControl1.Document.FoldingManager.UpdateFoldings(null, null);
            new ToggleAllFoldings().Execute(textEditorControl1.ActiveTextAreaControl.TextArea);
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Nothing is written when unchanged; a failed write keeps the flag and asterisk and
            // shows the error.
            if (_documentChanged)
            {
                try
                {
                    File.WriteAllText(FilePath, textEditorControl1.Text,Encoding.Default);
                    ResetChanged();
                }
                catch (Exception ex)
                {
                    Msg.ShowError(this, ex);
                }
            }
        }

        private void validationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Parses the whole editor text with the global engine without saving it; success
                // reports the number of XSql entries, and any exception is shown instead.
                IXSqlDocument doc = XSqlManager.Create(System.My.Engine, textEditorControl1.Text);
                Msg.ShowInfo(this, "XSql 语法通过的有 " + doc.XSqls.Count + " 个。");
            }
            catch (Exception err)
            {
                Msg.ShowError(this, err);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (_documentChanged)
            {
                // Answering No lets the form close without saving.
                if (Msg.ShowYesNo(this, "原内容已被修改，是否保存到文件？\r\n" + FilePath))
                {
                    saveToolStripMenuItem_Click(null, e);
                    // A failed write keeps the flag, so the form stays open with the edits.
                    if (_documentChanged) e.Cancel = true;
                }
            }
        }
    }
}
