namespace SQLMgtConsole {
    partial class frmMain {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.tsMain = new System.Windows.Forms.ToolStrip();
            this.tscbDBList = new System.Windows.Forms.ToolStripComboBox();
            this.tsbExecute = new System.Windows.Forms.ToolStripButton();
            this.scMain = new System.Windows.Forms.SplitContainer();
            this.scEditor = new System.Windows.Forms.SplitContainer();
            this.rtbEditor = new System.Windows.Forms.RichTextBox();
            this.dgvResult = new System.Windows.Forms.DataGridView();
            this.tsMain.SuspendLayout();
            this.scMain.Panel2.SuspendLayout();
            this.scMain.SuspendLayout();
            this.scEditor.Panel1.SuspendLayout();
            this.scEditor.Panel2.SuspendLayout();
            this.scEditor.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvResult)).BeginInit();
            this.SuspendLayout();
            // 
            // tsMain
            // 
            this.tsMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tscbDBList,
            this.tsbExecute});
            this.tsMain.Location = new System.Drawing.Point(0, 0);
            this.tsMain.Name = "tsMain";
            this.tsMain.Size = new System.Drawing.Size(784, 25);
            this.tsMain.TabIndex = 0;
            // 
            // tscbDBList
            // 
            this.tscbDBList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tscbDBList.Name = "tscbDBList";
            this.tscbDBList.Size = new System.Drawing.Size(200, 25);
            // 
            // tsbExecute
            // 
            this.tsbExecute.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbExecute.Name = "tsbExecute";
            this.tsbExecute.Size = new System.Drawing.Size(51, 22);
            this.tsbExecute.Text = "Execute";
            this.tsbExecute.Click += new System.EventHandler(this.tsbExecute_Click);
            // 
            // scMain
            // 
            this.scMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scMain.Location = new System.Drawing.Point(0, 25);
            this.scMain.Name = "scMain";
            this.scMain.Panel2.Controls.Add(this.scEditor);
            this.scMain.Size = new System.Drawing.Size(784, 536);
            this.scMain.SplitterDistance = 260;
            this.scMain.TabIndex = 1;
            // 
            // scEditor
            // 
            this.scEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scEditor.Location = new System.Drawing.Point(0, 0);
            this.scEditor.Name = "scEditor";
            this.scEditor.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.scEditor.Panel1.Controls.Add(this.rtbEditor);
            this.scEditor.Panel2.Controls.Add(this.dgvResult);
            this.scEditor.Size = new System.Drawing.Size(520, 536);
            this.scEditor.SplitterDistance = 260;
            this.scEditor.TabIndex = 0;
            // 
            // rtbEditor
            // 
            this.rtbEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbEditor.Location = new System.Drawing.Point(0, 0);
            this.rtbEditor.Name = "rtbEditor";
            this.rtbEditor.Size = new System.Drawing.Size(520, 260);
            this.rtbEditor.TabIndex = 0;
            this.rtbEditor.Text = "";
            // 
            // dgvResult
            // 
            this.dgvResult.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvResult.Location = new System.Drawing.Point(0, 0);
            this.dgvResult.Name = "dgvResult";
            this.dgvResult.ReadOnly = true;
            this.dgvResult.Size = new System.Drawing.Size(520, 272);
            this.dgvResult.TabIndex = 0;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 561);
            this.Controls.Add(this.scMain);
            this.Controls.Add(this.tsMain);
            this.Name = "frmMain";
            this.tsMain.ResumeLayout(false);
            this.tsMain.PerformLayout();
            this.scMain.Panel2.ResumeLayout(false);
            this.scMain.ResumeLayout(false);
            this.scEditor.Panel1.ResumeLayout(false);
            this.scEditor.Panel2.ResumeLayout(false);
            this.scEditor.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvResult)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip tsMain;
        private System.Windows.Forms.ToolStripComboBox tscbDBList;
        private System.Windows.Forms.ToolStripButton tsbExecute;
        private System.Windows.Forms.SplitContainer scMain;
        private System.Windows.Forms.SplitContainer scEditor;
        private System.Windows.Forms.RichTextBox rtbEditor;
        private System.Windows.Forms.DataGridView dgvResult;
    }
}
