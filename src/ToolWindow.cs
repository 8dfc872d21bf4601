/*
 * Declares what a tool window exposes: its control, name, description, icon and a query method
 * that reports errors through a ref exception. It also declares an event-args type that hands one
 * such window to handlers.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Drawing;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace SQLMgtConsole {
    
    interface IToolWindow {
         UserControl View {
            get;
        }
        string Name {
            get; 
        }
        string Description {
            get; 
        }
        Image Image {
            get; 
        }
        DataTable GetData(string strSelectedDB, string strQuery, ref Exception exErrHandle);
    }

    class ToolWindowEventArgs : EventArgs {
        private IToolWindow _toolWindow;

        public ToolWindowEventArgs(IToolWindow toolWindow) {
            _toolWindow = toolWindow;
        }

        public IToolWindow ToolWindow {
            get { return _toolWindow; }
        }
    }
}
