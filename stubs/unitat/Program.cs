// Stand-in for the relay unit, a device this machine lacks, with a panel stand-in behind it that
// sends back each chunk of data it gets, 100 ms later; in "gprs" mode also for the alarm receiving centre.
//   mono Unitat.exe serie COMn [idle-seconds]
//     offers the serial port COMn (a pseudo-terminal whose link COMn is made in the working folder)
//   mono Unitat.exe gprs centre-port subscriber identifier centre-code access-code [idle-seconds] [delay-seconds]
//     the centre listens on 127.0.0.1:centre-port; a request it accepts is passed to the unit after
//     delay-seconds (2 by default), and the unit then sends its hello to the ip and port asked for.
//     A line typed on the standard input is an SMS to the unit.
// What it receives and sends is written to the standard output. It ends when its standard input
// closes.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Unitat
{
    class Unitat
    {
        // The hello line by which FPrincipal recognises the unit's version 9.
        const string Salutacio = "TalvaZo Ver 9";
        static readonly Encoding bytes = Encoding.GetEncoding(28591);

        Action<byte[]> envia;
        readonly object pany = new object();
        readonly int inactiu;
        bool connectada, dades, remota, esperaCfg, udp;
        DateTime darrera = DateTime.Now;
        string linia = "";

        Unitat(int inactiu)
        {
            this.inactiu = inactiu;
            new Thread(Vigila) { IsBackground = true }.Start();
        }

        static void Log(string text)
        {
            Console.WriteLine(text.Replace("\r", "\\r"));
        }

        void Envia(string text)
        {
            Log(">> " + text);
            envia(bytes.GetBytes(text));
        }

        void Rep(byte[] b, int n)
        {
            lock (pany)
            {
                darrera = DateTime.Now;
                string text = bytes.GetString(b, 0, n);
                if (dades)
                {
                    // The escape is recognised from the chunk's text alone, with no guard time of
                    // silence checked around it, and nothing is sent back. A standard AT modem
                    // needs a pause before and after "+++" and then answers OK.
                    if (text.TrimEnd('\r') == "+++")
                    {
                        Log("<< +++");
                        dades = false;
                        return;
                    }
                    Log("<< dades " + BitConverter.ToString(b, 0, n));
                    Thread.Sleep(100); // the panel's time to answer
                    byte[] resposta = new byte[n];
                    Array.Copy(b, resposta, n);
                    envia(resposta);
                    return;
                }
                linia += text;
                int r;
                while ((r = linia.IndexOf('\r')) >= 0)
                {
                    string ordre = linia.Substring(0, r).Trim('\n', ' ', '\0');
                    linia = linia.Substring(r + 1);
                    if (ordre != "")
                    {
                        Ordre(ordre);
                    }
                }
            }
        }

        void Ordre(string ordre)
        {
            Log("<< " + ordre);
            string o = ordre.ToUpper();
            if (o == "SC+STRA")
            {
                remota = !connectada;
            }
            else if (o.StartsWith("SC+CFG:") && esperaCfg)
            {
                esperaCfg = false;
                Envia("CONNECC\r");
                dades = true;
            }
            else if (o.StartsWith("ATD") && !connectada)
            {
                connectada = true;
                new Thread(Truca) { IsBackground = true }.Start();
            }
            else if (o.StartsWith("ATH"))
            {
                Envia(connectada ? "NO CARRIER\r" : "OK\r");
                Penja();
            }
            else if (o.StartsWith("AT") && !o.StartsWith("ATN"))
            {
                Envia("OK\r");
            }
        }

        // ATN (the second call of a double call) comes during the ring and does not drop the call.
        void Truca()
        {
            Thread.Sleep(1000); // the unit dials the panel's line
            Envia("RING\r");
            Thread.Sleep(1000);
            lock (pany)
            {
                if (!connectada)
                {
                    return;
                }
                Envia("CONNECT\r");
                darrera = DateTime.Now;
                if (remota && !udp)
                {
                    Thread.Sleep(200);
                    Envia(Salutacio + "\r");
                    esperaCfg = true;
                }
                else
                {
                    dades = true;
                }
            }
        }

        void Penja()
        {
            connectada = dades = remota = esperaCfg = false;
        }

        void Vigila()
        {
            while (true)
            {
                Thread.Sleep(200);
                lock (pany)
                {
                    if (connectada && inactiu > 0 && DateTime.Now - darrera > TimeSpan.FromSeconds(inactiu))
                    {
                        Log("sin datos durante " + inactiu + " s");
                        Envia("NO CARRIER\r");
                        Penja();
                    }
                }
            }
        }

        static int Enter(string[] args, int i, int perDefecte)
        {
            return args.Length > i ? int.Parse(args[i]) : perDefecte;
        }

        static int Main(string[] args)
        {
            if (args.Length >= 2 && args[0] == "serie")
            {
                return Serie(args[1], Enter(args, 2, 0));
            }
            if (args.Length >= 6 && args[0] == "gprs")
            {
                return Gprs(int.Parse(args[1]), args[2], args[3], args[4], args[5], Enter(args, 6, 0), Enter(args, 7, 2));
            }
            Console.Error.WriteLine("Uso: Unitat.exe serie COMn [segundos] | gprs puerto-centro abonado identificador código-centro código-acceso [segundos] [retardo]");
            return 1;
        }

        static int Serie(string port, int inactiu)
        {
            string intern = ".unitat-" + port;
            Process socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + port + " pty,raw,echo=0,link=" + intern) { UseShellExecute = false });
            for (int i = 0; i < 50 && !(File.Exists(port) && File.Exists(intern)); i++)
            {
                Thread.Sleep(100);
            }
            FileStream entrada = new FileStream(intern, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            FileStream sortida = new FileStream(intern, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            Unitat unitat = new Unitat(inactiu);
            unitat.envia = b => { sortida.Write(b, 0, b.Length); sortida.Flush(); };
            new Thread(() =>
            {
                byte[] b = new byte[4096];
                int n;
                try
                {
                    while ((n = entrada.Read(b, 0, b.Length)) > 0)
                    {
                        unitat.Rep(b, n);
                    }
                }
                catch (IOException)
                {
                    // the pseudo-terminal is gone
                }
            }) { IsBackground = true }.Start();
            Log("Puerto " + port + " preparado");
            Console.In.ReadToEnd();
            socat.Kill();
            return 0;
        }

        static int Gprs(int portCentre, string abonat, string identificador, string codiCentre, string codiAcces, int inactiu, int retard)
        {
            Unitat unitat = new Unitat(inactiu) { udp = true };
            UdpClient socol = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            IPEndPoint desti = null;
            unitat.envia = b => socol.Send(b, b.Length, desti);
            // The unit connects to the ip and port that it is given and says hello, with no call up.
            Action<string, int> connecta = (ip, port) =>
            {
                lock (unitat.pany)
                {
                    unitat.Penja();
                }
                desti = new IPEndPoint(IPAddress.Parse(ip), port);
                Log("Conectando a " + desti);
                unitat.Envia(Salutacio + ":" + abonat + "," + identificador);
            };
            new Thread(() =>
            {
                while (true)
                {
                    IPEndPoint de = null;
                    byte[] b = socol.Receive(ref de);
                    if (de.Equals(desti))
                    {
                        unitat.Rep(b, b.Length);
                    }
                }
            }) { IsBackground = true }.Start();

            // The centre: "Connex=subscriber,identifier,ip,port,code" and "Anul.la=subscriber,identifier".
            UdpClient centre = new UdpClient(new IPEndPoint(IPAddress.Loopback, portCentre));
            string estat = "";   // "", "pendent" (not yet passed to the unit) or "passada"
            int peticio = 0;
            new Thread(() =>
            {
                while (true)
                {
                    IPEndPoint de = null;
                    string missatge = Encoding.ASCII.GetString(centre.Receive(ref de));
                    Log("centro << " + missatge);
                    string[] camps = missatge.Substring(missatge.IndexOf('=') + 1).Split(',');
                    string resposta;
                    if (camps[0] != abonat)
                    {
                        resposta = missatge.StartsWith("Connex=") ? "abX" : "anX";
                    }
                    else if (missatge.StartsWith("Connex=") && camps.Length == 5)
                    {
                        if (camps[4] != codiCentre)
                        {
                            resposta = "coN";
                        }
                        else if (estat == "pendent")
                        {
                            resposta = "coR";
                        }
                        else
                        {
                            resposta = "OK,60\r";
                            estat = "pendent";
                            int aquesta = ++peticio;
                            string ip = camps[2];
                            int port = int.Parse(camps[3]);
                            new Thread(() =>
                            {
                                Thread.Sleep(retard * 1000);
                                if (estat == "pendent" && aquesta == peticio)
                                {
                                    estat = "passada";
                                    connecta(ip, port);
                                }
                            }) { IsBackground = true }.Start();
                        }
                    }
                    else if (estat == "pendent")
                    {
                        resposta = "anC";
                        estat = "";
                    }
                    else
                    {
                        resposta = estat == "passada" ? "anB" : "anN";
                        estat = "";
                    }
                    Log("centro >> " + resposta);
                    byte[] r = Encoding.ASCII.GetBytes(resposta);
                    centre.Send(r, r.Length, de);
                }
            }) { IsBackground = true }.Start();

            Log("Centro en 127.0.0.1:" + portCentre + " preparado");
            // An SMS: *access-code*ipbidi="ip",port
            string sms;
            while ((sms = Console.ReadLine()) != null)
            {
                Match m = Regex.Match(sms, "^\\*([0-9A-Fa-f]*)\\*ipbidi=\"([0-9.]+)\",([0-9]+)");
                if (!m.Success || m.Groups[1].Value != codiAcces)
                {
                    Log("SMS rechazado: " + sms);
                    continue;
                }
                connecta(m.Groups[2].Value, int.Parse(m.Groups[3].Value));
            }
            return 0;
        }
    }
}
