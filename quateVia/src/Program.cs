/*
 * Starts a single-instance WinForms app. Uncaught exceptions from UI threads, other threads and
 * unobserved tasks are routed to ExceptionHandler.Handle. Three command-line switches are read,
 * and the app quits at once if a mutex named after the executable already exists. The form is
 * created either hidden (transparent, off the taskbar, hidden on load) or centred and visible. The
 * message loop runs without a main form, and ShowUI later reveals the same form from any thread.
 */
namespace quateVia
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using quateVia;

    internal static class Program
    {
        private static frmquateVia? mainForm;
        /// <summary>
        /// Held in a static field so the Mutex stays reachable, with its handle open, for as long
        /// as the process runs.
        /// </summary>
        private static Mutex? mutex;

        [STAThread]
        private static void Main(string[] args)
        {
            ApplicationConfiguration.Initialize();

            // Global exception handlers
            Application.ThreadException += (sender, e) => ExceptionHandler.Handle(e.Exception);
            // ExceptionObject is typed object; a thrown value that is not an Exception is ignored.
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                if (e.ExceptionObject is Exception ex)
                    ExceptionHandler.Handle(ex);
            };
            TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                ExceptionHandler.Handle(e.Exception);
                e.SetObserved();
            };
            string? risServerIpAndPort = null;
            bool disableConnection = false;
            bool showOnStartup = false;
            // Switches match case-insensitively and unknown ones are ignored. A repeated
            // --ris-server keeps its last value, e.g. --ris-server=host:1234 gives host:1234.
            foreach (string a in args)
            {
                if (a.StartsWith("--ris-server=", StringComparison.OrdinalIgnoreCase))
                    risServerIpAndPort = a.Substring("--ris-server=".Length);
                else if (a.Equals("--disableConnection", StringComparison.OrdinalIgnoreCase))
                    disableConnection = true;
                else if (a.Equals("--visible", StringComparison.OrdinalIgnoreCase))
                    showOnStartup = true;
            }

            // get unique mutex
            string mutexName = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
            // newAppInstance is false when a mutex with this name already exists, so a second copy
            // returns without showing anything.
            mutex = new Mutex(true, mutexName, out bool newAppInstance);
            if (!newAppInstance)
            {
                return;
            }

            mainForm = new frmquateVia(risServerIpAndPort, disableConnection, showOnStartup)
            {
                WindowState = FormWindowState.Normal,
                ShowInTaskbar = showOnStartup,
                Opacity = showOnStartup ? 1 : 0
            };
            mainForm.MinimumSize = new Size(720, 150);
            if (!showOnStartup)
            {
                // The form is still shown below, so its handle exists for the Invoke in ShowUI;
                // Load then hides it.
                mainForm.Load += (sender, e) => mainForm.Hide();
            }
            else
            {
                mainForm.StartPosition = FormStartPosition.Manual;
                Rectangle work = Screen.PrimaryScreen!.WorkingArea;
                // Centres in the working area, e.g. a 1920-wide area and a 720-wide form give a
                // left edge of 600.
                mainForm.Location = new System.Drawing.Point(
                    work.Left + (work.Width - mainForm.Width) / 2,
                    work.Top + (work.Height - mainForm.Height) / 2);
            }
            mainForm.Show();
            if (showOnStartup)
            {
                mainForm.Activate();
            }

            // Runs the loop without a form, so closing or hiding the form does not end it.
            Application.Run();
        }

        /// <summary>Shows the bridge window and brings it to the front.</summary>
        public static void ShowUI()
        {
            if (mainForm != null)
            {
                // Invoke runs the block on the form's UI thread and blocks the caller until it
                // finishes.
                mainForm.Invoke(new MethodInvoker(() =>
                {
                    mainForm.Opacity = 1;
                    mainForm.ShowInTaskbar = true;
                    mainForm.WindowState = FormWindowState.Normal;
                    mainForm.Show();
                    mainForm.Activate();
                }));
            }
        }
    }
}
