/*
 * Supplies completion lists for the XSql editor and chooses the list by the context string it
 * receives as the file name. Element and attribute names come from Templates\xsql.xml, which the
 * static constructor reads once along with the fixed value lists for cache and direction. Each
 * instance adds the property names of its form's table. The key handler passes null for element
 * names, an element name for its attributes, an attribute name for its values, or {Fields} for
 * field names.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Document = ICSharpCode.TextEditor.Document;
using ICSharpCode.TextEditor;
using ICSharpCode.TextEditor.Gui.CompletionWindow;
using XSqlModelGenerator.Views.Share;

namespace XSqlModelGenerator
{
    public class XmlCompletionDataProvider : ICompletionDataProvider
    {
        private static readonly DefaultCompletionData[] ClassData;
        /// <summary>
        /// Maps an element's text attribute to completion items built from that element's child
        /// nodes, which are offered as attribute names.
        /// </summary>
        private static readonly Dictionary<string, DefaultCompletionData[]> PropData = new Dictionary<string, DefaultCompletionData[]>();
        private static readonly DefaultCompletionData[] CacheData;
        private static readonly DefaultCompletionData[] DirectionData;

        private readonly FieldCompletionData[] Fields;

        private XSqlEditForm _Form;
        private static ImageList _ImageList = new ImageList();
        private static readonly Dictionary<string, string[]> cache = new Dictionary<string, string[]>(StringComparer.CurrentCultureIgnoreCase);

        static XmlCompletionDataProvider()
        {
            // Image order matters: items use index 0 for the class icon and index 1 for the
            // property icon.
            _ImageList.Images.Add(Properties.Resources.Class);
            _ImageList.Images.Add(Properties.Resources.Property);
            _ImageList.Images.Add(Properties.Resources.Method);

            string input = GA.FullPath(@"Templates\xsql.xml");
            var xdoc = new System.Xml.XmlDocument();
            xdoc.Load(input);
            var xnodes = xdoc.DocumentElement.ChildNodes;
            // Holds one entry per child of the xsql.xml root element, built from its text and
            // description attributes.
            ClassData = new DefaultCompletionData[xnodes.Count];
            for (int i = 0; i < xnodes.Count; i++)
            {
                var xnode = xnodes[i];
                var nodetext = xnode.TryGetAttribute("text");
                ClassData[i] = new DefaultCompletionData(nodetext, xnode.TryGetAttribute("description"), 0);
                var attrs = xnode.ChildNodes;
                var data = new DefaultCompletionData[attrs.Count];
                for (int j = 0; j < attrs.Count; j++)
                {
                    var attr = attrs[j];
                    data[j] = new PropertyCompletionData(attr.TryGetAttribute("text"), attr.TryGetAttribute("description"), 1);
                }

                // Two elements with the same text make Add throw, which fails the static
                // constructor and with it every use of this type.
                PropData.Add(nodetext, data);
            }

            CacheData = new DefaultCompletionData[] 
            {
                new EnumCompletionData("none", "表示 XSql 不进行缓存控制，这是默认值。", 1),
                new EnumCompletionData("forever", "表示 XSql 一次编译永久缓存。", 1),
                new EnumCompletionData("names", "表示 XSql 根据参数长度以及参数名称进行缓存。", 1),
                new EnumCompletionData("values", "表示 XSql 根据参数长度、参数名称以及参数值进行缓存。", 1),
            };

            DirectionData = new DefaultCompletionData[] 
            {
                new EnumCompletionData("input", "可输入参数", 1),
                new EnumCompletionData("output", "可输出参数", 1),
                new EnumCompletionData("inputOutput", "可输入输出参数", 1),
                new EnumCompletionData("returnValue", "返回值参数", 1),
            };
        }

        public XmlCompletionDataProvider(XSqlEditForm form)
        {
            this._Form = form;

            var fields = form.Table.Fields;

            Fields = new FieldCompletionData[fields.Count];
            for (int i = 0; i < Fields.Length; i++)
            {
                // Each table field is offered by its property name, with the property icon.
                Fields[i] = new FieldCompletionData(fields[i].PropertyName, 1);
            }
        }

        public XSqlEditForm Form
        {
            get { return _Form; }
        }

        public ImageList ImageList
        {
            get { return _ImageList; }
        }

        public string PreSelection
        {
            get { return null; }
        }

        public int DefaultIndex
        {
            get { return 0; }
        }

        public CompletionDataProviderKeyResult ProcessKey(char key)
        {
            // if a char is typed that is not a letter or digit or _ 
            // close the code completion window.
            if (char.IsLetterOrDigit(key) || key == '_')
            {
                return CompletionDataProviderKeyResult.NormalKey;
            }
            else
            {
                // InsertionKey commits the selected entry, and this key reaches the item's
                // InsertAction as ch.
                return CompletionDataProviderKeyResult.InsertionKey;
            }
        }

        public bool InsertAction(ICompletionData data, TextArea textArea, int insertionOffset, char key)
        {
            // Moves the caret back to where the typed word began, so the item writes its text at
            // that point.
            textArea.Caret.Position = textArea.Document.OffsetToPosition(insertionOffset);
            return data.InsertAction(textArea, key);
        }

        public ICompletionData[] GenerateCompletionData(string fileName, TextArea textArea, char charTyped)
        {
            switch (fileName)
            {
                case "cache":
                    return CacheData;
                case "direction":
                    return DirectionData;
                case "{Fields}":
                    return this.Fields;
            }

            // Null requests element names; the key handler sends it after '<'.
            if (fileName == null)
                return ClassData;

            DefaultCompletionData[] o;
            // An unknown element name leaves o null, so no list is returned.
            PropData.TryGetValue(fileName, out o);

            return o;
        }
    }
}
