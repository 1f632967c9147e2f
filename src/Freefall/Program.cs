/*
 * Entry point: enables visual styles and runs the message loop with the menu form as the main
 * window.
 */
using System;
using System.Windows.Forms;

namespace Freefall
{
    static class Program
    {
        /// <summary>
        /// Точка входа. Запускает форму меню
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form2());
        }
    }
}
