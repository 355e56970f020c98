using System;
using System.IO;
using System.Linq;
using Garberex.Data;
using XSqlFormDemo;
using XSqlFormDemo.Models;
using Xunit;

namespace XSqlFormDemo.Tests
{
    public class RuleTests
    {
        [Fact]
        public void Login_WrongPasswordOrEmptyFieldShowsErrorAndStays()
        {
            Demo.Start();
            Share.Init(null);
            Assert.Null(Demo.Login("admin", "wrong"));
            using (LoginForm form = new LoginForm())
            {
                form.Show();
                foreach (var pair in new[] { new[] { "admin", "wrong" }, new[] { "", "123456" }, new[] { "admin", "" } })
                {
                    form.txtUserName.Text = pair[0];
                    form.txtPassword.Text = pair[1];
                    Assert.True(Demo.ClickShowsBox(form.btnLogin));
                    Assert.Equal(System.Windows.Forms.DialogResult.None, form.DialogResult);
                    Assert.True(form.Visible);
                }
            }
            Assert.Null(Share.Current);
        }

        [Fact]
        public void Chats_ListOnlyThoseSentOrReceivedByTheUser()
        {
            Demo.Start();
            int bob = Demo.AddUser("bob"), cid = Demo.AddUser("cid");
            DateTime t = new DateTime(2020, 1, 2, 3, 4, 5);
            foreach (var c in new[] { new[] { 1, bob }, new[] { bob, cid }, new[] { cid, 1 } })
            {
                t = t.AddMinutes(1);
                Assert.True(DbUserChats.ExecuteNonQuery("Insert", DbUserChats.New.FromUID(c[0]).ToUID(c[1]).SendTime(t).SendContent(c[0] + ">" + c[1])).IsSucceed);
            }
            var chats = DbUserChats.ExecuteModels("SelectByUser", DbUserChats.New.FromUID(1).ToUID(1)).Value;
            Assert.Equal(new[] { "1>" + bob, cid + ">1" }, chats.Select(c => c.SendContent));
            Assert.Equal(new DateTime(2020, 1, 2, 3, 7, 5), chats[1].SendTime);

            Share.Init(Demo.Login("admin", "123456"));
            using (MainForm form = new MainForm())
            {
                Assert.Equal(new[] { "admin", "bob", "cid" }, form.cboToUser.Items.Cast<UsersModel>().Select(u => u.UserName));
                Assert.Equal(new[] { "admin>bob", "cid>admin" }, form.lvChats.Items.Cast<System.Windows.Forms.ListViewItem>().Select(i => i.SubItems[0].Text + ">" + i.SubItems[1].Text));
            }
        }

        [Fact]
        public void Send_WithoutContentShowsErrorAndStoresNothing()
        {
            Demo.Start();
            Share.Init(Demo.Login("admin", "123456"));
            using (MainForm form = new MainForm())
            {
                form.Show();
                Assert.True(Demo.ClickShowsBox(form.btnSend));
                Assert.Empty(form.lvChats.Items);
            }
            Assert.Equal(0L, Demo.Count("UserChats"));
        }

        [Fact]
        public void Startup_CreatesTheFileOnceAndKeepsItsRowsAfter()
        {
            string file = Path.Combine(Path.GetTempPath(), "xsqlformdemo-" + Guid.NewGuid().ToString("N") + ".db");
            Startup.Init(file);
            Assert.True(File.Exists(file));
            Assert.Equal(1L, Demo.Count("Users"));
            Demo.AddUser("bob");

            Startup.Init(file);
            Assert.Equal(2L, Demo.Count("Users"));
            Assert.Equal(0L, Demo.Count("UserChats"));
        }
    }
}
