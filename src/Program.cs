/*
 * Starts the program by running the FPrincipal window's message loop on a single-threaded
 * apartment thread.
 */
using System;
using System.Windows.Forms;

namespace FenraVia
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new FPrincipal());
        }
    }
}
