using System;
using System.Collections.Generic;
using System.IO;
using ClientConfig;

namespace MideRel.Core
{
    /// <summary>
    /// What the drivers managers share: where the downloaded drivers archive and its extracted
    /// setup files lie, which of those files to install, and the errors to report.
    /// </summary>
    public sealed class CommonData
    {
        public CommonData()
        {
            // The drivers come in Apple's iTunes installer for the system's bitness; it is
            // downloaded into the Drivers folder of the work folder and extracted beside it.
            string driversDir = WorkFolder.ResolveWorkPath("Drivers");
            LoadedDriverName = Path.Combine(driversDir, Environment.Is64BitOperatingSystem ? "iTunes64Setup.exe" : "iTunesSetup.exe");
            DriversInstallCacheDir = Path.Combine(driversDir, "InstallCache");

            // Regular expressions tested against the full path of each extracted file. Each mask
            // picks at most one package: the 64-bit installer carries both application support
            // packages, the other components come in one flavour per installer.
            ApplicationSupportNames = new[] { @"[\\/]AppleApplicationSupport\.msi$", @"[\\/]AppleApplicationSupport64\.msi$" };
            MobileDeviceSupportNames = new[] { @"[\\/]AppleMobileDeviceSupport(64)?\.msi$" };
            BonjourSupportNames = new[] { @"[\\/]Bonjour(64)?\.msi$" };

            ErrorsHolder = new Dictionary<ErrorCode, Error>
            {
                {
                    ErrorCode.CompatibilityManagerDriversInstallationProcessError,
                    new Error(ErrorCode.CompatibilityManagerDriversInstallationProcessError, "The drivers needed to work with the device could not be installed.")
                }
            };
        }

        /// <summary>
        /// Full path of the downloaded drivers archive.
        /// </summary>
        public string LoadedDriverName { get; set; }

        /// <summary>
        /// Folder the archive is extracted into and the packages are installed from.
        /// </summary>
        public string DriversInstallCacheDir { get; set; }

        public bool VistaOrLater
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6; }
        }

        public IList<string> ApplicationSupportNames { get; private set; }

        public IList<string> MobileDeviceSupportNames { get; private set; }

        public IList<string> BonjourSupportNames { get; private set; }

        public IDictionary<ErrorCode, Error> ErrorsHolder { get; private set; }
    }
}
