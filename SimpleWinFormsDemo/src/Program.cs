/*
 * Starts the WinForms app: takes the server name from the command line, runs MainForm with it
 * until the form closes, and reports any exception in a message box.
 */
using System;
using System.Windows.Forms;
using Common.Model.LleapModel;


namespace SimpleWinFormsDemo
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                String serverName = "localhost";
                // Only exactly one argument overrides localhost; none, or two or more, keep the
                // default.
                if (args.Length == 1)
                {
                    serverName = args[0];
                }
                Application.Run(new MainForm(serverName));
            }
            catch (Exception e)
            {
                // Only the inner exception's message is added, not its stack trace.
                MessageBox.Show("Exception: " + e.Message + "\nStack trace: " + e.StackTrace +
                    (e.InnerException != null ? "\n\nInnerException: " + e.InnerException.Message : ""));
            }
        }
    }
}
