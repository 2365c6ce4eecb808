/*
 * Starts the Windows Forms message loop with a FormMy window.
 */
using System;
using System.Windows.Forms;

namespace HHRMobile_000
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new FormMy());
        }
    }
}
