namespace ALVARIO.API.Interfaces
{
    /// <summary>
    /// Status and optional error message that every service reply carries.
    /// </summary>
    public interface IResponseStatus
    {
        ResponseStatus Status { get; set; }
        string Error { get; set; }
    }
}
