using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using FenraVia;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenraVia.Tests
{
    /// <summary>
    /// The program as a user starts it: FPrincipal run by Application.Run in a working folder made
    /// from the build output, with what its window shows read back.
    /// </summary>
    public sealed class Programa : IDisposable
    {
        public FPrincipal Form;
        private Thread fil;

        // The tests' build folder. The runner runs them in its own domain, whose base folder is
        // the runner's.
        public static readonly string CarpetaProves = Path.GetDirectoryName(typeof(Programa).Assembly.Location);

        // A working folder made from the build output, for a first start. The tests' registry is
        // their own (MONO_REGISTRY_PATH), so a first start only needs its settings wiped.
        public static string NovaCarpeta()
        {
            string origen = Path.GetFullPath(Path.Combine(CarpetaProves, "../../../../../src/bin/Debug/net48"));
            string carpeta = Path.Combine(Path.GetTempPath(), "fenravia-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            // A port pair that the program made when it was started there is not copied.
            foreach (string f in Directory.GetFiles(origen, "*", SearchOption.AllDirectories)
                .Where(fitxer => !Regex.IsMatch(Path.GetFileName(fitxer), @"^(\.CNC|COM\d)")))
            {
                string desti = Path.Combine(carpeta, f.Substring(origen.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(desti));
                File.Copy(f, desti);
            }
            // The port pair outlives the program, as a driver's ports do; it ends with the tests,
            // whether the runner unloads their domain or the process ends.
            EventHandler atura = (s, e) =>
            {
                try
                {
                    Process.GetProcessById(int.Parse(File.ReadAllLines(Path.Combine(carpeta, ".CNC7"))[0])).Kill();
                }
                catch (Exception)
                {
                }
            };
            AppDomain.CurrentDomain.ProcessExit += atura;
            AppDomain.CurrentDomain.DomainUnload += atura;
            RegistryKey software = Registry.Users.CreateSubKey(@".DEFAULT\Software");
            foreach (string clau in software.GetSubKeyNames())
            {
                software.DeleteSubKeyTree(clau);
            }
            return carpeta;
        }

        public static Programa Arrenca(string carpeta)
        {
            Environment.CurrentDirectory = carpeta;
            Programa p = new Programa();
            ManualResetEvent llest = new ManualResetEvent(false);
            p.fil = new Thread(() =>
            {
                // The pointer is kept off the windows: Mono's X11 driver has one hover timer for
                // all window threads, and the splash's thread and the window's, both under the
                // pointer at the screen's centre, would race on it as they open.
                Cursor.Position = new Point(0, 0);
                p.Form = new FPrincipal();
                p.Form.Shown += (s, e) => llest.Set();
                Application.Run(p.Form);
            });
            p.fil.SetApartmentState(ApartmentState.STA);
            p.fil.Start();
            Assert.True(llest.WaitOne(120000), "la finestra no s'ha obert");
            return p;
        }

        public T Ui<T>(Func<T> f)
        {
            return (T)Form.Invoke(f);
        }

        public void Ui(Action f)
        {
            Form.Invoke(f);
        }

        public T Camp<T>(string nom)
        {
            return Ui(() => (T)typeof(FPrincipal).GetField(nom, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(Form));
        }

        public void Crida(string metode, params object[] args)
        {
            Ui(() =>
            {
                try
                {
                    typeof(FPrincipal).GetMethod(metode, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, args);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            });
        }

        public string Log
        {
            get { return Ui(() => Camp<RichTextBox>("TB_Rebre").Text); }
        }

        public string Estat
        {
            get { return Ui(() => Camp<TextBox>("tB_Modem").Text); }
        }

        public void EsperaLog(string text, int segons = 15)
        {
            Espera(() => Log.Contains(text), segons, () => "el registre no diu \"" + text + "\":\n" + Log);
        }

        // The message is made when the wait fails, from what has arrived by then.
        public static void Espera(Func<bool> condicio, int segons, Func<string> missatge)
        {
            DateTime limit = DateTime.Now.AddSeconds(segons);
            while (!condicio())
            {
                if (DateTime.Now >= limit)
                {
                    Assert.Fail(missatge());
                }
                Thread.Sleep(100);
            }
        }

        // Chooses an item of a drop-down list as a user does: open, pick, close.
        public void Tria(string combo, string valor)
        {
            if (typeof(FPrincipal).GetMethod(combo + "_DropDown", BindingFlags.NonPublic | BindingFlags.Instance) != null)
            {
                Crida(combo + "_DropDown", Form, EventArgs.Empty);
            }
            Ui(() => Camp<ComboBox>(combo).SelectedItem = valor);
            Crida(combo + "_DropDownClosed", Form, EventArgs.Empty);
        }

        public void Tanca()
        {
            if (fil != null && fil.IsAlive)
            {
                // A call's threads still write to the window as they end: the window closes once
                // they have.
                DateTime limit = DateTime.Now.AddSeconds(30);
                while (DateTime.Now < limit && !(Ui(() => Form.modemMode == FPrincipal.ModemModeType.comanda) && Camp<Thread>("th") == null
                    && Camp<Thread>("th2") == null && Camp<Thread>("th3") == null && Camp<Thread>("thCom") == null))
                {
                    Thread.Sleep(100);
                }
                Thread.Sleep(500);
                Ui(() => Form.Close());
                fil.Join(30000);
            }
        }

        public void Dispose()
        {
            Tanca();
        }
    }
}
