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

        public SafeSerialPort()
        {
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
