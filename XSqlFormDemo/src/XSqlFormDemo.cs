/*
 * Provides the WinForms message-box helpers, the chat-message model and the fluent SQL-parameter
 * builders for the chat and user tables, a static holder for the signed-in user, and the entry
 * point. Dialog helpers all fill a private settings object and go through one Show method, which
 * moves the call onto the owner control's UI thread when needed. The model fills itself from an
 * IDataReader, column by column. Each builder is created through a static New property, chained,
 * and then converted to an XSqlParameterCollection. The program runs the login dialog before it
 * opens the main form.
 */
using System;
using System.Windows.Forms;
using System.Data;
using Garberex.Data;
using XSqlFormDemo;

namespace XSqlFormDemo
{
    public static class FormExts
    {
        /// <summary>
        /// Shortcut for the three-argument overload, with an empty suffix appended to any error
        /// text.
        /// </summary>
        public static Boolean IsSuccess(this Control owner, IResult result)
        {
            return IsSuccess(owner, result, String.Empty);
        }

        /// <summary>
        /// Returns true only for a result that is non-null, not ignored and succeeded. A null or
        /// ignored result returns false with no message. A failed result shows an error box with
        /// result.ToString() followed by other, then returns false.
        /// </summary>
        public static Boolean IsSuccess(this Control owner, IResult result, String other)
        {
            if (result != null && result.IsIgnored == false)
            {
                if (result.IsSucceed)
                {
                    return true;
                }
                else
                {
                    ShowError(owner, result.ToString() + other);
                }
            }
            return false;
        }

        /// <summary>
        /// Settings for one dialog, handed to Show so that a single object can be passed through
        /// Control.Invoke. Defaults give an OK button and no icon.
        /// </summary>
        class ShowFormFields
        {
            public Control Control;
            public String Contet;
            public MessageBoxButtons MessageBoxButtons = MessageBoxButtons.OK;
            public MessageBoxIcon MessageBoxIcon = MessageBoxIcon.None;
        }

        /// <summary>
        /// Static form for callers with no control; a null owner makes Show call MessageBox at once
        /// on the current thread.
        /// </summary>
        public static void ShowError(String content)
        {
            ShowError(null, content);
        }

        public static void ShowError(this Control control, String content)
        {
            ShowFormFields fields = new ShowFormFields();
            fields.Control = control;
            fields.Contet = content;
            fields.MessageBoxIcon = MessageBoxIcon.Error;
            Show(fields);
        }

        public static void ShowInfo(String content)
        {
            ShowInfo(null, content);
        }

        public static void ShowInfo(this Control control, String content)
        {
            ShowFormFields fields = new ShowFormFields();
            fields.Control = control;
            fields.Contet = content;
            fields.MessageBoxIcon = MessageBoxIcon.Information;
            Show(fields);
        }

        public static Boolean ShowYesNo(String content)
        {
            return ShowYesNo(null, content);
        }

        /// <summary>
        /// True only when the user picks Yes; No or closing the box gives false.
        /// </summary>
        public static Boolean ShowYesNo(this Control control, String content)
        {
            ShowFormFields fields = new ShowFormFields();
            fields.Control = control;
            fields.Contet = content;
            fields.MessageBoxButtons = MessageBoxButtons.YesNo;
            fields.MessageBoxIcon = MessageBoxIcon.Question;
            return Show(fields) == DialogResult.Yes;
        }

        /// <summary>
        /// The owner control is passed to MessageBox so the box is modal to that window.
        /// </summary>
        private static DialogResult Show(ShowFormFields fields)
        {
            // A null control, or a call already on the control's thread, shows the box directly.
            if (fields.Control == null || fields.Control.InvokeRequired == false)
            {
                return MessageBox.Show(fields.Control, fields.Contet, "温馨提示", fields.MessageBoxButtons, fields.MessageBoxIcon);
            }
            else
            {
                // Off the UI thread, this method is re-entered through Invoke on the control's
                // thread, where InvokeRequired is false. The call blocks until the box closes, so
                // the DialogResult can be returned.
                return (DialogResult)fields.Control.Invoke(new Func<ShowFormFields, DialogResult>(Show), fields);
            }
        }
    }
}

namespace XSqlFormDemo.Models
{
    /// <summary>
    /// Holds one chat row. The Filed constants are the reader column names used by Load.
    /// </summary>
    public class UserChatsModel : IModelLoadable
    {
        public const String FiledID = "ID";
        public const String FiledFromUID = "FromUID";
        public const String FiledToUID = "ToUID";
        public const String FiledSendTime = "SendTime";
        public const String FiledSendContent = "SendContent";

        private Nullable<Int32> _ID;
        private Nullable<Int32> _FromUID;
        private Nullable<Int32> _ToUID;
        private Nullable<DateTime> _SendTime;
        private String _SendContent;

        public Nullable<Int32> ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
            }
        }

        public Nullable<Int32> FromUID
        {
            get { return _FromUID; }
            set
            {
                _FromUID = value;
            }
        }

        public Nullable<Int32> ToUID
        {
            get { return _ToUID; }
            set
            {
                _ToUID = value;
            }
        }

        public Nullable<DateTime> SendTime
        {
            get { return _SendTime; }
            set
            {
                _SendTime = value;
            }
        }

        public String SendContent
        {
            get { return _SendContent; }
            set
            {
                _SendContent = value;
            }
        }

        /// <summary>
        /// Reads each column by name. A DBNull value leaves the backing field as it was, which is
        /// null on a new instance. Other values go through Convert, so a value that cannot convert
        /// throws instead of being skipped. Returns true in every case that does not throw.
        /// </summary>
        Boolean IModelLoadable.Load(IDataReader reader)
        {
            Object value;
            value = reader[FiledID];
            if (!Convert.IsDBNull(value)) _ID = Convert.ToInt32(value);
            value = reader[FiledFromUID];
            if (!Convert.IsDBNull(value)) _FromUID = Convert.ToInt32(value);
            value = reader[FiledToUID];
            if (!Convert.IsDBNull(value)) _ToUID = Convert.ToInt32(value);
            value = reader[FiledSendTime];
            if (!Convert.IsDBNull(value)) _SendTime = Convert.ToDateTime(value);
            value = reader[FiledSendContent];
            if (!Convert.IsDBNull(value)) _SendContent = Convert.ToString(value);
            return true;
        }
    }

    /// <summary>
    /// Fluent builder of named parameters for chat queries. Each setter returns this, so calls
    /// chain, for example New.FromUID(1).ToUID(2).
    /// </summary>
    public class UserChatsXSqlParameters
    {
        private readonly XSqlParameterCollection Inner;

        public UserChatsXSqlParameters()
        {
            Inner = new XSqlParameterCollection();
        }

        /// <summary>
        /// Hands out the builder's own inner collection, not a copy, so setters called on the
        /// builder afterwards still change it.
        /// </summary>
        public static implicit operator XSqlParameterCollection(UserChatsXSqlParameters paramters)
        {
            return paramters.Inner;
        }

        public UserChatsXSqlParameters ID(Nullable<Int32> value)
        {
            return ID(value, true);
        }

        /// <summary>
        /// With append false nothing is added, so a caller can keep a chain unbroken while leaving
        /// a parameter out by condition. A null value is still added when append is true.
        /// </summary>
        public UserChatsXSqlParameters ID(Nullable<Int32> value, Boolean append)
        {
            if (append)
            {
                Inner.Add(new ExecuteParameter("ID", value));
            }
            return this;
        }

        public UserChatsXSqlParameters FromUID(Nullable<Int32> value)
        {
            return FromUID(value, true);
        }

        public UserChatsXSqlParameters FromUID(Nullable<Int32> value, Boolean append)
        {
            if (append)
            {
                Inner.Add(new ExecuteParameter("FromUID", value));
            }
            return this;
        }

        public UserChatsXSqlParameters ToUID(Nullable<Int32> value)
        {
            return ToUID(value, true);
        }

        public UserChatsXSqlParameters ToUID(Nullable<Int32> value, Boolean append)
        {
            if (append)
            {
                Inner.Add(new ExecuteParameter("ToUID", value));
            }
            return this;
        }

        public UserChatsXSqlParameters SendTime(Nullable<DateTime> value)
        {
            return SendTime(value, true);
        }

        public UserChatsXSqlParameters SendTime(Nullable<DateTime> value, Boolean append)
        {
            if (append)
            {
                Inner.Add(new ExecuteParameter("SendTime", value));
            }
            return this;
        }

        public UserChatsXSqlParameters SendContent(String value)
        {
            return SendContent(value, true);
        }

        public UserChatsXSqlParameters SendContent(String value, Boolean append)
        {
            if (append)
            {
                Inner.Add(new ExecuteParameter("SendContent", value));
            }
            return this;
        }
    }

    public class DbUserChats : Db<UserChatsModel>
    {
        /// <summary>
        /// Each read builds a new, empty builder, so parameters from one query are never carried
        /// into another.
        /// </summary>
        public static UserChatsXSqlParameters New
        {
            get { return new UserChatsXSqlParameters(); }
        }
    }

    /// <summary>
    /// Same pattern as the chat builder, for the user columns.
    /// </summary>
    public class UsersXSqlParameters
    {
        private readonly XSqlParameterCollection Inner;

        public UsersXSqlParameters()
        {
            Inner = new XSqlParameterCollection();
        }

        public static implicit operator XSqlParameterCollection(UsersXSqlParameters paramters)
        {
            return paramters.Inner;
        }

        public UsersXSqlParameters UID(Nullable<Int32> value)
        {
            return UID(value, true);
        }

        public UsersXSqlParameters UID(Nullable<Int32> value, Boolean append)
        {
            if (append)
            {
                Inner.Add(new ExecuteParameter("UID", value));
            }
            return this;
        }

        public UsersXSqlParameters UserName(String value)
        {
            return UserName(value, true);
        }

        public UsersXSqlParameters UserName(String value, Boolean append)
        {
            if (append)
            {
                Inner.Add(new ExecuteParameter("UserName", value));
            }
            return this;
        }

        public UsersXSqlParameters Password(String value)
        {
            return Password(value, true);
        }

        public UsersXSqlParameters Password(String value, Boolean append)
        {
            if (append)
            {
                Inner.Add(new ExecuteParameter("Password", value));
            }
            return this;
        }

        /// <summary>
        /// Nullable lets a caller add a parameter whose value is null, not just true or false.
        /// </summary>
        public UsersXSqlParameters IsAdmin(Nullable<Boolean> value)
        {
            return IsAdmin(value, true);
        }

        public UsersXSqlParameters IsAdmin(Nullable<Boolean> value, Boolean append)
        {
            if (append)
            {
                Inner.Add(new ExecuteParameter("IsAdmin", value));
            }
            return this;
        }
    }

    public class DbUsers : Db<UsersModel>
    {
        public static UsersXSqlParameters New
        {
            get { return new UsersXSqlParameters(); }
        }
    }
}

namespace XSqlFormDemo
{
    /// <summary>
    /// Process-wide holder for the signed-in user. Current stays null until Init is called, and a
    /// later Init replaces the value.
    /// </summary>
    public class Share
    {
        static Models.UsersModel _Current;

        public static Models.UsersModel Current
        {
            get { return _Current; }
        }

        public static void Init(Models.UsersModel user)
        {
            _Current = user;
        }
    }


    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The main form runs only when the login dialog returns OK. Any other result ends
            // Main, and the application exits without a message loop.
            if (new LoginForm().ShowDialog() == DialogResult.OK) Application.Run(new MainForm());
        }
    }
}
