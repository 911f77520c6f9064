/*
 * Runs a helper executable under mono as a child process in a given working folder and gathers its
 * standard output and error lines into one shared buffer. The constructor waits until that buffer
 * contains "preparado". Espera hands a condition on the buffer, a timeout in seconds and a
 * failure-message builder to Programa.Espera. Sms writes lines to the child's input, and Dispose
 * ends it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace FenraVia.Tests
{
    /// <summary>
    /// The relay unit's stand-in (stubs/unitat), or another stand-in of stubs/, run in the
    /// program's working folder.
    /// </summary>
    public sealed class Unitat : IDisposable
    {
        private readonly Process proces;
        /// <summary>
        /// Both asynchronous output handlers append here, so every read and write takes the lock on
        /// this builder.
        /// </summary>
        private readonly StringBuilder sortida = new StringBuilder();

        public Unitat(string carpeta, string args, string exe = "Unitat.exe")
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(Programa.CarpetaProves, exe) + " " + args)
            {
                UseShellExecute = false,
                WorkingDirectory = carpeta,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            proces = Process.Start(info);
            DataReceivedEventHandler llegeix = (s, e) =>
            {
                lock (sortida)
                {
                    sortida.AppendLine(e.Data);
                }
            };
            proces.OutputDataReceived += llegeix;
            proces.ErrorDataReceived += llegeix;
            proces.BeginOutputReadLine();
            proces.BeginErrorReadLine();
            Espera("preparado");
        }

        public string Sortida
        {
            get
            {
                lock (sortida)
                {
                    return sortida.ToString();
                }
            }
        }

        public void Espera(string text, int segons = 15)
        {
            // The buffer is cumulative, so text printed before this call also matches. The message
            // adds the exit code if the process has ended.
            Programa.Espera(() => Sortida.Contains(text), segons, () => "la unitat no diu \"" + text + "\"" + (proces.HasExited ? " (ha acabat: " + proces.ExitCode + ")" : "") + ":\n" + Sortida);
        }

        // A line on its standard input: an SMS to the unit.
        public void Sms(string text)
        {
            proces.StandardInput.WriteLine(text);
        }

        public void Dispose()
        {
            proces.StandardInput.Close();
            // Closing input marks its end for the child. If the child has not exited within 5000
            // ms, it is killed and then awaited.
            if (!proces.WaitForExit(5000))
            {
                proces.Kill();
                proces.WaitForExit();
            }
        }
    }
}
