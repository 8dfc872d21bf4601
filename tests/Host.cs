using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SQLMgtConsole.Tests {
    /// <summary>
    /// Starts frmMain as the program does and reaches its controls by name, raising their events as
    /// a user's clicks do.
    /// </summary>
    class Host {
        public readonly frmMain Form;
        public readonly TreeView Tree;

        public Host(string strConnectionName) {
            Form = new frmMain(strConnectionName);
            Form.Show();
            Application.DoEvents();
            Tree = (TreeView)Find<SplitContainer>("scMain").Panel1.Controls[0].Controls[0];
        }

        public T Find<T>(string strName) where T : Control {
            return (T)Form.Controls.Find(strName, true)[0];
        }

        public ToolStripComboBox DBList {
            get { return (ToolStripComboBox)Find<ToolStrip>("tsMain").Items["tscbDBList"]; }
        }

        public void Execute(string strDB, string strQuery) {
            DBList.SelectedItem = strDB;
            Find<RichTextBox>("rtbEditor").Text = strQuery;
            Find<ToolStrip>("tsMain").Items["tsbExecute"].PerformClick();
        }

        public void Click(TreeNode tnNode, MouseButtons mbButton = MouseButtons.Left) {
            Raise("OnNodeMouseClick", new TreeNodeMouseClickEventArgs(tnNode, mbButton, 1, 0, 0));
        }

        /// <summary>
        /// Right-clicks the node and returns the context menu's item by name. As under Mono, the
        /// menu opens on the press, before NodeMouseClick.
        /// </summary>
        public ToolStripItem Menu(TreeNode tnNode, string strItem) {
            tnNode.EnsureVisible();
            Raise("OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, tnNode.Bounds.X + 1, tnNode.Bounds.Y + 1, 0));
            ContextMenuStrip cms = Tree.ContextMenuStrip;
            typeof(ToolStripDropDown).GetMethod("OnOpening", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cms, new object[] { new CancelEventArgs() });
            Click(tnNode, MouseButtons.Right);
            return cms.Items[strItem];
        }

        /// <summary>
        /// Hands the next modal dialog to the action once it shows, then closes it: a test's own
        /// stand-in for the user who reads and closes it.
        /// </summary>
        public static void OnDialog(Action<Form> actDialog) {
            Timer tmrWait = new Timer { Interval = 100 };
            tmrWait.Tick += (sender, e) => {
                Form frmDialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (frmDialog != null) {
                    tmrWait.Stop();
                    actDialog(frmDialog);
                    frmDialog.Close();
                }
            };
            tmrWait.Start();
        }

        public static TreeNode Child(TreeNode tnParent, string strText) {
            foreach (TreeNode tnNode in tnParent.Nodes) {
                if (tnNode.Text == strText)
                    return tnNode;
            }
            return null;
        }

        private void Raise(string strMethod, object args) {
            typeof(TreeView).GetMethod(strMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Tree, new object[] { args });
        }
    }
}
