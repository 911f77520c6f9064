/*
 * Starts the program twice in one fresh folder. The first run checks the five panel types in the
 * list and the timestamped log line for the configuration read, then picks one type. The second
 * run must find that type selected again, so the choice has to be saved when the first run closes.
 */
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace FenraVia.Tests
{
    public class ArrencadaTests
    {
        [Fact]
        public void Arrenca_LlegeixLesCentralsILaConfiguracio_ITriaLaCentralDesada()
        {
            string carpeta = Programa.NovaCarpeta();
            using (Programa p = Programa.Arrenca(carpeta))
            {
                Assert.Equal(new object[] { "Ademco Vista", "Bosch", "Galaxy", "Napco", "Paradox" },
                    p.Ui(() => { object[] items = new object[5]; p.Camp<ComboBox>("CB_tipusPanel").Items.CopyTo(items, 0); return items; }));
                p.EsperaLog("Configuración leída");
                // Each entry is a line of its own.
                Assert.Contains(p.Ui(() => p.Camp<RichTextBox>("TB_Rebre").Lines),
                    l => Regex.IsMatch(l, @"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d\.\d{3} ->   Configuración leída$"));
                p.Tria("CB_tipusPanel", "Napco");
            }
            using (Programa p = Programa.Arrenca(carpeta))
            {
                Assert.Equal("Napco", p.Ui(() => p.Camp<ComboBox>("CB_tipusPanel").Text));
            }
        }
    }
}
