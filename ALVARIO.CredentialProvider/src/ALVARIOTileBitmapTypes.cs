namespace ALVARIO.CredentialProvider
{
    /// <summary>
    /// The picture shown in the tile's image field; None is the tile's starting value.
    /// </summary>
    public enum ALVARIOTileBitmapTypes
    {
        None,
        Card,
        Finger,
        Certificate
    }
}
