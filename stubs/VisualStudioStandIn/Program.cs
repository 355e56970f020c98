// The start of 022 XSqlModelGenerator without Visual Studio: does Visual Studio's part and no more.
// It opens a solution in the DTE stand-in (Dte.cs), loads the add-in (OnConnection, UI setup),
// runs its command (Exec "XSqlModelGenerator.Connect.XSqlModelGenerator") and keeps the Windows
// Forms loop until MainForm closes.
//   mono VisualStudioStandIn.exe [path\to\Solution.sln]
// Without a solution it copies the sample solution (Sample/) to ./XSqlSample and creates its
// SQLite database XSqlSample/sample.db from Sample/sample.sql.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Extensibility;
using EnvDTE;
using XSqlModelGenerator;
using XSqlModelGenerator.Views.Forms;

namespace VisualStudioStandIn
{
    public static class Program
    {
        public const string CommandName = "XSqlModelGenerator.Connect.XSqlModelGenerator";

        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            string solution = args.Length > 0 ? Path.GetFullPath(args[0]) : PrepareSample(Path.Combine(Environment.CurrentDirectory, "XSqlSample"));
            Console.WriteLine("Solution: " + solution);

            var dte = new Dte(solution, typeof(Connect).Assembly.Location);
            var connect = new Connect();
            Start(connect, dte);

            var main = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
            if (main == null) return;
            // MainForm only hides itself when closed.
            main.VisibleChanged += (s, e) => { if (!main.Visible) Application.ExitThread(); };
            Application.Run();
            Array custom = new object[0];
            connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        }

        /// <summary>What Visual Studio does: load the add-in with UI setup, then run its command.</summary>
        public static bool Start(Connect connect, Dte dte)
        {
            Array custom = new object[0];
            connect.OnConnection(dte.Application, ext_ConnectMode.ext_cm_UISetup, dte.AddIn, ref custom);
            var status = vsCommandStatus.vsCommandStatusUnsupported;
            object text = null, varIn = null, varOut = null;
            connect.QueryStatus(CommandName, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
            bool handled = false;
            if ((status & vsCommandStatus.vsCommandStatusEnabled) != 0)
                connect.Exec(CommandName, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
            return handled;
        }

        /// <summary>Copies the sample solution to folder (once) and creates its database.</summary>
        public static string PrepareSample(string folder)
        {
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(folder, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (!File.Exists(target)) File.Copy(file, target);
            }
            string database = Path.Combine(folder, "sample.db");
            if (!File.Exists(database))
            {
                using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + database))
                using (var command = connection.CreateCommand())
                {
                    connection.Open();
                    command.CommandText = File.ReadAllText(Path.Combine(folder, "sample.sql"));
                    command.ExecuteNonQuery();
                }
            }
            Console.WriteLine("SQLite database: Data Source=" + database);
            return Path.Combine(folder, "Sample.sln");
        }
    }
}
