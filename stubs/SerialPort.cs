// Stand-in for System.IO.Ports.SerialPort, compiled into the program when it is built off Windows
// (Mono's SerialPort cannot open a pseudo-terminal and never raises DataReceived). A port named
// COMn is the file COMn in the working folder: the link of a pseudo-terminal. Only the members
// that FPrincipal uses; DtrEnable, RtsEnable, Handshake and the buffer sizes are only kept.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.IO.Ports
{
    public class SerialPort : Component
    {
        public const int InfiniteTimeout = -1;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int poll(ref PollFd fds, uint nfds, int timeout);
        private const int O_RDWR = 2, O_NOCTTY = 0x100;

        private volatile int fd = -1;
        private readonly Queue<byte> rebuts = new Queue<byte>();
        private readonly AutoResetEvent arribat = new AutoResetEvent(false);
        private readonly object escriptura = new object();
        private Thread lector;

        public SerialPort()
        {
        }
        public SerialPort(IContainer container)
        {
            container.Add(this);
        }

        public string PortName { get; set; } = "COM1";
        /// <summary>
        /// This stub only stores the speed and sets no line speed, unlike the library.
        /// </summary>
        public int BaudRate { get; set; } = 9600;
        public Encoding Encoding { get; set; } = Encoding.ASCII;
        public int ReadTimeout { get; set; } = InfiniteTimeout;
        public int WriteTimeout { get; set; } = InfiniteTimeout;
        public bool DtrEnable { get; set; }
        public bool RtsEnable { get; set; }
        public Handshake Handshake { get; set; }
        public int ReadBufferSize { get; set; } = 4096;
        public int WriteBufferSize { get; set; } = 2048;
        public bool IsOpen
        {
            get { return fd >= 0; }
        }

        public event SerialDataReceivedEventHandler DataReceived;
#pragma warning disable 67 // a pseudo-terminal reports no line errors
        public event SerialErrorReceivedEventHandler ErrorReceived;
#pragma warning restore 67

        /// <summary>
        /// This stub lists the files named COM followed by digits in the working folder, where
        /// System.IO.Ports lists the serial ports of the machine.
        /// </summary>
        public static string[] GetPortNames()
        {
            return Directory.GetFiles(Directory.GetCurrentDirectory())
                .Where(f => File.Exists(f) && Regex.IsMatch(Path.GetFileName(f), @"^COM\d+$"))
                .Select(Path.GetFileName).ToArray();
        }

        public void Open()
        {
            if (IsOpen)
            {
                throw new InvalidOperationException("El puerto ya está abierto");
            }
            int f = open(Path.Combine(Directory.GetCurrentDirectory(), PortName), O_RDWR | O_NOCTTY);
            if (f < 0)
            {
                throw new IOException("No existe el puerto " + PortName);
            }
            fd = f;
            lector = new Thread(Llegeix) { IsBackground = true };
            lector.Start();
            new Thread(() => Avisa(f)) { IsBackground = true }.Start();
        }

        public void Close()
        {
            // Taken under the writers' lock, so that no write goes to the number once it is closed
            // and perhaps given to another file.
            int f;
            lock (escriptura)
            {
                f = fd;
                fd = -1;
            }
            if (f < 0)
            {
                return;
            }
            if (lector != Thread.CurrentThread)
            {
                lector.Join();
            }
            close(f);
            lock (rebuts)
            {
                rebuts.Clear();
                Monitor.PulseAll(rebuts);
            }
            arribat.Set();
        }

        protected override void Dispose(bool disposing)
        {
            Close();
            base.Dispose(disposing);
        }

        // Reads the pseudo-terminal into the port's buffer on a thread of its own.
        private void Llegeix()
        {
            int f = fd;
            byte[] buf = new byte[4096];
            while (fd == f)
            {
                PollFd p = new PollFd { fd = f, events = 1 };
                if (poll(ref p, 1, 100) <= 0)
                {
                    continue;
                }
                long n = (p.revents & 1) != 0 ? (long)read(f, buf, (IntPtr)buf.Length) : 0;
                if (n <= 0)
                {
                    Thread.Sleep(100); // the other end is gone
                    continue;
                }
                lock (rebuts)
                {
                    for (int i = 0; i < n; i++)
                    {
                        rebuts.Enqueue(buf[i]);
                    }
                    Monitor.PulseAll(rebuts);
                }
                arribat.Set();
            }
        }

        // Raises DataReceived whenever bytes have arrived.
        private void Avisa(int f)
        {
            while (fd == f)
            {
                arribat.WaitOne();
                SerialDataReceivedEventHandler h = DataReceived;
                if (fd == f && h != null && BytesToRead > 0)
                {
                    // The handler gets null event args here, whereas the library passes a
                    // SerialDataReceivedEventArgs that carries its EventType.
                    h(this, null);
                }
            }
        }

        /// <summary>
        /// This is private in the stub, while the library's BytesToRead is public.
        /// </summary>
        private int BytesToRead
        {
            get
            {
                lock (rebuts)
                {
                    return rebuts.Count;
                }
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            lock (rebuts)
            {
                DateTime limit = DateTime.Now.AddMilliseconds(ReadTimeout);
                while (rebuts.Count == 0)
                {
                    if (!IsOpen)
                    {
                        // On a closed port the library's Read throws InvalidOperationException.
                        // This stub throws ObjectDisposedException instead, and only when no bytes
                        // are buffered.
                        throw new ObjectDisposedException(PortName, "El puerto está cerrado");
                    }
                    int resta = ReadTimeout < 0 ? Timeout.Infinite : (int)Math.Max(0, (limit - DateTime.Now).TotalMilliseconds);
                    if (ReadTimeout >= 0 && resta == 0 || !Monitor.Wait(rebuts, resta))
                    {
                        throw new TimeoutException("Se ha excedido el tiempo de lectura de " + PortName);
                    }
                }
                int n = 0;
                while (n < count && rebuts.Count > 0)
                {
                    buffer[offset + n++] = rebuts.Dequeue();
                }
                return n;
            }
        }

        public string ReadExisting()
        {
            if (!IsOpen)
            {
                throw new InvalidOperationException("El puerto está cerrado");
            }
            lock (rebuts)
            {
                byte[] b = rebuts.ToArray();
                rebuts.Clear();
                return Encoding.GetString(b);
            }
        }

        public void Write(string text)
        {
            byte[] b = Encoding.GetBytes(text);
            Write(b, 0, b.Length);
        }

        /// <summary>
        /// This stub makes no argument checks and ignores WriteTimeout. The library throws on a
        /// null buffer or a bad offset and count, and throws TimeoutException once WriteTimeout
        /// passes.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            byte[] b = new byte[count];
            Array.Copy(buffer, offset, b, 0, count);
            lock (escriptura)
            {
                if (fd < 0)
                {
                    throw new InvalidOperationException("El puerto está cerrado");
                }
                while (b.Length > 0)
                {
                    long n = (long)write(fd, b, (IntPtr)b.Length);
                    if (n < 0)
                    {
                        throw new IOException("Error de escritura en " + PortName + ": " + Marshal.GetLastWin32Error());
                    }
                    b = b.Skip((int)n).ToArray();
                }
            }
        }
    }
}
