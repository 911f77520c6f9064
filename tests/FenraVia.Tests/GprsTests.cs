/*
 * Drives the program's GPRS/ADSL path against the unit stub run in "gprs" mode. The stub's centre,
 * on UDP port 17001, takes the program's request and passes it to the unit after a delay; the unit
 * then says hello to the address and listening port the request named. Prepara launches the
 * program with COM1 open and the GPRS fields filled, and the software side talks to it through
 * that port. Within a test the helpers run in order: Connecta, then EsperaUnitat, then Truca, and
 * a call ends with "+++" after a quiet pause. Every test starts from a folder of its own.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FenraVia.Tests
{
    /// <summary>
    /// GPRS/ADSL: the request through the receiving centre or by SMS, and the call over UDP, with
    /// the centre and the unit of stubs/unitat on loopback.
    /// </summary>
    public class GprsTests
    {
        /// <summary>
        /// PortCentre is the stub's first argument, where its centre listens and where TB_Port
        /// points. PortEscolta is the program's listening port, set in TB_PortPublic, which the
        /// request and the SMS give the unit as the port to greet.
        /// </summary>
        private const int PortCentre = 17001, PortEscolta = 17002;

        // The unit of subscriber 0101, identifier 5551234, centre code ABCD and access code 1234.
        private static Unitat UnitatGprs(string carpeta, string identificador = "5551234", string mes = "")
        {
            // The mes argument fills the stub's optional idle-seconds and delay-seconds. "0 30"
            // means no idle hang-up and a 30 s hold at the centre. "3" means a hang-up after 3 s
            // without data, with the delay left at its default of 2 s.
            return new Unitat(carpeta, "gprs " + PortCentre + " 0101 " + identificador + " ABCD 1234 " + mes);
        }

        // The program in GPRS mode with its fields filled in, and the software on COM1.
        private static Programa Prepara(string carpeta, string central, out Programari soft)
        {
            Programa p = Programa.Arrenca(carpeta);
            p.Tria("CB_portSerie", "COM1");
            // The log line shows COM1 is open before the panel type is chosen and the software
            // side is attached.
            p.EsperaLog("Puerto serie conectado :    COM1");
            p.Tria("CB_tipusPanel", central);
            p.Ui(() =>
            {
                p.Camp<RadioButton>("RB_GPRS").PerformClick();
                p.Camp<TextBox>("TB_AbonatTalvazo").Text = "0101";
                p.Camp<TextBox>("TB_IdentificadorTalvazo").Text = "5551234";
                p.Camp<TextBox>("TB_CodiAccesGPRS").Text = "1234";
                p.Camp<TextBox>("TB_IP").Text = "127.0.0.1";
                p.Camp<TextBox>("TB_Port").Text = PortCentre.ToString();
                p.Camp<TextBox>("TB_CodiAccesCRA").Text = "ABCD";
                p.Camp<TextBox>("TB_IPPublica").Text = "127.0.0.1";
                p.Camp<TextBox>("TB_PortPublic").Text = PortEscolta.ToString();
            });
            // The software opens the COM1 entry of the test folder, the port the program chose
            // above. The caller must dispose it.
            soft = new Programari(Path.Combine(carpeta, "COM1"));
            return p;
        }

        private static void Connecta(Programa p)
        {
            // The click handler is called directly with the form as sender, so no button press
            // goes through the window.
            p.Crida("bConnectar_Click", p.Form, EventArgs.Empty);
        }

        // The program logs the unit's connection before it takes it as connected.
        private static void EsperaUnitat(Programa p)
        {
            p.EsperaLog("ahora debe conectarse el programa bidi");
            // The failure message carries the program's whole log, so it shows where the
            // connection stopped.
            Programa.Espera(() => p.Camp<object>("EstatGPRS").ToString() == "Connectat", 5, () => "la unitat no consta connectada:\n" + p.Log);
        }

        // ATD with the identifier: RING and CONNECT reach the software.
        private static void Truca(Programa p, Programari soft, string connect = "\r\nCONNECT\r\n")
        {
            soft.Envia("ATD5551234\r");
            // The stub waits about 1 s before RING and 1 s more before CONNECT, so this wait
            // covers roughly 2 s.
            soft.Espera(connect);
            p.EsperaLog("Se ha establecido la comunicación con la Central");
            // Clearing the buffer drops RING and CONNECT, so later checks on the received text see
            // only the call's data.
            soft.Buida();
        }

        [Fact]
        public void Connectar_LaUnitatEsConnecta_ILaTrucadaGalaxyPortaDadesFinsAlEscapament_IEsTornaAConnectar()
        {
            AmbUnitat("Galaxy", "", (p, soft, unitat) =>
            {
                soft.Envia("ATD5551234\r");
                // No unit has said hello yet, so the program refuses the dial on its own.
                p.EsperaLog("Antes de llamar debe establecerse la conexión GPRS/ADSL");

                Connecta(p);
                p.EsperaLog("Esperando la conexión del");
                // The centre answers OK,60 and holds the request for the stub's default 2 s before
                // passing it to the unit.
                unitat.Espera("centro >> OK,60");
                EsperaUnitat(p);
                // In gprs mode the stub only logs these lines. esperaCfg is set only outside UDP
                // mode, so sc+cfg gets no answer.
                unitat.Espera("<< BidiCentral");
                unitat.Espera("<< sc+cfg:");
                Programa.Espera(() => p.Ui(() => p.Camp<Button>("bConnectar").Text).StartsWith("Conectar el programa bidi antes de"), 5, () => "sense compte enrere");

                soft.Envia("ATD123\r");
                // The number 123 is not the identifier 5551234, so the program refuses it. The
                // later ATD with the right number still goes through.
                p.EsperaLog("El número al que llama: 123 es distinto al identificador");

                soft.Envia("ATV1\r");
                Truca(p, soft, "\r\nCONNECT_1200\r\n");
                // The unit logs the ATD before its RING, so by the time CONNECT has reached the
                // software this line is already there.
                unitat.Espera("<< ATD5551234");
                // A datagram from another host during the call does not take the unit's place.
                using (UdpClient altre = new UdpClient())
                {
                    // A fresh socket sends from an ephemeral port of its own, so its endpoint
                    // differs from the unit's even on the same loopback address.
                    altre.Send(new byte[] { 0x41 }, 1, "127.0.0.1", PortEscolta);
                }
                Thread.Sleep(500);
                soft.Envia("hola");
                // In data mode the stub echoes each chunk 100 ms after it arrives, so "hola" comes
                // back to the software through the program.
                Assert.Equal("hola", soft.Espera("hola"));
                p.EsperaLog(">> Data send:");
                p.EsperaLog("<< Data recv:");

                Thread.Sleep(1200);
                // Every call in these tests is ended this way: more than a second of silence, then
                // "+++" on its own.
                soft.Envia("+++");
                soft.Espera("\r\nOK\r\n");
                p.EsperaLog("Ha finalizado la conexión GPRS/ADSL");

                // The unit takes the next connection with no call up. The call's thread closes the
                // listener once more as it ends, 0.2 s after the log line: the user clicks later.
                Thread.Sleep(2000);
                Connecta(p);
                EsperaUnitat(p);
                Truca(p, soft, "\r\nCONNECT_1200\r\n");
                Thread.Sleep(1200);
                soft.Envia("+++");
                soft.Espera("\r\nOK\r\n");
            });
        }

        [Fact]
        public void Trucada_ElNoCarrierDeLaUnitatLAcaba()
        {
            // The argument "3" is the stub's idle-seconds. Its watchdog checks every 200 ms and
            // hangs up once more than 3 s pass without data after CONNECT, so NO CARRIER comes
            // about 3 to 3.2 s after the call is up.
            AmbUnitat("Bosch", "3", (p, soft, unitat) =>
            {
                Connecta(p);
                EsperaUnitat(p);
                Truca(p, soft);
                unitat.Espera(">> NO CARRIER");
                // The program passes the unit's hang-up to the software in this underscored form.
                soft.Espera("\r\nNO_CARRIER\r\n");
                p.EsperaLog("Ha finalizado la comunicación con la Central");
            });
        }

        [Fact]
        public void Connectar_RefusosDeLaCentral_IDeLaSalutacio()
        {
            string carpeta = Programa.NovaCarpeta();
            // This unit has identifier 999 and a 30 s hold at the centre, so the accepted request
            // is still pending when the second run asks.
            using (UnitatGprs(carpeta, "999", "0 30"))
            {
                Programari soft;
                using (Programa p = Prepara(carpeta, "Bosch", out soft))
                using (soft)
                {
                    p.Ui(() => p.Camp<TextBox>("TB_AbonatTalvazo").Text = "0202");
                    Connecta(p);
                    // The centre checks the subscriber first. 0202 is not 0101, so it answers abX,
                    // which the program logs as this line.
                    p.EsperaLog("Este equipo no existe");
                    p.Ui(() => { p.Camp<TextBox>("TB_AbonatTalvazo").Text = "0101"; p.Camp<TextBox>("TB_CodiAccesCRA").Text = "0000"; });
                    Connecta(p);
                    // With the subscriber right but code 0000 instead of ABCD, the centre answers
                    // coN.
                    p.EsperaLog("No tiene permiso de la Central Receptora de Alarmas");
                    p.Ui(() => p.Camp<TextBox>("TB_CodiAccesCRA").Text = "ABCD");
                    Connecta(p);
                    // With ABCD the centre answers OK,60 and marks the request pending.
                    p.EsperaLog("Esperando la conexión del");
                }
                // The request stays pending at the centre: the next one is told so.
                using (Programa p = Programa.Arrenca(carpeta))
                {
                    // Only the subscriber and identifier are set here. The centre checks the code
                    // before the pending state, so the coR answer behind the expected line needs
                    // code ABCD in this run too.
                    p.Ui(() => { p.Camp<TextBox>("TB_AbonatTalvazo").Text = "0101"; p.Camp<TextBox>("TB_IdentificadorTalvazo").Text = "5551234"; });
                    Connecta(p);
                    p.EsperaLog("Ya se ha enviado la petición de conexión para este equipo");
                }
            }
            // The first unit has been disposed, which frees port 17001 for this one. The centre
            // never checks the identifier, so the request passes and the unit's hello, ending
            // ",0101,999", does not match the program's 5551234.
            AmbUnitat("Bosch", "", (p, soft, unitat) =>
            {
                Connecta(p);
                p.EsperaLog("El identificador y/o el abonado de este programa no se corresponde con el del equipo");
            }, "999");
        }

        [Fact]
        public void Connectar_ComprovaElsCamps()
        {
            string carpeta = Programa.NovaCarpeta();
            Programari soft;
            using (Programa p = Prepara(carpeta, "Bosch", out soft))
            using (soft)
            {
                p.Ui(() => p.Camp<TextBox>("TB_IPPublica").Text = "");
                // No unit or centre runs in this test, so each click must stop at the field check
                // named by its log line.
                Connecta(p);
                p.EsperaLog("La dirección IP pública no puede estar vacía");
                p.Ui(() => p.Camp<TextBox>("TB_IPPublica").Text = "127x0x0x1");
                Connecta(p);
                p.EsperaLog("Compruebe que la dirección IP pública sea correcta");
                p.Ui(() => { p.Camp<TextBox>("TB_IPPublica").Text = "127.0.0.1"; p.Camp<TextBox>("TB_PortPublic").Text = ""; });
                Connecta(p);
                p.EsperaLog("Compruebe que el puerto de escucha sea correcto");
                // Any port up to 65535 is taken as the user leaves the field.
                p.Ui(() => p.Camp<TextBox>("TB_PortPublic").Text = "40000");
                p.Crida("PortValid", p.Camp<TextBox>("TB_PortPublic"), EventArgs.Empty);
                Assert.Equal("40000", p.Ui(() => p.Camp<TextBox>("TB_PortPublic").Text));
                p.Ui(() => p.Camp<TextBox>("TB_PortPublic").Text = PortEscolta.ToString());
                // Clearing the panel type makes the last check fail even though every GPRS field
                // is valid.
                p.Tria("CB_tipusPanel", null);
                Connecta(p);
                p.EsperaLog("Compruebe que el puerto de comunicación del módem y el tipo de central sean correctos");
            }
        }

        [Fact]
        public void Sms_ComprovaElsCamps_IMostraElTextQueConnectaLaUnitat()
        {
            AmbUnitat("Bosch", "", (p, soft, unitat) =>
            {
                p.Ui(() => p.Camp<TextBox>("TB_CodiAccesGPRS").Text = "");
                p.Ui(() => p.Camp<TabControl>("TC_GPRS").SelectedIndex = 1);
                p.EsperaLog("No se puede enviar un SMS: El código de acceso no puede estar vacío");
                // Selecting the SMS tab with an empty access code is undone: the selection goes
                // back to the first tab.
                Assert.Equal(0, p.Ui(() => p.Camp<TabControl>("TC_GPRS").SelectedIndex));
                Assert.True(p.Ui(() => p.Camp<TabPage>("tabPage1").Visible && !p.Camp<TabPage>("tabPage2").Visible), "es veu la pàgina de l'SMS");
                p.Ui(() => { p.Camp<TextBox>("TB_CodiAccesGPRS").Text = "1234"; p.Camp<TextBox>("TB_PortPublic").Text = ""; });
                p.Ui(() => p.Camp<TabControl>("TC_GPRS").SelectedIndex = 1);
                p.EsperaLog("No se puede enviar un SMS: Compruebe que el puerto de escucha sea correcto");
                // An SMS needs no centre port: Cancel ends its wait without one.
                p.Ui(() => { p.Camp<TextBox>("TB_PortPublic").Text = PortEscolta.ToString(); p.Camp<TextBox>("TB_Port").Text = ""; });
                p.Ui(() => p.Camp<TabControl>("TC_GPRS").SelectedIndex = 1);
                p.Crida("bDesconnectar_Click", p.Form, EventArgs.Empty);
                p.EsperaLog("Se ha anulado la petición de conexión realizada al equipo TalvaZo a través de un SMS");
                Assert.Equal(0, p.Ui(() => p.Camp<TabControl>("TC_GPRS").SelectedIndex));

                p.Ui(() => p.Camp<TabControl>("TC_GPRS").SelectedIndex = 1);
                string sms = p.Ui(() => p.Camp<TextBox>("TB_SMS").Text);
                Assert.Equal("*1234*ipbidi=\"127.0.0.1\"," + PortEscolta, sms);
                unitat.Sms(sms);
                EsperaUnitat(p);
                Truca(p, soft);
                Thread.Sleep(1200);
                soft.Envia("+++");
                p.EsperaLog("Ha finalizado la conexión GPRS/ADSL");
            });
        }

        [Fact]
        public void Cancelar_IReset_RetirenLaPeticio_ITancarDesaIAlliberaElPort()
        {
            string carpeta = Programa.NovaCarpeta();
            using (Unitat unitat = UnitatGprs(carpeta, mes: "0 30"))
            {
                Programari soft;
                using (Programa p = Prepara(carpeta, "Bosch", out soft))
                using (soft)
                {
                    Connecta(p);
                    p.EsperaLog("Esperando la conexión del");
                    // The centre gets the cancellation while the request is pending, answers anC
                    // and clears its state.
                    p.Crida("bDesconnectar_Click", p.Form, EventArgs.Empty);
                    p.EsperaLog("Petición anulada: 0101-5551234");
                    // The second cancellation finds the centre's state empty, so the answer is
                    // anN.
                    p.Crida("bDesconnectar_Click", p.Form, EventArgs.Empty);
                    p.EsperaLog("No se ha enviado una petición anterior o ya ha sido procesada");

                    // Each accepted request raises the centre's request number. The first
                    // request's thread wakes after 30 s, sees a newer number, and never passes
                    // anything to the unit.
                    Connecta(p);
                    unitat.Espera("centro >> OK,60");
                    // Reset withdraws the pending request too, so the centre answers anC again.
                    p.Crida("bReset_Click", p.Form, EventArgs.Empty);
                    unitat.Espera("centro >> anC");
                    Assert.Equal("CONECTAR", p.Ui(() => p.Camp<Button>("bConnectar").Text));
                    // With no centre port, Reset cannot reach the centre but still ends.
                    p.Ui(() => p.Camp<TextBox>("TB_Port").Text = "");
                    p.Crida("bReset_Click", p.Form, EventArgs.Empty);
                    p.Ui(() => p.Camp<TextBox>("TB_Port").Text = PortCentre.ToString());

                    // The program closes with this request still pending at the centre.
                    Connecta(p);
                    p.EsperaLog("Esperando la conexión del");
                }
                // Closing saved the settings and let the listening port go.
                using (new UdpClient(PortEscolta))
                {
                }
                // A second run in the same folder reads back the centre address and the listening
                // port saved at close. Binding PortEscolta just above would throw a
                // SocketException if the port were still held.
                using (Programa p = Programa.Arrenca(carpeta))
                {
                    Assert.Equal("127.0.0.1", p.Ui(() => p.Camp<TextBox>("TB_IP").Text));
                    Assert.Equal(PortEscolta.ToString(), p.Ui(() => p.Camp<TextBox>("TB_PortPublic").Text));
                }
            }
        }

        [Fact]
        public void IpPublica_IProvaDelPort()
        {
            string carpeta = Programa.NovaCarpeta();
            Programari soft;
            using (Programa p = Prepara(carpeta, "Bosch", out soft))
            using (soft)
            {
                p.Crida("bBuscaInternet_Click", p.Form, EventArgs.Empty);
                // No public-IP service runs yet, so the lookup leaves "sin internet" in the field
                // and the port test turns the button red.
                Assert.Equal("sin internet", p.Ui(() => p.Camp<TextBox>("TB_IPPublica").Text));
                p.Crida("bTestInternet_Click", p.Form, EventArgs.Empty);
                Assert.Equal(Color.Red, p.Ui(() => p.Camp<Button>("bTestInternet").BackColor));

                // The IpPublica stub listens on 18080 and answers every request with the caller's
                // address, which over loopback is 127.0.0.1.
                using (new Unitat(carpeta, "18080", "IpPublica.exe"))
                {
                    p.Crida("bBuscaInternet_Click", p.Form, EventArgs.Empty);
                }
                Assert.Equal("127.0.0.1", p.Ui(() => p.Camp<TextBox>("TB_IPPublica").Text));
                p.EsperaLog("IP publica : 127.0.0.1");
                p.Crida("bTestInternet_Click", p.Form, EventArgs.Empty);
                p.EsperaLog("IP y puerto de escucha correctos: 127.0.0.1:" + PortEscolta);
                Assert.Equal(Color.Lime, p.Ui(() => p.Camp<Button>("bTestInternet").BackColor));

                // The 30 s hold keeps the request pending, so the program is still connecting when
                // the port test is tried.
                using (UnitatGprs(carpeta, mes: "0 30"))
                {
                    Connecta(p);
                    p.EsperaLog("Esperando la conexión del");
                    p.Crida("bTestInternet_Click", p.Form, EventArgs.Empty);
                    p.EsperaLog("No se puede comprobar el puerto puesto que ya está conectado o se está conectando");
                    p.Crida("bDesconnectar_Click", p.Form, EventArgs.Empty);
                    p.EsperaLog("Petición anulada");
                }
            }
        }
    
        // The unit (with another identifier or more arguments, if given), the program with the
        // panel type and the software on COM1.
        private static void AmbUnitat(string central, string mes, Action<Programa, Programari, Unitat> prova, string identificador = "5551234")
        {
            // As the blocks end, the software is disposed first, then the program, then the unit.
            // The unit's centre therefore still runs while the program closes.
            string carpeta = Programa.NovaCarpeta();
            using (Unitat unitat = UnitatGprs(carpeta, identificador, mes))
            {
                Programari soft;
                using (Programa p = Prepara(carpeta, central, out soft))
                using (soft)
                {
                    prova(p, soft, unitat);
                }
            }
        }

        // A GPRS call to a panel of the given type, up and ready for data, ended by "+++" after
        // the checks.
        private static void TrucadaGprs(string central, Action<Programa, Programari, Unitat> comprova)
        {
            // With no extra stub arguments, the unit never hangs up for idleness and the centre
            // passes the request after 2 s.
            AmbUnitat(central, "", (p, soft, unitat) =>
            {
                Connecta(p);
                EsperaUnitat(p);
                Truca(p, soft);
                comprova(p, soft, unitat);
                Thread.Sleep(1200);
                soft.Envia("+++");
                soft.Espera("\r\nOK\r\n");
            });
        }

        private static int Vegades(string text, string tros)
        {
            // Splitting gives one more part than there are occurrences. For example, "AxBx" split
            // on "x" gives "A", "B" and "", three parts, so the count is 2. Overlapping
            // occurrences are not counted.
            return text.Split(new[] { tros }, StringSplitOptions.None).Length - 1;
        }

        [Fact]
        public void Napco_RetéLaTrama_FinsQueElProgramariLaDemana()
        {
            TrucadaGprs("Napco", (p, soft, unitat) =>
            {
                soft.Envia("\u0001\u0002");
                Thread.Sleep(1000);
                // After 1 s the frame has still not reached the unit.
                Assert.DoesNotContain("<< dades", unitat.Sortida);
                Thread.Sleep(1200);
                soft.Envia("+++");
                soft.Espera("\r\nOK\r\n");
                // Only after the escape and the software's ATS7=30A does the held frame reach the
                // unit. The stub logs it as 01-02, the format BitConverter gives for bytes 1 and
                // 2, and echoes it back.
                soft.Envia("ATS7=30A\r");
                unitat.Espera("<< dades 01-02");
                soft.Espera("\u0001\u0002");
            });
        }

        [Fact]
        public void Paradox_NoTornaAEnviarLaTramaRepetida()
        {
            TrucadaGprs("Paradox", (p, soft, unitat) =>
            {
                for (int i = 0; i < 3; i++)
                {
                    soft.Envia("\u0001\u0002");
                    Thread.Sleep(500);
                }
                Thread.Sleep(500);
                // The stub logs every frame it gets, so only two of the three identical frames may
                // reach it.
                Assert.Equal(2, Vegades(unitat.Sortida, "<< dades 01-02"));
            });
        }

        [Fact]
        public void Bosch_SaltaElTrosQueSegueixUnaTramaEnviada()
        {
            TrucadaGprs("Bosch", (p, soft, unitat) =>
            {
                // The 30 ms gap makes 02 count as the piece that follows frame 01, and it is not
                // sent. After 300 ms, 03 is a frame of its own, so the software gets only the
                // echoes of 01 and 03.
                soft.Envia("\u0001");
                Thread.Sleep(30);
                soft.Envia("\u0002");
                soft.Espera("\u0001");
                Thread.Sleep(300);
                soft.Envia("\u0003");
                soft.Espera("\u0003");
                Assert.Contains("<< dades 01", unitat.Sortida);
                Assert.DoesNotContain("<< dades 02", unitat.Sortida);
                Assert.Equal("\u0001\u0003", soft.Rebut);
            });
        }

        [Fact]
        public void AdemcoVista_PassaLaTramaEn1003_IRespon1034()
        {
            TrucadaGprs("Ademco Vista", (p, soft, unitat) =>
            {
                // On connect the software gets 10 34 before it has sent anything.
                soft.Espera("\u0010\u0034");
                soft.Buida();
                soft.Envia("\u0005\u0006");
                unitat.Espera("<< dades 05-06");
                Thread.Sleep(500);
                // The unit echoes 05 06 100 ms after receiving it, yet nothing reaches the
                // software within 0.5 s.
                Assert.Equal("", soft.Rebut);
                soft.Envia("\u0007\u0010\u0003");
                // The echoed 07 10 03 ends in 10 03. The software gets it followed by 10 34, with
                // nothing of 05 06 before it.
                Assert.Equal("\u0007\u0010\u0003\u0010\u0034", soft.Espera("\u0003\u0010\u0034"));
            });
        }
    }
}
