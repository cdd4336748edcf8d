/*
 * Starts the Windows Forms application. It sets up logging to outputlog.txt, builds the main
 * NesTracker object from an optional file name in the first argument, and runs the message loop on
 * it. Startup failures end the program after a dialog.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;

namespace Synorix.NesTracker
{
    static class Program
    {
        #region GUI setup
        [STAThread]
        static void Main(string[] args)
        {
            // The log file goes into the current working directory, not the executable's folder.
            Debug.Listeners.Add(new TextWriterTraceListener(System.IO.Directory.GetCurrentDirectory() + "\\outputlog.txt"));
            System.Threading.Thread.Sleep(600);

            try
            {
                // Exceptions raised on the UI thread during Application.Run come to this handler,
                // and the program keeps running after the dialog.
                Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // Only the first argument is used; with none, an empty string is passed.
                string filename = (args.Length > 0) ? args[0] : "";

                try
                {
                    nt = new NesTracker(filename);
                }
                catch (DirectSoundLoadException)
                {
                    MessageBox.Show("Error initializing DirectSound.  This could mean there is no sound card present.", "NesTracker", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            catch (System.IO.FileLoadException fle)
            {
                // The program cannot run without the library, so it ends after this dialog.
                MessageBox.Show(fle.Message + Environment.NewLine + @"If this relates to the DirectSound DLL, then you need to install Managed DirectX.", "NesTracker");
                return;
            }
            catch (Exception e)
            {
                // Any other startup exception shows its stack trace and then forcibly ends the
                // process.
                MessageBox.Show(e.Message + Environment.NewLine + e.StackTrace, "NesTracker unhandled exception");
                Application.Exit();
                Process.GetCurrentProcess().Kill();
            }


            Application.Run(nt);
        }

        /// <summary>
        /// Set inside the try block before Application.Run uses it.
        /// </summary>
        static NesTracker nt;

        static void Application_ThreadException(object sender, ThreadExceptionEventArgs args)
        {
            Exception e = args.Exception;
            // Writes type, message and stack trace to the trace listeners, which include the
            // outputlog.txt file. The dialog shows only the message and type.
            Trace.WriteLine("Exception: " + e.Message + "\n" + e.GetType() + "\nStack Trace:\n" + e.StackTrace);
            MessageBox.Show("Uh oh... an error has occurred:\n" + e.Message + Environment.NewLine
                + "details: " + e.GetType(), "NesTracker", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        #endregion
        private static void ParseArgs(string[] args)
        {
            foreach (string arg in args)
            {
                arg.Contains(".nest");
            }
        }
    }
}
