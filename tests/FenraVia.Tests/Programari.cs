using System;
using System.IO;
using System.Text;
using System.Threading;

namespace FenraVia.Tests
{
    /// <summary>
    /// The alarm panel's programming software, played on the port pair's A end (or on any
    /// pseudo-terminal link): what it sends, and all that it has received.
    /// </summary>
    public sealed class Programari : IDisposable
    {
        private static readonly Encoding codi = Encoding.GetEncoding(1252);
        private readonly FileStream entrada, sortida;
        private readonly StringBuilder rebut = new StringBuilder();

        public Programari(string cami)
        {
            entrada = new FileStream(cami, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            sortida = new FileStream(cami, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            new Thread(Llegeix) { IsBackground = true }.Start();
        }

        private void Llegeix()
        {
            byte[] b = new byte[4096];
            try
            {
                int n;
                while ((n = entrada.Read(b, 0, b.Length)) > 0)
                {
                    lock (rebut)
                    {
                        rebut.Append(codi.GetString(b, 0, n));
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Closed here and not in Dispose: Mono restarts a read that a signal interrupts on
                // the same descriptor number, which a close during the read hands to another file.
                entrada.Dispose();
            }
        }

        public void Envia(string text)
        {
            Envia(codi.GetBytes(text));
        }

        public void Envia(byte[] dades)
        {
            sortida.Write(dades, 0, dades.Length);
            sortida.Flush();
        }

        public string Rebut
        {
            get
            {
                lock (rebut)
                {
                    return rebut.ToString();
                }
            }
        }

        public void Buida()
        {
            lock (rebut)
            {
                rebut.Clear();
            }
        }

        // Waits for the text among what has arrived, and returns all that has arrived.
        public string Espera(string text, int segons = 10)
        {
            Programa.Espera(() => Rebut.Contains(text), segons, () => "no ha arribat \"" + text + "\", sinó: \"" + Rebut + "\"");
            return Rebut;
        }

        public void Dispose()
        {
            sortida.Dispose();
        }
    }
}
