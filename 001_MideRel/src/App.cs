using System;
using System.Threading;
using System.Windows;
using MideRel.Core;

namespace MideRel
{
    /// <summary>
    /// CompatibilityManager.exe: installs the downloaded drivers and ends when the installation
    /// has finished or a step has failed. It opens no window.
    /// </summary>
    internal sealed class App : Application
    {
        [STAThread]
        static int Main()
        {
            var app = new App();
            var installer = new Installer(new CommonData());
            installer.DriversInstallationProcessFinished += result => app.Shutdown(result ? 0 : 1);
            // A critical error leaves the installer waiting for ever, so the program ends with 1;
            // the event comes on a worker thread, so the shutdown goes through the dispatcher.
            installer.ExceptionOccurs += (errors, exception, isCritical, canRetry) =>
            {
                if (isCritical)
                    app.Dispatcher.BeginInvoke(new Action(() => app.Shutdown(1)));
            };
            // The installation waits for each step, so it runs off the UI thread; a background
            // thread does not keep the process alive after Shutdown.
            app.Startup += (s, e) => new Thread(installer.InstallDownloadedDriver) { IsBackground = true }.Start();
            return app.Run();
        }
    }
}
