/*
 * Starts the program through Programa in a working folder from NovaCarpeta. It then checks the
 * serial port choice, the Hayes AT replies and the panel types, reading the log, the status box
 * and the bytes that reach Programari on the chosen port. Two tests start the program a second
 * time in the same folder to show that a choice is kept.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FenraVia.Tests
{
    public class ModemTests
    {
        /// <summary>
        /// Reads the list's items on the window's thread, as strings.
        /// </summary>
        private static string[] Items(Programa p, string combo)
        {
            return p.Ui(() => p.Camp<ComboBox>(combo).Items.Cast<object>().Select(o => o.ToString()).ToArray());
        }

        [Fact]
        public void PrimeraArrencada_CreaElParellIObreCOM11_IElPortTriatDonaNomAlCostatA()
        {
            string carpeta = Programa.NovaCarpeta();
            using (Programa p = Programa.Arrenca(carpeta))
            {
                p.EsperaLog("Puerto de comunicación incializado correctamente");
                Assert.Contains("Puerto de comunicación conectado", p.Log);
                Assert.Equal("Desconectado", p.Estat);
                // A first start leaves a COM11 file in the working folder, and that name is then
                // kept out of the offered ports.
                Assert.True(File.Exists(Path.Combine(carpeta, "COM11")));
                Assert.Equal("", p.Ui(() => p.Camp<ComboBox>("CB_portSerie").Text));

                // Choosing COM3 offers 28 names and creates a COM3 file in the folder, the end the
                // software opens.
                p.Tria("CB_portSerie", "COM3");
                string[] oferts = Items(p, "CB_portSerie");
                Assert.Equal(28, oferts.Length);
                Assert.DoesNotContain("COM11", oferts);
                p.EsperaLog("Puerto serie conectado :    COM3");
                Assert.True(File.Exists(Path.Combine(carpeta, "COM3")));
            }
            // Started again in the same folder, the program shows the port chosen before, and
            // clearing the choice is logged.
            using (Programa p = Programa.Arrenca(carpeta))
            {
                p.EsperaLog("Puerto de comunicación incializado correctamente");
                Assert.Equal("COM3", p.Ui(() => p.Camp<ComboBox>("CB_portSerie").Text));
                p.Tria("CB_portSerie", null);
                p.EsperaLog("No se ha elegido ningún puerto");
            }
        }

        [Fact]
        public void OrdresAT_RespostesDeModemHayes()
        {
            using (Programa p = Programa.Arrenca(Programa.NovaCarpeta()))
            {
                p.Tria("CB_portSerie", "COM1");
                p.EsperaLog("Puerto serie conectado :    COM1");
                using (Programari soft = new Programari(Path.Combine(Environment.CurrentDirectory, "COM1")))
                {
                    soft.Envia("AT\r");
                    // Echo is on at first, so the command comes back before its result: "AT\r"
                    // then "\r\nOK\r\n".
                    Assert.Equal("AT\r\r\nOK\r\n", soft.Espera("OK\r\n"));

                    // Emptied before each command so that each Espera returns only that command's
                    // reply.
                    soft.Buida();
                    soft.Envia("ATI\r");
                    Assert.EndsWith(" Modem\r\n", soft.Espera("Modem\r\n"));

                    soft.Buida();
                    // After ATE0 the same AT brings back only the result, with no echo.
                    soft.Envia("ATE0\r");
                    soft.Espera("OK\r\n");
                    soft.Buida();
                    soft.Envia("AT\r");
                    Assert.Equal("\r\nOK\r\n", soft.Espera("OK\r\n"));

                    soft.Buida();
                    // ATV0 switches to numeric results, where OK is "0\r", and ATV1 switches back.
                    soft.Envia("ATV0\r");
                    Assert.Equal("0\r", soft.Espera("0\r"));
                    soft.Buida();
                    soft.Envia("ATV1\r");
                    Assert.Equal("\r\nOK\r\n", soft.Espera("OK\r\n"));

                    soft.Buida();
                    soft.Envia("ATZ\r");
                    // The ATZ reply has no echo because echo was still off while ATZ was typed.
                    // The echo in the AT&F reply shows the reset turned it back on.
                    Assert.Equal("\r\nOK\r\n", soft.Espera("OK\r\n"));
                    p.EsperaLog("Inicializando el módem");
                    soft.Buida();
                    soft.Envia("AT&F\r");
                    Assert.Equal("AT&F\r\r\nOK\r\n", soft.Espera("OK\r\n"));

                    soft.Buida();
                    // Characters are echoed as they come, before the command is ended: half a
                    // second later only "AT" has arrived.
                    soft.Envia("AT");
                    soft.Espera("AT");
                    Thread.Sleep(500);
                    Assert.Equal("AT", soft.Rebut);
                    soft.Envia("\r");
                    Assert.EndsWith("AT\r\r\nOK\r\n", soft.Espera("OK\r\n"));

                    soft.Buida();
                    // Text that is not an AT command is echoed but gets no result, even after its
                    // \r: a second later only "hola" is there.
                    soft.Envia("hola");
                    soft.Espera("hola");
                    soft.Envia("\r");
                    Thread.Sleep(1000);
                    Assert.Equal("hola", soft.Rebut);
                }
            }
        }

        [Fact]
        public void TipusDeCentral_GalaxyDonaCodisNumerics_IUnaAltraCarregaLaSevaLinia()
        {
            string carpeta = Programa.NovaCarpeta();
            // The test writes its own panel file with three panel names, Bosch having two fields.
            File.WriteAllText(Path.Combine(carpeta, "Centrals34.ctr"), "Ademco Vista\nBosch,12,34\nGalaxy\n");
            using (Programa p = Programa.Arrenca(carpeta))
            {
                p.Tria("CB_portSerie", "COM1");
                p.EsperaLog("Puerto serie conectado :    COM1");
                using (Programari soft = new Programari(Path.Combine(carpeta, "COM1")))
                {
                    p.Tria("CB_tipusPanel", "Galaxy");
                    soft.Envia("AT\r");
                    // With Galaxy chosen the reply is numeric, "0\r", though ATV0 was never sent.
                    Assert.Equal("AT\r0\r", soft.Espera("0\r"));
                }
                p.Tria("CB_tipusPanel", "Bosch");
                // Each field is written as "#", its key and its value: keys 1 and 2 with 12 and 34
                // give "#112#234".
                Assert.Equal("#112#234", p.Camp<string>("strpar"));
            }
            // Restarted in the same folder, the program shows the panel chosen last again.
            using (Programa p = Programa.Arrenca(carpeta))
            {
                Assert.Equal("Bosch", p.Ui(() => p.Camp<ComboBox>("CB_tipusPanel").Text));
            }
        }
    }
}
