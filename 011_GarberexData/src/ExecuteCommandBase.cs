/*
 * Base for executable commands that holds command text, parameters, a result table name, a timeout
 * and a caller tag. It also keeps a weak link to the provider object the command currently runs
 * as. Subclasses supply cancelling and cloning. Dispose and the finalizer go through one
 * repeat-safe Dispose, but the finalizer first detaches the parameter collection so that
 * collection is left intact. Only text, parameters, table name and timeout survive serialization.
 */
namespace Garberex.Data
{
    using System;

    [Serializable]
    public abstract class ExecuteCommandBase : IDisposable, ICloneable
    {
        /// <summary>
        /// These statics are read by field initializers at construction, so changing them affects
        /// only commands created afterwards.
        /// </summary>
        public static string DefaultTableName = "Table";
        public static int DefaultTimeout = 120;
        protected string _CommandString;
        [NonSerialized]
        private bool _isDisposed;
        protected ParameterCollection _Parameters;
        [NonSerialized]
        private WeakReference _RuntimeObject;
        protected string _TableName = DefaultTableName;
        [NonSerialized]
        private object _Tag;
        protected int _Timeout = DefaultTimeout;

        public ExecuteCommandBase(string commandString, ParameterCollection parameters)
        {
            this._CommandString = commandString;
            this._Parameters = parameters ?? new ParameterCollection();
        }

        public abstract Result AbortExecuting();
        public abstract object Clone();
        public void Add(string paramName, object paramValue)
        {
            // After Dispose, _Parameters is null, so calling Add then throws a
            // NullReferenceException.
            this._Parameters.Add(paramName, paramValue);
        }

        public virtual void Dispose()
        {
            if (!this._isDisposed)
            {
                // Setting the flag first makes any later call do nothing.
                this._isDisposed = true;
                this._CommandString = null;
                if (this._Parameters != null)
                {
                    // Clearing empties the collection for every command that shares it, not just
                    // this one.
                    this._Parameters.Clear();
                }
                this._Parameters = null;
            }
        }

        ~ExecuteCommandBase()
        {
            // The collection may be shared with another live command, so it is not cleared here.
            this._Parameters = null;
            // With _Parameters already null, this Dispose only marks the command disposed and
            // drops the text.
            this.Dispose();
        }

        public virtual void SetRuntimeObject(object runtimeObject)
        {
            // A weak reference lets the runtime object be collected even while this command lives,
            // after which RuntimeObject returns null.
            this._RuntimeObject = new WeakReference(runtimeObject);
        }

        public override string ToString()
        {
            return this._CommandString;
        }

        public string CommandString
        {
            get
            {
                return this._CommandString;
            }
            set
            {
                this._CommandString = value;
            }
        }

        public bool IsDisposed
        {
            get
            {
                return this._isDisposed;
            }
        }

        public ParameterCollection Parameters
        {
            get
            {
                return this._Parameters;
            }
        }

        public object RuntimeObject
        {
            get
            {
                // The result is null when nothing was set, after deserialization (the field is not
                // serialized), or once the target has been collected.
                if ((this._RuntimeObject != null) && this._RuntimeObject.IsAlive)
                {
                    return this._RuntimeObject.Target;
                }
                return null;
            }
        }

        public string TableName
        {
            get
            {
                return this._TableName;
            }
            set
            {
                this._TableName = value;
            }
        }

        public object Tag
        {
            get
            {
                return this._Tag;
            }
            set
            {
                this._Tag = value;
            }
        }

        public int Timeout
        {
            get
            {
                return this._Timeout;
            }
            set
            {
                this._Timeout = value;
            }
        }
    }
}
