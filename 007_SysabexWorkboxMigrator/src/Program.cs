/*
 * Starts the migrator by running MainForm on an STA thread with visual styles on; the message loop
 * ends when the form closes.
 */
using System;
using System.Windows.Forms;

namespace Sysabex.Workbox.Migrator
{
    static class Program
    {
        /// <summary>
        /// Główny punkt wejścia dla aplikacji.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
