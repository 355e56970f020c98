/*
 * Shows the chat window for the user stored by the login. LoadUsers fills the UID-to-name map and
 * the recipient list before LoadChats runs, because each chat row turns UIDs into names through
 * that map. Send inserts a message for the chosen recipient and then reloads the whole chat list,
 * so the new message appears without any local bookkeeping.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Garberex.Data;
using XSqlFormDemo.Models;

namespace XSqlFormDemo
{
    public class MainForm : Form
    {
        internal readonly ListView lvChats = new ListView();
        internal readonly ComboBox cboToUser = new ComboBox();
        internal readonly TextBox txtContent = new TextBox();
        internal readonly Button btnSend = new Button();
        /// <summary>
        /// Maps each UID to its user name, filled by LoadUsers and read by NameOf.
        /// </summary>
        readonly Dictionary<Int32, String> UserNames = new Dictionary<Int32, String>();

        public MainForm()
        {
            // Share.Current must already be set, which the login does before this form is created.
            Text = "聊天 - " + Share.Current.UserName;
            ClientSize = new Size(560, 360);
            StartPosition = FormStartPosition.CenterScreen;

            lvChats.SetBounds(12, 12, 536, 290);
            // The list stretches with the window, while the input row stays anchored to the bottom
            // left.
            lvChats.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lvChats.View = View.Details;
            lvChats.FullRowSelect = true;
            lvChats.Columns.Add("发送人", 80);
            lvChats.Columns.Add("接收人", 80);
            lvChats.Columns.Add("时间", 140);
            lvChats.Columns.Add("内容", 230);
            Controls.Add(new Label { Text = "发给：", Location = new Point(12, 318), AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Left });
            cboToUser.SetBounds(56, 314, 100, 22);
            cboToUser.DropDownStyle = ComboBoxStyle.DropDownList;
            // The combo shows each UsersModel's UserName property.
            cboToUser.DisplayMember = UsersModel.FiledUserName;
            txtContent.SetBounds(166, 314, 296, 22);
            btnSend.Text = "发送";
            btnSend.SetBounds(472, 312, 75, 26);
            btnSend.Click += btnSend_Click;
            foreach (Control control in new Control[] { cboToUser, txtContent, btnSend })
                control.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            Controls.AddRange(new Control[] { lvChats, cboToUser, txtContent, btnSend });
            AcceptButton = btnSend;

            LoadUsers();
            LoadChats();
        }

        void LoadUsers()
        {
            Result<List<UsersModel>> result = DbUsers.ExecuteModels("SelectAll");
            if (!this.IsSuccess(result)) return;
            foreach (UsersModel user in result.Value)
            {
                // A repeated UID overwrites the earlier name.
                UserNames[user.UID.Value] = user.UserName;
                cboToUser.Items.Add(user);
            }
            // The first user is preselected so that Send has a recipient by default.
            if (cboToUser.Items.Count > 0) cboToUser.SelectedIndex = 0;
        }

        void LoadChats()
        {
            Int32? uid = Share.Current.UID;
            // The current user's UID fills both the FromUID and the ToUID parameter.
            Result<List<UserChatsModel>> result = DbUserChats.ExecuteModels("SelectByUser", DbUserChats.New.FromUID(uid).ToUID(uid));
            if (!this.IsSuccess(result)) return;
            // The list is cleared only after the query succeeds, so a failure keeps the rows
            // already shown.
            lvChats.Items.Clear();
            foreach (UserChatsModel chat in result.Value)
            {
                lvChats.Items.Add(new ListViewItem(new String[] { NameOf(chat.FromUID), NameOf(chat.ToUID), chat.SendTime.ToString(), chat.SendContent }));
            }
        }

        String NameOf(Int32? uid)
        {
            String name;
            // An unknown UID falls back to its number, so UID 7 shows "7". A null UID gives an
            // empty string.
            return uid.HasValue && UserNames.TryGetValue(uid.Value, out name) ? name : Convert.ToString(uid);
        }

        void btnSend_Click(object sender, EventArgs e)
        {
            // The as cast gives null when nothing is selected.
            UsersModel to = cboToUser.SelectedItem as UsersModel;
            if (to == null || txtContent.Text.Length == 0)
            {
                this.ShowError("请选择接收人并输入内容。");
                return;
            }

            NonQueryResult result = DbUserChats.ExecuteNonQuery("Insert", DbUserChats.New.FromUID(Share.Current.UID).ToUID(to.UID).SendTime(DateTime.Now).SendContent(txtContent.Text));
            if (!this.IsSuccess(result)) return;
            // The box is cleared only after a successful insert, and the list is then reloaded
            // from the database.
            txtContent.Clear();
            LoadChats();
        }
    }
}
