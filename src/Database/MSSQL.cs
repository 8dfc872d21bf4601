/*
 * Shows a lazily loaded tree of one SQL Server instance: its databases, a set of object-kind
 * folders under each database, the objects in each folder and detail folders under each object. It
 * also lets the user script an object's definition into a host text box or view its dependencies.
 * The constructor stores the connection string and provider, reads application settings, then
 * builds the root node and the "Databases" folder, filling that folder and the host's database
 * combo box from sp_databases. A left click loads the level below each child of the clicked node,
 * so the tree stays one level ahead of what is visible, and node texts carry the names the queries
 * use. Mouse handlers record the right-clicked node and the clicked depth in shared fields that
 * the context-menu handlers read.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Configuration.Assemblies;
using System.Configuration;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.Common;
using System.IO;

namespace SQLMgtConsole.Database
{
    public partial class MSSQL : UserControl, IToolWindow
    {
        #region Variables for this component

        /// <summary>
        /// Node texts are compared with these constants in switch statements, so each folder's text
        /// must equal its constant exactly; renaming one changes which branch a node takes.
        /// </summary>
        private const string SERVICETYPE_DB = "Databases";
        // system object folder
        private const string SYSOBJ_FUNC = "Scalar function";
        private const string SYSOBJ_PROC = "Stored procedure";
        private const string SYSOBJ_SYSTBL = "System table";
        private const string SYSOBJ_TBLFUNC = "Table function";
        private const string SYSOBJ_TRIG = "Trigger";
        private const string SYSOBJ_USRTBL = "User table";
        private const string SYSOBJ_VIEW = "View";

        // security check folder
        private const string SECURITY_USER = "Users";
        /// <summary>
        /// The three security folders are added to every database next to the object-kind folders,
        /// and fnChannelSysObj routes them to sysusers and INFORMATION_SCHEMA.SCHEMATA queries.
        /// </summary>
        private const string SECURITY_ROLE = "Roles";
        private const string SECURITY_SCHE = "Schemas";


        // system detail folder
        private const string SYSCOL_COL = "Columns";
        /// <summary>
        /// Detail folder names under a single object; fnAddSysColFolder picks which of them an
        /// object gets from its parent folder, and fnChannelSysCol dispatches on them.
        /// </summary>
        private const string SYSCOL_KEY = "Keys";
        private const string SYSCOL_CONS = "Constraints";
        private const string SYSCOL_TRIG = "Triggers";
        private const string SYSCOL_IND = "Indexes";
        /// <summary>
        /// Only procedures, scalar functions and table functions receive this folder.
        /// </summary>
        private const string SYSPROC_PARA = "Parameters";


        /// <summary>
        /// Preselected in the database combo box after a load when the server lists it; otherwise
        /// the first entry is chosen.
        /// </summary>
        private const string DEFAULT_DB = "master";


        // stored procedure
        private const string SP_GETALLDB = "sp_databases";
        private const string SP_GETSYSCOL = "sp_columns";
        private const string SP_GETTRIGGER = "sp_helptrigger";
        private const string SP_GETINDEX = "sp_helpindex";
        private const string SP_GETTEXT_SPTRIGUDF = "sp_helptext";
        /// <summary>
        /// Serves as an application-settings key that must be present before the dependency query
        /// file is read; the query itself comes from that file.
        /// </summary>
        private const string SP_GETDEPEND = "uspGetSysObjectsDependencies";

        /// <summary>
        /// Host controls supplied by the constructor: the text box receives scripted definitions
        /// and the combo box lists database names. Both are cast with as, so a control of another
        /// type leaves the field null.
        /// </summary>
        private RichTextBox rtbMSSQL;
        private ToolStripComboBox tscbMSSQLDBList;

        /// <summary>
        /// icon type is defined at instance level
        /// </summary>
        public enum IconType : int
        {
            /// <summary>
            /// Values are positions in ilPictures, whose designer code names Instance.ico at 0
            /// through SysColumn.ico at 5. Every use first checks the image count, so a shorter
            /// list leaves nodes with the default icon.
            /// </summary>
            Instance = 0,
            Database,
            FolderClosed,
            FolderOpen,
            SysObject,
            SysColumn,
        };
        /// <summary>
        /// tree level is defined at instance level
        /// </summary>
        public enum TreeLevel : int
        {
            /// <summary>
            /// Values equal TreeNode.Level, the zero-based depth: root 0, the "Databases" folder 1,
            /// a database 2, a folder such as "User table" 3, an object such as "dbo.Orders" 4, a
            /// detail folder such as "Columns" 5 and a column or key 6.
            /// </summary>
            Instance = 0,
            ServiceFolder,
            Database,
            SysObjFolder,
            SystemObject,
            SysColFolder,
            SystemColumn,
        };

        /// <summary>
        /// Connection settings from the constructor; the instance name and server version start
        /// empty and are filled by the first connection that fnCreateConnection opens.
        /// </summary>
        private String m_strConnectionString = "";
        private String m_strDBProvider = "";
        private String m_strDBInstanceName = "";
        private String m_strDBVersion = "";
        /// <summary>
        /// Receives every appSettings key and value; only the presence of the SP_GETDEPEND key is
        /// checked.
        /// </summary>
        private Hashtable htSProc = new Hashtable();

        /// <summary>
        /// Right-clicked node and the depth of the last clicked node, shared between the mouse
        /// handlers and the context-menu handlers. The initial node is detached, so its Level is 0
        /// until a real node is right-clicked.
        /// </summary>
        private TreeNode m_CurrSelectNode = new TreeNode();
        private int m_CurrNodeLevel = 0;
        /// <summary>
        /// Runs free-text queries; each call receives the provider string and a connection from
        /// fnCreateConnection.
        /// </summary>
        private DBFactory dbfac = new DBFactory();

        /// <summary>
        /// Runs a query against the named database and returns its rows. A blank database name or
        /// query shows a message, sets exErrHandle to null and returns null without querying;
        /// otherwise the result and any error come from dbfac.
        /// </summary>
        public DataTable GetData(string strSelectedDB, string strQuery, ref Exception exErrHandle)
        {
            DataTable dtResult = new DataTable();

            if (!strSelectedDB.Trim().Equals("") && !strQuery.Trim().Equals(""))
            {
                // fnCreateConnection returns null when it fails, and that null is passed on as is.
                dtResult = dbfac.fnExecDBCommonQuery(m_strDBProvider, fnCreateConnection(strSelectedDB), strQuery, ref exErrHandle);
            }
            else
            {
                MessageBox.Show("No query executed");
                exErrHandle = null;
                dtResult = null;
            }

            return dtResult;
        }
        #endregion
        #region Constructor Deconstructor and other initial function
        /// <summary>
        /// constructor for MS SQL object
        /// </summary>
        /// <param name="ctrlHostRTB"></param>
        /// <param name="ctrlDBList"></param>
        /// <param name="strConnString"></param>
        public MSSQL(Control ctrlHostRTB, Object ctrlDBList, String strConnString, String strDataProvider)
        {
            // Designer controls must exist before the tree and image list are used below.
            InitializeComponent();

            // ctrlHostRTB must be a RichTextBox, otherwise the cast yields null and the font
            // assignment below throws; ctrlDBList must be a ToolStripComboBox for fnAddDatabase to
            // fill it.
            rtbMSSQL = ctrlHostRTB as RichTextBox;
            tscbMSSQLDBList = ctrlDBList as ToolStripComboBox;

            this.AutoScroll = true;
            // A fixed-width font without wrapping shows each scripted line on one row with its
            // indentation intact.
            rtbMSSQL.Font = new Font("Courier New", 10, FontStyle.Regular);
            rtbMSSQL.WordWrap = false;

            // Both fields must be set before fnInitTreeView, which builds nothing when the
            // connection string is blank.
            m_strDBProvider = strDataProvider;
            m_strConnectionString = strConnString;

            fnGetAppSettings();
            fnInitTreeView();
        }
        
        /// <summary>
        /// get the setting in App.config file
        /// e.g. StoreProceduel name used to get specific information
        /// </summary>
        private void fnGetAppSettings()
        {
            // Copies each appSettings entry into htSProc by position, pairing AllKeys[i] with the
            // value at index i. A configuration error is written to the console and leaves htSProc
            // with whatever was added before it.
            try
            {
                String[] strArrKeys = ConfigurationManager.AppSettings.AllKeys;
                NameValueCollection appSettings = ConfigurationManager.AppSettings;

                for (int i = 0; i < appSettings.Count; i++)
                {
                    htSProc.Add(strArrKeys[i], appSettings[i]);
                }
            }
            catch (ConfigurationErrorsException err)
            {
                Console.WriteLine(err.ToString());
            }
        }
        /// <summary>
        /// intialize all node at tree view
        /// </summary>
        private void fnInitTreeView()
        {
            // A blank connection string leaves the tree empty and without a context menu.
            if (!m_strConnectionString.Trim().Equals(""))
            {
                tvMSSQL.ImageList = ilPictures;
                // Instance is index 0, so at least one image is needed.
                if (ilPictures.Images.Count >= (int)IconType.Instance + 1)
                {
                    tvMSSQL.ImageIndex = (int)IconType.Instance;
                    tvMSSQL.SelectedImageIndex = (int)IconType.Instance;
                }

                // This first call with no database name opens and closes a connection to fill
                // m_strDBInstanceName and m_strDBVersion, which the root label needs; a null
                // result means it failed, and no nodes are added.
                SqlConnection sqlConnect = fnCreateConnection("");
                if (sqlConnect != null)
                {
                    tvMSSQL.BeginUpdate();
                    tvMSSQL.ShowPlusMinus = true;
                    // The label joins the data source and server version as "source (version)".
                    tvMSSQL.Nodes.Add(m_strDBInstanceName + " (" + m_strDBVersion + ")");
                    // The root holds one folder, SERVICETYPE_DB, at index 0, which the lines below
                    // address as Nodes[0].
                    tvMSSQL.Nodes[(int)TreeLevel.Instance].Nodes.Add(SERVICETYPE_DB);
                    tvMSSQL.Nodes[(int)TreeLevel.Instance].Nodes[0].ImageIndex = (int)IconType.FolderClosed;
                    tvMSSQL.Nodes[(int)TreeLevel.Instance].Nodes[0].SelectedImageIndex = (int)IconType.FolderClosed;
                    tvMSSQL.EndUpdate();

                    // The menu is attached only after a connection succeeded.
                    tvMSSQL.ContextMenuStrip = cmsRightClick;

                    // Databases load at once so the first level is visible without a click; false
                    // still loads because the folder has no children yet.
                    fnAddDatabase(tvMSSQL.Nodes[(int)TreeLevel.Instance].Nodes[0], false);
                }
            }
        }
        /// <summary>
        /// add the database name and sub folder
        /// </summary>
        /// <param name="tnBaseNode"></param>
        /// <param name="bRefresh"></param>
        private void fnAddDatabase(TreeNode tnBaseNode, bool bRefresh)
        {
            // An empty node is always loaded, so bRefresh only matters when children already
            // exist; every loader below opens with the same rule, and a folder whose query
            // returned no rows is queried again on each visit.
            if (tnBaseNode.Nodes.Count == 0)
                bRefresh = true;

            if (bRefresh)
            {
                // sp_databases runs on the connection string's default database; a null table,
                // with the error already shown, leaves tree and combo box untouched.
                DataTable dtTable = fnExecStoredProc(fnCreateConnection(""), SP_GETALLDB, null);

                if (dtTable != null)
                {
                    tvMSSQL.BeginUpdate();
                    // Clearing first makes a refresh replace the list rather than append
                    // duplicates.
                    tnBaseNode.Nodes.Clear();
                    foreach (DataRow row in dtTable.Rows)
                    {
                        tnBaseNode.Nodes.Add(row["DATABASE_NAME"].ToString());
                    }

                    if (ilPictures.Images.Count >= (int)IconType.Database + 1)
                    {
                        foreach (TreeNode curNode in tnBaseNode.Nodes)
                        {
                            curNode.ImageIndex = (int)IconType.Database;
                            curNode.SelectedImageIndex = (int)IconType.Database;
                        }
                    }
                    tvMSSQL.EndUpdate();

                    // The combo box is rebuilt from the same rows, so after a successful load it
                    // lists the same databases as the tree.
                    tscbMSSQLDBList.BeginUpdate();
                    tscbMSSQLDBList.Items.Clear();
                    foreach (DataRow row in dtTable.Rows)
                    {
                        tscbMSSQLDBList.Items.Add(row["DATABASE_NAME"].ToString());
                    }
                    if (tscbMSSQLDBList.Items.Count > 0)
                    {
                        // Example: rows model, master, tempdb select index 1, master; rows without
                        // master select index 0.
                        if (tscbMSSQLDBList.Items.Contains(DEFAULT_DB))
                            tscbMSSQLDBList.SelectedIndex = tscbMSSQLDBList.Items.IndexOf(DEFAULT_DB);
                        else
                            tscbMSSQLDBList.SelectedIndex = 0;
                    }

                    tscbMSSQLDBList.EndUpdate();
                }
            }
        }

        /// <summary>
        /// add all the types of system object to node
        /// </summary>
        /// <param name="tnBaseNode"></param>
        /// <param name="bRefresh"></param>
        private void fnAddSysObjFolder(TreeNode tnBaseNode, bool bRefresh)
        {
            // Builds the fixed ten child folders of a database node without querying the server:
            // seven object kinds followed by the three security folders.
            if (tnBaseNode.Nodes.Count == 0)
                bRefresh = true;

            if (bRefresh)
            {
                // No query runs in this block, so the wait cursor covers only the node building
                // and is reset at its end.
                Cursor.Current = Cursors.WaitCursor;

                tvMSSQL.BeginUpdate();

                tnBaseNode.Nodes.Clear();

                tnBaseNode.Nodes.Add(SYSOBJ_FUNC);
                tnBaseNode.Nodes.Add(SYSOBJ_PROC);
                tnBaseNode.Nodes.Add(SYSOBJ_SYSTBL);
                tnBaseNode.Nodes.Add(SYSOBJ_TBLFUNC);
                tnBaseNode.Nodes.Add(SYSOBJ_TRIG);
                tnBaseNode.Nodes.Add(SYSOBJ_USRTBL);
                tnBaseNode.Nodes.Add(SYSOBJ_VIEW);
                tnBaseNode.Nodes.Add(SECURITY_USER);
                tnBaseNode.Nodes.Add(SECURITY_ROLE);
                tnBaseNode.Nodes.Add(SECURITY_SCHE);

                // FolderClosed is index 2, so three images are needed.
                if (ilPictures.Images.Count >= (int)IconType.FolderClosed + 1)
                {
                    foreach (TreeNode curNode in tnBaseNode.Nodes)
                    {
                        curNode.ImageIndex = (int)IconType.FolderClosed;
                        curNode.SelectedImageIndex = (int)IconType.FolderClosed;
                    }
                }

                tvMSSQL.EndUpdate();
                Cursor.Current = Cursors.Default;
            }
            return;
        }

        /// <summary>
        /// channel the tree into the function that retrive the system object contained in the database
        /// 1. Table (User/System)
        /// 2. View 
        /// 3. Stored Procedure
        /// 4. Schalar Functions
        /// 5. Table-valued Functions
        /// 6. Triggers
        /// 7. Users
        /// 8. Roles
        /// 9. Scheme
        /// </summary>
        /// <param name="tnBaseNode"></param>
        /// <param name="bRefresh"></param>
        private void fnChannelSysObj(TreeNode tnBaseNode, bool bRefresh)
        {
            // Chooses the query for one object-kind or security folder from its text, on the
            // database named by the parent node. Tables and views are listed as schema.name,
            // security folders get descriptions, and the five remaining kinds share one sysobjects
            // query that differs only in the xtype set in strxType.
            String strxType = "";
            switch (tnBaseNode.Text)
            {
                case SYSOBJ_USRTBL:
                    // TABLE_SCHEMA and TABLE_NAME are joined with a dot, e.g. dbo and Orders give
                    // "dbo.Orders"; later code strips through the first dot to get back the bare
                    // name.
                    fnAddSysObj_SysCol(tnBaseNode, tnBaseNode.Parent.Text, bRefresh
                                        , "Select * from INFORMATION_SCHEMA.TABLES where TABLE_TYPE = 'BASE TABLE' "
                                        , new String[2] { "TABLE_SCHEMA", "TABLE_NAME" }
                                        , IconType.SysObject
                                        , false
                        );
                    break;
                case SYSOBJ_VIEW:
                    fnAddSysObj_SysCol(tnBaseNode, tnBaseNode.Parent.Text, bRefresh
                                        , "Select * from INFORMATION_SCHEMA.VIEWS "
                                        , new String[2] { "TABLE_SCHEMA", "TABLE_NAME" }
                                        , IconType.SysObject
                                        , false
                        );
                    break;
                case SYSOBJ_FUNC:
                    // These are sysobjects xtype codes for scalar functions, procedures, system
                    // tables, table-valued functions and triggers; the quotes are part of the
                    // value because it is placed straight into an IN list.
                    strxType = "'FN'";
                    break;
                case SYSOBJ_PROC:
                    strxType = "'P'";
                    break;
                case SYSOBJ_SYSTBL:
                    strxType = "'S'";
                    break;
                case SYSOBJ_TBLFUNC:
                    strxType = "'TF'";
                    break;
                case SYSOBJ_TRIG:
                    strxType = "'TR'";
                    break;
                case SECURITY_USER:
                    // true requests the user and role descriptions that fnAddSysObj_SysCol derives
                    // from the sysusers flag columns.
                    fnAddSysObj_SysCol(tnBaseNode, tnBaseNode.Parent.Text, bRefresh
                                        , "Select * from dbo.sysusers where isntuser = 1 or issqluser = 1"
                                        , new String[1] { "name" }
                                        , IconType.SysObject
                                        , true
                        );
                    break;
                case SECURITY_ROLE:
                    fnAddSysObj_SysCol(tnBaseNode, tnBaseNode.Parent.Text, bRefresh
                                        , "Select * from dbo.sysusers where isapprole = 1 or issqlrole = 1"
                                        , new String[1] { "name" }
                                        , IconType.SysObject
                                        , true
                        );
                    break;
                case SECURITY_SCHE:
                    // The catalog filter compares with the database node's text, escaped so a
                    // quote in the name cannot end the literal.
                    fnAddSysObj_SysCol(tnBaseNode, tnBaseNode.Parent.Text, bRefresh
                                        , "Select * from INFORMATION_SCHEMA.SCHEMATA where CATALOG_NAME = '" + fnEscapeSqlLiteral(tnBaseNode.Parent.Text) + "'"
                                        , new String[1] { "SCHEMA_NAME" }
                                        , IconType.SysObject
                                        , true
                        );
                    break;
            }
            // Only the five sysobjects-backed kinds set strxType, so folders already queried above
            // skip this call and an unknown folder text queries nothing.
            if (!strxType.Trim().Equals(""))
            {
                // Example: the "Trigger" folder runs this with xtype in ('TR') and each child
                // shows just the trigger name, with no schema prefix.
                fnAddSysObj_SysCol(tnBaseNode, tnBaseNode.Parent.Text, bRefresh
                                    , "Select name from dbo.sysobjects WHERE xtype in (" + strxType + ") order by name"
                                    , new String[1] { "name" }
                                    , IconType.SysObject
                                    , false
                    );
            }
        }
        /// <summary>
        /// add sub sys object to the node
        /// 
        /// by passing a dataset can be any query
        /// </summary>
        /// <param name="tnBaseNode"></param>
        /// <param name="strDBName"></param>
        /// <param name="bRefresh"></param>
        /// <param name="strQuery"></param>
        /// <param name="arrStrFullName"></param>
        /// <param name="itIcon"></param>
        /// <param name="bAddDescription"></param>
        private void fnAddSysObj_SysCol(TreeNode tnBaseNode
                                        , String strDBName
                                        , bool bRefresh
                                        , String strQuery
                                        , String[] arrStrFullName
                                        , IconType itIcon
                                        , bool bAddDescription)
        {
            // Generic loader: runs strQuery through dbfac on the named database and adds one child
            // per row. A child's text joins the arrStrFullName columns with dots, or uses the name
            // column when that array is null, plus optional descriptions.
            if (tnBaseNode.Nodes.Count == 0)
                bRefresh = true;

            if (bRefresh)
            {
                // Passed by ref to dbfac, which may replace it; its value is not read here
                // afterwards.
                Exception exErrHandle = new Exception();
                DataTable dtResult = dbfac.fnExecDBCommonQuery(m_strDBProvider
                                                                , fnCreateConnection(strDBName)
                                                                , strQuery
                                                                , ref exErrHandle
                                                               );
                // A null result leaves existing children untouched, so a failed refresh keeps the
                // old list.
                if (dtResult != null)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    tvMSSQL.BeginUpdate();

                    tnBaseNode.Nodes.Clear();

                    List<string> liResult = new List<string>();

                    String strResult;
                    foreach (DataRow drdata in dtResult.Rows)
                    {
                        strResult = "";

                        // PLEASE DO NOT MODIFY THE ORDER OF IF STATEMENT
                        if (arrStrFullName != null)
                        {
                            foreach (String strFieldName in arrStrFullName)
                            {
                                // The dot is added only after a non-blank value, so a blank first
                                // column gives just the second, e.g. "" and "T" yield "T", not
                                // ".T".
                                if (strResult.Trim().Equals(""))
                                {
                                    strResult = drdata[strFieldName].ToString();
                                }
                                else
                                {
                                    strResult = strResult + "." + drdata[strFieldName].ToString();
                                }
                            }
                        }
                        else
                        {
                            strResult = drdata["name"].ToString();
                        }

                        // Each flag column that equals "1" adds its own suffix, e.g. a sysusers
                        // row with isntuser 1 shows as "name (Windows user)".
                        if (bAddDescription)
                        {

                            DataTable dtTemp = drdata.Table;

                            // The column checks let result sets without these columns, such as the
                            // parameter query, skip the flag tests.
                            if (dtTemp.Columns.IndexOf("issqluser") > 0 && drdata["issqluser"].ToString().Equals("1"))
                            {
                                strResult += " (SQL Server user)";
                            }
                            if (dtTemp.Columns.IndexOf("isntuser") > 0 && drdata["isntuser"].ToString().Equals("1"))
                            {
                                strResult += " (Windows user)";
                            }
                            if (dtTemp.Columns.IndexOf("issqlrole") > 0 && drdata["issqlrole"].ToString().Equals("1"))
                            {
                                strResult += " (SQL Server role)";
                            }
                            if (dtTemp.Columns.IndexOf("isapprole") > 0 && drdata["isapprole"].ToString().Equals("1"))
                            {
                                strResult += " (Application role)";
                            }

                            // Only the parameter query supplies both columns; e.g. a parameter @id
                            // of type int with mode IN shows as "@id (int, IN)".
                            if (dtTemp.Columns.IndexOf("data_type") > 0 && dtTemp.Columns.IndexOf("PARAMETER_MODE") > 0)
                            {
                                strResult = strResult + " (" + drdata["data_type"].ToString() + ", " + drdata["PARAMETER_MODE"].ToString() + ")";
                            }
                        }
                        liResult.Add(strResult);
                    }

                    // Sorting here makes the displayed order alphabetical whatever ORDER BY the
                    // query used.
                    liResult.Sort();
                    foreach (String strTemp in liResult)
                    {
                        tnBaseNode.Nodes.Add(strTemp);
                    }

                    #region beautify the look
                    // itIcon + 1 images are needed for that icon index to exist.
                    if (ilPictures.Images.Count >= (int)itIcon + 1)
                    {
                        foreach (TreeNode curNode in tnBaseNode.Nodes)
                        {
                            curNode.ImageIndex = (int)itIcon;
                            curNode.SelectedImageIndex = (int)itIcon;
                        }
                    }
                    #endregion

                    tvMSSQL.EndUpdate();
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// add the detail folder for each system object
        /// including column, trigger, index, key, foreign key etc.
        /// </summary>
        /// <param name="tnBaseNode"></param>
        /// <param name="bRefresh"></param>
        private void fnAddSysColFolder(TreeNode tnBaseNode, bool bRefresh)
        {
            // Adds detail folders to one object node according to its parent folder: five for user
            // tables, Columns and Triggers for views, and Parameters for procedures and both
            // function kinds. Objects in other folders get none and stay leaves.
            if (tnBaseNode.Nodes.Count == 0)
                bRefresh = true;

            if (bRefresh)
            {
                // The parent's text is the object-kind folder, so this switch matches the same
                // constants as fnChannelSysObj.
                switch (tnBaseNode.Parent.Text)
                {
                    case SYSOBJ_USRTBL:
                        tvMSSQL.BeginUpdate();

                        tnBaseNode.Nodes.Clear();

                        tnBaseNode.Nodes.Add(SYSCOL_COL);
                        tnBaseNode.Nodes.Add(SYSCOL_KEY);
                        tnBaseNode.Nodes.Add(SYSCOL_CONS);
                        tnBaseNode.Nodes.Add(SYSCOL_TRIG);
                        tnBaseNode.Nodes.Add(SYSCOL_IND);

                        if (ilPictures.Images.Count >= (int)IconType.FolderClosed + 1)
                        {
                            foreach (TreeNode curNode in tnBaseNode.Nodes)
                            {
                                curNode.ImageIndex = (int)IconType.FolderClosed;
                                curNode.SelectedImageIndex = (int)IconType.FolderClosed;
                            }
                        }

                        tvMSSQL.EndUpdate();

                        break;
                    case SYSOBJ_VIEW:
                        tvMSSQL.BeginUpdate();

                        tnBaseNode.Nodes.Clear();

                        tnBaseNode.Nodes.Add(SYSCOL_COL);
                        tnBaseNode.Nodes.Add(SYSCOL_TRIG);

                        if (ilPictures.Images.Count >= (int)IconType.FolderClosed + 1)
                        {
                            foreach (TreeNode curNode in tnBaseNode.Nodes)
                            {
                                curNode.ImageIndex = (int)IconType.FolderClosed;
                                curNode.SelectedImageIndex = (int)IconType.FolderClosed;
                            }
                        }

                        tvMSSQL.EndUpdate();
                        break;
                    case SYSOBJ_PROC:
                        tvMSSQL.BeginUpdate();

                        tnBaseNode.Nodes.Clear();

                        tnBaseNode.Nodes.Add(SYSPROC_PARA);

                        if (ilPictures.Images.Count >= (int)IconType.FolderClosed + 1)
                        {
                            foreach (TreeNode curNode in tnBaseNode.Nodes)
                            {
                                curNode.ImageIndex = (int)IconType.FolderClosed;
                                curNode.SelectedImageIndex = (int)IconType.FolderClosed;
                            }
                        }

                        tvMSSQL.EndUpdate();
                        break;
                    case SYSOBJ_FUNC:
                        // goto case reuses the procedure branch, giving functions the single
                        // Parameters folder.
                        goto case SYSOBJ_PROC;
                    case SYSOBJ_TBLFUNC:
                        goto case SYSOBJ_PROC;
                }
            }
        }
        /// <summary>
        /// channel the sys column function 
        /// 
        /// the column function contains columns what create in the system
        /// depends on the situation
        /// the column can be consider in 2 region,
        /// 1a. Table
        /// 1b. View
        /// 
        /// 2a. Stored procedure
        /// 2b. Function
        /// </summary>
        /// <param name="tnBaseNode"></param>
        /// <param name="bRefresh"></param>
        private void fnChannelSysCol(TreeNode tnBaseNode, bool bRefresh)
        {
            // Loads one detail folder chosen by its text. tnBaseNode.Parent is the object, and
            // Parent.Parent.Parent is the database node whose text names the connection's catalog.
            if (tnBaseNode.Nodes.Count == 0)
                bRefresh = true;

            if (bRefresh)
            {
                String strTableName;
                switch (tnBaseNode.Text)
                {
                    case SYSCOL_COL:
                        fnAddSysColumn(tnBaseNode, tnBaseNode.Parent.Parent.Parent.Text, bRefresh);
                        break;
                    case SYSCOL_KEY:

                        // Object names are "schema.name"; everything through the first dot is
                        // dropped, so "dbo.Orders" becomes "Orders", and a name with no dot is
                        // kept whole.
                        strTableName = tnBaseNode.Parent.Text;
                        if (strTableName.IndexOf(".") >= 0)
                        {
                            strTableName = strTableName.Substring(strTableName.IndexOf(".") + 1);
                        }

                        // Only primary and foreign keys are listed, filtered by the bare table
                        // name.
                        fnAddSysObj_SysCol(tnBaseNode, tnBaseNode.Parent.Parent.Parent.Text
                                            , bRefresh
                                            , "Select * from INFORMATION_SCHEMA.TABLE_CONSTRAINTS "
                                                + " where CONSTRAINT_TYPE in ('PRIMARY KEY', 'FOREIGN KEY') "
                                                + " and TABLE_NAME = '" + fnEscapeSqlLiteral(strTableName) + "'"
                                            , new String[1] { "CONSTRAINT_NAME" }
                                            , IconType.SysColumn
                                            , false
                        );

                        break;
                    case SYSCOL_CONS:
                        strTableName = tnBaseNode.Parent.Text;
                        if (strTableName.IndexOf(".") >= 0)
                        {
                            strTableName = strTableName.Substring(strTableName.IndexOf(".") + 1);
                        }

                        // Lists check and default constraints, xtypes C and D, whose parent object
                        // is the sysobjects row found by the bare table name.
                        fnAddSysObj_SysCol(tnBaseNode, tnBaseNode.Parent.Parent.Parent.Text
                                            , bRefresh
                                            , "Select so.name, so.xType, sc.* from dbo.sysobjects so inner join dbo.sysconstraints sc on so.id = sc.constid "
                                                + "where so.parent_obj = (select id from dbo.sysobjects where name = '" + fnEscapeSqlLiteral(strTableName) + "')"
                                                + "and so.xType in ('C', 'D') "
                                                + "order by so.name "
                                            , new String[1] { "name" }
                                            , IconType.SysColumn
                                            , false
                        );
                        break;
                    case SYSCOL_TRIG:
                        // The full node text, schema included, becomes the procedure parameter;
                        // see fnAddTrigIndex.
                        fnAddTrigIndex(tnBaseNode, bRefresh, "@tabname", SP_GETTRIGGER, "trigger_name");
                        break;
                    case SYSCOL_IND:
                        fnAddTrigIndex(tnBaseNode, bRefresh, "@objname", SP_GETINDEX, "index_name");
                        break;
                    case SYSPROC_PARA:
                        String strxTypeForParm = "";
                        // The grandparent is the object-kind folder, which picks the xtype that
                        // ties the parameter rows to the right kind of object.
                        switch (tnBaseNode.Parent.Parent.Text)
                        {
                            case SYSOBJ_FUNC:
                                strxTypeForParm = "'FN'";
                                break;
                            case SYSOBJ_PROC:
                                strxTypeForParm = "'P'";
                                break;
                            case SYSOBJ_TBLFUNC:
                                strxTypeForParm = "'TF'";
                                break;
                            default:
                                break;
                        }
                        if (!strxTypeForParm.Trim().Equals(""))
                        {
                            // Procedure and function nodes hold the bare sysobjects name, so
                            // Parent.Text is used without stripping. The parameter_name <> ''
                            // filter drops the unnamed row INFORMATION_SCHEMA.PARAMETERS uses for
                            // a function's return value.
                            fnAddSysObj_SysCol(tnBaseNode, tnBaseNode.Parent.Parent.Parent.Text
                                                , bRefresh
                                                , @"Select pa.parameter_name as name, pa.data_type, pa.PARAMETER_MODE " +
                                                    "from INFORMATION_SCHEMA.PARAMETERS pa" +
                                                    " inner join dbo.sysobjects sys on pa.specific_name = sys.name " +
                                                    "where pa.specific_name = '" + fnEscapeSqlLiteral(tnBaseNode.Parent.Text) + "'" +
                                                    " and sys.xtype = " + strxTypeForParm +
                                                    " and pa.parameter_name <> '' " +
                                                    "order by pa.ordinal_position "
                                                , new String[1] { "name" }
                                                , IconType.SysColumn
                                                , true
                            );
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// logic
        /// call stored procedure to get result and fill the tree
        /// </summary>
        /// <param name="tnBaseNode"></param>
        /// <param name="strDBName"></param>
        /// <param name="bRefresh"></param>
        private void fnAddSysColumn(TreeNode tnBaseNode, String strDBName, bool bRefresh)
        {
            // Lists a table's or view's columns through sp_columns on the database passed in, one
            // child per row.
            if (tnBaseNode.Nodes.Count == 0)
                bRefresh = true;

            if (bRefresh)
            {
                String strResult = "";
                // Built only to carry name, type, size and value; fnExecStoredProc copies these
                // onto its own command parameters.
                SqlParameter[] arrSqlParam = new SqlParameter[1]{
                        new SqlParameter("@table_name", SqlDbType.NVarChar, 384)
                    };
                /**
                 * table name is in the form of schema.table
                 */
                String strTableName = tnBaseNode.Parent.Text;
                if (strTableName.IndexOf(".") >= 0)
                {
                    strTableName = strTableName.Substring(strTableName.IndexOf(".") + 1);
                }

                arrSqlParam[0].SqlValue = strTableName;

                DataTable dtTable = fnExecStoredProc(fnCreateConnection(strDBName), SP_GETSYSCOL, arrSqlParam);

                if (dtTable != null)
                {
                    tvMSSQL.BeginUpdate();

                    tnBaseNode.Nodes.Clear();

                    foreach (DataRow row in dtTable.Rows)
                    {
                        // Example: COLUMN_NAME Name, TYPE_NAME varchar, PRECISION 50 and NULLABLE
                        // 1 give "Name (varchar (50), null)"; NULLABLE 0 ends the text with "not
                        // null)" instead.
                        strResult = row["COLUMN_NAME"].ToString() + " (" + row["TYPE_NAME"].ToString() + " (" + row["PRECISION"].ToString() + "), ";
                        if (row["NULLABLE"].ToString().Equals("0"))
                        {
                            strResult += "not null)";
                        }
                        else
                        {
                            strResult += "null)";
                        }

                        tnBaseNode.Nodes.Add(strResult);
                    }

                    if (ilPictures.Images.Count >= (int)IconType.SysColumn + 1)
                    {
                        foreach (TreeNode curNode in tnBaseNode.Nodes)
                        {
                            curNode.ImageIndex = (int)IconType.SysColumn;
                            curNode.SelectedImageIndex = (int)IconType.SysColumn;
                        }
                    }

                    tvMSSQL.EndUpdate();
                }
            }
        }
        /// <summary>
        /// logic : 
        ///1. fetch the parameter name
        ///2. pass in two parameter
        ///3. call stored procedure to create results
        ///4. return data table to show in the tree
        /// </summary>
        /// <param name="tnBaseNode"></param>
        /// <param name="bRefresh"></param>
        /// <param name="strParamName"></param>
        /// <param name="strSPName"></param>
        /// <param name="strColumnName"></param>
        private void fnAddTrigIndex(TreeNode tnBaseNode, bool bRefresh, String strParamName, String strSPName, String strColumnName)
        {
            // Shared by the Triggers and Indexes folders: runs strSPName with one parameter named
            // strParamName, set to the object node's text, and adds the strColumnName value of
            // each row as a child.
            if (tnBaseNode.Nodes.Count == 0)
                bRefresh = true;

            if (bRefresh)
            {
                SqlParameter[] arrSqlParam = new SqlParameter[1]{
                    new SqlParameter(strParamName, SqlDbType.NVarChar, 128)
                };
                arrSqlParam[0].SqlValue = tnBaseNode.Parent.Text;

                // Parent is the object and Parent.Parent.Parent the database, as in
                // fnChannelSysCol.
                DataTable dtTable = fnExecStoredProc(fnCreateConnection(tnBaseNode.Parent.Parent.Parent.Text), strSPName, arrSqlParam);

                // A null table keeps the existing children, while an empty table clears them.
                if (dtTable != null)
                {
                    tvMSSQL.BeginUpdate();
                    tnBaseNode.Nodes.Clear();

                    foreach (DataRow row in dtTable.Rows)
                    {
                        tnBaseNode.Nodes.Add(row[strColumnName].ToString());
                    }

                    if (ilPictures.Images.Count >= (int)IconType.SysColumn + 1)
                    {
                        foreach (TreeNode curNode in tnBaseNode.Nodes)
                        {
                            curNode.ImageIndex = (int)IconType.SysColumn;
                            curNode.SelectedImageIndex = (int)IconType.SysColumn;
                        }
                    }

                    tvMSSQL.EndUpdate();
                }
            }
        }
        #endregion

        #region function for create sql connection and get data from database
        /// <summary>
        /// create sql connection and return it to the caller
        /// </summary>
        /// <returns></returns>
        public SqlConnection fnCreateConnection(String strDBName)
        {
            // Returns a new, closed connection for strDBName, or for the connection string's own
            // database when strDBName is blank. Any exception shows a message box and returns
            // null, so callers must check for null.
            SqlConnection sqlcontemp = new SqlConnection();
            try
            {
                DbConnectionStringBuilder dbStrBuilder = new DbConnectionStringBuilder();
                if (!strDBName.Trim().Equals(""))
                {
                    // Example: a base string with "Sales" becomes base + ";initial catalog=Sales";
                    // the builder parses the combined text, so a malformed result throws and is
                    // caught below.
                    dbStrBuilder.ConnectionString = m_strConnectionString + ";initial catalog=" + strDBName.Trim();
                }
                else
                    dbStrBuilder.ConnectionString = m_strConnectionString;

                sqlcontemp = new SqlConnection(dbStrBuilder.ConnectionString);

                // Only while both cached fields are blank is the connection opened, to read the
                // data source and server version; it is closed again before being returned.
                if (m_strDBInstanceName.Trim().Equals("") && m_strDBVersion.Trim().Equals(""))
                {
                    if (sqlcontemp != null)
                    {
                        sqlcontemp.Open();
                        m_strDBInstanceName = sqlcontemp.DataSource;
                        m_strDBVersion = sqlcontemp.ServerVersion;
                        sqlcontemp.Close();
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                MessageBox.Show("sqlEx : " + sqlEx.Message + Environment.NewLine + sqlEx.StackTrace);
                sqlcontemp = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ex : " + ex.Message + Environment.NewLine + ex.StackTrace);
                sqlcontemp = null;
            }
            finally
            {
            }
            return sqlcontemp;
        }
        /// <summary>
        /// return a table that contain the data
        /// </summary>
        /// <param name="strStoredProcName"></param>
        /// <param name="arrSqlParam"></param>
        /// <returns></returns>
        public DataTable fnExecStoredProc(SqlConnection sqlConnect, String strStoredProcName, SqlParameter[] arrSqlParam)
        {
            // Runs a stored procedure on sqlConnect and returns its rows. A null connection runs
            // nothing and returns the empty table, not null; a failure shows a message box and
            // returns null. The finally block closes the connection either way.
            DataTable dtResult = new DataTable();
            try
            {
                if (sqlConnect != null)
                {
                    sqlConnect.Open();

                    SqlDataAdapter sqlData = new SqlDataAdapter();
                    SqlCommand sqlCmd = new SqlCommand(strStoredProcName, sqlConnect);
                    sqlCmd.CommandType = CommandType.StoredProcedure;

                    SqlParameter sqlParam = new SqlParameter();
                    if (arrSqlParam != null)
                    {
                        foreach (SqlParameter param in arrSqlParam)
                        {
                            // Each parameter is recreated on the command from its name, type, size
                            // and value rather than added directly.
                            sqlParam = sqlCmd.Parameters.Add(param.ParameterName, param.SqlDbType, param.Size);
                            sqlParam.Value = param.SqlValue;
                        }
                    }
                    sqlData.SelectCommand = sqlCmd;
                    // Fill leaves an already open connection open, so the finally block below is
                    // what closes it.
                    sqlData.Fill(dtResult);
                }
            }
            catch (SqlException sqlEx)
            {
                MessageBox.Show("sqlEx : " + sqlEx.Message + Environment.NewLine + sqlEx.StackTrace);
                dtResult = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ex : " + ex.Message + Environment.NewLine + ex.StackTrace);
                dtResult = null;
            }
            finally
            {
                if (sqlConnect != null)
                    sqlConnect.Close();
            }
            return dtResult;
        }

        /// <summary>
        /// double the single quotes so the value can be placed inside a sql string literal
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        private static String fnEscapeSqlLiteral(String strValue)
        {
            // Doubles each single quote, e.g. it's becomes it''s, so the value stays one literal
            // when wrapped in quotes; null becomes an empty string.
            if (strValue == null)
                return "";
            return strValue.Replace("'", "''");
        }
        #endregion

        #region control event
        private void tvMSSQL_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // A right-click does not select a node by itself in a TreeView. Selecting it here,
                // before the menu opens, makes the highlighted node and its level the ones the
                // menu acts on.
                Point pointer = new Point(e.X, e.Y);
                TreeNode newSelectNode = tvMSSQL.GetNodeAt(pointer);

                // A right-click on empty space finds no node and keeps the previous node and
                // level.
                if (newSelectNode != null)
                {
                    m_CurrSelectNode = newSelectNode;
                    m_CurrNodeLevel = newSelectNode.Level;

                    tvMSSQL.SelectedNode = newSelectNode;
                }
            }
        }
        private void tvMSSQL_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            Console.WriteLine("e.Node from NodeMouseClick: " + e.Node.Text);
            // The level is recorded for every button, but the node only on right-clicks, so the
            // menu handlers read the level of the latest click.
            m_CurrNodeLevel = e.Node.Level;

            // Left clicks load the level below each child, so expanding the clicked node shows
            // children that already have their own children and expand markers.
            if (e.Button == MouseButtons.Left)
            {
                switch (e.Node.Level)
                {
                    case (int)TreeLevel.Instance:
                        break;
                    case (int)TreeLevel.ServiceFolder:
                        // Example: clicking "Databases" gives each database its ten folders;
                        // clicking a database then runs the query behind each of its folders.
                        foreach (TreeNode tnSubNode in e.Node.Nodes)
                        {
                            fnAddSysObjFolder(tnSubNode, false);
                        }
                        break;
                    case (int)TreeLevel.Database:
                        foreach (TreeNode tnSubNode in e.Node.Nodes)
                        {
                            fnChannelSysObj(tnSubNode, false);
                        }
                        break;
                    case (int)TreeLevel.SysObjFolder:
                        foreach (TreeNode tnSubNode in e.Node.Nodes)
                        {
                            fnAddSysColFolder(tnSubNode, false);
                        }
                        break;
                    case (int)TreeLevel.SystemObject:
                        foreach (TreeNode tnSubNode in e.Node.Nodes)
                        {
                            fnChannelSysCol(tnSubNode, false);
                        }
                        break;
                    case (int)TreeLevel.SysColFolder:
                        break;
                    default:
                        break;
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // tvMSSQL_MouseDown also records and selects the node under the pointer on a
                // right-click.
                m_CurrSelectNode = e.Node;
            }
        }
        private void tvMSSQL_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // The click-time loading runs again only when the node is expanded at this point.
            if (e.Node.IsExpanded)
            {
                tvMSSQL_NodeMouseClick(sender, e);
            }
        }
        private void tvMSSQL_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            // Because && binds tighter than ||, the IsExpanded and image-count checks apply only
            // to the detail-folder level; the other two folder levels switch icon unconditionally.
            if (e.Node.Level == (int)TreeLevel.SysObjFolder
                || e.Node.Level == (int)TreeLevel.ServiceFolder
                || (e.Node.Level == (int)TreeLevel.SysColFolder && !e.Node.IsExpanded && ilPictures.Images.Count >= (int)IconType.FolderClosed + 1)
                )
            {
                e.Node.ImageIndex = (int)IconType.FolderClosed;
                e.Node.SelectedImageIndex = (int)IconType.FolderClosed;
            }
        }
        private void tvMSSQL_AfterExpand(object sender, TreeViewEventArgs e)
        {
            Console.WriteLine("e.Node from AfterExpand: " + e.Node.Text);
            // Mirrors tvMSSQL_AfterCollapse with the open-folder icon, index 3.
            if (e.Node.Level == (int)TreeLevel.SysObjFolder
                || e.Node.Level == (int)TreeLevel.ServiceFolder
                || (e.Node.Level == (int)TreeLevel.SysColFolder && e.Node.IsExpanded && ilPictures.Images.Count >= (int)IconType.FolderOpen + 1)
                )
            {
                e.Node.ImageIndex = (int)IconType.FolderOpen;
                e.Node.SelectedImageIndex = (int)IconType.FolderOpen;
            }
        }
        #endregion

        #region right click menu
        private void cmsRightClick_Opening(object sender, CancelEventArgs e)
        {
            // Visibility depends on the recorded level and node; Refresh is never hidden here and
            // shows at every level.
            if (m_CurrNodeLevel == (int)TreeLevel.SystemObject)
            {
                // show dependencies
                tsmiShowDependencies.Visible = true;

                // script to editor
                // if the node is sp, trigger, tableInlineFunction, scalarFunction, view
                if (m_CurrSelectNode != null && m_CurrSelectNode.Parent != null &&
                    (m_CurrSelectNode.Parent.Text.Trim().Equals(SYSOBJ_PROC)
                     || m_CurrSelectNode.Parent.Text.Trim().Equals(SYSOBJ_FUNC)
                     || m_CurrSelectNode.Parent.Text.Trim().Equals(SYSOBJ_TBLFUNC)
                     || m_CurrSelectNode.Parent.Text.Trim().Equals(SYSOBJ_TRIG)
                     || (m_CurrSelectNode.Parent.Text.Trim().Equals(SYSOBJ_VIEW))
                    ))
                {
                    // Shown only for folders that tsmiScriptToEditor_Click maps to an xtype; any
                    // other folder makes that handler return without output.
                    tsmiScriptToEditor.Visible = true;
                }
                else
                {
                    tsmiScriptToEditor.Visible = false;
                }

            }
            else
            {
                tsmiShowDependencies.Visible = false;
                tsmiScriptToEditor.Visible = false;
            }
        }
        private void tsmiScriptToEditor_Click(object sender, EventArgs e)
        {
            // Maps the parent folder to an xtype code; any other folder returns without touching
            // the editor.
            if (m_CurrSelectNode != null)
            {
                String strObjCategory = "";
                switch (m_CurrSelectNode.Parent.Text)
                {
                    case (SYSOBJ_FUNC):
                        strObjCategory = "FN";
                        break;
                    case (SYSOBJ_PROC):
                        strObjCategory = "P";
                        break;
                    case (SYSOBJ_TBLFUNC):
                        strObjCategory = "TF";
                        break;
                    case (SYSOBJ_TRIG):
                        strObjCategory = "TR";
                        break;
                    case (SYSOBJ_VIEW):
                        strObjCategory = "V";
                        break;
                    default:
                        return;
                }

                // Views carry a schema prefix; stripping through the first dot gives the bare name
                // that sysobjects stores.
                String strObjName = m_CurrSelectNode.Text;
                if (strObjName.IndexOf(".") >= 0)
                {
                    strObjName = strObjName.Substring(strObjName.IndexOf(".") + 1);
                }

                Exception exErrHandle = new Exception();

                // The database is the object's grandparent node; the object is matched by name and
                // xtype and its definition rows are read from syscomments.
                DataTable dtResult = dbfac.fnExecDBCommonQuery(m_strDBProvider
                                            , fnCreateConnection(m_CurrSelectNode.Parent.Parent.Text)
                                            , "Select * from syscomments where id = (Select ID from sysobjects where name = '"
                                                + fnEscapeSqlLiteral(strObjName) + "' and xtype ='"
                                                + strObjCategory + "')"
                                            , ref exErrHandle
                                            );

                if (dtResult != null)
                {
                    StringBuilder strBuilder = new StringBuilder();
                    String strRetresult = "";
                    // A definition can span several syscomments rows, so non-blank Text values are
                    // appended in the order returned and the result replaces the editor's
                    // contents.
                    foreach (DataRow row in dtResult.Rows)
                    {
                        strRetresult = row["Text"].ToString();
                        if (!strRetresult.Trim().Equals(""))
                        {
                            strBuilder.Append(strRetresult);
                        }
                    }
                    rtbMSSQL.Text = strBuilder.ToString();
                }
            }
        }
        private void tsmiShowDependencies_Click(object sender, EventArgs e)
        {
            if (m_CurrSelectNode != null)
            {
                String strQuery = "";
                if (htSProc != null && htSProc.Count > 0 && htSProc.ContainsKey(SP_GETDEPEND))
                {
                    String strFileName = Path.Combine("Query", "uspGetSysObjectsDependencies.sql");
                    if (File.Exists(strFileName))
                    {
                        strQuery = File.ReadAllText(strFileName);

                        // IndexOf gives -1 when there is no dot, so +1 keeps the whole text:
                        // "dbo.Orders" gives "Orders", and "uspLoad" stays "uspLoad".
                        String strSysObjName = m_CurrSelectNode.Text.Substring(m_CurrSelectNode.Text.IndexOf(".") + 1);

                        // Every occurrence of @SysObject in the file text is replaced by the
                        // quoted, escaped name.
                        strQuery = strQuery.Replace("@SysObject", "'" + fnEscapeSqlLiteral(strSysObjName) + "'");

                        Exception exErrHandle = new Exception();
                        DataTable dtDependencies = dbfac.fnExecDBCommonQuery(m_strDBProvider
                                                                            , fnCreateConnection(m_CurrSelectNode.Parent.Parent.Text)
                                                                            , strQuery
                                                                            , ref exErrHandle
                                                                            );
                        if (dtDependencies != null)
                        {
                            // The dialog is modal and is disposed once closed.
                            frmDependency frmDepend = new frmDependency(m_CurrSelectNode.Text, dtDependencies);
                            frmDepend.ShowDialog();
                            frmDepend.Dispose();
                        }
                    }
                    else
                        MessageBox.Show("uspGetSysObjectsDependencies.sql file not found");
                }
            }
        }
        /// <summary>
        /// Reloads the children of the right-clicked node with the loader that fills them.
        /// </summary>
        private void tsmiRefresh_Click(object sender, EventArgs e)
        {
            // Forces the loader that fills the recorded node's own children. Root and column-level
            // nodes match no case, and before any right-click the recorded node is the detached
            // initial one at level 0, so nothing reloads.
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
        #region IToolWindow
        /// <summary>
        /// The IToolWindow members expose this control itself, a fixed name and description, and no
        /// image.
        /// </summary>
        UserControl IToolWindow.View
        {
            get { return this; }
        }

        string IToolWindow.Name
        {
            get { return "MSSQL"; }
        }

        string IToolWindow.Description
        {
            get { return "MS SQL"; }
        }

        System.Drawing.Image IToolWindow.Image
        {
            get { return null; }
        }
        #endregion
    }
}
