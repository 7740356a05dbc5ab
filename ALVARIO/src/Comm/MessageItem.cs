using System.Text;

namespace ALVARIO.Comm
{
    /// <summary>
    /// One message being rebuilt from chunks. Index is the last chunk index appended, and a chunk
    /// with index 0 starts a new item.
    /// </summary>
    internal class MessageItem
    {
        public ushort Index { get; set; }
        public StringBuilder Message { get; set; }

        public MessageItem(string message)
        {
            Index = 0;
            Message = new StringBuilder(message);
        }

        public MessageItem(ushort index, string message)
        {
            Index = index;
            Message = new StringBuilder(message);
        }
    }
}
