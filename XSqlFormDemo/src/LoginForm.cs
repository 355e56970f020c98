/*
 * Shows the login dialog. It builds its controls in code, and on Login it checks that both boxes
 * are filled and runs the "Login" query with the entered name and password. A returned user is
 * handed to Share.Init and the dialog closes with OK; a failed query or a missing user leaves the
 * dialog open.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Garberex.Data;
using XSqlFormDemo.Models;

namespace XSqlFormDemo
{
    public class LoginForm : Form
    {
        internal readonly TextBox txtUserName = new TextBox();
        internal readonly TextBox txtPassword = new TextBox();
        internal readonly Button btnLogin = new Button();
        readonly Button btnCancel = new Button();

        public LoginForm()
        {
            // The engine is set up once, on the first form the program shows.
            if (My.Engine == null) Startup.Init(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Startup.DatabaseFile));

            Text = "登录";
            ClientSize = new Size(280, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            Controls.Add(new Label { Text = "用户名：", Location = new Point(12, 17), AutoSize = true });
            Controls.Add(new Label { Text = "密码：", Location = new Point(12, 50), AutoSize = true });
            txtUserName.SetBounds(80, 14, 185, 22);
            txtPassword.SetBounds(80, 47, 185, 22);
            // The password text is masked.
            txtPassword.PasswordChar = '*';
            btnLogin.Text = "登录";
            btnLogin.SetBounds(104, 88, 75, 26);
            btnLogin.Click += btnLogin_Click;
            btnCancel.Text = "取消";
            btnCancel.SetBounds(190, 88, 75, 26);
            // Cancel closes the dialog with DialogResult.Cancel without any handler.
            btnCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { txtUserName, txtPassword, btnLogin, btnCancel });
            // Enter triggers Login and Escape triggers Cancel.
            AcceptButton = btnLogin;
            CancelButton = btnCancel;
        }

        void btnLogin_Click(object sender, EventArgs e)
        {
            if (txtUserName.Text.Length == 0 || txtPassword.Text.Length == 0)
            {
                this.ShowError("请输入用户名和密码。");
                return;
            }

            // Parameters are chained on DbUsers.New, one call per column.
            Result<UsersModel> result = DbUsers.ExecuteModel("Login", DbUsers.New.UserName(txtUserName.Text).Password(txtPassword.Text));
            if (!this.IsSuccess(result)) return;
            // A query that succeeds but matches no row gives a null value, which is the
            // wrong-credentials case.
            if (result.Value == null)
            {
                this.ShowError("用户名或密码错误。");
                return;
            }

            Share.Init(result.Value);
            // Setting DialogResult closes a form shown with ShowDialog and returns OK to the
            // caller.
            DialogResult = DialogResult.OK;
        }
    }
}
