/*
 * Status fields plus a file name, string file data, and block index and size, all copied by
 * Mapper.
 */
namespace ALVARIO.Server.Shared.Results
{
    internal class ResultGetClientUpdate : BaseResult
    {
        public string FileName { get; set; }
        public string FileData { get; set; }

        public int BlockIndex { get; set; }
        public int BlockSize { get; set; }

    }
}
