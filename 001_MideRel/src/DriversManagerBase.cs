using System;
using System.Collections.Generic;
using System.IO;

namespace MideRel.Core
{
    public abstract class DriversManagerBase
    {
        protected DriversManagerBase(CommonData data)
        {
            CommonData = data;
        }

        public CommonData CommonData { get; private set; }

        /// <summary>
        /// Raised on the thread that met the exception, with the errors to report, the exception,
        /// whether the process cannot go on, and whether it may be retried.
        /// </summary>
        public event Action<IList<Error>, Exception, bool, bool> ExceptionOccurs;

        protected void RaiseExceptionOccurs(IList<Error> errors, Exception exception, bool isCritical, bool canRetry)
        {
            Action<IList<Error>, Exception, bool, bool> handler = ExceptionOccurs;
            if (handler != null)
            {
                handler(errors, exception, isCritical, canRetry);
            }
        }

        /// <summary>
        /// Deletes the extraction folder with the setup files in it. The drivers are installed by
        /// then, so a failure is reported as not critical.
        /// </summary>
        internal void RemoveSetupFiles()
        {
            try
            {
                if (Directory.Exists(CommonData.DriversInstallCacheDir))
                {
                    Directory.Delete(CommonData.DriversInstallCacheDir, true);
                }
            }
            catch (Exception ex)
            {
                RaiseExceptionOccurs(new List<Error> { CommonData.ErrorsHolder[ErrorCode.CompatibilityManagerDriversInstallationProcessError] }, ex, false, false);
            }
        }
    }
}
