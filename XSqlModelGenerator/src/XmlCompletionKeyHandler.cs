/*
 * Watches keystrokes in an XSql text editor and opens completion windows backed by
 * XmlCompletionDataProvider. Attach hooks the editor: it routes each typed character to
 * TextAreaKeyEventHandler and closes the window when the editor is disposed. Only one window is
 * tracked at a time in codeCompletionWindow; keys go to it first, and the field is cleared when it
 * closes. Two backticks typed in a row become an indented CDATA block.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using XSqlModelGenerator.Views.Share;
using ICSharpCode.TextEditor;
using Document = ICSharpCode.TextEditor.Document;
using ICSharpCode.TextEditor.Gui.CompletionWindow;

namespace XSqlModelGenerator
{
    public class XmlCompletionKeyHandler
    {
        TextEditorControl editor;
        XSqlEditForm form;
        CodeCompletionWindow codeCompletionWindow;
        readonly ICompletionDataProvider completionDataProvider;

        public XmlCompletionKeyHandler(XSqlEditForm form, TextEditorControl editor)
        {
            this.form = form;
            this.editor = editor;
            completionDataProvider = new XmlCompletionDataProvider(form);
        }

        public static XmlCompletionKeyHandler Attach(XSqlEditForm form, TextEditorControl editor)
        {
            var handler = new XmlCompletionKeyHandler(form, editor);
            editor.ActiveTextAreaControl.TextArea.KeyEventHandler += handler.TextAreaKeyEventHandler;
            editor.Disposed += handler.CloseCodeCompletionWindow;
            return handler;
        }

        public void Close()
        {
            if (codeCompletionWindow != null)
                codeCompletionWindow.Close();
        }

        public CodeCompletionWindow Show(string filename, char key)
        {
            // The filename argument is the context string the provider uses to pick its list; when
            // no window is returned, no Closed handler is attached.
            codeCompletionWindow = CodeCompletionWindow.ShowCompletionWindow(form, editor, filename, completionDataProvider, key, true, false);

            if (codeCompletionWindow != null)
            {
                codeCompletionWindow.Closed += CloseCodeCompletionWindow;
            }

            return codeCompletionWindow;
        }

        /// <summary>
        /// 寻找 XSql 标签里的编辑行文本。
        /// </summary>
        public string FindXSqlAttr()
        {
            var doc = editor.Document;
            // Scans back from the caret and stops at the first '<' or space, so the result is the
            // text between that point and the caret; at the start of the document it is everything
            // before the caret.
            int offset = editor.ActiveTextAreaControl.TextArea.Caret.Offset;

            var sb = new StringBuilder();
            while (--offset >= 0)
            {
                var c = doc.GetCharAt(offset);

                if (c == '<' || c == ' ')
                {
                    break;
                }

                sb.Append(c);
            }

            return new string(sb.ToString().Reverse().ToArray());
        }

        /// <summary>
        /// 寻找 XSql 开头的节点。
        /// </summary>
        public string FindXSqlNode()
        {
            var doc = editor.Document;
            int offset = editor.ActiveTextAreaControl.TextArea.Caret.Offset;

            var sb = new StringBuilder();
            // Returns null when a '>' comes before any '<', which means the caret is outside a
            // tag. Whitespace clears the buffer, so what remains is the first word after '<'. For
            // example, <param name="x" keeps "marap" in the backward scan, which reverses to
            // "param".
            while (--offset >= 0)
            {
                var c = doc.GetCharAt(offset);

                if (c == '<')
                {
                    break;
                }

                if (c == '>')
                {
                    return null;
                }

                if (char.IsWhiteSpace(c))
                {
                    if (sb.Length > 0) sb.Remove(0, sb.Length);
                }
                else sb.Append(c);
            }

            return new string(sb.ToString().Reverse().ToArray());
        }

        bool TextAreaKeyEventHandler(char key)
        {
            if (codeCompletionWindow != null)
            {
                // An open window gets the key first; returning true keeps the editor from
                // inserting a character the window has handled.
                if (codeCompletionWindow.ProcessKeyEvent(key))
                    return true;
            }

            if (key == '<')
            {
                Show(null, key);
            }
            else if (key == ' ')
            {
                // A space inside a tag lists that element's attributes; outside a tag no window
                // opens.
                string filename = FindXSqlNode();
                if (filename == null) return false;
                Show(filename, key);
            }
            else if (key == '#')
            {
                Show("{Fields}", key);
            }
            else if (key == '`')
            {
                var doc = editor.Document;
                var area = editor.ActiveTextAreaControl.TextArea;

                int offset = area.Caret.Offset;
                if (offset < 1) return false;

                // The CDATA block is made only when this backtick directly follows another one.
                if (doc.GetCharAt(offset - 1) == '`')
                {
                    var cpos = area.Caret.Position;
                    int maxlen = cpos.Column;
                    var sb = new StringBuilder(maxlen);

                    // Builds indentation matching the text before the first backtick, keeping
                    // whitespace and turning other characters into spaces; for example, with the
                    // caret at column 3 after "  `", columns 0 and 1 give two spaces.
                    for (int i = 0; i < maxlen - 1; i++)
                    {
                        var c = doc.GetCharAt(doc.PositionToOffset(new TextLocation(i, cpos.Line)));
                        if (char.IsWhiteSpace(c))
                            sb.Append(c);
                        else sb.Append(' ');
                    }
                    string tabs = sb.ToString();

                    // Inserting before removing keeps offset valid, because removing the first
                    // backtick first would shift it; the second backtick is never inserted because
                    // the handler returns true.
                    doc.Insert(offset, "<![CDATA[\r\n" + tabs + "\t\r\n" + tabs + "]]>");
                    doc.Remove(offset - 1, 1);

                    cpos = area.Caret.Position;
                    // Places the caret on the middle line, just after the tab.
                    area.Caret.Position = new TextLocation(tabs.Length + 1, cpos.Line + 1);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Also handles the editor's Disposed event; nulling the field stops later keys from
        /// reaching a window that has closed.
        /// </summary>
        void CloseCodeCompletionWindow(object sender, EventArgs e)
        {
            if (codeCompletionWindow != null)
            {
                codeCompletionWindow.Closed -= CloseCodeCompletionWindow;
                codeCompletionWindow.Dispose();
                codeCompletionWindow = null;
            }
        }
    }
}
