using System;
using System.Windows.Forms;

namespace FreefallExp
{
    /// <summary>
    /// Entry point; the main window owns the message loop, and the side panels live inside it.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
