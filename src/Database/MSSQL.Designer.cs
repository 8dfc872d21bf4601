namespace SQLMgtConsole.Database
{
    partial class MSSQL
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MSSQL));
            this.tvMSSQL = new System.Windows.Forms.TreeView();
            this.ilPictures = new System.Windows.Forms.ImageList(this.components);
            this.cmsRightClick = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiShowDependencies = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiScriptToEditor = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsRightClick.SuspendLayout();
            this.SuspendLayout();
            // 
            // tvMSSQL
            // 
            this.tvMSSQL.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvMSSQL.Location = new System.Drawing.Point(0, 0);
            this.tvMSSQL.Name = "tvMSSQL";
            this.tvMSSQL.Size = new System.Drawing.Size(150, 150);
            this.tvMSSQL.TabIndex = 0;
            this.tvMSSQL.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvMSSQL_NodeMouseDoubleClick);
            this.tvMSSQL.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.tvMSSQL_AfterCollapse);
            this.tvMSSQL.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvMSSQL_MouseDown);
            this.tvMSSQL.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvMSSQL_NodeMouseClick);
            this.tvMSSQL.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tvMSSQL_AfterExpand);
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
            this.tsmiShowDependencies,
            this.tsmiRefresh});
            this.cmsRightClick.Name = "cmsRightClick";
            this.cmsRightClick.Size = new System.Drawing.Size(181, 92);
            this.cmsRightClick.Opening += new System.ComponentModel.CancelEventHandler(this.cmsRightClick_Opening);
            // 
            // tsmiShowDependencies
            // 
            this.tsmiShowDependencies.Name = "tsmiShowDependencies";
            this.tsmiShowDependencies.Size = new System.Drawing.Size(180, 22);
            this.tsmiShowDependencies.Text = "Show Dependencies";
            this.tsmiShowDependencies.Click += new System.EventHandler(this.tsmiShowDependencies_Click);
            // 
            // tsmiScriptToEditor
            // 
            this.tsmiScriptToEditor.Name = "tsmiScriptToEditor";
            this.tsmiScriptToEditor.Size = new System.Drawing.Size(180, 22);
            this.tsmiScriptToEditor.Text = "Script to Editor";
            this.tsmiScriptToEditor.Click += new System.EventHandler(this.tsmiScriptToEditor_Click);
            // 
            // tsmiRefresh
            // 
            this.tsmiRefresh.Name = "tsmiRefresh";
            this.tsmiRefresh.Size = new System.Drawing.Size(180, 22);
            this.tsmiRefresh.Text = "Refresh";
            this.tsmiRefresh.Click += new System.EventHandler(this.tsmiRefresh_Click);
            // 
            // MSSQL
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tvMSSQL);
            this.Name = "MSSQL";
            this.cmsRightClick.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TreeView tvMSSQL;
        private System.Windows.Forms.ImageList ilPictures;
        private System.Windows.Forms.ContextMenuStrip cmsRightClick;
        private System.Windows.Forms.ToolStripMenuItem tsmiScriptToEditor;
        private System.Windows.Forms.ToolStripMenuItem tsmiShowDependencies;
        private System.Windows.Forms.ToolStripMenuItem tsmiRefresh;
    }
}
