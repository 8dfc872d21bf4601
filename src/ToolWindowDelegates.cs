/*
 * Declares a handler delegate taking a sender and ConvertEventArgs.
 */
using System;
using System.Windows.Forms;

namespace SQLMgtConsole {
    public delegate void ToolWindowEventHandler(Object sender, ConvertEventArgs e);

}
