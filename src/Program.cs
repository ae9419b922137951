using System;
using System.Windows.Forms;

namespace PelriDor
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until the main form closes, and the process exits when this returns.
            Application.Run(new WT());
        }
    }
}
