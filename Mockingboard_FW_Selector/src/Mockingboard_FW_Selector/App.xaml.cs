/*
 * Installs two last-chance error handlers that show the full exception text in a message box. The
 * AppDomain handler is attached in OnStartup before base startup runs. The dispatcher handler
 * marks the UI-thread exception handled, so the application keeps running.
 */
using System;
using System.Windows;

namespace Mockingboard_FW_Selector
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);

            base.OnStartup(e);
        }

        static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            // A domain-level unhandled exception still ends the process; this box only reports it
            // first.
            MessageBox.Show(args.ExceptionObject.ToString(), "Unhandled domain Exception");
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.ToString(), "Unhandled dispatcher Exception");
            e.Handled = true;
        }
    }
}
