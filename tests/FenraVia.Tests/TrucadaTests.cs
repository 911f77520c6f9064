/*
 * Runs data calls between Programari on COM1 and a Unitat on COM2, with the program relaying in
 * its local (RB_Com) or remote (RB_Remot) mode. AmbUnitat makes a fresh folder, may write its own
 * panel file, starts the Unitat and then the program through Prepara, and hands all three to the
 * test body. Tests dial with ATD and wait on the software's bytes, the program's log and status,
 * and the Unitat's output, where "<<" lines are what reached it and ">>" lines what it sent. Two
 * tests call FPrincipal's private members directly to check dial parsing and panel field keys.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FenraVia.Tests
{
    /// <summary>Data calls over RS232, local and remote, relayed to the unit's stand-in.</summary>
    public class TrucadaTests
    {
        // Starts the program with the unit on COM2 and the software on COM1, in the given mode.
        private static Programa Prepara(string carpeta, string mode, out Programari soft)
        {
            Programa p = Programa.Arrenca(carpeta);
            p.Tria("CB_portSerie", "COM1");
            p.EsperaLog("Puerto serie conectado :    COM1");
            // CB_Com is enabled only in the serial modes, as the first test shows, so the mode is
            // clicked before the unit's port is chosen.
            p.Ui(() => p.Camp<RadioButton>(mode).PerformClick());
            p.Tria("CB_Com", "COM2");
            p.EsperaLog("Port COM: COM2");
            // Opened once both ports are set up, and handed out so that the caller disposes it.
            soft = new Programari(Path.Combine(carpeta, "COM1"));
            return p;
        }

        // A call's setting: the unit on COM2, the software on COM1 and the program in the given
        // mode, with a panel file of the test's own if it gives one.
        private static void AmbUnitat(string mode, string unitat, string centrals, Action<Programa, Programari, Unitat> prova)
        {
            string carpeta = Programa.NovaCarpeta();
            if (centrals != null)
            {
                File.WriteAllText(Path.Combine(carpeta, "Centrals34.ctr"), centrals);
            }
            // The Unitat's argument is "serie COM2" with the test's extra text appended, such as "
            // 3".
            using (Unitat u = new Unitat(carpeta, "serie COM2" + unitat))
            {
                Programari soft;
                // The nested usings dispose the software's end first, then the program, whose
                // Dispose waits for the call's threads before closing its window, and the Unitat
                // last.
                using (Programa p = Prepara(carpeta, mode, out soft))
                using (soft)
                {
                    prova(p, soft, u);
                }
            }
        }

        [Fact]
        public void PortDeLaUnitatIModes_EsDesenIEsLlegeixenEnTornarAArrencar()
        {
            string carpeta = Programa.NovaCarpeta();
            using (new Unitat(carpeta, "serie COM2"))
            {
                Programari soft;
                using (Programa p = Prepara(carpeta, "RB_Remot", out soft))
                {
                    // The unit's list holds just COM2, and in remote mode that list is enabled
                    // while the GPRS tabs are not.
                    Assert.Equal(new[] { "COM2" }, p.Ui(() => { ComboBox c = p.Camp<ComboBox>("CB_Com"); string[] s = new string[c.Items.Count]; c.Items.CopyTo(s, 0); return s; }));
                    Assert.True(p.Ui(() => p.Camp<ComboBox>("CB_Com").Enabled && !p.Camp<TabControl>("TC_GPRS").Enabled));
                    // GPRS closes the unit's port and swaps which of the two controls is enabled.
                    // Going back to remote mode opens the port again.
                    p.Ui(() => p.Camp<RadioButton>("RB_GPRS").PerformClick());
                    p.EsperaLog("Puerto cerrado COM: COM2");
                    Assert.True(p.Ui(() => !p.Camp<ComboBox>("CB_Com").Enabled && p.Camp<TabControl>("TC_GPRS").Enabled));
                    p.Ui(() => p.Camp<RadioButton>("RB_Remot").PerformClick());
                    p.EsperaLog("Puerto COM: COM2");
                    // Disposed by hand, since this test holds it outside a using.
                    soft.Dispose();
                }
                // The second start comes up in remote mode on COM2. The GPRS click made there is
                // what the third start reads back.
                using (Programa p = Programa.Arrenca(carpeta))
                {
                    Assert.True(p.Ui(() => p.Camp<RadioButton>("RB_Remot").Checked));
                    Assert.Equal("COM2", p.Ui(() => p.Camp<ComboBox>("CB_Com").Text));
                    p.Ui(() => p.Camp<RadioButton>("RB_GPRS").PerformClick());
                }
                using (Programa p = Programa.Arrenca(carpeta))
                {
                    Assert.True(p.Ui(() => p.Camp<RadioButton>("RB_GPRS").Checked));
                }
            }
        }

        [Fact]
        public void TrucadaLocal_PortaLesDadesIAcabaAmbLEscapament()
        {
            AmbUnitat("RB_Com", "", null, (p, soft, unitat) =>
            {
                int tx = 0, rx = 0;
                p.Ui(() =>
                {
                    // Counts the colour changes to Lime on the send box and to Red on the receive
                    // box as data passes each way.
                    p.Camp<TextBox>("tB_TX").BackColorChanged += (s, e) => { if (((TextBox)s).BackColor == Color.Lime) tx++; };
                    p.Camp<TextBox>("tB_RX").BackColorChanged += (s, e) => { if (((TextBox)s).BackColor == Color.Red) rx++; };
                });
                soft.Envia("ATD123\r");
                soft.Espera("\r\nCONNECT\r\n");
                unitat.Espera("<< ATD123");
                p.EsperaLog("Se ha establecido la comunicación con la Central");
                Assert.Equal("CONECTADO", p.Estat);

                soft.Buida();
                soft.Envia("\u0001\u0002dades");
                // The software gets back exactly what it sent, and the Unitat logs the seven bytes
                // it received in hex: 01-02 followed by "dades".
                Assert.Equal("\u0001\u0002dades", soft.Espera("dades"));
                unitat.Espera("<< dades 01-02-64-61-64-65-73");
                p.EsperaLog(">> Data send:  · · · · · ");
                p.EsperaLog("<< Data recv:  · · · · · ");
                Assert.True(tx > 0 && rx > 0);

                // The 03 byte in the log comes from the double-click on textBox1, since the
                // software sends an empty string.
                p.Crida("textBox1_MouseDoubleClick", p.Form, null);
                soft.Envia("");
                p.EsperaLog(">> Data send: 03");
                p.EsperaLog("<< Data recv: 03");

                // More than a second of silence before "+++" makes it the escape. The program then
                // answers OK, shows Desconectado and sends ATH0 to the Unitat.
                Thread.Sleep(1200);
                soft.Buida();
                soft.Envia("+++");
                soft.Espera("\r\nOK\r\n");
                Programa.Espera(() => p.Estat == "Desconectado", 10, () => p.Estat);
                unitat.Espera("<< ATH0");
            });
        }

        [Fact]
        public void TrucadaLocal_ElNoCarrierDeLaUnitatLAcaba_ISensePortDeLaUnitatNoHiHaTo()
        {
            // The extra " 3" goes to the Unitat. After its NO CARRIER, the program logs the end of
            // the call without the software hanging up.
            AmbUnitat("RB_Com", " 3", null, (p, soft, unitat) =>
            {
                soft.Envia("ATD123\r");
                soft.Espera("\r\nCONNECT\r\n");
                unitat.Espera(">> NO CARRIER");
                p.EsperaLog("Ha finalizado la comunicación con la Central");
                Programa.Espera(() => p.Estat == "Desconectado", 10, () => p.Estat);

                // With no unit port chosen, a dial is answered with NO_DIALTONE and the log names
                // the RS232 port.
                p.Tria("CB_Com", null);
                soft.Buida();
                soft.Envia("ATD123\r");
                soft.Espera("\r\nNO_DIALTONE\r\n");
                p.EsperaLog("en el puerto RS232");
            });
        }

        [Fact]
        public void TrucadaRemota_EnviaLaConfiguracioDeLaCentral_IPenjaAmbScStra()
        {
            // In remote mode the Unitat receives "sc+Stra", "BidiCentral" and "sc+cfg:" followed
            // by the chosen panel's strpar. It then answers CONNECC and data flows.
            AmbUnitat("RB_Remot", "", "Ademco Vista\nBosch,12,34\n", (p, soft, unitat) =>
            {
                p.Tria("CB_tipusPanel", "Bosch");
                soft.Envia("ATD123\r");
                soft.Espera("\r\nCONNECT\r\n");
                unitat.Espera("<< sc+Stra");
                unitat.Espera("<< BidiCentral");
                unitat.Espera("<< sc+cfg:#112#234");
                unitat.Espera(">> CONNECC");
                soft.Buida();
                soft.Envia("remota");
                soft.Espera("remota");

                Thread.Sleep(1200);
                soft.Envia("+++");
                Programa.Espera(() => p.Estat == "Desconectado", 10, () => p.Estat);
                // Hanging up sends "sc+Stra" again, so its last occurrence falls after CONNECC.
                Programa.Espera(() => unitat.Sortida.LastIndexOf("<< sc+Stra") > unitat.Sortida.IndexOf(">> CONNECC"), 10, () => unitat.Sortida);
                unitat.Espera("<< ATH0");
            });
        }

        [Fact]
        public void DobleTrucada_EsperaLaSegona_IElResetPenja()
        {
            AmbUnitat("RB_Com", "", null, (p, soft, unitat) =>
            {
                // With the double-call box ticked, the program logs that it waits for a second
                // call, the Unitat gets ATN and the software gets CONNECT. The reset button then
                // hangs up with ATH0.
                p.Ui(() => p.Camp<CheckBox>("cB_DobleTrucada").Checked = true);
                soft.Envia("ATD123\r");
                p.EsperaLog("Esperando la segunda llamada");
                unitat.Espera("<< ATN");
                soft.Espera("\r\nCONNECT\r\n");

                p.Crida("bReset_Click", p.Form, EventArgs.Empty);
                unitat.Espera("<< ATH0");
                Programa.Espera(() => p.Estat == "Desconectado", 10, () => p.Estat);
            });
        }
    
        [Fact]
        public void Escapament_ElsMesRetingutsEsTornenSiSonDades_IATHPenja()
        {
            AmbUnitat("RB_Com", "", null, (p, soft, unitat) =>
            {
                soft.Envia("ATD123\r");
                soft.Espera("\r\nCONNECT\r\n");
                Thread.Sleep(1200);
                soft.Buida();
                // Two pluses followed by other data within 300 ms are not an escape: they come
                // back to the software as data along with the "x".
                soft.Envia("++");
                Thread.Sleep(300);
                soft.Envia("x");
                Assert.Equal("++x", soft.Espera("x"));

                Thread.Sleep(1200);
                soft.Buida();
                // After a second of silence, "ATH" with no "+++" before it is answered OK and ends
                // the call.
                soft.Envia("ATH");
                soft.Espera("\r\nOK\r\n");
                Programa.Espera(() => p.Estat == "Desconectado", 10, () => p.Estat);
                unitat.Espera("<< ATH0");
            });
        }

        [Fact]
        public void AdemcoVista_PassaLaTramaEn1003_IRespon1034()
        {
            AmbUnitat("RB_Com", "", null, (p, soft, unitat) =>
            {
                p.Tria("CB_tipusPanel", "Ademco Vista");
                soft.Envia("ATD123\r");
                soft.Espera("\r\nCONNECT\r\n");
                soft.Buida();
                // On connecting with Ademco Vista, the software receives 0x10 0x34 without sending
                // anything.
                soft.Espera("\u0010\u0034");

                soft.Buida();
                // Bytes are held, with nothing coming back for a second, until 0x10 0x03 arrives.
                // The whole frame then comes back followed by 0x10 0x34.
                soft.Envia("\u0005\u0006");
                Thread.Sleep(1000);
                Assert.Equal("", soft.Rebut);
                soft.Envia("\u0010\u0003");
                Assert.Equal("\u0005\u0006\u0010\u0003\u0010\u0034", soft.Espera("\u0003\u0010\u0034"));
                Thread.Sleep(1200);
                soft.Envia("+++");
                Programa.Espera(() => p.Estat == "Desconectado", 10, () => p.Estat);
            });
        }

        [Fact]
        public void MatchATD_NumeroMarcat()
        {
            using (Programa p = Programa.Arrenca(Programa.NovaCarpeta()))
            {
                // Calls the private matchATD on the window's thread. Here it returns true only for
                // the ATD commands, and numTelefonTalvaZo keeps the number taken from them.
                Func<string, bool> marca = ordre => p.Ui(() => (bool)typeof(FPrincipal).GetMethod("matchATD",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(p.Form, new object[] { ordre }));

                // With nothing dialled yet, ATDL still counts as a dial but only logs that there
                // is no earlier number.
                Assert.True(marca("ATDL"));
                p.EsperaLog("No se ha marcado ningún número anteriormente");
                Assert.Equal("", p.Camp<string>("numTelefonTalvaZo"));
                // The tone or pulse letter and spaces are dropped and ";" is kept: "ATDT123;"
                // gives "123;" and "ATDP 4 5" gives "45". "ATD12W34" stops at the W and gives
                // "12".
                Assert.True(marca("ATDT123;"));
                Assert.Equal("123;", p.Camp<string>("numTelefonTalvaZo"));
                Assert.True(marca("ATDP 4 5"));
                Assert.Equal("45", p.Camp<string>("numTelefonTalvaZo"));
                Assert.True(marca("ATD12W34"));
                Assert.Equal("12", p.Camp<string>("numTelefonTalvaZo"));
                // ATDL leaves the kept number as it was.
                Assert.True(marca("ATDL"));
                Assert.Equal("12", p.Camp<string>("numTelefonTalvaZo"));
                Assert.False(marca("ATI"));
            }
        }

        [Fact]
        public void CarregaPanel_ClausDelsCamps()
        {
            string carpeta = Programa.NovaCarpeta();
            // Eighteen fields, v1 to v18, so that every key shows: 1 to 9, then A to G, then O and
            // P, 9 + 7 + 2 = 18.
            string[] camps = new string[18];
            for (int i = 0; i < camps.Length; i++)
            {
                camps[i] = "v" + (i + 1);
            }
            File.WriteAllText(Path.Combine(carpeta, "Centrals34.ctr"), "Prova," + string.Join(",", camps) + "\n");
            using (Programa p = Programa.Arrenca(carpeta))
            {
                p.Tria("CB_tipusPanel", "Prova");
                Assert.Equal("#1v1#2v2#3v3#4v4#5v5#6v6#7v7#8v8#9v9#Av10#Bv11#Cv12#Dv13#Ev14#Fv15#Gv16#Ov17#Pv18", p.Camp<string>("strpar"));
            }
        }
    }
}
