using System;
using System.Windows.Forms;

namespace SQLMgtConsole {
    static class Program {
        /// <summary>
        /// The first argument names a connection string of the .exe.config; MSSQL when none is given.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain(args.Length > 0 ? args[0] : "MSSQL"));
        }
    }
}
