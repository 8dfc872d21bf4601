using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Xunit;

namespace SQLMgtConsole.Tests {
    public class MySQLTests {
        private static readonly string ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["MySQL"].ConnectionString;

        private static string ServerVersion() {
            using (MySqlConnection conn = new MySqlConnection(ConnectionString)) {
                conn.Open();
                return conn.ServerVersion;
            }
        }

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
            Host host = new Host("MySQL", "tvMySQL");
            List<string> lsDatabases = Query("SHOW DATABASES");

            TreeNode tnInstance = host.Tree.Nodes[0];
            Assert.Equal("127.0.0.1 (" + ServerVersion() + ")", tnInstance.Text);
            Assert.Equal("Databases", tnInstance.Nodes[0].Text);
            Assert.Equal(lsDatabases, tnInstance.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(lsDatabases, host.DBList.Items.Cast<string>());
            Assert.Equal("information_schema", host.DBList.SelectedItem);
            host.Form.Close();
        }

        [Fact]
        public void ExecuteShowsRowsInGrid() {
            Host host = new Host("MySQL", "tvMySQL");
            host.Execute("information_schema", "select 1+1 as two");

            DataTable dtResult = (DataTable)host.Find<DataGridView>("dgvResult").DataSource;
            Assert.Equal("2", dtResult.Rows[0]["two"].ToString());
            host.Form.Close();
        }
    }
}
