/*
 * Starts the Windows Forms application on MainForm with visual styles enabled.
 */
using System;
using System.Windows.Forms;

namespace RMV_Utility
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
