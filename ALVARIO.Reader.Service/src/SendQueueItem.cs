/*
 * Pairs an event-args object with a type tag. The typed constructors set Data for
 * ReaderDataEventArgs and Status for ReaderStatusEventArgs.
 */
using System;

namespace ALVARIO.Reader.Service
{
    internal enum SendQueueItemTypes : byte 
    {
        Data = 0,
        Status = 1,
    }

    class SendQueueItem 
    {
        public SendQueueItemTypes ItemType { get; set; }
        public Object Args { get; set; }

        /// <summary>
        /// Leaves ItemType at its zero default, Data, and Args null.
        /// </summary>
        public SendQueueItem()
        {
        }

        /// <summary>
        /// Nothing here checks that itemType matches the runtime type of args.
        /// </summary>
        public SendQueueItem(SendQueueItemTypes itemType, Object args)
        {
            this.ItemType = itemType;
            this.Args = args;
        }

        public SendQueueItem(ReaderDataEventArgs args)
        {
            this.ItemType = SendQueueItemTypes.Data;
            this.Args = args;
        }

        public SendQueueItem(ReaderStatusEventArgs args)
        {
            this.ItemType = SendQueueItemTypes.Status;
            this.Args = args;
        }
    }
}
