/*
 * Shared base for the tool window tests. The constructor starts a Host for each test instance. The
 * static set makes the first instance for each connection name drop and rebuild backend_try
 * through the tool window's own GetData. That instance then swaps in a fresh Host whose tree
 * includes the new database. Subclasses give the connection name, admin database, creation
 * statements and table node text, and every test closes the form when done.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SQLMgtConsole.Tests {
    /// <summary>
    /// What both tool windows share: a try database made once through the host's own query path,
    /// the host started for each test, and the tests whose steps are the same in both.
    /// </summary>
    public abstract class ToolWindowTests {
        protected const string TRY_DB = "backend_try";
        /// <summary>
        /// Static, so it is shared by every subclass instance in the process; Add returns false for
        /// a connection already built.
        /// </summary>
        private static readonly HashSet<string> s_setTryMade = new HashSet<string>();

        internal Host host;

        protected ToolWindowTests(string strConnectionName, string strAdminDB, params string[] arrTryObjects) {
            host = new Host(strConnectionName);
            if (s_setTryMade.Add(strConnectionName)) {
                // Both statements run in the admin database because backend_try may not exist yet.
                // Dropping first means each build starts empty.
                Run(strAdminDB, "DROP DATABASE IF EXISTS " + TRY_DB, "CREATE DATABASE " + TRY_DB);
                Run(TRY_DB, arrTryObjects);
                // The first host started before the try database existed, so it is replaced by one
                // that lists it.
                host.Form.Close();
                host = new Host(strConnectionName);
            }
        }

        /// <summary>The text of a table's node in the User table folder.</summary>
        protected abstract string TableText(string strTable);

        internal IToolWindow ToolWindow {
            // The tool window is the first control in scMain's left panel; the cast throws if that
            // control isn't an IToolWindow.
            get { return (IToolWindow)host.Find<SplitContainer>("scMain").Panel1.Controls[0]; }
        }

        protected void Run(string strDB, params string[] arrQuery) {
            foreach (string strQuery in arrQuery) {
                Exception exErrHandle = null;
                // Success means a non-null result, and the failure text names the statement and
                // its error.
                Assert.True(ToolWindow.GetData(strDB, strQuery, ref exErrHandle) != null, strQuery + ": " + exErrHandle);
            }
        }

        /// <summary>
        /// Gives the child texts in tree order, or an empty array for a leaf.
        /// </summary>
        protected static string[] Texts(TreeNode tnNode) {
            return tnNode.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        /// <summary>Clicks Databases and then the try database, as a user opens it.</summary>
        protected TreeNode OpenTryDatabase() {
            // The first root node is the instance, and its first child is the Databases folder.
            TreeNode tnDatabases = host.Tree.Nodes[0].Nodes[0];
            host.Click(tnDatabases);
            TreeNode tnTry = Host.Child(tnDatabases, TRY_DB);
            host.Click(tnTry);
            return tnTry;
        }

        [Fact]
        public void ExecuteShowsRowsInGrid() {
            host.Execute(TRY_DB, "select 1+1 as two");

            DataTable dtResult = (DataTable)host.Find<DataGridView>("dgvResult").DataSource;
            Assert.Equal("2", dtResult.Rows[0]["two"].ToString());
            host.Form.Close();
        }

        [Fact]
        public void BlankQueryRunsNothingAndSaysSo() {
            bool bMessage = false;
            Host.OnDialog(frmDialog => bMessage = true);
            // Starts non-null so the test proves that a blank query clears it.
            Exception exErrHandle = new Exception();
            Assert.Null(ToolWindow.GetData(TRY_DB, " ", ref exErrHandle));
            Assert.Null(exErrHandle);
            Assert.True(bMessage);
            host.Form.Close();
        }

        [Fact]
        public void RefreshReloadsTheClickedNode() {
            TreeNode tnTry = OpenTryDatabase();
            TreeNode tnTables = Host.Child(tnTry, "User table");
            // The finally block drops the table even if the assertion fails, so it doesn't linger
            // for other tests.
            try {
                Run(TRY_DB, "CREATE TABLE later (id int)");
                host.Menu(tnTables, "tsmiRefresh").PerformClick();
                Assert.Contains(TableText("later"), Texts(tnTables));
            } finally {
                Run(TRY_DB, "DROP TABLE later");
            }

            // Refreshing Databases must rebuild the same list in both the tree and the drop-down.
            TreeNode tnDatabases = tnTry.Parent;
            string[] arrDatabases = Texts(tnDatabases);
            host.Menu(tnDatabases, "tsmiRefresh").PerformClick();
            Assert.Equal(arrDatabases, Texts(tnDatabases));
            Assert.Equal(arrDatabases, host.DBList.Items.Cast<string>());
            host.Form.Close();
        }
    }
}
