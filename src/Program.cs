/*
 * Starts the Windows Forms app on an STA thread: sets the QuestPDF license, enables visual styles,
 * then runs Form1 until it closes.
 */
using QuestPDF.Infrastructure;
using System;
using System.Windows.Forms;

namespace Welnovel
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            QuestPDF.Settings.License = LicenseType.Professional;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
