using ALVARIO.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace ALVARIO.Services.Shared
{
    /// <summary>
    /// Binary login history store; each public method runs on the thread pool inside a named mutex
    /// so processes sharing the file take turns.
    /// </summary>
    class LoginHistoryFile
    {
        public static async Task<bool> AddRecordAsync(string filePath, LoginHistoryModel model, string mutexName)
        {
            return await Task.Run(() =>
            {
                return MutexMethod.Perform(mutexName, () =>
                {
                    return AddRecord(filePath, model);
                });
            });
        }

        public static async Task<bool> AddRecordsAsync(string filePath, IEnumerable<LoginHistoryModel> items, string mutexName)
        {
            return await Task.Run(() =>
            {
                return MutexMethod.Perform(mutexName, () =>
                {
                    return AddRecords(filePath, items);
                });
            });
        }

        public static async Task<IList<LoginHistoryModel>> GetRecordsAsync(string filePath, string mutexName, EventHandler<ProgressEventArgs> progressEventHandler = null)
        {
            return await Task.Run(() =>
            {
                return MutexMethod.Perform(mutexName, () =>
                {
                    return GetRecords(filePath, progressEventHandler);
                });
            });
        }

        public static async Task<bool> DeleteAsync(string filePath, int count, string mutexName)
        {
            return await Task.Run(() =>
            {
                return MutexMethod.Perform(mutexName, () =>
                {
                    return Delete(filePath, count);
                });
            });
        }

        public static async Task<bool> DeleteAsync(string filePath, string mutexName)
        {
            return await Task.Run(() =>
            {
                return MutexMethod.Perform(mutexName, () =>
                {
                    return Delete(filePath);
                });
            });
        }

        private static bool AddRecord(string filePath, LoginHistoryModel model)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    using (File.Create(filePath)) { };
                }

                // Append with FileShare.Read lets readers open the file while a record is being
                // written.
                using (FileStream stream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        model.Write(writer);
                    }
                }

                return true;
            }
            catch { }

            return false;
        }

        private static bool AddRecords(string filePath, IEnumerable<LoginHistoryModel> items)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    using (File.Create(filePath)) { };
                }

                using (FileStream stream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        foreach (var item in items)
                        {
                            item.Write(writer);
                        }
                    }
                }

                return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Reads records until end of file and reports progress from 0 to 100; a missing file or a
        /// read error returns whatever records were read so far.
        /// </summary>
        private static IList<LoginHistoryModel> GetRecords(string filePath, EventHandler<ProgressEventArgs> progressEventHandler = null)
        {
            var items = new List<LoginHistoryModel>();
            int percent = 0;
            if (File.Exists(filePath))
            {
                try
                {
                    using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            try
                            {
                                stream.Position = 0;
                                percent = 0;
                                progressEventHandler?.Invoke(null, new ProgressEventArgs(percent));

                                while (stream.Position < stream.Length)
                                {
                                    // A record that fails to read is dropped; the stream has still
                                    // advanced, so the loop keeps moving toward the end.
                                    try
                                    {
                                        var model = new LoginHistoryModel();
                                        model.Read(reader);
                                        items.Add(model);

                                        if (stream.Position > 0 && stream.Length > 0)
                                        {
                                            // Example: Length 1000 gives a divisor of 10, so
                                            // Position 250 reports 25. If Length is under 100 the
                                            // divisor is 0 and the division throws, which the
                                            // outer catch absorbs and ends the read.
                                            int newPercent = (int)(stream.Position / (stream.Length / 100));
                                            if (percent != newPercent)
                                            {
                                                percent = newPercent;
                                                progressEventHandler?.Invoke(null, new ProgressEventArgs(percent));
                                            }
                                        }
                                    }
                                    catch { }
                                }

                                // A final 100 is always reported if it has not been sent yet, so
                                // listeners see completion even on small files.
                                if (percent != 100)
                                {
                                    percent = 100;
                                    progressEventHandler?.Invoke(null, new ProgressEventArgs(percent));
                                }
                            }
                            catch { }
                        }
                    }
                }
                catch { }
            }

            return items;
        }

        /// <summary>
        /// Rewrites the file without its leading records: everything is read, the file is deleted,
        /// and the remaining records are appended again.
        /// </summary>
        private static bool Delete(string filePath, int count)
        {
            var writeItems = new List<LoginHistoryModel>();
            var allItems = GetRecords(filePath);
            if (Delete(filePath))
            {
                int index = 0;
                foreach (var item in allItems)
                {
                    // The first count records are dropped. Example: count 2 keeps records from
                    // position 2 onward.
                    if (index++ >= count)
                    {
                        writeItems.Add(item);
                    }
                }

                // When nothing is left to write, the deleted file counts as success.
                if (writeItems.Count <= 0 || AddRecords(filePath, writeItems))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the file is already absent; false only if deletion throws.
        /// </summary>
        private static bool Delete(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                return true;
            }
            catch { }

            return false;
        }
    }

    /// <summary>
    /// One record in the file: Id, UTC tick stamp, four length-prefixed UTF-8 strings, two enum
    /// ints, and a CR LF terminator.
    /// </summary>
    class LoginHistoryModel
    {
        public int Id { get; set; }
        public DateTime Stamp { get; set; }
        public string Domain { get; set; }
        public string User { get; set; }
        public string Host { get; set; }
        public string Identifier { get; set; }
        public LoginHistoryType Type { get; set; }
        public LoginHistoryStatus Status { get; set; }

        /// <summary>
        /// The field order here must match Read exactly; there is no version marker in the file.
        /// </summary>
        public void Write(BinaryWriter writter)
        {
            writter.Write(this.Id);
            writter.Write(this.Stamp.ToUniversalTime().Ticks);

            // Encoding.GetBytes throws on a null string, so every string property must be set
            // before a record is written.
            byte[] bytes_Domain = System.Text.Encoding.UTF8.GetBytes(this.Domain);
            writter.Write(bytes_Domain.Length);
            writter.Write(bytes_Domain);

            byte[] bytes_User = System.Text.Encoding.UTF8.GetBytes(this.User);
            writter.Write(bytes_User.Length);
            writter.Write(bytes_User);

            byte[] bytes_Host = System.Text.Encoding.UTF8.GetBytes(this.Host);
            writter.Write(bytes_Host.Length);
            writter.Write(bytes_Host);

            byte[] bytes_Identifier = System.Text.Encoding.UTF8.GetBytes(this.Identifier);
            writter.Write(bytes_Identifier.Length);
            writter.Write(bytes_Identifier);

            writter.Write((int)this.Type);
            writter.Write((int)this.Status);

            // The terminator is written as two BinaryWriter chars and read back with ReadChar;
            // both sides rely on the writer's default UTF-8 encoding.
            writter.Write('\r');
            writter.Write('\n');
            writter.Flush();
        }

        public void Read(BinaryReader reader)
        {
            this.Id = reader.ReadInt32();
            // The stamp comes back as UTC even if a local time was stored, so it compares unequal
            // in Equals until it is converted.
            this.Stamp = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            this.Domain = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
            this.User = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
            this.Host = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
            this.Identifier = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
            this.Type = (LoginHistoryType)reader.ReadInt32();
            this.Status = (LoginHistoryStatus)reader.ReadInt32();
            reader.ReadChar();
            reader.ReadChar();
        }

        /// <summary>
        /// Compares every field. GetHashCode is not overridden, so hashed collections will not
        /// group equal records.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (LoginHistoryModel)obj;

            return Id == other.Id
                && Stamp == other.Stamp
                && Domain == other.Domain
                && User == other.User
                && Host == other.Host
                && Identifier == other.Identifier
                && Type == other.Type
                && Status == other.Status;
        }
    }

    class ProgressEventArgs
    {
        public ProgressEventArgs() { }
        public ProgressEventArgs(int percent)
        {
            Percent = percent;
        }

        public int Percent { get; set; }
    }
}
