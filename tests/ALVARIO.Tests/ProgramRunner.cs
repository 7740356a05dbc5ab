using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ALVARIO.Tests
{
    /// <summary>Starts a built program under Mono, the way the README starts it, and collects what it prints.</summary>
    internal static class ProgramRunner
    {
        // The code base, not Location: the test runner shadow-copies the test assembly.
        public static string BinDirectory => Path.GetDirectoryName(new Uri(typeof(ProgramRunner).Assembly.CodeBase).LocalPath);

        /// <summary>Copies the named files from bin/ into a new temporary folder.</summary>
        public static string CopyToTempFolder(params string[] files)
        {
            var dir = Path.Combine(Path.GetTempPath(), "alvario-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (var f in files)
                File.Copy(Path.Combine(BinDirectory, f), Path.Combine(dir, f));
            return dir;
        }

        /// <summary>Compiles a small program (its source: one class with Main) into exe.</summary>
        public static void Compile(string exe, string source)
        {
            var compiled = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                new System.CodeDom.Compiler.CompilerParameters(new[] { "System.dll" }, exe) { GenerateExecutable = true }, source);
            if (compiled.Errors.HasErrors)
                throw new InvalidOperationException(string.Join("\n", compiled.Errors.Cast<System.CodeDom.Compiler.CompilerError>()));
        }

        /// <param name="environment">Variables to set for the program besides those it inherits (a registry folder of its own).</param>
        /// <param name="standardError">Whether what the program writes to standard error (Mono's own warnings too) follows its output.</param>
        public static string Run(string exe, string workingDirectory, string args = "", int timeoutMs = 60000, System.Collections.Generic.IDictionary<string, string> environment = null, bool standardError = true)
        {
            var psi = new ProcessStartInfo("mono", $"\"{exe}\" {args}")
            {
                WorkingDirectory = workingDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (environment != null)
                foreach (var variable in environment)
                    psi.EnvironmentVariables[variable.Key] = variable.Value;
            using (var p = Process.Start(psi))
            {
                p.StandardInput.Write("\n");
                p.StandardInput.Close();
                var output = p.StandardOutput.ReadToEndAsync();
                var error = p.StandardError.ReadToEndAsync();
                if (!p.WaitForExit(timeoutMs))
                {
                    p.Kill();
                    throw new TimeoutException(exe + " did not end: " + output.Result);
                }
                return output.Result + (standardError ? error.Result : "");
            }
        }
    }
}
