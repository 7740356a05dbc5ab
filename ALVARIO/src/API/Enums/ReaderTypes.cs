namespace ALVARIO.API.Enums
{
    /// <summary>
    /// Kind of reader that delivered data; the values are the DataType constants of
    /// <see cref="ALVARIO.API.DataEventArgs"/>.
    /// </summary>
    public enum ReaderTypes : short
    {
        Card = DataEventArgs.DATA_TYPE_CARD,
        Fingerprint = DataEventArgs.DATA_TYPE_FINGERPRINT,
        Certificate = DataEventArgs.DATA_TYPE_CERTIFICATE
    }
}
