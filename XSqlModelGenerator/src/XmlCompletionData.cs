/*
 * Defines three completion item types for the XSql editor, each changing how a chosen entry is
 * written into the text. Enum values step past the closing quote. Field names are wrapped in
 * braces. Attribute names are written with an empty quoted value and the caret inside it, and for
 * cache and direction the attribute item then reopens completion with their allowed values.
 */
using Document = ICSharpCode.TextEditor.Document;
using ICSharpCode.TextEditor;
using ICSharpCode.TextEditor.Gui.CompletionWindow;
using System.Windows.Forms;

namespace XSqlModelGenerator
{
    public class EnumCompletionData : DefaultCompletionData
    {
        public EnumCompletionData(string text, int imageIndex)
            : base(text, imageIndex)
        {
        }

        public EnumCompletionData(string text, string description, int imageIndex)
            : base(text, description, imageIndex)
        {
        }

        public override bool InsertAction(TextArea textArea, char ch)
        {
            base.InsertAction(textArea, ch);
            var temp = textArea.Caret.Position;
            // Moves one column right, past the closing quote that PropertyCompletionData leaves
            // after the caret.
            textArea.Caret.Position = new TextLocation(temp.Column + 1, temp.Line);
            return false;
        }
    }

    public class FieldCompletionData : DefaultCompletionData
    {
        public FieldCompletionData(string text, int imageIndex)
            : base(text, imageIndex)
        {
        }

        public FieldCompletionData(string text, string description, int imageIndex)
            : base(text, description, imageIndex)
        {
        }

        public override bool InsertAction(TextArea textArea, char ch)
        {
            // A typed '{' inserts nothing. Otherwise the name is written as {Name}, and true is
            // returned only for a typed '}', since the braces are already in place.
            if (ch == '{')
                return false;
            textArea.InsertString('{' + Text + '}');

            if (ch == '}')
                return true;

            return false;
        }
    }

    public class PropertyCompletionData : DefaultCompletionData
    {
        public PropertyCompletionData(string text, int imageIndex)
            : base(text, imageIndex)
        {
        }

        public PropertyCompletionData(string text, string description, int imageIndex)
            : base(text, description, imageIndex)
        {
        }

        public override bool InsertAction(TextArea textArea, char ch)
        {
            bool result = false;
            if (ch == '=' || ch == ' ')
            {
                result = true;
            }

            textArea.InsertString(Text + "=\"\"");
            var temp = textArea.Caret.Position;
            // Steps back over the closing quote so the caret sits between the empty quotes, as in
            // cache="|".
            textArea.Caret.Position = new TextLocation(temp.Column - 1, temp.Line);

            if (Text == "cache" || Text == "direction")
            {
                // A one-shot 100 ms WinForms timer defers this until the current insert has
                // returned; the tick closes the open window, shows the value list for this
                // attribute, and moves that list's start and end offsets back by one.
                var t = new System.Windows.Forms.Timer();
                t.Tick += (ss, ee) =>
                {
                    t.Stop();
                    var handler = ((textArea.FindForm() as Views.Share.XSqlEditForm).XmlKeyHandler);
                    handler.Close();
                    var codeCo = handler.Show(Text, ' ');
                    codeCo.StartOffset -= 1;
                    codeCo.EndOffset -= 1;

                };
                t.Interval = 100;
                t.Start();
            }

            return result;
        }
    }
}
