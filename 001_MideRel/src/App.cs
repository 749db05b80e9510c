using System;
using System.Threading;
using System.Windows;
using MideRel.Core;

namespace MideRel
{
    /// <summary>
    /// CompatibilityManager.exe: installs the downloaded drivers and ends when the installation
    /// has finished. It opens no window.
    /// </summary>
    internal sealed class App : Application
    {
        [STAThread]
        static int Main()
        {
            var app = new App();
            var installer = new Installer(new CommonData());
            installer.DriversInstallationProcessFinished += result => app.Shutdown(result ? 0 : 1);
            // The installation waits for each step, so it runs off the UI thread; a background
            // thread does not keep the process alive after Shutdown.
            app.Startup += (s, e) => new Thread(installer.InstallDownloadedDriver) { IsBackground = true }.Start();
            return app.Run();
        }
    }
}
