namespace ALVARIO.PasswordManager.Enums
{
    /// <summary>
    /// What a reader event means. MainReader raises the reader-side names, MainTyper switches on
    /// the typer-side names of the same values: a tap (fingerprint, or a card outside an RFID
    /// field list) types once, a card kept in the field types persistently until it leaves.
    /// </summary>
    internal enum ReaderCredentialsTypes
    {
        Fingerprint,
        Rfid,
        Mifare,
        Certificate,
        MifareDeviceOutOfField,
        SmartcardDeviceOutOfField,
        RfidDeviceOutOfField,

        OneTime = Fingerprint,
        PersistentRfid = Rfid,
        PersistentMifare = Mifare,
        PersistentSmartcard = Certificate,
        PersistentMifareRemoved = MifareDeviceOutOfField,
        PersistentSmartcardRemoved = SmartcardDeviceOutOfField,
        PersistentRfidRemoved = RfidDeviceOutOfField
    }
}
