// Stand-in for the public-IP web service that GetExternalIp asks, which this machine cannot
// reach. Point the http_proxy setting at it (Mono's WebClient honours it):
//   mono IpPublica.exe PORT      then      http_proxy=http://127.0.0.1:PORT
// Every request gets a page with the caller's address between "Address:" and "</body>".
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IpPublica
{
    static class Program
    {
        static void Main(string[] args)
        {
            TcpListener servidor = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            servidor.Start();
            Console.WriteLine("Servicio de IP pública en 127.0.0.1:" + args[0] + " preparado");
            new Thread(() => { Console.In.ReadToEnd(); Environment.Exit(0); }) { IsBackground = true }.Start();
            while (true)
            {
                using (TcpClient client = servidor.AcceptTcpClient())
                {
                    NetworkStream flux = client.GetStream();
                    StreamReader lector = new StreamReader(flux, Encoding.ASCII);
                    string linia = lector.ReadLine();
                    Console.WriteLine(linia);
                    while (!string.IsNullOrEmpty(linia))
                    {
                        linia = lector.ReadLine();
                    }
                    string adreca = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
                    string pagina = "<html><head><title>Current IP Check</title></head><body>Current IP Address: " + adreca + "</body></html>";
                    byte[] resposta = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + pagina.Length + "\r\nConnection: close\r\n\r\n" + pagina);
                    flux.Write(resposta, 0, resposta.Length);
                }
            }
        }
    }
}
