using System;
using System.Windows.Forms;

namespace WalkMateNumber
{
    /// <summary>
    /// Точка входа: открывает главное окно.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
