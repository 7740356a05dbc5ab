/*
 * Bundles a device identifier, a reader credentials type and an optional credentials object,
 * filled either through the settable properties or through a constructor.
 */
using ALVARIO.PasswordManager.Enums;
using ALVARIO.CredentialStorage.Entities.Interfaces;

namespace ALVARIO.PasswordManager
{
    class MainReaderEventArgs
    {
        public string DeviceID { get; set; }
        public ReaderCredentialsTypes ReaderCredentialsType { get; set; }
        public IRDXCredentialsBase Credentials { get; set; }


        public MainReaderEventArgs()
        {

        }

        public MainReaderEventArgs(string deviceID, ReaderCredentialsTypes readerCredentialsType, IRDXCredentialsBase credentials)
        {
            DeviceID = deviceID;
            ReaderCredentialsType = readerCredentialsType;
            Credentials = credentials;

        }
        /// <summary>
        /// Sets Credentials to null explicitly, for when only the device and credentials type are
        /// known.
        /// </summary>
        public MainReaderEventArgs(string deviceID, ReaderCredentialsTypes readerCredentialsType)
        {
            DeviceID = deviceID;
            ReaderCredentialsType = readerCredentialsType;
            Credentials = null;
        }
    }
}
