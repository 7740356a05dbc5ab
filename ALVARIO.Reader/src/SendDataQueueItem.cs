/*
 * Holds one outgoing send request: the target pipe's Guid, the payload bytes, a Guid tag and
 * whether a response is awaited. Clone gives a copy whose payload is independent of the original.
 */
using System;

using ALVARIO.Utils;
using ALVARIO.Log;

namespace ALVARIO.Reader
{
    internal class SendDataQueueItem
    {
        public Guid PipeUid
        {
            get;
            set;
        }

        public byte[] Data
        {
            get;
            set;
        }

        public Guid Tag
        {
            get;
            set;
        }

        public bool WaitForResponse
        {
            get;
            set;
        }

        public SendDataQueueItem()
        {
        }

        /// <summary>
        /// The caller's array is stored by reference, so later changes to it show through Data.
        /// </summary>
        public SendDataQueueItem(Guid pipeUid, byte[] data, Guid tag, bool waitForResponse)
        {
            this.PipeUid = pipeUid;

            this.Data = data;
            this.Tag = tag;
            this.WaitForResponse = waitForResponse;
        }

        /// <summary>
        /// Copies Data into a new array of the same length, so a 4-byte payload becomes a separate
        /// 4-byte array. Null stays null.
        /// </summary>
        public SendDataQueueItem Clone()
        {
            SendDataQueueItem res = new SendDataQueueItem();

            res.PipeUid = this.PipeUid;

            if (this.Data != null)
            {
                res.Data = new byte[this.Data.Length];
                Buffer.BlockCopy(this.Data, 0, res.Data, 0, this.Data.Length);
            }
            else
                res.Data = null;

            res.Tag = this.Tag;
            res.WaitForResponse = this.WaitForResponse;

            return res;
        }
    }

    
}
