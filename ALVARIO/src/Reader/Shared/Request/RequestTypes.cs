namespace ALVARIO.Reader.Shared.Request
{
    /// <summary>
    /// Data type of a reply handed on as DataEventArgs.DataType; EcryptToken is a verified
    /// certificate (DataEventArgs.DATA_TYPE_CERTIFICATE).
    /// </summary>
    internal enum RequestTypes : short
    {
        EcryptToken = 2
    }
}
