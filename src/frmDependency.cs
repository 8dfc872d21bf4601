/*
 * Shows a read-only grid of objects that depend on the named object, with that name in brackets in
 * the title.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace SQLMgtConsole {
    public partial class frmDependency : Form {

        public frmDependency() {
            InitializeComponent();
        }
        public frmDependency(string strSysObject, DataTable dtDepend) {

            InitializeComponent();

            Text = Text + "[" + strSysObject + "]";

            dgvDependencies.DataSource = dtDepend;
            // The table must have a Category column; otherwise the lookup yields null and Sort
            // throws.
            dgvDependencies.Sort(dgvDependencies.Columns["Category"], System.ComponentModel.ListSortDirection.Ascending);

            // Marking every column read-only keeps users from editing cells of the caller's table.
            foreach (DataGridViewColumn dgv in dgvDependencies.Columns) {
                dgv.ReadOnly = true;
            }

        }
    }
}
