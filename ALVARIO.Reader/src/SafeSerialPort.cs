using System;
using System.IO;
using System.IO.Ports;

/*
 * For reliability we use this clas since the original one from .NET Framework (both 2.0 and 4.0)
 * has memory leak issues that prevent open/close operations if any of the previous one
 * produces an internal error.
 *
 * Just this code calling the original SerialPort.Dispose(bool) method is enough to fix this
 * problem.
 */
namespace ALVARIO.Reader
{
    /// <summary>
    /// The base stream is kept apart and its finalizer suppressed while open, so a later failed
    /// close cannot break reopening the port.
    /// </summary>
    class SafeSerialPort : System.IO.Ports.SerialPort
    {
        private Stream theBaseStream;

        /// <summary>
        /// Mono never raises SerialPort.DataReceived: there the port is polled and the event raised
        /// whenever more bytes have arrived than were waiting at the last poll.
        /// </summary>
        private static readonly bool polled = Environment.OSVersion.Platform != PlatformID.Win32NT;
        private const int POLL_PERIOD = 20; // [ms]
        private System.Threading.Timer pollTimer;
        private int bytesWaiting;
        private SerialDataReceivedEventHandler dataReceived;

        public SafeSerialPort()
        {
        }

        public new event SerialDataReceivedEventHandler DataReceived
        {
            add
            {
                if (polled)
                    dataReceived += value;
                else
                    base.DataReceived += value;
            }
            remove
            {
                if (polled)
                    dataReceived -= value;
                else
                    base.DataReceived -= value;
            }
        }

        private void Poll(object state)
        {
            try
            {
                int bytes = IsOpen ? BytesToRead : 0;
                if (bytes > bytesWaiting)
                    dataReceived?.Invoke(this, null);
                bytesWaiting = bytes;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hides SerialPort.Open, so the wrapper is used only through a SafeSerialPort reference;
        /// open errors are swallowed and IsOpen must be checked.
        /// </summary>
        public void Open()
        {
            try
            {
                base.Open();

                theBaseStream = this.BaseStream;
                GC.SuppressFinalize(this.BaseStream);

                if (polled)
                {
                    bytesWaiting = 0;
                    pollTimer?.Dispose();
                    pollTimer = new System.Threading.Timer(Poll, null, POLL_PERIOD, POLL_PERIOD);
                }
            }
            catch
            {
            }

        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected override void Dispose(bool disposing)
        {
            pollTimer?.Dispose();
            pollTimer = null;

            if (disposing)
            {
                if (Container != null)
                    Container.Dispose();
            }

            try
            {
                if (theBaseStream != null && theBaseStream.CanRead)
                {
                    theBaseStream.Close();
                    // The finalizer is re-enabled after an explicit close, so the stream is still
                    // cleaned up later if Close left work undone.
                    GC.ReRegisterForFinalize(theBaseStream);
                }
            }
            catch
            {
            }

            base.Dispose(disposing);
        }
    }
}
