using System;
using Eto;
using Eto.Forms;

namespace CaldeMex
{
    /// <summary>
    /// Starts the Eto application on the Windows Forms platform with the main window.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            new Application(Platforms.WinForms).Run(new MainForm());
        }
    }
}
