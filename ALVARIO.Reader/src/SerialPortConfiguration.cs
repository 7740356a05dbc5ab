using System;
using System.IO.Ports;

namespace ALVARIO.Reader
{
    /// <summary>
    /// Configuracion del Puerto Serial
    /// </summary>
    [Serializable]
    internal class SerialPortConfiguration
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SerialPortConfiguration()
        {
            // Default port when none is given; all other line settings are fixed and cannot be
            // changed per instance.
            this.PortName = "COM1";
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="portName"></param>
        public SerialPortConfiguration(String portName = "COM1")
        {
            // With the default argument, a call without arguments would clash with the
            // parameterless constructor, so that one is picked; both end up on COM1.
            this.PortName = portName;
        }

        #region Properties

        /// <summary>
        /// Nombre del puerto: COM1, COM2, ...;
        /// </summary>
        public String PortName { get; set; }

        /// <summary>
        /// BaudRate
        /// </summary>
        public int BaudRate
        {
            // Fixed line settings 9600 baud, 8 data bits, no parity, one stop bit, no handshake;
            // only PortName is stored, so only it survives serialization.
            get
            {
                return 9600;
            }
        }

        /// <summary>
        /// Data bits
        /// </summary>
        public int DataBits
        {
            get
            {
                return 8;
            }
        }

        /// <summary>
        /// Tests para los datos enviados
        /// </summary>
        public Handshake Handshake
        {
            get
            {
                return Handshake.None;
            }
        }

        /// <summary>
        /// Control de paridad
        /// </summary>
        public Parity Parity
        {
            get
            {
                return Parity.None;
            }
        }

        /// <summary>
        /// Stop bits
        /// </summary>
        public StopBits StopBits
        {
            get
            {
                return StopBits.One;
            }
        }

        #endregion
    }
}
