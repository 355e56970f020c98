using System;
using System.IO;
using System.Windows.Forms;
using Garberex.Data;
using XSqlFormDemo;
using XSqlFormDemo.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XSqlFormDemo.Tests
{
    static class Demo
    {
        /// <summary>A first start on a new SQLite file (schema and seed user), as the program does.</summary>
        public static QueryEngineBase Start()
        {
            return Startup.Init(Path.Combine(Path.GetTempPath(), "xsqlformdemo-" + Guid.NewGuid().ToString("N") + ".db"));
        }

        public static UsersModel Login(string name, string password)
        {
            return DbUsers.ExecuteModel("Login", DbUsers.New.UserName(name).Password(password)).Value;
        }

        public static int AddUser(string name)
        {
            Assert.True(My.Engine.ExecuteNonQuery("INSERT INTO Users (UserName, Password) VALUES (@n, 'pw')", new ExecuteParameter("n", name)).IsSucceed);
            return Login(name, "pw").UID.Value;
        }

        public static long Count(string table)
        {
            return Convert.ToInt64(My.Engine.ExecuteScalar("SELECT COUNT(*) FROM " + table).Value);
        }

        /// <summary>
        /// Clicks the button and reports whether a FormExts message box ("温馨提示") opened; the box is
        /// closed from a timer that the box's own modal loop runs, so nothing waits on a user.
        /// </summary>
        public static bool ClickShowsBox(Button button)
        {
            bool shown = false;
            DateTime end = DateTime.Now.AddSeconds(10);
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (form.Text == "温馨提示") { shown = true; form.Close(); return; }
                    }
                    if (DateTime.Now > end) timer.Stop();
                };
                timer.Start();
                button.PerformClick();
                timer.Stop();
            }
            return shown;
        }
    }
}
