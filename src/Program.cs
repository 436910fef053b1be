/*
 * Starts the Windows Forms app. Visual-style and text-rendering defaults are set before any window
 * exists, then frmMain runs until it is closed.
 */
using System;
using System.Windows.Forms;

namespace DrvSBPL_C
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}
