/*
 * Asynchronous helpers for writing a whole file, reading a whole file, and reading one fixed-size
 * block of a file. Each opens its own FileStream with asynchronous I/O and a 4096-byte buffer, and
 * disposes it before returning.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace ALVARIO.Utils
{
    internal class FileExtensions
    {
        public static async Task WriteFileAsync(string filePath, byte[] data)
        {
            // FileMode.Create replaces any existing file. FileShare.None keeps other openers out
            // until the write has finished.
            using (FileStream sourceStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
            {
                await sourceStream.WriteAsync(data, 0, data.Length);
            };
        }

        public static async Task<byte[]> ReadFileAsync(string filePath)
        {
            using (FileStream sourceStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true))
            {
                byte[] result = new byte[0];
                byte[] buffer = new byte[1 * 1024 * 1024];
                int numRead;

                // Reads in 1 MiB chunks and grows the result by each chunk read, so the returned
                // array always holds exactly the file's bytes. An empty file gives an empty array.
                while ((numRead = await sourceStream.ReadAsync(buffer, 0, buffer.Length)) != 0)
                {
                    Array.Resize(ref result, result.Length + numRead);
                    Array.Copy(buffer, 0, result, result.Length - numRead, numRead);
                }

                return result;
            };
        }

        public static async Task<byte[]> ReadFileBlockAsync(string filePath, int block, int blockSize)
        {
            using (FileStream sourceStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true))
            {
                byte[] buffer = new byte[blockSize];

                // The offset is block times blockSize: block 2 with size 1024 starts at byte 2048.
                sourceStream.Seek(block * blockSize, SeekOrigin.Begin);

                // A single read is done, so the result can be shorter than blockSize. Near the end
                // of a 2500-byte file, block 2 of 1024 returns at most 452 bytes; a block past the
                // end returns an empty array.
                int numRead = await sourceStream.ReadAsync(buffer, 0, buffer.Length);

                byte[] result = new byte[numRead];

                Array.Copy(buffer, 0, result, 0, numRead);

                return result;
            };
        }
    }
}
