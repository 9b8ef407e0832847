/*
 * Starts the desktop application by hooking all four crash paths, checking the registry for the
 * .NET 4 Full Profile, registering the data factories and then running the main window. The four
 * crash paths are the WinForms thread exception, the AppDomain unhandled exception, the
 * task-scheduler unobserved exception and the catch around Application.Run. Each of them goes to
 * DoHandleException, which logs the exception to the console, submits a bug report, shows the bug
 * number and exits the application.
 */
using System;
using System.Windows.Forms;
using DNQ.API.Runtime;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PeldaZo.DBO.Time;
using PeldaZo.Fobs.DBO;
using PeldaZo.AutoTraq.DBO;
using PeldaZo.DBO.Factories;
using Microsoft.Win32;

namespace PeldaZo
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // CatchException sends exceptions raised on the UI thread to ThreadException rather
            // than to the AppDomain handler; this mode must be set before any control is created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            try
            {
                // Any failure here, including a missing key (a null NetKey) or a non-numeric
                // value, lands in the catch, which only shows the warning; startup then continues.
                RegistryKey NetKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full");
                int Installed = Convert.ToInt32(NetKey.GetValue("Install"));
                NetKey.Close();
                if(Installed != 1)
                {
                    throw new Exception(".NET 4.0 Full Profile Not Found");
                }
            }
            catch
            {
                MessageBox.Show("It appears that the .NET 4 Full Profile Framework (Extended version) is not installed on this computer.\r\n\r\n" +
                    "The FULL PROFILE version of .NET Framework v4.0 is required for BrideTra to function correctly. The software may continue but certain features may be disabled or may cause the software to crash.\r\n\r\n" +
                    "Please install the .NET 4 Full Profile Framework to avoid stability issues!",
                    "Warning!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // Factories are registered in this order before UserPrivileges.Init runs and before
            // MainWindow is constructed.
            Repository.RegisterFactory(BasicTimeProvider.Instance);
            Repository.RegisterFactory(DistributorFactory.Instance);
            Repository.RegisterFactory(UserFactory.Instance);
            Repository.RegisterFactory(FobCategoryFactory.Instance);
            Repository.RegisterFactory(DefaultFobTypeFactory.Instance);
            Repository.RegisterFactory(DefaultFobConstraintsModeFactory.Instance);
            Repository.RegisterFactory(DefaultAutoTraqFobSettingsFactory.Instance);
            UserPrivileges.Init();
            RuntimeInfo.Instance["App Start Time"] = DateTime.Now.ToString();

            // Both calls come before the first window is created;
            // SetCompatibleTextRenderingDefault throws once a window exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // This event fires when a faulted task whose exception was never observed is
            // finalized, so a report from this path can arrive long after the failing code has
            // finished.
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            try
            {
                Application.Run(new MainWindow());
            }
            catch(Exception exc)
            {
                DoHandleException(exc);
            }
        }

        static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            DoHandleException(e.Exception);
        }

        /// <summary>
        /// All crash paths end here, and the finally always calls Application.Exit, so each handled
        /// exception closes the application's message loop.
        /// </summary>
        static void DoHandleException(Exception exc)
        {
            System.Console.WriteLine("--- [ APP CRASHED ]-----------------------------------------------------------------------------------------");
            System.Console.WriteLine(exc);
            System.Console.WriteLine("------------------------------------------------------------------------------------------------------------");

            try
            {
                // A failure anywhere while building, submitting or parsing the report falls back
                // to the generic message, which has no bug number.
                BugReport br = new BugReport("PeldaZo BrideTra Tool", "Misc");
                br.CustomerEmail = "noreply@nowhere";
                br.AppendRuntimeInfo();
                br.SetException(exc, true, "{0}.{1}.{2}.{3}");
                br.AppendAssemblyList();
                br.ZipAttachements = true;
                br.ForceNewBug = false;

                string r = br.Submit();
                // For a reply containing bug number="4821", group 1 yields 4821; if nothing
                // matches, bugNum stays empty and the dialog shows a bare "Bug #".
                Regex bugNumRex = new Regex(@"bug number=""(.*)""", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);
                string bugNum = "";
                Match m = bugNumRex.Match(r);
                if (m.Success)
                {
                    bugNum = m.Groups[1].Value;
                }

                MessageBox.Show("An unxexpected error occured. Please restart the software!\r\n\r\n" +
                    "If this problem persists, please contact PeldaZo Technical Support and mention Bug #" + bugNum,
                    "Unexpected Error (Bug #" + bugNum + ")", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
                MessageBox.Show("An unxexpected error occured. Please restart the software!",
                    "Unexpected Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Application.Exit();
            }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            DoHandleException(e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Handles thread exceptions that were not dealt with specifically.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event Arguments</param>
        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            DoHandleException(e.Exception);
        }
    }
}
