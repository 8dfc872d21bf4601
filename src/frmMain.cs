using System;
using System.Configuration;
using System.Data;
using System.Windows.Forms;

namespace SQLMgtConsole {
    /// <summary>
    /// Host of one tool window: it hands the tool window its editor and database list, and runs
    /// the editor's query through IToolWindow.GetData into the grid.
    /// </summary>
    public partial class frmMain : Form {
        private IToolWindow m_ToolWindow;

        public frmMain(string strConnectionName) {
            InitializeComponent();

            // The connection's providerName picks the tool window.
            ConnectionStringSettings cssConnection = ConfigurationManager.ConnectionStrings[strConnectionName];
            switch (cssConnection.ProviderName) {
                case "System.Data.SqlClient":
                    m_ToolWindow = new Database.MSSQL(rtbEditor, tscbDBList, cssConnection.ConnectionString, cssConnection.ProviderName);
                    break;
                case "MySql.Data.MySqlClient":
                    m_ToolWindow = new Database.MySQL(rtbEditor, tscbDBList, cssConnection.ConnectionString, cssConnection.ProviderName);
                    break;
            }

            m_ToolWindow.View.Dock = DockStyle.Fill;
            scMain.Panel1.Controls.Add(m_ToolWindow.View);
            Text = m_ToolWindow.Description;
        }

        private void tsbExecute_Click(object sender, EventArgs e) {
            Exception exErrHandle = null;
            DataTable dtResult = m_ToolWindow.GetData(tscbDBList.Text, rtbEditor.Text, ref exErrHandle);
            dgvResult.DataSource = dtResult;
            if (dtResult == null && exErrHandle != null) {
                MessageBox.Show(exErrHandle.Message);
            }
        }
    }
}
