using ALVARIO.Devices.Forms;
using ALVARIO.Reader.Shared;
using System;

namespace ALVARIO.PasswordManager
{
    /// <summary>
    /// The reader dialog in certificate mode: the user picks a certificate of the smart card in
    /// the given reader and enters its PIN; the verified certificate comes back as
    /// ReadFormEventArgs.
    /// </summary>
    internal class ReadForm : ReaderDialog
    {
        public ReadForm(string deviceID, EventHandler<ReadFormEventArgs> onRead)
            : base(AppTypes.PasswordManager, ClientTypes.Default, ReaderTypes.CertificateReaders,
                  (sender, args) => onRead?.Invoke(sender, new ReadFormEventArgs(string.IsNullOrEmpty(args.DeviceID) ? deviceID : args.DeviceID, args)))
        {
        }
    }

    internal class ReadFormEventArgs : EventArgs
    {
        public string DeviceID { get; set; }
        public DataEventArgs DataEventArgs { get; set; }

        public ReadFormEventArgs(string deviceID, DataEventArgs dataEventArgs)
        {
            DeviceID = deviceID;
            DataEventArgs = dataEventArgs;
        }
    }
}
