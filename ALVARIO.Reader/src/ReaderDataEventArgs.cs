/*
 * Carries one piece of data read by a reader, such as a card line or a fingerprint template, and
 * converts it to the shared DataEventArgs.
 */
using ALVARIO.Reader.Shared;

namespace ALVARIO.Reader
{
    class ReaderDataEventArgs
    {
        public const short DATA_TYPE_CARD = 0;
        public const short DATA_TYPE_FINGERPRINT = 1;
        public const short DATA_TYPE_CERTIFICATE = 3;
        public string DeviceID { get; set; }
        public byte[] Data { get; set; }
        public short DataType { get; set; }
        /// <summary>
        /// Its meaning depends on DataType: the fingerprint reader stores its template format enum
        /// value here, and the TCP reader leaves the default 0.
        /// </summary>
        public int DataFormat { get; set; }

        public ReaderDataEventArgs()
        {
        }

        public ReaderDataEventArgs(string deviceID, byte[] data, short dataType, int dataFormat = 0)
        {
            DeviceID = deviceID;
            Data = data;
            DataType = dataType;
            DataFormat = dataFormat;
        }

        public ReaderDataEventArgs(ReaderDataEventArgs readerDataEventArgs)
        {
            DeviceID = readerDataEventArgs.DeviceID;
            Data = readerDataEventArgs.Data;
            DataType = readerDataEventArgs.DataType;
            DataFormat = readerDataEventArgs.DataFormat;
        }

        public DataEventArgs ToDataEventArgs()
        {
            return new DataEventArgs(DeviceID, Data, DataType, DataFormat);
        }
    }
}
