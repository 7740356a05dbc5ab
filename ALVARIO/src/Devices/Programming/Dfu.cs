/*
 * Flashes a firmware file by running dfu-util.exe from the assembly's directory with the device's
 * VID:PID, collecting its stderr lines into a report. The process runs with redirected streams and
 * is awaited through its Exited event, raced against a timeout; a timeout kills it. Every path,
 * including a start failure or an exception, returns a DfuResult rather than throwing. Success is
 * true only for exit code zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ALVARIO.Devices.Programming
{
    class Dfu
    {
        /// <summary>
        /// Flashes firmware into the device in DFU mode and returns its result.
        /// </summary>
        /// <param name="vid">Device Vendor ID (e.g. "2047")</param>
        /// <param name="pid">Device Product ID (e.g. "0E66")</param>
        /// <param name="filePath">Firmware file path (.bin, .hex, .dfu)</param>
        /// <param name="timeoutMs">Timeout in millisecond</param>
        /// <returns>Flashing result (success, report info array)</returns>
        public static async Task<DfuResult> FlashDfuAsync(
            string vid,
            string pid,
            string filePath,
            int timeoutMs = 120_000
            )
        {
            // Written by the stderr callback on a thread-pool thread, so the callback and timeout
            // additions take lockObj.
            var reportList = new List<string>();
            var lockObj = new object();

            try
            {
                var dfuPath = "dfu-util.exe";
                // HexOnly strips non-hex characters, so "20:47" becomes "2047". Quotes are removed
                // from the path so it cannot close the quoted argument early. The -s value with
                // :leave is passed to dfu-util unchanged.
                var dfuArgs = $"-d 0x{HexOnly(vid)}:0x{HexOnly(pid)} -D \"{filePath?.Replace("\"", string.Empty)}\" -s 0x08002000:leave";

                var psi = new ProcessStartInfo
                {
                    FileName = dfuPath,
                    Arguments = dfuArgs,
                    WorkingDirectory = AssemblyDirectory,
                    UseShellExecute = false,
                    CreateNoWindow = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = Encoding.UTF8,
                    StandardErrorEncoding = Encoding.UTF8
                };

                using (var process = new Process { StartInfo = psi, EnableRaisingEvents = true })
                {
                    // Standard output is drained but not used
                    process.OutputDataReceived += (_, e) => { };

                    // Read errors and exceptions
                    process.ErrorDataReceived += (_, e) =>
                    {
                        if (e.Data != null)
                        {
                            lock (lockObj)
                            {
                                reportList.Add(e.Data);
                            }
                        }
                    };

                    if (!process.Start())
                    {
                        reportList.Add("Failed to start dfu-util process.");
                        return new DfuResult
                        {
                            Success = false,
                            Report = reportList,
                        };
                    }

                    // Asynchronous reads can only begin after Start. Draining stdout as well keeps
                    // its pipe from filling and stalling the child process.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    process.StandardInput.Close();

                    // Timeout with waiting
                    var tcs = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
                    // RunContinuationsAsynchronously keeps the awaiting code off the thread that
                    // raises Exited. TrySetResult tolerates the result being set more than once.
                    process.Exited += (_, __) => tcs.TrySetResult(process.ExitCode);

                    // Whichever task finishes first wins. With the default 120000 ms, a flash
                    // running longer than two minutes is reported as failed.
                    var completed = await Task.WhenAny(tcs.Task, Task.Delay(timeoutMs)).ConfigureAwait(false);
                    if (completed != tcs.Task)
                    {
                        // Timeout – kill proces
                        try { process.Kill(); } catch { /*swallow exception*/ }
                        
                        lock (lockObj) 
                        { 
                            reportList.Add($"Timeout po {timeoutMs} ms."); 
                        }

                        return new DfuResult
                        {
                            Success = false,
                            Report = reportList,
                        };
                    }

                    // The task has already completed here, so this await only reads the exit code.
                    int exitCode = await tcs.Task.ConfigureAwait(false);
                    // Allow reading leftover output from process
                    process.WaitForExit();
                    // Just in case one of these hangs
                    try { process.CancelOutputRead(); } catch { /*swallow exception*/ }
                    try { process.CancelErrorRead(); } catch { /*swallow exception*/ }

                    return new DfuResult
                    {
                        Success = (exitCode == 0),
                        Report = reportList,
                    };
                }
            }
            catch (Exception ex)
            {
                // Covers failures such as Start not finding dfu-util.exe, and keeps any stderr
                // lines already collected.
                reportList.Add("Exception: " + ex.Message);
                return new DfuResult
                {
                    Success = false,
                    Report = reportList,
                };
            }
        }

        private static string HexOnly(string value)
        {
            // Keeps only characters that Uri.IsHexDigit accepts, so "0x0E66" becomes "00E66". A
            // null value passes through and prints as empty in the interpolated argument string.
            return value == null ? null : new string(value.Where(Uri.IsHexDigit).ToArray());
        }

        /// <summary>
        /// Decodes the escaped code base URI of the executing assembly into a local path and
        /// returns its folder, which serves as dfu-util's working directory.
        /// </summary>
        private static string AssemblyDirectory
        {
            get
            {
                string codeBase = Assembly.GetExecutingAssembly().EscapedCodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// Report is the same list the process callbacks wrote into, in arrival order.
        /// </summary>
        public class DfuResult
        {
            public bool Success { get; set; }
            public IList<string> Report { get; set; }
        }
    }
}
