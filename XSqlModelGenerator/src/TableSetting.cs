/*
 * Describes one table to be turned into a model class: its table name, model name, namespace,
 * output extension, class comment and list of FieldSetting columns. ClassName and ClassComments
 * are worked out on each read from this table's values and SolutionSetting.Current. A change to
 * the solution-wide suffix or comment therefore shows in every table at once.
 */
using System.Collections.Generic;

namespace XSqlModelGenerator
{
    public class TableSetting
    {
        private string _Language = ".cs";
        public string Language
        {
            get { return _Language; }
            set { _Language = value; }
        }

        private string _Namespace;
        public string Namespace
        {
            get { return _Namespace; }
            set { _Namespace = value; }
        }

        /// <summary>
        /// The suffix is appended only when EnabledModelSuffix is true. For example, ModelName
        /// "User" with suffix "Model" gives "UserModel", and with no suffix it stays "User".
        /// </summary>
        public string ClassName
        {
            get
            {
                if (EnabledModelSuffix) return ModelName + SolutionSetting.Current.ModelSuffix;
                else return ModelName;
            }
        }

        private string _ClassComments;
        public string ClassComments
        {
            get
            {
                // A null or empty comment for this table falls back to the solution-wide comment.
                if (string.IsNullOrEmpty(_ClassComments)) return SolutionSetting.Current.ClassComments;
                else return _ClassComments;
            }
            set { _ClassComments = value; }
        }

        private string _ModelName;
        public string ModelName
        {
            get { return _ModelName; }
            set { _ModelName = value; }
        }

        private string _TableName;
        public string TableName
        {
            get { return _TableName; }
            set { _TableName = value; }
        }

        /// <summary>
        /// Defaults to on only if a suffix was configured when the table was created.
        /// </summary>
        private bool _EnabledModelSuffix = !string.IsNullOrEmpty(SolutionSetting.Current.ModelSuffix);
        public bool EnabledModelSuffix
        {
            // An empty suffix forces false whatever value was stored, so ClassName never appends
            // an empty suffix.
            get { if (string.IsNullOrEmpty(SolutionSetting.Current.ModelSuffix)) return false; else return _EnabledModelSuffix; }
            set { _EnabledModelSuffix = value; }
        }

        /// <summary>
        /// The list is created once and has no setter; callers add and remove columns on this same
        /// instance.
        /// </summary>
        private List<FieldSetting> _Fields = new List<FieldSetting>();
        public List<FieldSetting> Fields
        {
            get { return _Fields; }
        }

        public override string ToString()
        {
            return TableName;
        }
    }
}
