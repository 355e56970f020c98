using System;
using System.Linq;
using System.Windows.Forms;
using Garberex.Data;
using XSqlFormDemo;
using XSqlFormDemo.Models;
using Xunit;

namespace XSqlFormDemo.Tests
{
    public class JobTests
    {
        [Fact]
        public void SeedUserLogsIn()
        {
            Demo.Start();
            Share.Init(null);
            using (LoginForm form = new LoginForm())
            {
                form.Show();
                form.txtUserName.Text = "admin";
                form.txtPassword.Text = "123456";
                Assert.False(Demo.ClickShowsBox(form.btnLogin));
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
            Assert.Equal("admin", Share.Current.UserName);
            Assert.Equal(1, Share.Current.UID);
            Assert.True(Share.Current.IsAdmin);
            using (MainForm main = new MainForm()) Assert.Equal("聊天 - admin", main.Text);
        }

        [Fact]
        public void SendingAChatListsItAndStoresIt()
        {
            Demo.Start();
            Share.Init(Demo.Login("admin", "123456"));
            using (MainForm form = new MainForm())
            {
                form.Show();
                Assert.Empty(form.lvChats.Items);
                form.txtContent.Text = "hello";
                DateTime before = DateTime.Now.AddSeconds(-1);
                Assert.False(Demo.ClickShowsBox(form.btnSend));

                ListViewItem item = Assert.Single(form.lvChats.Items.Cast<ListViewItem>());
                Assert.Equal(new[] { "admin", "admin" }, new[] { item.SubItems[0].Text, item.SubItems[1].Text });
                Assert.Equal("hello", item.SubItems[3].Text);
                Assert.Equal("", form.txtContent.Text);
            }
            Assert.Equal(1L, Demo.Count("UserChats"));
            UserChatsModel chat = Assert.Single(DbUserChats.ExecuteModels("SelectByUser", DbUserChats.New.FromUID(1).ToUID(1)).Value);
            Assert.Equal(1, chat.FromUID);
            Assert.Equal("hello", chat.SendContent);
            Assert.True(Math.Abs((DateTime.Now - chat.SendTime.Value).TotalSeconds) < 30);
        }
    }
}
