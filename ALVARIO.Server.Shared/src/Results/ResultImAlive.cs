/*
 * Status-only result filled by Mapper.Map from a ResponseImAlive.
 */
namespace ALVARIO.Server.Shared.Results
{
    internal class ResultImAlive : BaseResult
    {
        public ResultImAlive() { }

    }
}
