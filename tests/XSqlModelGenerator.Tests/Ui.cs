using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using VisualStudioStandIn;
using XSqlModelGenerator;
using XSqlModelGenerator.Views.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XSqlModelGenerator.Tests
{
    /// <summary>
    /// Runs test code on one Windows Forms thread, and answers the dialogs that open meanwhile:
    /// message boxes are recorded and answered, other forms go to the responder of their type.
    /// A modal form nobody answers is closed after a few seconds and recorded as unexpected.
    /// </summary>
    static class Ui
    {
        /// <summary>
        /// Work for the single UI thread, run one action at a time in order.
        /// </summary>
        static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        static readonly Dictionary<Type, Action<Form>> Responders = new Dictionary<Type, Action<Form>>();
        /// <summary>
        /// DateTime.MaxValue marks a form as handled. Any other value is when an unanswered modal
        /// form was first seen.
        /// </summary>
        static readonly Dictionary<Form, DateTime> Seen = new Dictionary<Form, DateTime>();
        public static readonly List<string> Messages = new List<string>();
        /// <summary>
        /// This is the answer given to message boxes that have a Yes button.
        /// </summary>
        public static DialogResult YesNo = DialogResult.Yes;

        static Ui()
        {
            // Windows Forms needs an STA thread. As a background thread it does not keep the test
            // process alive.
            var thread = new Thread(() =>
            {
                // The timer belongs to this thread and ticks only while a message loop runs, such
                // as ShowDialog or Pump, not while the queue is waited on.
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) => Answer();
                timer.Start();
                foreach (var action in Queue.GetConsumingEnumerable()) action();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>Runs action on the UI thread, with the responders given for this run.</summary>
        public static void Run(Action action, int seconds = 30)
        {
            // An exception is caught on the UI thread and rethrown on the caller's thread.
            Exception error = null;
            var done = new ManualResetEventSlim();
            Queue.Add(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            // On timeout, the open forms and recorded messages are listed to show what was left
            // waiting.
            if (!done.Wait(TimeSpan.FromSeconds(seconds))) throw new TimeoutException("The UI did not finish. Open: " + string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + (f.Visible ? "" : "(hidden)"))) + "; messages: " + string.Join(" | ", Messages));
            // Rethrowing this way keeps the original stack trace.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static void Reset()
        {
            // Seen is not cleared, so forms already handled stay handled.
            Responders.Clear();
            Messages.Clear();
            YesNo = DialogResult.Yes;
        }

        public static void When<T>(Action<T> respond) where T : Form
        {
            // A later When for the same type replaces the earlier responder, and responders last
            // until Reset.
            Responders[typeof(T)] = f => respond((T)f);
        }

        static void Answer()
        {
            // The list is copied because answering closes forms and changes OpenForms.
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!form.Visible || Seen.ContainsKey(form) && Seen[form] == DateTime.MaxValue) continue;
                // A form with a private msgbox_text field is taken as a message box.
                var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    Seen[form] = DateTime.MaxValue;
                    Messages.Add((string)text.GetValue(form));
                    bool yesNo = form.Controls.OfType<Button>().Any(b => b.DialogResult == DialogResult.Yes);
                    // Setting DialogResult closes the modal box.
                    form.DialogResult = yesNo ? YesNo : DialogResult.OK;
                }
                else if (Responders.ContainsKey(form.GetType()))
                {
                    // The form is marked before responding so the next tick does not respond
                    // twice.
                    Seen[form] = DateTime.MaxValue;
                    // Run outside the tick: mono does not tick a timer again while its tick runs,
                    // and a responder may open a dialog of its own.
                    var respond = Responders[form.GetType()];
                    form.BeginInvoke(new Action(() => respond(form)));
                }
                else if (form.Modal)
                {
                    // The first tick records the time, and a modal form still unanswered after 5
                    // seconds is cancelled.
                    if (!Seen.ContainsKey(form)) Seen[form] = DateTime.Now;
                    else if (DateTime.Now - Seen[form] > TimeSpan.FromSeconds(5))
                    {
                        Seen[form] = DateTime.MaxValue;
                        Messages.Add("unexpected " + form.GetType().Name);
                        form.DialogResult = DialogResult.Cancel;
                    }
                }
            }
        }

        /// <summary>Lets the forms handle what is queued (layout, timers, binding).</summary>
        public static void Pump(int milliseconds = 100)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            // The short sleep keeps the loop from spinning at full speed while DoEvents drains the
            // queue.
            while (DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(10); }
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // Single throws when the name is missing or found more than once among all
            // descendants.
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static object Call(object target, string method, params object[] args)
        {
            // Only the name and parameter count are matched, so overloads with equal counts cannot
            // be told apart.
            var m = target.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .First(x => x.Name == method && x.GetParameters().Length == args.Length);
            return m.Invoke(target, args);
        }

        public static object Field(object target, string name)
        {
            // Base types are walked because GetField does not return private fields declared in a
            // base class.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (field != null) return field.GetValue(target);
            }
            throw new MissingFieldException(name);
        }
    }

    /// <summary>A copy of the sample solution with its database, and Visual Studio's part.</summary>
    class Session
    {
        public readonly string Folder;
        public readonly string Solution;
        public readonly Dte Dte;
        public readonly Connect Connect = new Connect();
        public readonly List<SolutionSettingForm> SettingForms = new List<SolutionSettingForm>();

        public Session(string folder = null)
        {
            // Each session gets its own temp folder unless one is given.
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "xsqlgen-" + Guid.NewGuid().ToString("N"));
            Solution = Program.PrepareSample(Folder);
            Dte = new Dte(Solution, typeof(Connect).Assembly.Location);
            Global.ColumnsCache.Clear(); // keyed by table name only: the sample's tables stand in every session
        }

        public string Database { get { return Path.Combine(Folder, "sample.db"); } }
        public string Project { get { return Path.Combine(Folder, "App", "App.csproj"); } }

        /// <summary>Loads the add-in and runs its command; returns the main form it shows.</summary>
        public MainForm Start()
        {
            Program.Start(Connect, Dte);
            Ui.Pump();
            // The newest visible MainForm is returned, or null if none is shown.
            return Application.OpenForms.OfType<MainForm>().LastOrDefault(f => f.Visible);
        }

        /// <summary>Answers the settings form as a user would: folders picked from the project, SQLite and its file.</summary>
        public void AnswerSettings(string dataSource)
        {
            Ui.When<SolutionSettingForm>(form =>
            {
                SettingForms.Add(form);
                PickFolder(form, "edit_ModelPath", "Models");
                PickFolder(form, "edit_XSqlPath", "XSql");
                Ui.Find<ComboBox>(form, "edit_ConnectionProvider").SelectedItem = Garberex.Data.QueryEngineProvider.SQLite;
                // The builder's responder is registered before the browse click that opens it.
                Ui.When<Views.Share.ConnectionBuilderForm>(builder =>
                {
                    var grid = Ui.Find<PropertyGrid>(builder, "propertyGrid1");
                    ((System.Data.SQLite.SQLiteConnectionStringBuilder)grid.SelectedObject).DataSource = dataSource;
                    Ui.Find<Button>(builder, "btn_OK").PerformClick();
                });
                ClickBrowse(form, "edit_ConnectionString");
                Ui.Find<Button>(form, "btn_OK").PerformClick();
            });
        }

        static void PickFolder(Form form, string textButton, string folder)
        {
            // The selector's responder is registered before its browse click. The first root must
            // have exactly one child with the folder's text.
            Ui.When<Views.Share.ProjectItemSelector>(selector =>
            {
                var tree = (TreeView)selector.Controls.OfType<TreeView>().Single();
                tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == folder);
                // The first button of the selector's panel is taken to confirm the pick.
                selector.Controls.OfType<Panel>().Single().Controls.OfType<Button>().First().PerformClick();
            });
            ClickBrowse(form, textButton);
        }

        static void ClickBrowse(Form form, string textButton)
        {
            Ui.Find<Button>(Ui.Find<Control>(form, textButton), "edit_Button").PerformClick();
        }
    }
}
