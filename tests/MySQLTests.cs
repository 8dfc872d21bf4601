/*
 * Runs the shared tool window tests and MySQL-specific ones against the server named by the
 * "MySQL" connection string. The base constructor builds the try database with a table, a trigger,
 * a view, a procedure, a function and a user holding SELECT and INSERT. Each test then drives the
 * host's tree, menus and editor, and compares what they show with what the server reports. Query
 * and ServerVersion open their own connections, so expected values come from the server and not
 * through the tool window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Xunit;

namespace SQLMgtConsole.Tests {
    public class MySQLTests : ToolWindowTests {
        /// <summary>
        /// A missing "MySQL" entry makes the lookup null, so the type fails to initialize and every
        /// test here fails.
        /// </summary>
        private static readonly string ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["MySQL"].ConnectionString;

        /// <summary>
        /// "mysql" is where the base drops and creates backend_try. The rest run in backend_try in
        /// this order, so the trigger, view and procedure follow the item table they use. The GRANT
        /// has no grant option, which the privilege test relies on.
        /// </summary>
        public MySQLTests() : base("MySQL", "mysql",
            "CREATE TABLE item (id INT PRIMARY KEY, name VARCHAR(20) NULL)",
            "CREATE TRIGGER trg BEFORE INSERT ON item FOR EACH ROW SET NEW.name = UPPER(NEW.name)",
            "CREATE VIEW v_item AS SELECT id FROM item",
            "CREATE PROCEDURE p_item() SELECT id FROM item",
            "CREATE FUNCTION f_item(x INT) RETURNS INT DETERMINISTIC RETURN x + 1",
            "CREATE USER IF NOT EXISTS 'tryuser'@'%' IDENTIFIED BY 'try'",
            "GRANT SELECT, INSERT ON " + TRY_DB + ".* TO 'tryuser'@'%'") {
        }

        /// <summary>
        /// MySQL table nodes show the bare name, so the refresh test looks for plain "later".
        /// </summary>
        protected override string TableText(string strTable) {
            return strTable;
        }

        /// <summary>
        /// Supplies the version text that the instance node is expected to show in brackets after
        /// the host address.
        /// </summary>
        private static string ServerVersion() {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString)) {
                conn.Open();
                return conn.ServerVersion;
            }
        }

        /// <summary>
        /// Opens a fresh connection and returns the first column of each row as text, in the
        /// server's order. A NULL becomes an empty string through DBNull.ToString.
        /// </summary>
        private static List<string> Query(string strQuery) {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString)) {
                conn.Open();
                List<string> lsResult = new List<string>();
                using (MySqlDataReader reader = new MySqlCommand(strQuery, conn).ExecuteReader()) {
                    while (reader.Read())
                        lsResult.Add(reader.GetValue(0).ToString());
                }
                return lsResult;
            }
        }

        [Fact]
        public void ConnectListsDatabasesInTreeAndHostList() {
            // The expected list comes from SHOW DATABASES, so the tree and the drop-down must both
            // keep the server's order.
            List<string> lsDatabases = Query("SHOW DATABASES");

            TreeNode tnInstance = host.Tree.Nodes[0];
            Assert.Equal("127.0.0.1 (" + ServerVersion() + ")", tnInstance.Text);
            Assert.Equal("Databases", tnInstance.Nodes[0].Text);
            Assert.Equal(lsDatabases, Texts(tnInstance.Nodes[0]));
            Assert.Equal(lsDatabases, host.DBList.Items.Cast<string>());
            Assert.Equal("information_schema", host.DBList.SelectedItem);
            host.Form.Close();
        }

        [Fact]
        public void BrowseFillsEachObjectFolderSorted() {
            TreeNode tnTry = OpenTryDatabase();

            // The object folders are listed alphabetically, with Users after them.
            Assert.Equal(new[] { "Scalar function", "Stored procedure", "System table", "Trigger", "User table", "View", "Users" }, Texts(tnTry));
            Assert.Equal(new[] { "f_item" }, Texts(Host.Child(tnTry, "Scalar function")));
            Assert.Equal(new[] { "p_item" }, Texts(Host.Child(tnTry, "Stored procedure")));
            Assert.Equal(new[] { "trg" }, Texts(Host.Child(tnTry, "Trigger")));
            Assert.Equal(new[] { "item" }, Texts(Host.Child(tnTry, "User table")));
            Assert.Equal(new[] { "v_item" }, Texts(Host.Child(tnTry, "View")));
            // root appears through its global grants and tryuser through its grant on backend_try.
            Assert.Equal(new[] { "'root'@'localhost'", "'tryuser'@'%'" }, Texts(Host.Child(tnTry, "Users")));
            // information_schema is a sibling of the try database, and clicking it fills its
            // System table folder with catalog views such as TABLES.
            TreeNode tnSchema = Host.Child(tnTry.Parent, "information_schema");
            host.Click(tnSchema);
            Assert.Contains("TABLES", Texts(Host.Child(tnSchema, "System table")));
            host.Form.Close();
        }

        [Fact]
        public void ObjectDetailsFillForTablesAndUsers() {
            TreeNode tnTry = OpenTryDatabase();
            TreeNode tnTables = Host.Child(tnTry, "User table");
            host.Click(tnTables);
            TreeNode tnItem = Host.Child(tnTables, "item");
            // The table's three folders exist once its folder is clicked, but they are filled only
            // when the table itself is clicked.
            Assert.Equal(new[] { "Columns", "Keys", "Triggers" }, Texts(tnItem));
            host.Click(tnItem);
            // Each column reads name, type, key marker where there is one, and nullability, so
            // name has no marker.
            Assert.Equal(new[] { "id (int(11), (PRI), not null)", "name (varchar(20), null)" }, Texts(Host.Child(tnItem, "Columns")));
            Assert.Equal(new[] { "PRIMARY (id)" }, Texts(Host.Child(tnItem, "Keys")));
            // Trigger text gives its timing and its event.
            Assert.Equal(new[] { "trg (BEFORE, INSERT)" }, Texts(Host.Child(tnItem, "Triggers")));

            // A user's privileges on the database; root's come from its global grants.
            TreeNode tnUsers = Host.Child(tnTry, "Users");
            host.Click(tnUsers);
            TreeNode tnUser = Host.Child(tnUsers, "'tryuser'@'%'");
            host.Click(tnUser);
            // Privileges come sorted, and both are Not Grantable because the GRANT had no grant
            // option.
            Assert.Equal(new[] { "INSERT (Not Grantable)", "SELECT (Not Grantable)" }, Texts(Host.Child(tnUser, "Privilege")));
            TreeNode tnRoot = Host.Child(tnUsers, "'root'@'localhost'");
            host.Click(tnRoot);
            // root holds many global privileges, so only one of them is checked.
            Assert.Contains("SELECT (Grantable)", Texts(Host.Child(tnRoot, "Privilege")));
            host.Form.Close();
        }

        [Fact]
        public void ExpandAndCollapseSwapFolderIcons() {
            TreeNode tnTables = Host.Child(OpenTryDatabase(), "User table");
            tnTables.Expand();
            // The icon indexes come from the MySQL window's IconType, so the assertions follow any
            // change to that enum.
            Assert.Equal((int)Database.MySQL.IconType.FolderOpen, tnTables.ImageIndex);
            tnTables.Collapse();
            Assert.Equal((int)Database.MySQL.IconType.FolderClosed, tnTables.ImageIndex);
            host.Form.Close();
        }

        [Fact]
        public void ScriptToEditorOnDefinitionsOnly() {
            TreeNode tnTry = OpenTryDatabase();
            RichTextBox rtbEditor = host.Find<RichTextBox>("rtbEditor");
            // Each case is folder, object, and text the scripted definition must contain. The view
            // expects the server's stored form, with a backtick-qualified name.
            foreach (string[] arrCase in new[] {
                new[] { "Stored procedure", "p_item", "SELECT id FROM item" },
                new[] { "Scalar function", "f_item", "RETURN x + 1" },
                new[] { "Trigger", "trg", "SET NEW.name = UPPER(NEW.name)" },
                new[] { "View", "v_item", "from `backend_try`.`item`" } }) {
                ToolStripItem tsiScript = host.Menu(Host.Child(Host.Child(tnTry, arrCase[0]), arrCase[1]), "tsmiScriptToEditor");
                Assert.True(tsiScript.Available, arrCase[1]);
                // Contains is checked after each click, so the test holds whether the editor text
                // is replaced or added to.
                tsiScript.PerformClick();
                Assert.Contains(arrCase[2], rtbEditor.Text);
            }
            // Tables get no script item, so it is hidden on the item node.
            Assert.False(host.Menu(Host.Child(Host.Child(tnTry, "User table"), "item"), "tsmiScriptToEditor").Available);
            host.Form.Close();
        }

        [Fact]
        public void FailingQueryReturnsNullWithItsError() {
            Exception exErrHandle = null;
            // A failing statement yields null, and the driver's exception comes back through the
            // ref parameter naming the bad table.
            Assert.Null(ToolWindow.GetData(TRY_DB, "select * from no_such_table", ref exErrHandle));
            Assert.IsType<MySqlException>(exErrHandle);
            Assert.Contains("no_such_table", exErrHandle.Message);
            host.Form.Close();
        }

        [Fact]
        public void UnreachableServerGivesMessageAndEmptyTree() {
            bool bMessage = false;
            Host.OnDialog(frmDialog => bMessage = true);
            // Port 1 is expected to refuse the connection. The constructor then reports through a
            // dialog, which OnDialog catches, and leaves its tree, Controls[0], without nodes.
            Database.MySQL twUnreachable = new Database.MySQL(new RichTextBox(), new ToolStripComboBox(), "Server=127.0.0.1;Port=1;User Id=backend;Password=backend", "MySql.Data.MySqlClient");
            Assert.True(bMessage);
            Assert.Empty(((TreeView)twUnreachable.Controls[0]).Nodes);
            host.Form.Close();
        }
    }
}
