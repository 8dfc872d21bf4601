/*
 * A WinForms user control that shows a MySQL server as a tree filled on demand, and runs queries
 * for a host window. The constructor takes the host's rich text box and database combo box and
 * reads app settings. It then builds a root node, showing the data source and server version, with
 * a "Databases" folder filled from SHOW DATABASES; that load also refills the combo box. Each tree
 * depth holds one kind of node. A left click fills the children of the clicked node's children,
 * one level ahead, and Refresh reloads the right-clicked node's own children. Every query goes
 * through fnCreateConnection and DBFactory.fnExecDBCommonQuery. The context menu reads
 * m_CurrSelectNode and m_CurrNodeLevel, which the mouse handlers set.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using MySql.Data;
using MySql.Data.MySqlClient;
using SQLMgtConsole.Database;

namespace SQLMgtConsole.Database
{
    public class MySQL : System.Windows.Forms.UserControl, IToolWindow
    {
        #region constant
        /// <summary>
        /// Text of the single folder under the root node; database nodes are added beneath it.
        /// </summary>
        private const string SERVICETYPE_DB  = "Databases";

        /// <summary>
        /// These strings are both the shown text of the folder nodes and the keys that the switch
        /// statements match on node Text, so changing one changes display and dispatch together.
        /// </summary>
        private const string SYSOBJ_FUNC     = "Scalar function";
        private const string SYSOBJ_PROC     = "Stored procedure";
        private const string SYSOBJ_SYSTBL   = "System table";
        private const string SYSOBJ_TRIG     = "Trigger";
        private const string SYSOBJ_USRTBL   = "User table";
        private const string SYSOBJ_VIEW     = "View";

        private const string SECURITY_USER   = "Users";

        /// <summary>
        /// Child folders of a user table node, matched on Text by fnChannelSysCol.
        /// </summary>
        private const string SYSCOL_COL      = "Columns";
        private const string SYSCOL_KEY      = "Keys";
        private const string SYSCOL_TRIG     = "Triggers";

        /// <summary>
        /// Only child folder of a user node, under Users; fnChannelSysCol loads privilege rows into
        /// it.
        /// </summary>
        private const string SYSSEC_PRIV     = "Privilege"; 

        /// <summary>
        /// Preferred selection in the database combo box after databases are loaded; the first item
        /// is used when it is absent.
        /// </summary>
        private const string DEFAULT_DB      = "information_schema";

        /// <summary>
        /// Each value is an index into ilPictures and must match the SetKeyName order in
        /// InitializeComponent; every use first checks that Images.Count is at least the index plus
        /// one.
        /// </summary>
        public enum IconType
        {
            Instance    = 0,
            Database    = 1,
            FolderClosed = 2,
            FolderOpen  = 3,
            SysObject   = 4,
            SysColumn   = 5
        }

        /// <summary>
        /// Values equal TreeNode.Level. For example: server 0, "Databases" 1, "shop" 2, "User
        /// table" 3, "orders" 4, "Columns" 5, and a column entry 6.
        /// </summary>
        public enum TreeLevel
        {
            Instance    = 0,
            ServiceFolder = 1,
            Database    = 2,
            SysObjFolder = 3,
            SystemObject = 4,
            SysColFolder = 5,
            SystemColumn = 6
        }
        #endregion
        
        #region variable
        private IContainer components = null;

        private System.Windows.Forms.TreeView tvMySQL;

        private ImageList ilPictures;

        private ContextMenuStrip cmsRightClick;
        private ToolStripMenuItem tsmiScriptToEditor;
        private ToolStripMenuItem tsmiRefresh;

        /// <summary>
        /// Editor and combo box belong to the host and are passed in through the constructor; this
        /// control only writes to them.
        /// </summary>
        private RichTextBox rtbMySQL;
        private ToolStripComboBox tscbMySQLDBList;

        /// <summary>
        /// Base connection string; fnCreateConnection appends an initial catalog to it per
        /// database.
        /// </summary>
        private string m_strConnectionString = "";
        private string m_strDBProvider       = "";
        /// <summary>
        /// Instance name and version start blank and are cached by the first connection that opens,
        /// then shown in the root node text.
        /// </summary>
        private string m_strDBInstanceName   = "";
        private string m_strDBVersion        = "";

        /// <summary>
        /// Holds every appSettings key and value, copied by fnGetAppSettings when the constructor
        /// runs.
        /// </summary>
        private Hashtable htSProc = new Hashtable();
        /// <summary>
        /// Node that the context menu acts on. It is set by right-click in MouseDown and
        /// NodeMouseClick.
        /// </summary>
        private TreeNode m_CurrSelectNode = new TreeNode();
        /// <summary>
        /// Level of the last clicked node; cmsRightClick_Opening reads it to decide whether "Script
        /// to Editor" is shown.
        /// </summary>
        private int m_CurrNodeLevel       = 0;

        /// <summary>
        /// Runs each query given a provider name, a connection and SQL, and returns a DataTable.
        /// </summary>
        DBFactory dbfac = new DBFactory();
        #endregion variable
        
        #region ctor
        /// <summary>
        /// ctrlHostRTB must be a RichTextBox, since its font is set at once, and ctrlDBList must be
        /// a ToolStripComboBox, since the database loader fills it while the tree is built.
        /// </summary>
        public MySQL(Control ctrlHostRTB, object ctrlDBList, string strConnString, string strDataProvider)
        {
            InitializeComponent();

            rtbMySQL = ctrlHostRTB as RichTextBox;
            tscbMySQLDBList = ctrlDBList as ToolStripComboBox;

            this.AutoScroll = true;
            rtbMySQL.Font   = new Font("Courier New", 10, FontStyle.Regular);
            rtbMySQL.WordWrap = false;

            m_strDBProvider   = strDataProvider;
            // The connection string is stored before fnInitTreeView runs, because that method
            // tests it and uses it to connect.
            m_strConnectionString = strConnString;

            fnGetAppSettings();

            // Builds the root node and loads the database list at construction time, so the host
            // sees a filled tree and combo box at once.
            fnInitTreeView();
        }

        /// <summary>
        /// Disposing components also releases ilPictures and cmsRightClick, which were created with
        /// that container; the tree view is released by the base class as a child control.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                    components.Dispose();
             }
             base.Dispose( disposing );
        }

        /// <summary>
        /// Designer-style setup: the tree fills the control and gets its mouse and expand handlers,
        /// the image list loads from resources, and the context menu gets its two items.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MySQL));

            this.tvMySQL = new System.Windows.Forms.TreeView();
            this.ilPictures = new System.Windows.Forms.ImageList(this.components);

            this.cmsRightClick = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiScriptToEditor = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiRefresh = new System.Windows.Forms.ToolStripMenuItem();

            this.cmsRightClick.SuspendLayout();
            this.SuspendLayout();

            // 
            // tvMySQL
            // 
            this.tvMySQL.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvMySQL.Location = new System.Drawing.Point(0, 0);
            this.tvMySQL.Name = "tvMySQL";
            this.tvMySQL.Size = new System.Drawing.Size(150, 150);
            this.tvMySQL.TabIndex = 0;
            this.tvMySQL.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvMySQL_NodeMouseDoubleClick);
            this.tvMySQL.AfterCollapse += new TreeViewEventHandler(this.tvMySQL_AfterCollapse);
            this.tvMySQL.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvMySQL_MouseDown);
            this.tvMySQL.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvMySQL_NodeMouseClick);
            this.tvMySQL.AfterExpand += new TreeViewEventHandler(this.tvMySQL_AfterExpand);

            // 
            // ilPictures
            // 
            this.ilPictures.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilPictures.ImageStream")));
            this.ilPictures.TransparentColor = System.Drawing.Color.Transparent;
            this.ilPictures.Images.SetKeyName(0, "Instance.ico");
            this.ilPictures.Images.SetKeyName(1, "Database.ico");
            this.ilPictures.Images.SetKeyName(2, "FolderClosed.ico");
            this.ilPictures.Images.SetKeyName(3, "FolderOpen.ico");
            this.ilPictures.Images.SetKeyName(4, "SysObject.ico");
            this.ilPictures.Images.SetKeyName(5, "SysColumn.ico");

            // 
            // cmsRightClick
            // 
            this.cmsRightClick.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiScriptToEditor,
            this.tsmiRefresh});

            this.cmsRightClick.Name = "cmsRightClick";
            this.cmsRightClick.Size = new System.Drawing.Size(157, 70);
            this.cmsRightClick.Opening += new System.ComponentModel.CancelEventHandler(this.cmsRightClick_Opening);
            // 
            // tsmiScriptToEditor
            // 
            this.tsmiScriptToEditor.Name = "tsmiScriptToEditor";
            this.tsmiScriptToEditor.Size = new System.Drawing.Size(156, 22);
            this.tsmiScriptToEditor.Text = "Script to Editor";
            this.tsmiScriptToEditor.Click += new System.EventHandler(this.tsmiScriptToEditor_Click);
            // 
            // tsmiRefresh
            // 
            this.tsmiRefresh.Name = "tsmiRefresh";
            this.tsmiRefresh.Size = new System.Drawing.Size(156, 22);
            this.tsmiRefresh.Text = "Refresh";
            this.tsmiRefresh.Click += new System.EventHandler(this.tsmiRefresh_Click);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tvMySQL);

            this.Name = "MySQL";
            this.cmsRightClick.ResumeLayout(false);

            this.ResumeLayout(false);

        }
        #endregion ctor
        
        #region Query Editor interface
        #region IToolWindow Members

        /// <summary>
        /// The host displays this control itself as the tool window's view.
        /// </summary>
        UserControl IToolWindow.View
        {
            get { return this; }
        }

        string IToolWindow.Name
        {
            get { return "MySQL"; }
        }

        string IToolWindow.Description
        {
            get { return "MySQL"; }
        }

        Image IToolWindow.Image
        {
            get { return null; }
        }

        #endregion

        /// <summary>
        /// Runs strQuery on a fresh connection scoped to strSelectedDB and returns the result
        /// table, passing exErrHandle through to the factory. When either argument is blank, a
        /// message box is shown and both the result and exErrHandle come back null, so callers must
        /// check for null.
        /// </summary>
        public DataTable GetData(string strSelectedDB, string strQuery, ref Exception exErrHandle)
        {
            DataTable dtData = new DataTable();

            if (!strSelectedDB.Trim().Equals("") && !strQuery.Trim().Equals(""))
            {
                dtData = dbfac.fnExecDBCommonQuery(m_strDBProvider, fnCreateConnection(strSelectedDB), strQuery, ref exErrHandle);
            }
            else
            {
                MessageBox.Show("No query executed");
                exErrHandle = null;
                dtData = null;
            }

            return dtData;
        }
        #endregion
        
        /// <summary>
        /// Copies appSettings into htSProc by position, relying on AllKeys and the collection
        /// indexer sharing the same order. It is called only from the constructor while the table
        /// is empty; a second call would make Hashtable.Add throw on the existing keys.
        /// Configuration errors are written to the console and leave the table partly filled.
        /// </summary>
        private void fnGetAppSettings()
        {
            // Get the entire collection.
            try
            {
                string[] allKeys = ConfigurationManager.AppSettings.AllKeys;
                System.Collections.Specialized.NameValueCollection settings = ConfigurationManager.AppSettings;

                for (int i = 0; i < settings.Count; i++)
                {
                    htSProc.Add(allKeys[i], settings[i]);
                }
            }
            catch (ConfigurationErrorsException error)
            {
                Console.WriteLine(error.ToString());
            }
        }

        /// <summary>
        /// Prepares a value for a single-quoted SQL literal by doubling backslashes and single
        /// quotes; for example, O'Brien\a becomes O''Brien\\a. Null gives an empty string.
        /// </summary>
        private static string fnEscapeSql(string strValue)
        {
            if (strValue == null)
                return "";
            return strValue.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Wraps a name in backticks and doubles any backtick inside it, so a`b becomes `a``b`;
        /// null gives ``.
        /// </summary>
        private static string fnQuoteIdentifier(string strName)
        {
            if (strName == null)
                strName = "";
            return "`" + strName.Replace("`", "``") + "`";
        }

        /// <summary>
        /// Does nothing when the connection string is blank.
        /// </summary>
        private void fnInitTreeView()
        {
            if (!m_strConnectionString.Trim().Equals(""))
            {
                tvMySQL.ImageList = this.ilPictures;
                if (ilPictures.Images.Count >= (int)IconType.Instance + 1)
                {
                    tvMySQL.ImageIndex = (int)IconType.Instance;
                    tvMySQL.SelectedImageIndex = (int)IconType.Instance;
                }

                // This call must come before the root node is added: the first successful
                // connection fills m_strDBInstanceName and m_strDBVersion, which make up the root
                // text. A null result means the connection failed and leaves the tree empty.
                MySql.Data.MySqlClient.MySqlConnection dbConn = fnCreateConnection("");
                if (dbConn != null)
                {
                    this.tvMySQL.BeginUpdate();
                    this.tvMySQL.ShowPlusMinus = true;
                    //Add node to the tree view
                    this.tvMySQL.Nodes.Add(m_strDBInstanceName + " (" + m_strDBVersion + ")");
                    // The Databases folder is always Nodes[0].Nodes[0], which the next call relies
                    // on.
                    tvMySQL.Nodes[0].Nodes.Add(SERVICETYPE_DB);

                    tvMySQL.Nodes[0].Nodes[0].ImageIndex = (int)IconType.FolderClosed;
                    tvMySQL.Nodes[0].Nodes[0].SelectedImageIndex = (int)IconType.FolderClosed;

                    tvMySQL.EndUpdate();
                    // The context menu is attached only once the tree has been built.
                    tvMySQL.ContextMenuStrip = cmsRightClick;
                    //Get the Databases
                    fnAddDatabase(tvMySQL.Nodes[0].Nodes[0], false);
                }
            }
        }

        #region Add Child Tree Node Function
        /// <summary>
        /// Every loader follows the same rule: a node with no children is always loaded, while a
        /// node that already has children reloads only when bRefresh is true. Here SHOW DATABASES
        /// replaces the node's children and the combo box items. A null result leaves both as they
        /// were.
        /// </summary>
        private void fnAddDatabase(TreeNode tnBaseNode, bool bRefresh)
        {
            if (tnBaseNode.Nodes.Count == 0)
                bRefresh = true;
            if (bRefresh)
            {
                Exception exErrHandle = new Exception();
                DataTable dtDBName = dbfac.fnExecDBCommonQuery(m_strDBProvider, fnCreateConnection(""), "SHOW DATABASES", ref exErrHandle);
                if (dtDBName != null)
                {
                    this.tvMySQL.BeginUpdate();
                    tnBaseNode.Nodes.Clear();
                    foreach (DataRow row in dtDBName.Rows)
                    {
                        // DataRow lookup by name falls back to a case-insensitive match, so
                        // "DATABASE" finds the Database column that SHOW DATABASES returns.
                        tnBaseNode.Nodes.Add(row["DATABASE"].ToString());
                    }

                    if (ilPictures.Images.Count >= (int)IconType.Database + 1)
                    {
                        foreach (TreeNode node in tnBaseNode.Nodes)
                        {
                            node.ImageIndex = (int)IconType.Database;
                            node.SelectedImageIndex = (int)IconType.Database;
                        }
                    }

                    this.tvMySQL.EndUpdate();
                    //Add node to the combo box that indicated the current database is which
                    this.tscbMySQLDBList.BeginUpdate();
                    tscbMySQLDBList.Items.Clear();
                    foreach (DataRow row in dtDBName.Rows)
                    {
                        tscbMySQLDBList.Items.Add(row["DATABASE"].ToString());
                    }

                    //SetSelectedIndex
                    if (tscbMySQLDBList.Items.Count > 0)
                    {
                        // For example, with the items mysql, information_schema and shop, index 1
                        // is selected; without information_schema, mysql at index 0 is selected.
                        if (tscbMySQLDBList.Items.Contains(DEFAULT_DB))
                            this.tscbMySQLDBList.SelectedIndex = this.tscbMySQLDBList.Items.IndexOf(DEFAULT_DB);
                        else
                            this.tscbMySQLDBList.SelectedIndex = 0;
                    }
                    this.tscbMySQLDBList.EndUpdate();
                }
            }

        }

        /// <summary>
        /// Adds the seven fixed folders under a database node without querying; the texts must stay
        /// equal to the constants that fnChannelSysObj switches on.
        /// </summary>
        private void fnAddSysObjFolder(TreeNode tnBaseNode, bool bRefresh)
        {
            if (tnBaseNode.Nodes.Count == 0)
                bRefresh = true;
            if (bRefresh)
            {
                Cursor.Current = Cursors.WaitCursor;

                this.tvMySQL.BeginUpdate();
                //Clear the Node First
                tnBaseNode.Nodes.Clear();
                tnBaseNode.Nodes.Add(SYSOBJ_FUNC);
                tnBaseNode.Nodes.Add(SYSOBJ_PROC);
                tnBaseNode.Nodes.Add(SYSOBJ_SYSTBL);
                tnBaseNode.Nodes.Add(SYSOBJ_TRIG);
                tnBaseNode.Nodes.Add(SYSOBJ_USRTBL);
                tnBaseNode.Nodes.Add(SYSOBJ_VIEW);
                tnBaseNode.Nodes.Add(SECURITY_USER);


                if (ilPictures.Images.Count >= (int)IconType.FolderClosed + 1)
                {
                    foreach (TreeNode node in tnBaseNode.Nodes)
                    {
                        node.ImageIndex = (int)IconType.FolderClosed;
                        node.SelectedImageIndex = (int)IconType.FolderClosed;
                    }
                }

                this.tvMySQL.EndUpdate();

                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Picks the query and name column for an object folder from its text; the parent node's
        /// text is the database name, escaped into the WHERE clause. A folder text not listed adds
        /// nothing.
        /// </summary>
        private void fnChannelSysObj(TreeNode tnBaseNode, bool bRefresh)
        {
            switch (tnBaseNode.Text)
            {
                case SYSOBJ_USRTBL:
                    fnAddSysObj_SysCol(tnBaseNode, tnBaseNode.Parent.Text, bRefresh,
                        "Select * from INFORMATION_SCHEMA.TABLES " +
                        " where Table_Schema = '" + fnEscapeSql(tnBaseNode.Parent.Text) + "' and Table_Type in ('Base Table')",
                        new string[] { "TABLE_NAME" }, IconType.SysObject, false);
                    break;
                case SYSOBJ_VIEW:
                    fnAddSysObj_SysCol(tnBaseNode, tnBaseNode.Parent.Text, bRefresh,
                        "Select * from INFORMATION_SCHEMA.TABLES " +
                        " where Table_Schema = '" + fnEscapeSql(tnBaseNode.Parent.Text) + "' and Table_Type = 'View'",
                        new string[] { "TABLE_NAME" }, IconType.SysObject, false);
                    break;
                case SYSOBJ_FUNC:
                    fnAddSysObj_SysCol(tnBaseNode, tnBaseNode.Parent.Text, bRefresh,
                        "Select * from INFORMATION_SCHEMA.ROUTINES " +
                        " where ROUTINE_Schema = '" + fnEscapeSql(tnBaseNode.Parent.Text) + "' and ROUTINE_Type = 'FUNCTION'",
                        new string[] { "SPECIFIC_NAME" }, IconType.SysObject, false);
                    break;
                case SYSOBJ_PROC:
                    fnAddSysObj_SysCol(tnBaseNode, tnBaseNode.Parent.Text, bRefresh,
                        "Select * from INFORMATION_SCHEMA.ROUTINES " +
                        " where ROUTINE_Schema = '" + fnEscapeSql(tnBaseNode.Parent.Text) + "' and ROUTINE_Type = 'PROCEDURE'",
                        new string[] { "SPECIFIC_NAME" }, IconType.SysObject, false);
                    break;
                case SYSOBJ_SYSTBL:
                    fnAddSysObj_SysCol(tnBaseNode, tnBaseNode.Parent.Text, bRefresh,
                        "Select * from INFORMATION_SCHEMA.TABLES " +
                        " where Table_Schema = '" + fnEscapeSql(tnBaseNode.Parent.Text) + "' and Table_Type in ('SYSTEM VIEW')",
                        new string[] { "TABLE_NAME" }, IconType.SysObject, false);
                    break;
                case SYSOBJ_TRIG:
                    fnAddSysObj_SysCol(tnBaseNode, tnBaseNode.Parent.Text, bRefresh,
                        "Select * from INFORMATION_SCHEMA.TRIGGERS " +
                        " where TRIGGER_Schema = '" + fnEscapeSql(tnBaseNode.Parent.Text) + "' ",
                        new string[] { "TRIGGER_NAME" }, IconType.SysObject, false);
                    break;
                // Lists each grantee with privileges on this schema, plus every root account built
                // in the same 'user'@'host' form as GRANTEE, so that root at localhost shows as
                // 'root'@'localhost' and fnChannelSysCol can compare against it. UNION removes a
                // grantee that appears in both parts.
                case SECURITY_USER:
                    fnAddSysObj_SysCol(tnBaseNode, tnBaseNode.Parent.Text, bRefresh,
                        "Select GRANTEE from INFORMATION_SCHEMA.SCHEMA_PRIVILEGES where TABLE_SCHEMA = '" + fnEscapeSql(tnBaseNode.Parent.Text) + "' group by GRANTEE " +
                        "UNION " +
                        "SELECT CONCAT('''', usr.User, '''@''',  usr.Host, '''') as GRANTEE FROM mysql.user usr where User = 'root'",
                        new string[] { "GRANTEE" }, IconType.SysObject, false);
                    break;
            }
        }

        /// <summary>
        /// Shared loader that runs strQuery against strDBName and replaces the node's children with
        /// one sorted entry per row. The text comes from the columns in arrStrFullName joined with
        /// dots, or from "name" when the array is null. For example, values x and y for two columns
        /// give "x.y"; when the first value is blank, the second stands alone. bAddDescription
        /// appends key column or grantable details, and itIcon is applied only if the image list
        /// has that index.
        /// </summary>
        private void fnAddSysObj_SysCol(TreeNode tnBaseNode, string strDBName, bool bRefresh, string strQuery, string[] arrStrFullName, IconType itIcon, bool bAddDescription)
        {
            if (tnBaseNode.Nodes.Count == 0)
                bRefresh = true;
            if (bRefresh)
            {
                Exception exErrHandle = new Exception();
                DataTable dtSysObj = dbfac.fnExecDBCommonQuery(m_strDBProvider, fnCreateConnection(strDBName), strQuery, ref exErrHandle);

                if (dtSysObj != null)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    this.tvMySQL.BeginUpdate();
                    //Clear the Node First
                    tnBaseNode.Nodes.Clear();

                    System.Collections.Generic.List<string> lsTmp = new System.Collections.Generic.List<string>();
                    string strNodeTxt;

                    foreach (DataRow row in dtSysObj.Rows)
                    {
                        strNodeTxt = "";
                        //AddNode Tex
                        if (arrStrFullName != null)
                        {
                            foreach (string str in arrStrFullName)
                            {
                                if (strNodeTxt.Trim().Equals(""))
                                {
                                    strNodeTxt = row[str].ToString();
                                }
                                else
                                {
                                    strNodeTxt = strNodeTxt + "." + row[str].ToString();
                                }
                            }
                        }
                        else
                        {
                            strNodeTxt = row["name"].ToString();
                        }

                        // With KEY_COLUMN_USAGE rows this appends the column, so a composite
                        // primary key on a and b gives two nodes, "PRIMARY (a)" and "PRIMARY (b)".
                        if (bAddDescription)
                        {
                            DataTable dtSysInformation = row.Table;
                            if (dtSysInformation.Columns.IndexOf("COLUMN_NAME") > 0)
                            {
                                //Add Description
                                strNodeTxt = strNodeTxt + " (" + row["COLUMN_NAME"].ToString() + ")";
                            }

                            // With privilege rows this marks each privilege, for example "SELECT
                            // (Grantable)" when IS_GRANTABLE is YES in any case, and "(Not
                            // Grantable)" otherwise.
                            if (dtSysInformation.Columns.IndexOf("IS_GRANTABLE") > 0)
                            {
                                if (row["IS_GRANTABLE"].ToString().ToUpper().Equals("YES"))
                                {
                                    strNodeTxt = strNodeTxt + " (Grantable)";
                                }
                                else
                                {
                                    strNodeTxt = strNodeTxt + " (Not Grantable)";
                                }
                            }
                        }
                        lsTmp.Add(strNodeTxt);
                    }

                    // Sorting happens on the finished text, suffixes included, with the default
                    // string comparer, so nodes appear in alphabetical order regardless of the
                    // query's row order.
                    lsTmp.Sort();

                    foreach (string str in lsTmp)
                    {
                        tnBaseNode.Nodes.Add(str);
                    }

                    if (ilPictures.Images.Count >= (int)itIcon + 1)
                    {
                        foreach (TreeNode node in tnBaseNode.Nodes)
                        {
                            node.ImageIndex = (int)itIcon;
                            node.SelectedImageIndex = (int)itIcon;
                        }
                    }

                    this.tvMySQL.EndUpdate();
                    Cursor.Current = Cursors.Default;
                }
            }

        }

        /// <summary>
        /// The node's parent folder decides the children: user tables get Columns, Keys and
        /// Triggers, and users get Privilege. Any other object, such as a view or procedure, gets
        /// none, so it shows no expand marker.
        /// </summary>
        private void fnAddSysColFolder(TreeNode tnBaseNode, bool bRefresh)
        {
            if (tnBaseNode.Nodes.Count == 0)
                bRefresh = true;
            if (bRefresh)
            {
                switch (tnBaseNode.Parent.Text)
                {
                    case SYSOBJ_USRTBL:
                        this.tvMySQL.BeginUpdate();
                        //Clear the Node First
                        tnBaseNode.Nodes.Clear();
                        tnBaseNode.Nodes.Add(SYSCOL_COL);
                        tnBaseNode.Nodes.Add(SYSCOL_KEY);
                        tnBaseNode.Nodes.Add(SYSCOL_TRIG);

                        if (ilPictures.Images.Count >= (int)IconType.FolderClosed + 1)
                        {
                            foreach (TreeNode node in tnBaseNode.Nodes)
                            {
                                node.ImageIndex = (int)IconType.FolderClosed;
                                node.SelectedImageIndex = (int)IconType.FolderClosed;
                            }
                        }

                        this.tvMySQL.EndUpdate();
                        break;
                    case SECURITY_USER:
                        this.tvMySQL.BeginUpdate();
                        //Clear the Node First
                        tnBaseNode.Nodes.Clear();
                        tnBaseNode.Nodes.Add(SYSSEC_PRIV);

                        if (ilPictures.Images.Count >= (int)IconType.FolderClosed + 1)
                        {
                            foreach (TreeNode node in tnBaseNode.Nodes)
                            {
                                node.ImageIndex = (int)IconType.FolderClosed;
                                node.SelectedImageIndex = (int)IconType.FolderClosed;
                            }
                        }

                        this.tvMySQL.EndUpdate();
                        break;
                    default:
                        break;
                }

            }
        }

        /// <summary>
        /// tnBaseNode is a level-5 folder. Parent is the table or user, Parent.Parent is the object
        /// folder, and Parent.Parent.Parent is the database. For example, under shop, User table,
        /// orders and Keys, the table name is "orders" and the database is "shop".
        /// </summary>
        private void fnChannelSysCol(TreeNode tnBaseNode, bool bRefresh)
        {
            if (tnBaseNode.Nodes.Count == 0)
                bRefresh = true;
            if (bRefresh)
            {
                string strTmp;
                switch (tnBaseNode.Text)
                {
                    case SYSCOL_COL:
                        fnAddSysColumn(tnBaseNode, tnBaseNode.Parent.Parent.Parent.Text, bRefresh);
                        break;
                    case SYSCOL_KEY:
                        fnAddSysObj_SysCol(tnBaseNode, tnBaseNode.Parent.Parent.Parent.Text, bRefresh,
                            "Select * from INFORMATION_SCHEMA.KEY_COLUMN_USAGE " +
                            " where TABLE_SCHEMA = '" + fnEscapeSql(tnBaseNode.Parent.Parent.Parent.Text) + 
                            "' and TABLE_NAME = '" + fnEscapeSql(tnBaseNode.Parent.Text) + "'",
                            new string[] {"CONSTRAINT_NAME"}, IconType.SysColumn, true);
                        break;
                    case SYSCOL_TRIG:
                        fnAddTrigger(tnBaseNode,tnBaseNode.Parent.Parent.Parent.Text, bRefresh);
                        break;
                    case SYSSEC_PRIV:
                        #region Get Proper Privilege
                        strTmp = "";
                        // The two root accounts read global rows from USER_PRIVILEGES, and other
                        // grantees read rows for this database from SCHEMA_PRIVILEGES. The GRANTEE
                        // text holds quotes, which are doubled so that 'root'@'localhost' sits
                        // inside the literal as ''root''@''localhost''.
                        if (tnBaseNode.Parent.Text.Equals("'root'@'localhost'") || tnBaseNode.Parent.Text.Equals("'root'@'%'"))
                        {
                            strTmp = "Select * from INFORMATION_SCHEMA.USER_PRIVILEGES " +
                                    " where GRANTEE = '" + tnBaseNode.Parent.Text.Replace("'", "''") + "'";
                        }
                        else
                        {
                            strTmp = "Select * from INFORMATION_SCHEMA.SCHEMA_PRIVILEGES " +
                                    " where TABLE_SCHEMA = '" + fnEscapeSql(tnBaseNode.Parent.Parent.Parent.Text) +
                                    "' and GRANTEE = '" + tnBaseNode.Parent.Text.Replace("'","''") + "'";
                        }// end of else

                        fnAddSysObj_SysCol(tnBaseNode,
                            tnBaseNode.Parent.Parent.Parent.Text, bRefresh,
                            strTmp, new string[] { "PRIVILEGE_TYPE" }, IconType.SysColumn, true);

                        #endregion
                        break;
                }
            }
        }

        /// <summary>
        /// Lists a table's columns with SHOW COLUMNS, using backtick-quoted database and table
        /// names. Field id, Type int(11), Key PRI and Null NO give "id (int(11), (PRI), not null)".
        /// "TYPE" and "NULL" find the Type and Null columns through the case-insensitive lookup.
        /// Rows keep the server's order and are not sorted.
        /// </summary>
        private void fnAddSysColumn(TreeNode tnBaseNode, string strDBName, bool bRefresh)
        {
            if (tnBaseNode.Nodes.Count == 0)
                bRefresh = true;
            if (bRefresh)
            {
                string strTxt = "";
                string strTableName = tnBaseNode.Parent.Text;

                Exception exErrHandle = new Exception();

                DataTable dtColumn = dbfac.fnExecDBCommonQuery(m_strDBProvider, fnCreateConnection(strDBName), "SHOW COLUMNS FROM " + fnQuoteIdentifier(strDBName) + "." + fnQuoteIdentifier(strTableName), ref exErrHandle);
                if (dtColumn != null)
                {
                    this.tvMySQL.BeginUpdate();
                    //Clear the Node First
                    tnBaseNode.Nodes.Clear();
                    
                    foreach (DataRow row in dtColumn.Rows)
                    {
                        strTxt = row["Field"].ToString() + " (" + row["TYPE"].ToString();
                        if (row["Key"].ToString().ToUpper().Equals("PRI"))
                        {
                            strTxt = strTxt + ", (PRI)";
                        }

                        if (row["NULL"].ToString().ToUpper().Equals("NO"))
                        {
                            strTxt = strTxt + ", not null)";
                        }
                        else
                        {
                            strTxt = strTxt + ", null)";
                        }
                        tnBaseNode.Nodes.Add(strTxt);
                    }

                    if (ilPictures.Images.Count >= (int)IconType.SysColumn + 1)
                    {
                        foreach (TreeNode node in tnBaseNode.Nodes)
                        {
                            node.ImageIndex = (int)IconType.SysColumn;
                            node.SelectedImageIndex = (int)IconType.SysColumn;
                        }
                    }

                    this.tvMySQL.EndUpdate();
                }
            }

        }

        /// <summary>
        /// Loads the triggers whose EVENT_OBJECT_TABLE is the parent table, each shown as name,
        /// timing and event, for example "trg_a (BEFORE, INSERT)". They keep query order, unlike
        /// the sorted entries from fnAddSysObj_SysCol.
        /// </summary>
        private void fnAddTrigger(TreeNode tnBaseNode, string strDBName, bool bRefresh)
        {
            if (tnBaseNode.Nodes.Count == 0)
                bRefresh = true;
            if (bRefresh)
            {
                string strTxt = "";
                string strTableName = tnBaseNode.Parent.Text;

                Exception exErrHandle = new Exception();

                DataTable dtTrigger = dbfac.fnExecDBCommonQuery(m_strDBProvider, fnCreateConnection(strDBName), 
                    "SELECT * FROM INFORMATION_SCHEMA.TRIGGERS " +
                    " where Trigger_Schema = '" + fnEscapeSql(strDBName) +
                    "' and EVENT_OBJECT_TABLE = '" + fnEscapeSql(strTableName) + "'",
                    ref exErrHandle);
                if (dtTrigger != null)
                {
                    this.tvMySQL.BeginUpdate();
                    //Clear the Node First
                    tnBaseNode.Nodes.Clear();

                    foreach (DataRow row in dtTrigger.Rows)
                    {
                        strTxt = row["TRIGGER_NAME"].ToString() + " (" +
                            row["ACTION_TIMING"].ToString() + ", " +
                            row["EVENT_MANIPULATION"].ToString() + ")";

                        tnBaseNode.Nodes.Add(strTxt);
                    }

                    if (ilPictures.Images.Count >= (int)IconType.SysColumn + 1)
                    {
                        foreach (TreeNode node in tnBaseNode.Nodes)
                        {
                            node.ImageIndex = (int)IconType.SysColumn;
                            node.SelectedImageIndex = (int)IconType.SysColumn;
                        }
                    }

                    this.tvMySQL.EndUpdate();
                }
            }

        }
        #endregion

        /// <summary>
        /// Returns a new connection without leaving it open, or null after a message box when
        /// building or opening it fails. Callers pass the result straight to fnExecDBCommonQuery,
        /// which opens and uses it.
        /// </summary>
        public MySqlConnection fnCreateConnection(string strDBName)
        {
            MySql.Data.MySqlClient.MySqlConnection dbConn = new MySql.Data.MySqlClient.MySqlConnection();
            try
            {
                DbConnectionStringBuilder dbCSB = new DbConnectionStringBuilder();

                // For "shop", the string becomes the base string plus ";initial catalog=shop". A
                // blank name keeps the base string, which targets the server's default database.
                if (!strDBName.Trim().Equals(""))
                {
                    dbCSB.ConnectionString = m_strConnectionString + ";initial catalog=" + strDBName.Trim();
                }
                else
                {
                    dbCSB.ConnectionString = m_strConnectionString;
                }

                dbConn = new MySqlConnection(dbCSB.ConnectionString);
                // Only the first call with both cached values blank opens the connection, to read
                // DataSource and ServerVersion for the root node; later calls skip the round trip.
                if (m_strDBInstanceName.Trim().Equals("") && m_strDBVersion.Trim().Equals(""))
                {
                    if (dbConn != null)
                    {
                        dbConn.Open();

                        m_strDBInstanceName = dbConn.DataSource;
                        m_strDBVersion = dbConn.ServerVersion;

                        dbConn.Close();
                    }
                }
            }
            catch (MySqlException msqlEx)
            {
                MessageBox.Show("mymsqlEx : " + msqlEx.Message + System.Environment.NewLine + msqlEx.StackTrace);
                dbConn = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ex : " + ex.Message + System.Environment.NewLine + ex.StackTrace);
                dbConn = null;
            }
            finally
            {
                
            }
            return dbConn;
        }

        #region Event Handler
        /// <summary>
        /// A right button press does not select a node by itself. Selecting the node under the
        /// pointer here, before the menu opens, makes the context menu act on it and its level.
        /// </summary>
        private void tvMySQL_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                Point p = new Point(e.X, e.Y);
                TreeNode node = tvMySQL.GetNodeAt(p);
                if (node != null)
                {
                    m_CurrSelectNode = node;
                    // The level is stored with the node so that cmsRightClick_Opening, which runs
                    // next, can decide item visibility.
                    m_CurrNodeLevel = node.Level;
                    tvMySQL.SelectedNode = node;
                }   
            }
        }

        /// <summary>
        /// A left click loads each child's children ahead of time, so child nodes already show
        /// expand markers when the clicked node opens. For example, clicking a database at level 2
        /// runs one query per object folder. Levels 0, 5 and 6 have no case: databases load at
        /// start-up, and level 6 leaves are filled when their level-4 object is clicked.
        /// </summary>
        private void tvMySQL_NodeMouseClick(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
        {
            Console.WriteLine("e.Node from NodeMouseClick: " + e.Node.Text);
            // The level is recorded for both buttons, so a later menu opening uses the last
            // clicked node's level.
            m_CurrNodeLevel = e.Node.Level;
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                switch (e.Node.Level)
                {
                    case (int)TreeLevel.ServiceFolder:
                        foreach (TreeNode node in e.Node.Nodes)
                        {
                            fnAddSysObjFolder(node, false);
                        }
                        break;
                    case (int)TreeLevel.Database:
                        foreach (TreeNode node in e.Node.Nodes)
                        {
                            fnChannelSysObj(node, false);
                        }
                        break;
                    case (int)TreeLevel.SysObjFolder:
                        foreach (TreeNode node in e.Node.Nodes)
                        {
                            fnAddSysColFolder(node, false);
                        }

                        break;
                    case (int)TreeLevel.SystemObject:
                        foreach (TreeNode node in e.Node.Nodes)
                        {
                            fnChannelSysCol(node, false);
                        }
                        break;
                }
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // A right click records the node for the context menu as well; MouseDown has
                // already selected it.
                m_CurrSelectNode = e.Node;
            }
        }

        /// <summary>
        /// Repeats the click handling only if the node ends up expanded; because bRefresh is false,
        /// only children still empty are queried again.
        /// </summary>
        private void tvMySQL_NodeMouseDoubleClick(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
        {
            if (e.Node.IsExpanded)
            {
                tvMySQL_NodeMouseClick(sender, e);
            }
        }

        /// <summary>
        /// Folder levels 1, 3 and 5 switch to the closed folder icon after collapsing, and
        /// AfterExpand sets the open icon.
        /// </summary>
        private void tvMySQL_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Level == (int)TreeLevel.SysObjFolder ||
                e.Node.Level == (int)TreeLevel.ServiceFolder || 
                (e.Node.Level == (int)TreeLevel.SysColFolder && !e.Node.IsExpanded &&
                ilPictures.Images.Count >= (int)IconType.FolderClosed + 1))
            {
                e.Node.ImageIndex = (int)IconType.FolderClosed;
                e.Node.SelectedImageIndex = (int)IconType.FolderClosed;
            }
        }

        private void tvMySQL_AfterExpand(object sender, TreeViewEventArgs e)
        {
            Console.WriteLine("e.Node from AfterExpand: " + e.Node.Text);
            if (e.Node.Level == (int)TreeLevel.SysObjFolder ||
                e.Node.Level == (int)TreeLevel.ServiceFolder ||
                (e.Node.Level == (int)TreeLevel.SysColFolder && e.Node.IsExpanded &&
                ilPictures.Images.Count >= (int)IconType.FolderOpen + 1))
            {
                e.Node.ImageIndex = (int)IconType.FolderOpen;
                e.Node.SelectedImageIndex = (int)IconType.FolderOpen;
            }
        }

        /// <summary>
        /// "Script to Editor" is shown only for a level-4 object whose parent folder is Stored
        /// procedure, Scalar function, Trigger or View. Right-clicking a table or user hides it,
        /// and Refresh is always shown.
        /// </summary>
        private void cmsRightClick_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_CurrNodeLevel == (int)TreeLevel.SystemObject)
            {
                if ((m_CurrSelectNode != null && m_CurrSelectNode.Parent != null) &&
                    (m_CurrSelectNode.Parent.Text.Trim().Equals(SYSOBJ_PROC) ||
                    m_CurrSelectNode.Parent.Text.Trim().Equals(SYSOBJ_FUNC) ||
                    m_CurrSelectNode.Parent.Text.Trim().Equals(SYSOBJ_TRIG) ||
                    m_CurrSelectNode.Parent.Text.Trim().Equals(SYSOBJ_VIEW)))
                {
                    tsmiScriptToEditor.Visible = true;
                }
                else
                {
                    tsmiScriptToEditor.Visible = false;
                }
            }
            else
            {
                tsmiScriptToEditor.Visible = false;
            }
        }

        /// <summary>
        /// The selected node is an object, its parent the object folder, and the grandparent the
        /// database. The switch builds a query that reads the stored definition into a column named
        /// Text, and runs it against that database.
        /// </summary>
        private void tsmiScriptToEditor_Click(object sender, EventArgs e)
        {
            if (m_CurrSelectNode != null)
            {
                string strQuery = "";
                switch (m_CurrSelectNode.Parent.Text)
                {
                    case SYSOBJ_FUNC:
                        strQuery = "Select ROUTINE_DEFINITION as Text from INFORMATION_SCHEMA.ROUTINES " +
                            " where ROUTINE_SCHEMA = '" + fnEscapeSql(m_CurrSelectNode.Parent.Parent.Text) + 
                            "' and ROUTINE_TYPE = 'FUNCTION' and ROUTINE_NAME = '" + fnEscapeSql(m_CurrSelectNode.Text) + "'";
                        break;
                    case SYSOBJ_PROC:
                        strQuery = "Select ROUTINE_DEFINITION as Text from INFORMATION_SCHEMA.ROUTINES " +
                            " where ROUTINE_SCHEMA = '" + fnEscapeSql(m_CurrSelectNode.Parent.Parent.Text) + 
                            "' and ROUTINE_TYPE = 'PROCEDURE' " +
                            " and ROUTINE_NAME = '" + fnEscapeSql(m_CurrSelectNode.Text) + "'";
                        break;
                    case SYSOBJ_TRIG:
                        strQuery = "Select ACTION_STATEMENT as Text from INFORMATION_SCHEMA.TRIGGERS " +
                            " where TRIGGER_SCHEMA = '" + fnEscapeSql(m_CurrSelectNode.Parent.Parent.Text) + "' and TRIGGER_NAME = '" + fnEscapeSql(m_CurrSelectNode.Text) +
                            "'";
                        break;
                    case SYSOBJ_VIEW:
                        strQuery = "SELECT VIEW_DEFINITION as Text FROM INFORMATION_SCHEMA.VIEWS " +
                            " where TABLE_SCHEMA = '" + fnEscapeSql(m_CurrSelectNode.Parent.Parent.Text) + 
                            "' and TABLE_NAME = '" + fnEscapeSql(m_CurrSelectNode.Text) + "'";
                        break;
                    default:
                        // Folders without a stored definition, such as user tables, leave the
                        // editor untouched.
                        return;
                }

                Exception exErrHandle = new Exception();
                DataTable dtDefinition = dbfac.fnExecDBCommonQuery(m_strDBProvider, fnCreateConnection(m_CurrSelectNode.Parent.Parent.Text), strQuery, ref exErrHandle);
                if (dtDefinition != null)
                {
                    StringBuilder sbTmp = new StringBuilder();
                    String strStored = "";
                    // Non-blank Text values from all rows are concatenated with no separator.
                    foreach (DataRow row in dtDefinition.Rows)
                    {
                        strStored = row["Text"].ToString();
                        if (!strStored.Trim().Equals(""))
                        {
                            sbTmp.Append(strStored);
                        }
                    }

                    // This replaces the whole editor content; a query that returns no rows empties
                    // the editor.
                    rtbMySQL.Text = sbTmp.ToString();
                }

            }

        }

        /// <summary>
        /// Reloads the children of the right-clicked node with the loader that fills them.
        /// </summary>
        private void tsmiRefresh_Click(object sender, EventArgs e)
        {
            // Each level calls the loader that fills its children with bRefresh forced. For
            // example, a database node rebuilds its seven folders, which clears the objects loaded
            // beneath them; those folders are empty again and reload on the next click. Levels 0
            // and 6 do nothing.
            switch (m_CurrSelectNode.Level)
            {
                case (int)TreeLevel.ServiceFolder:
                    fnAddDatabase(m_CurrSelectNode, true);
                    break;
                case (int)TreeLevel.Database:
                    fnAddSysObjFolder(m_CurrSelectNode, true);
                    break;
                case (int)TreeLevel.SysObjFolder:
                    fnChannelSysObj(m_CurrSelectNode, true);
                    break;
                case (int)TreeLevel.SystemObject:
                    fnAddSysColFolder(m_CurrSelectNode, true);
                    break;
                case (int)TreeLevel.SysColFolder:
                    fnChannelSysCol(m_CurrSelectNode, true);
                    break;
            }
        }
        #endregion

    }

}
