/*
 * Holds one configured XSql entry that ties a name and a file path to a connection. Its Document
 * is registered on the connection's engine the first time it is read, then cached on the element.
 * XSqlDocument.Empty stored in the cache is reported as null.
 */
using System;
using System.Collections.Generic;

namespace Garberex.Data.XSql
{
    using Garberex.Data;

    public class XSqlElement : XSqlElementBase
    {
        private XSqlConnection _Connection;

        private IXSqlDocument _Document;

        public XSqlConnection Connection
        {
            get { return this._Connection; }
            internal set { this._Connection = value; }
        }

        internal IXSqlDocument Document
        {
            get
            {
                if (this._Document == null)
                {
                    lock (this)
                    {
                        if (this._Document == null)
                        {
                            // Connection must be set before the first read. If Register throws,
                            // for example because the file is missing, _Document stays null and
                            // the next read tries again.
                            this._Document = XSqlManager.Register(this.Connection.Engine, base.Name, base.Path);
                        }
                    }
                }
                lock (this)
                {
                    // Setting Empty through the setter makes the getter return null without
                    // loading again, because _Document is no longer null.
                    if (XSqlDocument.Empty == this._Document)
                        return null;
                    else
                        return this._Document;
                }
            }
            set
            {
                lock (this)
                {
                    this._Document = value;
                }
            }
        }
    }

    /// <summary>
    /// Elements are keyed case-insensitively under the current culture.
    /// </summary>
    public class XSqlElementCollection : Dictionary<string, XSqlElement>
    {
        internal XSqlElementCollection() : base(StringComparer.CurrentCultureIgnoreCase) { }
    }
}
