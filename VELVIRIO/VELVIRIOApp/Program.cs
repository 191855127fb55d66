/*
 * Starts the Windows Forms application with MainForm after hooking two global exception handlers
 * that show the error in a message box. Errors on the UI thread let the user choose to abort,
 * retry or ignore, while errors reaching the AppDomain always end the application.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace VELVIRIO.VELVIRIOApp
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.ThreadException += Application_ThreadException;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }

        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Abort is the default, so if showing the box throws, the finally block still exits;
            // Retry and Ignore keep the application running.
            var result = DialogResult.Abort;
            try
            {
                result = MessageBox.Show("Application Error\n\n" + e.Exception.Message + e.Exception.StackTrace,
                                         "Application Error", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);
            }
            finally
            {
                if (result == DialogResult.Abort)
                {
                    Application.Exit();
                }
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                var exc = (Exception)e.ExceptionObject;
                MessageBox.Show("Fatal Error\n\n" + exc.Message + exc.StackTrace, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Exit sits in finally so the application closes even if the message box fails.
                Application.Exit();
            }
        }
    }
}
