// Stand-in for setupc.exe, the setup tool of the virtual port-pair driver, which this machine
// lacks. "install N * *" creates the pair CNCAN/CNCBN for real, as two linked pseudo-terminals
// (socat) that outlive this tool; "change CNCxN PortName=COMm" gives a port its name, a link COMm
// in the working folder; "list" shows the ports of the pairs that are alive. Each port is one
// line such as "       CNCA7 PortName=COM1", ending in "\n".
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Setupc
{
    static class Program
    {
        [DllImport("libc", SetLastError = true)] private static extern int symlink(string target, string link);

        // The state of pair N is the file .CNCN: socat's pid, the name of A, the name of B.
        static string[] Parell(string n)
        {
            string fitxer = ".CNC" + n;
            if (!File.Exists(fitxer))
            {
                return null;
            }
            string[] estat = File.ReadAllLines(fitxer);
            if (!Directory.Exists("/proc/" + estat[0]) || !File.Exists(".CNCA" + n))
            {
                return null;
            }
            return estat;
        }

        static string Ports(string n, string[] estat)
        {
            return "       CNCA" + n + " PortName=" + estat[1] + "\n" + "       CNCB" + n + " PortName=" + estat[2] + "\n";
        }

        static int Main(string[] args)
        {
            string ordre = args.Length > 0 ? args[0] : "";
            if (ordre == "list")
            {
                foreach (string fitxer in Directory.GetFiles(".", ".CNC*"))
                {
                    string n = Path.GetFileName(fitxer).Substring(4);
                    string[] estat = n.StartsWith("A") || n.StartsWith("B") ? null : Parell(n);
                    if (estat != null)
                    {
                        Console.Write(Ports(n, estat));
                    }
                }
                return 0;
            }
            if (ordre == "install" && args.Length > 1)
            {
                string n = args[1];
                string[] estat = Parell(n);
                if (estat == null)
                {
                    Process sh = Process.Start(new ProcessStartInfo("/bin/sh",
                        "-c \"setsid socat pty,raw,echo=0,link=.CNCA" + n + " pty,raw,echo=0,link=.CNCB" + n + " </dev/null >/dev/null 2>&1 & echo $!\"")
                        { UseShellExecute = false, RedirectStandardOutput = true });
                    string pid = sh.StandardOutput.ReadToEnd().Trim();
                    sh.WaitForExit();
                    estat = new string[] { pid, "", "" };
                    File.WriteAllLines(".CNC" + n, estat);
                    for (int i = 0; i < 50 && !(File.Exists(".CNCA" + n) && File.Exists(".CNCB" + n)); i++)
                    {
                        Thread.Sleep(100);
                    }
                    if (Parell(n) == null)
                    {
                        Console.Error.WriteLine("No se ha podido crear el par " + n);
                        return 1;
                    }
                }
                Console.Write(Ports(n, estat));
                return 0;
            }
            if (ordre == "change" && args.Length > 2 && args[1].Length > 4 && args[2].StartsWith("PortName="))
            {
                string port = args[1];
                string n = port.Substring(4);
                string[] estat = Parell(n);
                int costat = port.StartsWith("CNCA") ? 1 : port.StartsWith("CNCB") ? 2 : 0;
                if (estat == null || costat == 0)
                {
                    Console.Error.WriteLine("No existe el puerto " + port);
                    return 1;
                }
                string nom = args[2].Substring("PortName=".Length);
                if (estat[costat] != "")
                {
                    File.Delete(estat[costat]);
                }
                if (nom != "")
                {
                    File.Delete(nom);
                    symlink("." + port, nom);
                }
                estat[costat] = nom;
                File.WriteAllLines(".CNC" + n, estat);
                Console.Write(Ports(n, estat));
                return 0;
            }
            Console.Error.WriteLine("Uso: setupc list | install N * * | change CNCxN PortName=COMn");
            return 1;
        }
    }
}
