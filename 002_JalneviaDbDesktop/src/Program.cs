/*
 * Entry point: turns on visual styles, then runs the message loop on a new FormMain until that
 * form closes.
 */
using System;
using System.Windows.Forms;

namespace Jalnevia.Db.Desktop
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FormMain());
        }
    }
}
