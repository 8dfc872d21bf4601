using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SQLMgtConsole.Tests {
    public class MSSQLTests : ToolWindowTests {
        private static readonly string ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["MSSQL"].ConnectionString;

        /// <summary>
        /// Roles are shared by the whole PostgreSQL cluster, not kept per database, so a role left
        /// by an earlier run would outlive its database; the DROP ROLE IF EXISTS statements come
        /// before the CREATE ROLE ones so that those don't fail.
        /// </summary>
        public MSSQLTests() : base("MSSQL", "master",
            "DROP ROLE IF EXISTS try_role", "DROP ROLE IF EXISTS try_login",
            "CREATE ROLE try_role", "CREATE ROLE try_login LOGIN",
            "CREATE TABLE item (id int PRIMARY KEY, name varchar(20) DEFAULT 'none', qty int CHECK (qty >= 0))",
            "CREATE INDEX ix_item_name ON item (name)",
            "CREATE FUNCTION trg_item_fn() RETURNS trigger LANGUAGE plpgsql AS $$ BEGIN RETURN NEW; END $$",
            "CREATE TRIGGER trg_item BEFORE INSERT ON item FOR EACH ROW EXECUTE FUNCTION trg_item_fn()",
            "CREATE VIEW v_item AS SELECT id, name FROM item",
            "CREATE PROCEDURE p_item(x int) LANGUAGE sql AS $$ INSERT INTO item (id) VALUES (x) $$",
            "CREATE FUNCTION f_item(x int) RETURNS int LANGUAGE sql AS $$ SELECT x + 1 $$",
            "CREATE FUNCTION tf_item(x int) RETURNS SETOF int LANGUAGE sql AS $$ SELECT id FROM item WHERE id > x $$") {
        }

        protected override string TableText(string strTable) {
            return "public." + strTable;
        }

        /// <summary>
        /// Opens a fresh connection for each call and returns the first column of every row as
        /// text, in the server's row order.
        /// </summary>
        private static List<string> Query(string strQuery) {
            using (SqlConnection conn = new SqlConnection(ConnectionString)) {
                conn.Open();
                List<string> lsResult = new List<string>();
                using (SqlDataReader reader = new SqlCommand(strQuery, conn).ExecuteReader()) {
                    while (reader.Read())
                        lsResult.Add(reader.GetValue(0).ToString());
                }
                return lsResult;
            }
        }

        [Fact]
        public void ConnectListsDatabasesInTreeAndHostList() {
            // The expected list comes straight from PostgreSQL's catalogue, leaving out template
            // databases and sorted by name, so the tree and the host's list must match it entry
            // for entry.
            List<string> lsDatabases = Query("select datname from pg_database where not datistemplate order by datname");

            TreeNode tnInstance = host.Tree.Nodes[0];
            Assert.Equal("127.0.0.1,1433 (15.00.2000)", tnInstance.Text);
            Assert.Equal("Databases", tnInstance.Nodes[0].Text);
            Assert.Equal(lsDatabases, Texts(tnInstance.Nodes[0]));
            Assert.Equal(lsDatabases, host.DBList.Items.Cast<string>());
            Assert.Equal("master", host.DBList.SelectedItem);
            host.Form.Close();
        }

        [Fact]
        public void BrowseFillsEachObjectFolderSorted() {
            TreeNode tnTry = OpenTryDatabase();

            // The object-type folders come first in alphabetical order, followed by Users, Roles
            // and Schemas in that fixed order.
            Assert.Equal(new[] { "Scalar function", "Stored procedure", "System table", "Table function", "Trigger", "User table", "View", "Users", "Roles", "Schemas" }, Texts(tnTry));
            Assert.Equal(new[] { "f_item" }, Texts(Host.Child(tnTry, "Scalar function")));
            Assert.Equal(new[] { "p_item" }, Texts(Host.Child(tnTry, "Stored procedure")));
            // PostgreSQL's own catalogue fills System table, so only one table that is always
            // there is checked.
            Assert.Contains("pg_class", Texts(Host.Child(tnTry, "System table")));
            Assert.Equal(new[] { "tf_item" }, Texts(Host.Child(tnTry, "Table function")));
            Assert.Equal(new[] { "trg_item" }, Texts(Host.Child(tnTry, "Trigger")));
            Assert.Equal(new[] { "public.item" }, Texts(Host.Child(tnTry, "User table")));
            Assert.Equal(new[] { "public.v_item" }, Texts(Host.Child(tnTry, "View")));
            string[] arrUsers = Texts(Host.Child(tnTry, "Users"));
            // Users may hold any roles of the cluster, so only their order is checked, which must
            // be the current culture's, together with one known entry.
            Assert.Equal(arrUsers.OrderBy(s => s, StringComparer.CurrentCulture), arrUsers);
            // The role created with LOGIN is listed as a user, and the one created without it as a
            // role.
            Assert.Contains("try_login (SQL Server user)", arrUsers);
            Assert.Contains("try_role (SQL Server role)", Texts(Host.Child(tnTry, "Roles")));
            Assert.Contains("public", Texts(Host.Child(tnTry, "Schemas")));
            host.Form.Close();
        }

        [Fact]
        public void ObjectDetailsFillForTablesAndRoutines() {
            TreeNode tnTry = OpenTryDatabase();
            TreeNode tnTables = Host.Child(tnTry, "User table");
            host.Click(tnTables);
            TreeNode tnItem = Host.Child(tnTables, "public.item");
            // Before the click, the table node holds only its five detail folders, in this order.
            Assert.Equal(new[] { "Columns", "Keys", "Constraints", "Triggers", "Indexes" }, Texts(tnItem));
            host.Click(tnItem);
            // Each column reads as name (type, nullability); varchar(20) shows as character
            // varying (20), and int as integer (32).
            Assert.Equal(new[] { "id (integer (32), not null)", "name (character varying (20), null)", "qty (integer (32), null)" }, Texts(Host.Child(tnItem, "Columns")));
            Assert.Equal(new[] { "item_pkey" }, Texts(Host.Child(tnItem, "Keys")));
            // DEFAULT 'none' on name appears as DF_item_name, and the CHECK on qty under
            // PostgreSQL's generated name item_qty_check.
            Assert.Equal(new[] { "DF_item_name", "item_qty_check" }, Texts(Host.Child(tnItem, "Constraints")));
            Assert.Equal(new[] { "trg_item" }, Texts(Host.Child(tnItem, "Triggers")));
            // The primary key's index item_pkey is listed under Keys as well as under Indexes.
            Assert.Equal(new[] { "item_pkey", "ix_item_name" }, Texts(Host.Child(tnItem, "Indexes")));

            // Procedure, scalar function and set-returning function each take the parameter x,
            // which must show as @x (integer, IN).
            foreach (string[] arrCase in new[] { new[] { "Stored procedure", "p_item" }, new[] { "Scalar function", "f_item" }, new[] { "Table function", "tf_item" } }) {
                TreeNode tnFolder = Host.Child(tnTry, arrCase[0]);
                host.Click(tnFolder);
                TreeNode tnRoutine = Host.Child(tnFolder, arrCase[1]);
                host.Click(tnRoutine);
                Assert.Equal(new[] { "@x (integer, IN)" }, Texts(Host.Child(tnRoutine, "Parameters")));
            }
            host.Form.Close();
        }

        [Fact]
        public void ExpandAndCollapseSwapFolderIcons() {
            TreeNode tnTables = Host.Child(OpenTryDatabase(), "User table");
            tnTables.Expand();
            Assert.Equal((int)Database.MSSQL.IconType.FolderOpen, tnTables.ImageIndex);
            tnTables.Collapse();
            Assert.Equal((int)Database.MSSQL.IconType.FolderClosed, tnTables.ImageIndex);
            host.Form.Close();
        }

        [Fact]
        public void ScriptToEditorOnDefinitionsOnly() {
            TreeNode tnTry = OpenTryDatabase();
            RichTextBox rtbEditor = host.Find<RichTextBox>("rtbEditor");
            foreach (string[] arrCase in new[] {
                new[] { "Stored procedure", "p_item", "INSERT INTO item (id) VALUES (x)" },
                new[] { "Scalar function", "f_item", "SELECT x + 1" },
                new[] { "Table function", "tf_item", "WHERE id > x" },
                new[] { "Trigger", "trg_item", "EXECUTE FUNCTION trg_item_fn()" },
                new[] { "View", "public.v_item", "FROM item" } }) {
                // Each case is a folder, an object and a piece of that object's definition that
                // the script must contain.
                ToolStripItem tsiScript = host.Menu(Host.Child(Host.Child(tnTry, arrCase[0]), arrCase[1]), "tsmiScriptToEditor");
                Assert.True(tsiScript.Available, arrCase[1]);
                tsiScript.PerformClick();
                Assert.Contains(arrCase[2], rtbEditor.Text);
            }
            // A table has no definition to script, so the menu item is hidden for it.
            Assert.False(host.Menu(Host.Child(Host.Child(tnTry, "User table"), "public.item"), "tsmiScriptToEditor").Available);
            host.Form.Close();
        }

        [Fact]
        public void ShowDependenciesListsDependentsByCategory() {
            TreeNode tnTables = Host.Child(OpenTryDatabase(), "User table");
            host.Click(tnTables);
            ToolStripItem tsiDepend = host.Menu(Host.Child(tnTables, "public.item"), "tsmiShowDependencies");
            Assert.True(tsiDepend.Available);

            // The query file is read from the working directory, the output folder as in the README.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string strTitle = null;
            string[] arrRows = null;
            // PerformClick doesn't return until the modal dialog is closed, so the dialog must be
            // handed over by the timer that OnDialog starts beforehand, which ticks inside the
            // dialog's message loop.
            Host.OnDialog(frmDialog => {
                strTitle = frmDialog.Text;
                arrRows = ((DataGridView)frmDialog.Controls.Find("dgvDependencies", true)[0]).Rows.Cast<DataGridViewRow>()
                    .Where(r => !r.IsNewRow).Select(r => r.Cells["Name"].Value + " " + r.Cells["Category"].Value).ToArray();
            });
            tsiDepend.PerformClick();
            Assert.Equal("Objects that depend on [public.item]", strTitle);
            // Both the trigger and the view depend on item, listed as name and category.
            Assert.Equal(new[] { "trg_item Trigger", "v_item View" }, arrRows);

            // Without the query file a message says so instead.
            Environment.CurrentDirectory = System.IO.Path.GetTempPath();
            Form frmShown = null;
            Host.OnDialog(frmDialog => frmShown = frmDialog);
            host.Menu(Host.Child(tnTables, "public.item"), "tsmiShowDependencies").PerformClick();
            Assert.NotNull(frmShown);
            Assert.IsNotType<frmDependency>(frmShown);
            // The working directory is set back so that later tests find the query file.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            host.Form.Close();
        }

        [Fact]
        public void FailingStatementReturnsNullWithSqlException() {
            Exception exErrHandle = null;
            Assert.Null(ToolWindow.GetData(TRY_DB, "select * from no_such_table", ref exErrHandle));
            Assert.IsType<SqlException>(exErrHandle);
            Assert.Contains("no_such_table", exErrHandle.Message);
            host.Form.Close();
        }

        [Fact]
        public void UnreachableServerGivesMessageAndEmptyTree() {
            bool bMessage = false;
            // The message box opens inside the constructor below, so the handler has to be armed
            // first.
            Host.OnDialog(frmDialog => bMessage = true);
            // Nothing listens on port 1, and Connect Timeout=2 keeps the failed connection short.
            Database.MSSQL twUnreachable = new Database.MSSQL(new RichTextBox(), new ToolStripComboBox(), "Data Source=127.0.0.1,1;User ID=sa;Password=sa;Connect Timeout=2", "System.Data.SqlClient");
            Assert.True(bMessage);
            // The tool window's first control is its tree, which stays empty when the connection
            // fails.
            Assert.Empty(((TreeView)twUnreachable.Controls[0]).Nodes);
            // The host's form is closed even though this test builds its own tool window.
            host.Form.Close();
        }
    }
}
