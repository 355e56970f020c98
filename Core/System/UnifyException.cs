/*
 * Exception type that carries an optional caller-chosen ID and the local time the instance was
 * created, and formats both with source, throwing method and message into a Details text.
 * Message-only and inner-exception-only constructors pass a null ID to the two-argument overloads.
 */
#region

using System.Runtime.Serialization;

#endregion

namespace System {
    [Serializable]
    public class UnifyException : Exception {
        #region Static Members

        private const string DetailsFormat = "ID\t:{0}\r\nSite\t：{1}\r\nMessage\t：{2}";

        #endregion

        #region Members

        private string _ID;

        public string ID {
            get { return _ID; }
            set { _ID = value; }
        }

        public DateTime Time {
            get { return _Time; }
        }

        /// <summary>
        /// The field initializer runs on construction, so Time records when the object was created,
        /// not when it was thrown.
        /// </summary>
        private DateTime _Time = DateTime.Now;

        #endregion

        #region Constructor

        protected UnifyException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }

        public UnifyException() {
        }

        public UnifyException(string message) : this(null, message) {
        }

        public UnifyException(Exception innerException) : this(null, innerException) {
        }

        public UnifyException(string id, string message) : base(message) {
            _ID = id;
        }

        public UnifyException(string id, Exception innerException) :
            base(innerException == null ? null : innerException.Message, innerException) {
            _ID = id;
        }

        #endregion

        #region Public Methods

        public string Details {
            get {
                // TargetSite is only filled in after the exception has been thrown, so read
                // Details from a caught instance.
                string site = "{" + Source + "} " + TargetSite.DeclaringType.FullName +
                              "::" + TargetSite.Name;
                // For example, ID "E1", Source "App" and method Run on type Foo.Bar give a Site
                // line of "{App} Foo.Bar::Run".
                return string.Format(DetailsFormat, _ID, site, Message);
            }
        }

        #endregion
    }
}
