using System;
using System.IO;

namespace PhotoLibrary
{
    public sealed partial class DeviceSession
    {
        private string firewireGuid;

        /// <summary>
        /// The device's "FireWireGUID" as a hex string, the key of the music database hash. Null
        /// until a non-empty value has been read.
        /// </summary>
        public string FirewireGuid
        {
            get
            {
                return this.InvokeOnDispatcher<string>(new Common.Core.Func<string>(ReadFirewireGuid));
            }
        }

        private string ReadFirewireGuid()
        {
            if (firewireGuid == null)
            {
                if (this.IsDeviceReadyCore())
                {
                    string text = null;
                    try
                    {
                        text = CoreFoundationNative.ConvertCFStringToString(AMDeviceCopyValue(this.ActiveHandle, IntPtr.Zero, CoreFoundationNative.CreateCFStringFromString("FireWireGUID")), true);
                    }
                    catch
                    {
                    }
                    if (!string.IsNullOrEmpty(text))
                    {
                        firewireGuid = text;
                    }
                    this.RefreshStateCore();
                }
            }
            return firewireGuid;
        }

        /// <summary>
        /// MaxArtworkId from the header of the artwork database (mhfd, read by
        /// MediaLibraryHelper.ReadCdbDatabase); 0 when the file is missing or unreadable.
        /// </summary>
        private uint GetMaxArtworkIdCore()
        {
            uint maxArtworkId = 0;
            HouseArrestClient afc = this.OpenSessionCore("com.apple.afc");
            if (afc != null)
            {
                AfcFileStream file = afc.OpenFile("iTunes_Control/Artwork/ArtworkDB", FileAccess.Read, FileShare.ReadWrite, FileMode.Open);
                if (file != null)
                {
                    try
                    {
                        DatabaseHeader cdb = MediaLibraryHelper.ReadCdbDatabase(file);
                        if (cdb != null)
                        {
                            maxArtworkId = cdb.MaxArtworkId;
                        }
                    }
                    finally
                    {
                        afc.CloseFile(file);
                    }
                }
            }
            return maxArtworkId;
        }
    }
}
