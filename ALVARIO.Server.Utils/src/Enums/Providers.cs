namespace ALVARIO.Server.Utils
{
    /// <summary>
    /// Database providers of the ADS and DB imports, in the order of the provider combo boxes
    /// </summary>
    public enum Providers
    {
        MsSql = 0,

        Oracle = 1
    }
}
