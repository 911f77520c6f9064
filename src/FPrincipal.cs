/*
 * Poses as a modem for a panel programming program that opens one side of a virtual serial port
 * pair, and relays the session to a remote relay unit, either over a real serial port or over UDP
 * after a handshake through a receiving central. In command mode SP_portSerie_DataReceivedCmd cuts
 * the input into lines and ProcessATcomanda answers them; a dial leads to EstablirConnexio
 * (serial) or SimulaTrucadaTalvazo (UDP). In serial data mode, work_COM, pump_serial and
 * read_from_client move bytes through rb_buffer and wb_buffer under Monitor locks. In UDP data
 * mode, SP_portSerie_DataReceived sends datagrams and RebreDadesTalvazo writes the replies back.
 * The one-second temps_Tick drives the countdown fields, and settings are kept in the registry.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Linq;
using System.Drawing;
using System.Text;
using System.Collections.Generic;

namespace FenraVia
{
    
    public partial class FPrincipal : Form
    {
        #region Variables
        /// <summary>
        /// Text for the startup splash. ExisteixParell takes a non-empty value to mean it is
        /// running during startup, so FPrincipal_Load clears it before aborting the splash thread.
        /// </summary>
        public static string texte_splash = "";
        /// <summary>
        /// Time of the last header line made by SetLlistaCOMHexa. Together with diaHoraAra and
        /// TicksPassats it gives the gap that decides whether traffic starts a new timestamped line
        /// (more than 300 ms) or is added to the current one.
        /// </summary>
        private DateTime diaHoraAbans = DateTime.Now;
        private DateTime diaHoraAra;
        private long TicksPassats;
        /// <summary>
        /// Port name of the serial link to the relay unit, taken from the registry or from a
        /// successful open of SP_Com. Empty means there is no link, and EstablirConnexio then
        /// answers NO_DIALTONE without dialling.
        /// </summary>
        private string ComCOM = "";
        /// <summary>
        /// Executable that ExecutarComandes runs to list, install and rename the virtual port pair.
        /// It is read from the registry, and GuardaValorsRegEdit always writes the same fixed name
        /// back.
        /// </summary>
        private string fitxersetupc;
        private string portserie;
        /// <summary>
        /// True from the moment work_COM or work_GPRS reports CONNECT until the session is torn
        /// down. With RB_GPRS checked, it makes SP_portSerie_DataReceived send program bytes
        /// straight over UDP. The work_COM and work_GPRS loops end when it goes false.
        /// </summary>
        private bool jaestemconnectats = false;
        private int IndexPanel = 0;
        /// <summary>
        /// Set when the program asks to answer (ATA or ATS7=30A) while the line is idle.
        /// SP_Com_DataReceived then puts the connection off by three timer ticks through tempsATA.
        /// A session that ends with it still set reports NO_CARRIER.
        /// </summary>
        private volatile bool ata_pending;
        /// <summary>
        /// Worker threads: th runs work_COM, th2 runs pump_serial, th3 runs read_from_client and
        /// thCom runs SP_Com_DataReceived. Each loop checks its own field, so other code asks a
        /// thread to stop by setting its field to null. volatile makes the new value visible to the
        /// other threads.
        /// </summary>
        private volatile Thread th = null;
        private volatile Thread th2 = null;
        private volatile Thread th3 = null;
        private volatile Thread thCom = null;
        private byte[] codiRebut = new byte[1024];
        #region Comunicacions
        /// <summary>
        /// Bytes from the program waiting to be written to SP_Com. SP_portSerie_DataReceived fills
        /// it and work_COM drains it, both under its lock. The same object is the monitor that
        /// work_COM waits on and that the receive path and read_from_client pulse.
        /// </summary>
        private Queue<byte> rb_buffer = new Queue<byte>();
        /// <summary>
        /// Command-mode text from the program that has not yet reached a carriage return.
        /// </summary>
        private string strbuffer = "";
        /// <summary>
        /// Bytes from the relay unit waiting to be written to the virtual port. read_from_client
        /// fills it and pump_serial drains it; it is also the monitor pump_serial waits on.
        /// </summary>
        private Queue<byte> wb_buffer = new Queue<byte>();
        /// <summary>
        /// When true, RespostaAT writes numeric codes; when false, reply words. V0 and V1 switch
        /// it, &amp;F and ATZ reset it to words, and choosing one panel type by name sets it.
        /// </summary>
        private bool r_respostacurta = false;
        /// <summary>
        /// Whether command text is echoed back to the program. E1, ATZ and &amp;F turn it on; any
        /// other command that contains an E turns it off.
        /// </summary>
        private bool r_echo = true;
        /// <summary>
        /// Recognises a dial: "AT", any number of M, Q or X settings (each with an optional digit)
        /// or S-register assignments, then D, an optional P, T or L, and the dial characters.
        /// Example: "ATX3DT123;" matches with X3, T and "123;". The pattern is not anchored, so
        /// matchATD finds where the number starts.
        /// </summary>
        private Regex atd_re = new Regex(@"AT([MQX][0-9]?|S[0-9]=[0-9]*)*D[PTL]?([0-9+@,;!WR]*)", RegexOptions.IgnoreCase);
        /// <summary>
        /// Time of the last data-mode chunk from the program. An escape needs 0.9 s of silence
        /// before it, sent frames are copied for repeat checks after 0.4 s, and one receive branch
        /// resets its trackers after 0.3 s.
        /// </summary>
        private DateTime cmdTS = DateTime.Now;
        /// <summary>
        /// How many escape characters have been held back so far. A sequence may arrive split over
        /// several chunks; 3 means it is complete.
        /// </summary>
        private int cmdLen = 0;
        #endregion
        #region Configuracio
        /// <summary>
        /// Number from the last dial: digits and '+' only, with ';' added when the dial string
        /// ended in one. Example: "ATDT123;" stores "123;". The ';' makes the dial answer OK and
        /// keep the program in command mode.
        /// </summary>
        private string numTelefonTalvaZo = "";
        /// <summary>
        /// Configuration text that CarregaPanel builds from the chosen panel type. It is sent to
        /// the unit as "sc+cfg:" followed by this value.
        /// </summary>
        private string strpar = "";
        /// <summary>
        /// Set once the configuration has been sent during the banner exchange, so a later CONNECC
        /// line does not send it again. Any command-mode input from the program clears it.
        /// </summary>
        private bool cfgEnviat = false;
        /// <summary>
        /// Seconds left before a green status in command mode falls back to "Desconectado". Each AT
        /// line resets it to 10.
        /// </summary>
        private int tempstimer = 10;
        /// <summary>
        /// Delay in seconds before connecting after an answer request; -1 means idle. temps_Tick
        /// connects when it reaches 0.
        /// </summary>
        private int tempsATA = -1;
        /// <summary>
        /// Keep-alive on SP_Com. When it counts down to 0, temps_Tick writes one zero byte and
        /// restarts it at 25. Traffic in either direction of a serial session resets it to 25, and
        /// a hang-up sets it to 0, which stops it.
        /// </summary>
        private int tempssenseresposta = 0;
        /// <summary>
        /// Countdown set to 10 in one panel type's sessions. While it is above 0, a program frame
        /// does not switch enviaNapco on.
        /// </summary>
        private int tempsNapco = 0;
        #endregion
        #region Estats
        /// <summary>
        /// Line state. The usual path is Penjat (on-hook), Marcant (dialling), Trucant or Trucant2
        /// (ringing), Connectant, then Transmissio during data. The hang-up paths return it to
        /// Penjat. Other threads and callbacks write it, hence volatile.
        /// </summary>
        private volatile EstatLiniaType EstatLinia = EstatLiniaType.Penjat;
        /// <summary>
        /// Decides whether bytes from the program are parsed as commands (comanda) or relayed
        /// (Data).
        /// </summary>
        public volatile ModemModeType modemMode;
        /// <summary>
        /// UDP link state: Desconnectat; EsperantTalvaZo while a connection request or SMS is
        /// pending; Connectat once the unit's handshake is accepted and the program may dial.
        /// </summary>
        private volatile EstatGPRSType EstatGPRS = EstatGPRSType.Desconnectat;
        #endregion
        #region Tipus de central i paràmetrres
        /// <summary>
        /// Name of the chosen panel type. CarregaPanel finds its line by substring, and the
        /// per-panel branches compare it by equality or IndexOf.
        /// </summary>
        private string centralactual = "";
        /// <summary>
        /// Fields of the chosen panel's line in the panel file; field 0 is the name.
        /// </summary>
        private string[] PanelActual;
        /// <summary>
        /// Timestamped text that SetLlistaRebre builds and hands to the log box.
        /// </summary>
        private string strLlista = string.Empty;
        private string strLlistaHexa = string.Empty;
        private string tipuscom = "Local";
        /// <summary>
        /// Lines of the panel file. ReadAllLines replaces the initial array, and the search loops
        /// stop at the first null or empty entry.
        /// </summary>
        private string[] TipusCentrals = new string[20];
        #endregion
        #region Color llista
        /// <summary>
        /// Message and colour handed from LlistaInfo to displayLlistaInfo through Invoke.
        /// colorAbans is the last traffic colour seen by SetLlistaCOMHexa; setting it to Black
        /// forces the next traffic to start a new line.
        /// </summary>
        private string strLlistaErr;
        private System.Drawing.Color colorAbans;
        private System.Drawing.Color colorLlistaErr;
        #endregion
        #region Variables GPRS
        /// <summary>
        /// Receive buffer for SocketTalvazo. Several receive paths allocate a new array before
        /// posting the next receive.
        /// </summary>
        private byte[] dadesRebudesTalvazo = new byte[1024];
        private IPEndPoint IPendPointCra = null;
        private Socket SocketCra;
        private IPEndPoint IPendPointTalvazo = null;
        /// <summary>
        /// Remote address of the last datagram taken by a receive posted with it. EnviaGPRS and the
        /// data path send to this address.
        /// </summary>
        private EndPoint EndPointTalvazo = null;
        /// <summary>
        /// Address that passed the handshake in RebreConnexioTalvazo. The call and data callbacks
        /// act only on datagrams from it, and post another receive for any other sender.
        /// </summary>
        private EndPoint EndPointTalvazoConnectat = null;
        private Socket SocketTalvazo;
        /// <summary>
        /// Set by RebreTrucadaTalvazo when a call-result line means the call is connected.
        /// </summary>
        private bool connectGPRS = false;
        private int flagSocketTalvazo = 0;
        /// <summary>
        /// Seconds shown on the connect button. RebrePeticioConnexio sets it from the central's
        /// reply, or to -1 on failure. The handshake and the SMS tab set 60. timerConnex_Tick
        /// counts it down; for a request pending through the central, it goes on into negative
        /// values down to -60.
        /// </summary>
        private int tempsconnex = 0;
        /// <summary>
        /// Text from the unit that has not yet reached a carriage return. RebreDadesTalvazo also
        /// reuses it for its end-of-call checks.
        /// </summary>
        private string strbufferGPRS = "";
        /// <summary>
        /// Seconds allowed for the first reply to a UDP dial. RebreTrucadaTalvazo sets 0 on any
        /// datagram, and reaching 0 in temps_Tick closes the session.
        /// </summary>
        private int tempsTalvazo = 0;
        /// <summary>
        /// When true, EsperaConnexioTalvazo creates and binds a new listening socket.
        /// TancaConnexioTalvazo and SetBotoDesconnectar(false) set it again.
        /// </summary>
        private bool PrimeraConnexioTalvazo = true;
        /// <summary>
        /// Seconds until the UDP dial is resent. A RING line or a connection sets 0, which stops
        /// the resend.
        /// </summary>
        private int tempsRing;
        #endregion
        #region Test internet
        /// <summary>
        /// Socket, addresses and data for the loop-back test of the public port in
        /// bTestInternet_Click.
        /// </summary>
        private Socket SocketTest;
        private EndPoint EndPointTest;
        private IPEndPoint IPTest;
        private byte[] byteTest = new byte[100];
        #endregion
        #region Recuperar-Enviar Dades
        /// <summary>
        /// Version digit the unit's banner must carry for the handshake to go on.
        /// </summary>
        private int versio = 9;
        /// <summary>
        /// Toggled by double-clicking textBox1. When true, the traffic log shows the bytes in hex
        /// instead of dots.
        /// </summary>
        private bool mostravalors = false;
        /// <summary>
        /// Program frames kept in UDP mode. For one panel type it is the latest chunk, which is
        /// sent again later; for the repeat-checking type it is the frames sent since the last
        /// reset.
        /// </summary>
        private byte[] tramaBidi = new byte[1024];
        /// <summary>
        /// When true, the next program chunk in UDP mode is not forwarded and the flag clears.
        /// RebreDadesTalvazo clears it for most panel types.
        /// </summary>
        private bool rebutGPRS = false;
        /// <summary>
        /// For one panel type, true when the next program chunk may go to the unit at once;
        /// otherwise the chunk is only stored in tramaBidi.
        /// </summary>
        private bool enviaNapco = false;
        /// <summary>
        /// Seconds of silence from the unit allowed in a UDP session. RebreDadesTalvazo resets it
        /// to 30, and work_GPRS ends when it reaches 0.
        /// </summary>
        private int tempsRebreDades = 0;
        /// <summary>
        /// Tab of TC_GPRS to go back to when a tab change is refused.
        /// </summary>
        private int indexGPRS = 0;
        /// <summary>
        /// Snapshot of tramaBidi taken after a pause, used to see whether a new program chunk
        /// repeats one already sent. vegadesrepeParadox counts these pauses down from 4 and clears
        /// tramaBidi at 0.
        /// </summary>
        private byte[] tramaRepe = new byte[1024];
        private int numtramaBidi;
        private bool igualstramaBidi = false;
        private int numtramaRepe;
        private int vegadesrepeParadox = 4;
        /// <summary>
        /// Whether the current program chunk lies inside the previous one, as judged by
        /// arraysiguals. RebreDadesTalvazo then moves a leading '+' in the reply to its end.
        /// </summary>
        private bool copia;
        private byte[] bufferCopia = new byte[1024];
        private int numbufferCopia;
        private int segonatrucada = 0; //comptador de trucades que es reben
        /// <summary>
        /// Bytes received from the unit since the last reset, used for the marker scans and the
        /// end-of-call checks. AfegeixBufferRecv appends to it, and indexrecv is the fill level.
        /// </summary>
        private byte[] bufferrecv = new byte[1024];
        private int indexrecv;
        /// <summary>
        /// Set to 1 after bytes went to the unit or after this code wrote the 0x10 0x34 pair
        /// itself. The next 0x10 0x34 pair from the unit is then dropped and the flag cleared.
        /// </summary>
        private int enviat1034 = 1;
        /// <summary>
        /// Count of datagrams received in the repeat-checking panel type's session. It starts at
        /// -1, so repeat checks begin with the second datagram.
        /// </summary>
        private int miraParadox = -1;
        /// <summary>
        /// Message that work_GPRS passes to TancaConnexioTalvazo when the session ends.
        /// RebreDadesTalvazo sets it for the end-of-call text, an empty datagram or an error.
        /// </summary>
        private string missatgefinalrebredades = "";
        #endregion
        #endregion Variables
        public enum EstatGPRSType
        {
            Desconnectat = 0,
            EsperantTalvaZo,
            Connectat
        }
        public enum EstatLiniaType
        {
            Despenjat = 0,
            Penjat,
            Marcant,
            Trucant,
            Trucant2,
            Connectant,
            Transmissio
        }
        public enum ModemModeType
        {
            comanda = 0,
            Data
        }
        /// <summary>
        /// Replies to the program. RespostaAT writes the member name in word mode and the numeric
        /// value in short mode, so the member order is the order of the numeric codes. Example:
        /// NO_CARRIER goes out as "\r\nNO_CARRIER\r\n" or as "3\r".
        /// </summary>
        public enum RespostaATType
        {
            OK = 0,
            CONNECT,
            RING,
            NO_CARRIER,
            ERROR,
            CONNECT_1200,
            NO_DIALTONE,
            BUSY,
            NO_ANSWER,
            CONNECC
        }

        //--------------------------------------------------------------------------------------
        public FPrincipal()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Startup order. The panel list loads first (the form closes without it). Then come the
        /// settings, the chosen panel's configuration, the per-architecture files, and finally the
        /// virtual port pair with its open port. The splash runs on its own thread while these
        /// blocking steps run on the UI thread.
        /// </summary>
        private void FPrincipal_Load(object sender, EventArgs e)
        {
            if (!CarregaCentrals())
            {
                MessageBox.Show("      No se dispone de información sobre las Centrales de Alarma     \r      El programa se cerrará.     ",
                    " ERROR DE SISTEMA ", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                // Close and Exit end the application, and return keeps the rest of Load from
                // running on a form without panel data.
                this.Close();
                Application.Exit();
                return;
            }

            Cursor.Current = Cursors.WaitCursor;
            // A background thread, so the splash does not keep the process alive; it is aborted
            // once startup ends.
            Thread splashthread = new System.Threading.Thread(new System.Threading.ThreadStart(SplashScreen));
            splashthread.IsBackground = true;
            splashthread.Start();

            strLlista = string.Empty;
            strLlistaHexa = string.Empty;
            strLlistaErr = string.Empty;
            colorAbans = Color.Black;

            ///////// Tool Tips //////////////////////////////////////////////
            TT_info.SetToolTip(this.RB_Com, "Comunicación local por el puerto serie entre \run equipo TalvaZo conectado a una Central de Alarmas y \rel programa bidireccional de dicha Central");
            TT_info.SetToolTip(this.RB_Remot, "Comunicación a través del canal de datos entre \run equipo TalvaZo que hace las funciones de módem y \run equipo TalvaZo remoto conectado a una Central de Alarmas \rpara la programación bidireccional");
            TT_info.SetToolTip(this.RB_GPRS, "Comunicación a través de IP entre \run equipo TalvaZo remoto conectado a una Central de Alarmas y \rel programa bidireccional de dicha Central");
            TT_info.SetToolTip(this.CB_Com, "Puerto serie donde se ha conectado un equipo TalvaZo para la comunicación local o remota por datos");
            
            TT_info.SetToolTip(this.TB_AbonatTalvazo, "Código de abonado del equipo TalvaZo que está conectado a la Central de Alarmas \r (parámetro 265)");
            TT_info.SetToolTip(this.TB_IdentificadorTalvazo, "Código identificador del equipo TalvaZo que está conectado a la Central de Alarmas \r (parámetro 275) \rPara la transmisión por GPRS/ADSL debe coincidir con el teléfono programado en el programa bidireccional");
            TT_info.SetToolTip(this.TB_CodiAccesGPRS, "Código de acceso a la programación del equipo TalvaZo con el que se desea conectar \r (parámetro 112)");
            TT_info.SetToolTip(this.TB_IP, "IP donde se encuentra el programa TalvaZo Receptora \r (parámetro 260 o 270)");
            TT_info.SetToolTip(this.TB_Port, "Puerto de escucha del programa TalvaZo Receptora \r (parámetro 261 o 271)");
            TT_info.SetToolTip(this.TB_CodiAccesCRA, "Código de acceso al programa TalvaZo Receptora");

            TT_info.SetToolTip(this.TB_IPPublica, "IP pública de este ordenador. Debe rellenarse este campo si se utiliza la conexión por GPRS/ADSL. \rSi se pulsa el botón azul se accede a una página web. \rSi tiene restringido el acceso a internet se debe rellenar manualmente");
            TT_info.SetToolTip(this.TB_PortPublic, "Puerto de escucha de este ordenador. \r\r¡ATENCION! \rAsegurese que este puerto esté abierto por UDP en el router, cortafuegos, etc. \rpara poder recibir datos");

            TT_info.SetToolTip(this.CB_portSerie, @"Puerto COM que se utiliza en el módem del programa bidireccional de la Central de Alarmas");
            TT_info.SetToolTip(this.CB_tipusPanel, @"Tipo de Central de Alarmas con la que se quiere comunicar");

            TT_info.SetToolTip(this.bTestInternet, @"Pulsando aquí se comprueba si el puerto de escucha es correcto");
            TT_info.SetToolTip(this.bBuscaInternet, @"Pulsando aquí accede a la web para buscar la IP pública");

            texte_splash = "Leyendo los valores de configuración ...";

            // With no saved key, the defaults now in the controls are written, so the next start
            // finds one.
            if (!LlegeixValorsRegEdit())
            {
                GuardaValorsRegEdit();
            }

            LlistaInfo(Color.Black, "Configuración leída");

            // Needs centralactual, which LlegeixValorsRegEdit has just set from the saved panel
            // type.
            CarregaPanel();

            // Runs before ExisteixParell starts the setup executable.
            Windows32_64bits();           

            texte_splash = "Inicializando y configurando el puerto de comunicación del módem ... \r\rPuede tardar algún tiempo";

            // At startup this can block for about a minute while ExisteixParell retries opening
            // the port.
            if (ExisteixParell())
            {
                LlistaInfo(Color.Black, "Puerto de comunicación incializado correctamente");
                CB_portSerie.ForeColor = Color.Green;
            }
            else
            {
                LlistaInfo(Color.Red, "No se ha podido configurar el puerto de comunicación");
                CB_portSerie.ForeColor = Color.Red;
                CB_portSerie.Refresh();
            }

            // The program side always starts in command mode.
            modemMode = ModemModeType.comanda;

            if (CB_portSerie.Text == "")
            {
                LlistaInfo(Color.Red, "CONFIGURACION MODEM: No se ha asignado el puerto de comunicación con el programa bidireccional");
            }
            if (CB_tipusPanel.Text == "")
            {
                LlistaInfo(Color.Red, "CONFIGURACION MODEM: No se ha definido el tipo de central");
            }

            // Cleared before the splash is aborted, so later calls to ExisteixParell take the
            // interactive path.
            texte_splash = "";
            Cursor.Current = Cursors.Default;
            splashthread.Abort();

            EstatLinia = EstatLiniaType.Penjat;
            EstatGPRS = EstatGPRSType.Desconnectat;
            TB_EstatModem("Desconectado", Color.DarkGray);

            // Starts the one-second timer only after all state is set.
            temps.Enabled = true;          
        }
        /// <summary>
        /// Runs a message loop for the splash form on the calling thread until the form closes or
        /// the thread is aborted.
        /// </summary>
        public void SplashScreen()
        {
            Application.Run(new Splash());
        }
        /// <summary>
        /// IntPtr.Size is 8 in a 64-bit process, so the choice follows the process. Every file in
        /// the x64 or x86 subfolder of the working directory is copied up into it, overwriting
        /// older copies. Any failure, including a missing subfolder, logs one message and stops
        /// copying the rest.
        /// </summary>
        private void Windows32_64bits()
        {
            string rutarepo = Directory.GetCurrentDirectory();
            string desti;
            if (IntPtr.Size == 8)
            {
                // Sistema de 64 bits                
                desti = rutarepo + @"\x64\"; 
            }
            else
            {
                // Sistema de 32 bits
                desti = rutarepo + @"\x86\";                        
            }
            try
            {
                string filename;
                string sourceFile;
                string destFile;
                string[] files = Directory.GetFiles(desti);

                foreach (string s in files)
                {
                    // use Path class to manipulate file and directory paths
                    filename = Path.GetFileName(s);
                    sourceFile = s;
                    destFile = Path.Combine(rutarepo, filename);
                    // To copy a file to another location and 
                    // overwrite the destination file if it already exists.
                    File.Copy(sourceFile, destFile, true);
                }
            }
            catch
            {
                LlistaInfo(Color.Red, "Error puerto de comunicación: No se puede encontrar el fichero. Póngase en contacto con su distribuidor");
            }
        }
        /// <summary>
        /// Returns false only when the panel file is missing. Each line's text before the first
        /// comma becomes an entry of CB_tipusPanel, in file order; the whole lines stay in
        /// TipusCentrals. It runs again on every panel choice, so edits made by GuardaParamCentral
        /// last only until then.
        /// </summary>
        private bool CarregaCentrals()
        {
           
            if (!File.Exists("Centrals34.ctr"))
            {
                return false;
            }
            TipusCentrals = File.ReadAllLines("Centrals34.ctr"); //Obtiene la lista de las centrales soportadas
            CB_tipusPanel.Items.Clear();
            string nomCentral;
            foreach (string linia in TipusCentrals)
            {
                nomCentral = linia.Split(',')[0];
                CB_tipusPanel.Items.Add(nomCentral);     //Llena el combobox de centrales de alarma
            }
            return true;
        }
        /// <summary>
        /// Builds strpar for the chosen panel type. Every field after the name is tagged '#' plus a
        /// key: digits 1 to 9 for fields 1 to 9, then the letters A to G, O and P for fields 10 to
        /// 18. Example: the line "X,a,b" gives "#1a#2b"; field 10 is tagged "#A" and field 17 "#O".
        /// </summary>
        private void CarregaPanel()
        {
            int contaPanel=0;
            bool trobat = false;
            strpar = @"";

            while (!trobat && !string.IsNullOrEmpty(TipusCentrals[contaPanel]))
            {
                // Substring test: the first line containing the name wins, and an empty name
                // matches the first line. If the search reaches an empty entry without a match,
                // strpar stays empty.
                if (TipusCentrals[contaPanel].Contains(centralactual)) //Busca en la lista de centrales la seleccionada y lee los parámetros
                {
                    trobat = true;
                    PanelActual = TipusCentrals[contaPanel].Split(','); 
                }
                else
                {
                    contaPanel++;
                }
            }

            if (trobat)
            {
                string comTrama;
                int registre = 0;
                string[] lletres = new string[] { "A", "B", "C", "D", "E", "F", "G", "O", "P" };

                for (int i = 1; i < PanelActual.Length; i++)
                {
                    if (i < 10)
                    {
                        comTrama = i.ToString();
                    }
                    else
                    {
                        registre = i - 10;
                        comTrama = lletres[registre];
                    }
                    strpar += '#' + comTrama + PanelActual[i];
                }
            }
        }
        /// <summary>
        /// Saves the settings before closing any UDP session. The empty message makes
        /// TancaConnexioTalvazo log nothing.
        /// </summary>
        private void FPrincipal_FormClosing(object sender, FormClosingEventArgs e)
        {
            GuardaValorsRegEdit();
            TancaConnexioTalvazo("");
        }
        /// <summary>
        /// Saves first, since the combo already shows the new choice, then switches one panel type
        /// by name to short numeric replies. CarregaCentrals clears and refills the items, which
        /// drops the selection, so the last step puts the name back.
        /// </summary>
        private void CB_tipusPanel_DropDownClosed(object sender, EventArgs e)
        {
            IndexPanel = CB_tipusPanel.SelectedIndex;
            GuardaValorsRegEdit();
            centralactual = CB_tipusPanel.Text;
            if (centralactual == "Galaxy")
            {
                r_respostacurta = true;
            }
            else
            {
                r_respostacurta = false;
            }
            CarregaCentrals();
            CarregaPanel();
            CB_tipusPanel.Text = centralactual;
        }

        //Temps i timer------------------------------------------------------------------
        private void temps_Tick(object sender, EventArgs e)
        {

            //contadors de temps------------------------------------------------
            if (tB_TX.BackColor == Color.Lime)
                tB_TX.BackColor = Color.DarkOliveGreen;
            // Every second, lit TX and RX indicators go back to their dark colours, and each
            // countdown field below runs its action when it reaches 0.
            if (tB_RX.BackColor == Color.Red)
                tB_RX.BackColor = Color.Brown;
            // Only in command mode with a green status: after 10 idle seconds the line is shown as
            // disconnected.
            if (modemMode == ModemModeType.comanda)
            {
                if ((tB_Modem.BackColor == Color.Green) && (tempstimer > 0))
                {
                    tempstimer--;
                    if (tempstimer == 0)
                    {
                        EstatLinia = EstatLiniaType.Penjat;
                        TB_EstatModem("Desconectado", Color.DarkGray);
                        SetLlistaRebre(Color.DarkGray,"Desconectado");
                        colorAbans = Color.Black;
                    }
                }
            }

            // Delayed answer. It is set to -1 when it fires, so it runs once.
            if (tempsATA > 0)
            {
                tempsATA--;
                if (tempsATA == 0)
                {
                    tempsATA = -1;
                    if (!RB_GPRS.Checked)
                    {
                        // Clearing thCom ends the SP_Com_DataReceived loop before work_COM starts
                        // reading SP_Com.
                        thCom = null;
                        ConnectarPanel();
                    }
                    else if (EstatGPRS == EstatGPRSType.Connectat)
                    {
                        // Over UDP it connects only if the handshake was accepted.
                        ConnectarPanelGPRS();
                    }
                }
            }

            // Keep-alive: after 25 seconds without traffic, one zero byte goes to the unit and the
            // countdown restarts.
            if (tempssenseresposta > 0)
            {
                tempssenseresposta--;
                if (tempssenseresposta == 0)
                {
                    byte[] buf2 = new byte[1];
                    SP_Com.Write(buf2, 0, 1);
                    tempssenseresposta = 25;
                }
            }

            // No reply to a UDP dial within 30 seconds closes the session.
            if (tempsTalvazo > 0)
            {
                tempsTalvazo--;
                if (tempsTalvazo == 0)
                {
                    TancaConnexioTalvazo("Por problemas en la red GPRS/ADSL no se ha podido establecer la comunicación con el equipo Talvazo.");
                }
            }

            if (tempsNapco > 0)
            {
                tempsNapco--;
            }

            // Resends the dial once the countdown runs out; the number is sent without its ';'.
            // The countdown is not restarted here.
            if (tempsRing > 0)
            {
                tempsRing--;
                if (tempsRing == 0)
                {
                    string num = this.numTelefonTalvaZo;
                    num = num.TrimEnd(';');
                    string comanda = "ATD" + num + "\r";                    
                    // Only over UDP; in serial mode the countdown runs out with no effect.
                    if (RB_GPRS.Checked)    
                    {
                        EnviaGPRS(comanda);
                    }
                }
            }

            // work_GPRS ends its session when this reaches 0.
            if (tempsRebreDades > 0)
            {
                tempsRebreDades--;
            }
        }
        /// <summary>
        /// Connection countdown. Above 0 it counts down, with green text once the unit is connected
        /// and yellow while waiting. At 0, a connected unit whose program never dialled is dropped,
        /// and so is an SMS wait (tab 1). A request pending through the central instead goes on
        /// into negative values with salmon text until -60 closes it. Example: with the answer
        /// "OK,120", 120 yellow seconds pass, then 60 salmon ones, then the close.
        /// </summary>
        private void timerConnex_Tick(object sender, EventArgs e)
        {
            if (tempsconnex > 0)
            {
                tempsconnex--;
                if (EstatGPRS == EstatGPRSType.Connectat)
                {
                    SetBotoConnectar(Color.LimeGreen, "Conectar el programa bidi antes de " + Convert.ToString(tempsconnex) + " seg."); 
                }
                else
                {
                    SetBotoConnectar(Color.Yellow, Convert.ToString(tempsconnex) + " seg.");
                }
            }

            else if (tempsconnex == 0 && EstatGPRS == EstatGPRSType.Connectat)
            {
                TancaConnexioTalvazo("No se ha conectado el programa bidi con el equipo Talvazo");
            }
            else if (tempsconnex == 0 && EstatGPRS == EstatGPRSType.EsperantTalvaZo && TC_GPRS.SelectedIndex == 1)
            {
                TancaConnexioTalvazo("El equipo TalvaZo no se ha podido conectar");
            }
            else if (tempsconnex > -60)
            {
                tempsconnex--;
                SetBotoConnectar(Color.Salmon, Convert.ToString(tempsconnex) + " seg.");
                TB_EstatModem("Estableciendo la comunicación", Color.Salmon);
            }
            else if (tempsconnex == -60)
            {
                TancaConnexioTalvazo("No se ha podido realizar la conexión GPRS/ADSL con la Central Receptora");
            }
        }
        //-------------------------------------------------------------------------------------------------------------------------------------


        //LIMITA ELS CARACTERS DE ENTRADA EN UN TEXT BOX
        #region Funcions sobre les entrades dels Textbox
        public string GetExternalIp()
        {
            // Asks a public check service for this host's address: the text between "Address:" and
            // "</body>", trimmed. A span longer than 20 characters returns a message instead. If
            // "Address:" is missing, the start becomes 7 (-1 plus its 8 characters). A missing
            // "</body>" makes Substring throw, and the last catch turns that into an error text.
            // The caller puts the result straight into TB_IPPublica, and bConnectar_Click's
            // address pattern refuses the message texts.
            string externalIP = "127.0.0.1";
            try
            {
                string whatIsMyIp = "http://checkip.dyndns.org";
                WebClient wc = new WebClient();
                string requestHtml = wc.DownloadString(whatIsMyIp);
                int first = requestHtml.IndexOf("Address:", StringComparison.Ordinal) + "Address:".Length;
                int last = requestHtml.IndexOf("</body>", StringComparison.Ordinal);
                if ((last - first) > 20)
                {
                    return "No se ha encontrado la IP";
                }
                externalIP = requestHtml.Substring(first, last - first).Trim();
                return externalIP;
            }
            catch (WebException)
            {
                // Possiblement sense connexió a internet                
                return "sin internet";
            }
            catch (Exception)
            {
                // Altres errors
                return "Error buscando IP";
            }
        }
        /// <summary>
        /// Lets digits and control keys such as Backspace through and drops every other key press.
        /// The port fields that use it also run PortValid on leave, which checks pasted text.
        /// </summary>
        private void TextBox_nomesNumeros(object sender, KeyPressEventArgs e)
        {
            if (Char.IsDigit(e.KeyChar))
            {
                e.Handled = false;
            }
            else if (Char.IsControl(e.KeyChar))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// The same filter for hex fields: 0-9, a-f and A-F pass, so lower-case letters are kept as
        /// typed.
        /// </summary>
        private void TextBox_nomesHexa(object sender, KeyPressEventArgs e)
        {
            if (Uri.IsHexDigit(e.KeyChar))
            {
                e.Handled = false;
            }
            else if (Char.IsControl(e.KeyChar))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Left-pads the text with zeros to MaxLength and upper-cases it. Example: MaxLength 6 and
        /// "a3" give "0000A3".
        /// </summary>
        private void TextBox_omplirZeros(object sender, EventArgs e)
        {
            ((TextBox)sender).Text = ((TextBox)sender).Text.PadLeft(((TextBox)sender).MaxLength, '0');
            ((TextBox)sender).Text = ((TextBox)sender).Text.ToUpper();
        }
        /// <summary>
        /// On leaving a port field, the text is normalised and range-checked. "080" becomes "80".
        /// Anything that is not a whole number from 0 to 65535, such as empty text or 70000,
        /// becomes "0" with a log line.
        /// </summary>
        private void PortValid(object sender, EventArgs e)
        {
            try
            {
                int PortTransmesa = Convert.ToInt32(((TextBox)sender).Text);
                ((TextBox)sender).Text = Convert.ToString(PortTransmesa);
                // Only a range check; the parsed value is discarded.
                ushort.Parse(((TextBox)sender).Text);
            }
            catch
            {
                ((TextBox)sender).Text = "0";
                SetLlistaRebre(Color.Red, "Puerto IP incorrecto");
            }
        }
        #endregion
        //GUARDAR I LLEGIR DADES RELATIVES A LES CONEXIONS i A LES CENTRALS-------------------------------------------

        #region Regedit
        public void GuardaValorsRegEdit()
        {
            // Deletes and recreates the key under the default user hive, so it holds exactly the
            // values below. A failed delete, as on a first run with no key, is only logged and the
            // write goes on.
            try
            {
                try
                {
                    Registry.Users.DeleteSubKey(".DEFAULT\\Software\\TalvaZo_Modem13");
                }
                catch (Exception ex)
                {
                    LlistaInfo(Color.Red, ex.Message);
                }

                RegistryKey Editor_Registre = Registry.Users.CreateSubKey(".DEFAULT\\Software\\TalvaZo_Modem13");
                //guarda...
                Editor_Registre.SetValue("PortSerie", CB_portSerie.Text);
                Editor_Registre.SetValue("TipusPanel", CB_tipusPanel.Text);
                Editor_Registre.SetValue("PortCom", CB_Com.Text);
                // Always the same fixed executable name, whatever was read.
                Editor_Registre.SetValue("Setup", "setupc.exe");
                Editor_Registre.SetValue("TipusCom", tipuscom);

                Editor_Registre.SetValue("CodiAccesGPRS", TB_CodiAccesGPRS.Text);
                Editor_Registre.SetValue("IPCentral", TB_IP.Text);
                Editor_Registre.SetValue("PortCentral", TB_Port.Text);
                Editor_Registre.SetValue("CodiAccesCentral", TB_CodiAccesCRA.Text);
                Editor_Registre.SetValue("IPPublica", TB_IPPublica.Text);
                Editor_Registre.SetValue("PortEscolta", TB_PortPublic.Text);
                Editor_Registre.Close();

            }
            catch (Exception ex1)
            {
                LlistaInfo(Color.Red, ex1.Message);
            }
        }
        /// <summary>
        /// Returns false when the key is missing; the values then come from an empty key and every
        /// default is used. Setting Checked from code does not raise the radio buttons' Click
        /// handlers, so each branch repeats the control changes those handlers make. Any saved
        /// connection type other than "Remota" or "Local", including an empty one, selects UDP
        /// mode.
        /// </summary>
        public Boolean LlegeixValorsRegEdit()
        {
            Boolean llegit = true;
            //mira si existeix la clau...
            RegistryKey Editor_Registre = Registry.Users.OpenSubKey(
               ".DEFAULT\\Software\\TalvaZo_Modem13", RegistryKeyPermissionCheck.ReadWriteSubTree);

            if (Editor_Registre == null)
            {
                //la crea si cal
                Editor_Registre = Registry.Users.CreateSubKey(".DEFAULT\\Software\\TalvaZo_Modem121");
                //i retorna 'false' indicant que les dades no existien
                llegit = false;
            }

            //si existeixen, llegeix les dades...
            try
            {
                portserie = Convert.ToString(Editor_Registre.GetValue("PortSerie", ""));
                // The saved port is added to the list if absent, because a drop-down list can only
                // show items it contains.
                if (!CB_portSerie.Items.Contains(portserie))
                {
                    CB_portSerie.Items.Add(portserie);
                }
                CB_portSerie.Text = portserie;
                CB_tipusPanel.Text = Convert.ToString(Editor_Registre.GetValue("TipusPanel", ""));
                centralactual = CB_tipusPanel.Text;
                // Only sets short replies here; it never clears them.
                if (centralactual == "Galaxy")
                {
                    r_respostacurta = true;
                }
                IndexPanel = CB_tipusPanel.Items.IndexOf(CB_tipusPanel.Text);

                ComCOM = Convert.ToString(Editor_Registre.GetValue("PortCom", ""));
                if (!CB_Com.Items.Contains(ComCOM))
                {
                    CB_Com.Items.Add(ComCOM);
                }
                CB_Com.Text = ComCOM;
                
                fitxersetupc = Convert.ToString(Editor_Registre.GetValue("Setup", "setupc.exe"));
                tipuscom = Convert.ToString(Editor_Registre.GetValue("TipusCom",""));
                if (tipuscom == "Remota")
                {
                    this.RB_Remot.Font = new System.Drawing.Font(this.Font, FontStyle.Bold);
                    this.RB_Remot.BackColor = Color.Cyan;
                    this.RB_Remot.Checked = true;
                }
                else if (tipuscom == "Local")
                {
                    this.RB_Com.Font = new System.Drawing.Font(this.Font, FontStyle.Bold);
                    this.RB_Com.BackColor = Color.Cyan;
                    this.RB_Com.Checked = true;
                }
                else
                {
                    this.RB_GPRS.Font = new System.Drawing.Font(this.Font, FontStyle.Bold);
                    this.RB_GPRS.BackColor = Color.Cyan;
                    this.RB_GPRS.Checked = true;
                    this.SetBotoConnectar(Color.Lime, "CONECTAR");
                    this.L_Com.Enabled = false;
                    this.CB_Com.Enabled = false;
                    this.TC_GPRS.Enabled = true;
                    this.P_GPRS.Enabled = true;
                    this.P_SMS.Enabled = true;
                    this.TB_IPPublica.Enabled = true;
                    this.TB_PortPublic.Enabled = true;
                    this.bTestInternet.Enabled = true;
                    this.P_SMS.Enabled = true;
                }
                TB_CodiAccesGPRS.Text = Convert.ToString(Editor_Registre.GetValue("CodiAccesGPRS", ""));
                TB_IP.Text = Convert.ToString(Editor_Registre.GetValue("IPCentral", ""));
                TB_Port.Text = Convert.ToString(Editor_Registre.GetValue("PortCentral", ""));
                TB_CodiAccesCRA.Text = Convert.ToString(Editor_Registre.GetValue("CodiAccesCentral", ""));
                TB_IPPublica.Text = Convert.ToString(Editor_Registre.GetValue("IPPublica", ""));
                TB_PortPublic.Text = Convert.ToString(Editor_Registre.GetValue("PortEscolta", ""));
            }
            catch (Exception ex2)
            {
                LlistaInfo(Color.Red, "Error al cargar la configuración: " + ex2.Message);
            }
            return llegit;
        }
        #endregion
        /// <summary>
        /// Runs the setup executable hidden, with the given arguments, and returns its standard
        /// output. A non-zero exit code or a failure to start returns a text that begins "Error en
        /// la configuración del módem", with the exit code and standard error appended. Callers
        /// detect failure by searching the result for "Error".
        /// </summary>
        private string ExecutarComandes(string comanda)
        {
            string resultat = "";
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = fitxersetupc;
                    process.StartInfo.Arguments = comanda;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.CreateNoWindow = true;
                    process.Start();

                    // stderr is read while stdout is read to the end, so the tool never blocks on
                    // a full pipe.
                    System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
                    string output;
                    using (StreamReader lectorSortida = process.StandardOutput)
                        output = lectorSortida.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        resultat = "Error en la configuración del módem: " + process.ExitCode + "\n\r" + error.Result;

                    }
                    else
                    {
                        resultat = output;
                    }
                }
            }
            catch (Exception e)
            {
                resultat = "Error en la configuración del módem: " + e.Message + ". Póngase en contacto con su distribuidor";
            }
            return resultat;
        }                
        /// <summary>
        /// Makes sure virtual pair 7 exists, that its CNCB7 side is named COM11, and that
        /// SP_portSerie is open on that port. An "Error" from the list command returns false at
        /// once. Success needs "COM11" in the last output; during startup, though, the result
        /// depends only on opening the port.
        /// </summary>
        private bool ExisteixParell()
        {
           
            bool exist = false;
            // A second splash, started only when the pair must be installed during startup.
            Thread splashthread = new System.Threading.Thread(new System.Threading.ThreadStart(SplashScreen));

            string resposta = ExecutarComandes("list");
            
            if (resposta.Contains("Error"))
            {
                return exist;
            }
           

            // Neither side listed means the pair does not exist yet.
            if ((resposta.IndexOf("CNCA7") < 0) && (resposta.IndexOf("CNCB7") < 0))
            {
                if (texte_splash != "")
                {
                    Cursor.Current = Cursors.WaitCursor;                    
                    splashthread.IsBackground = true;
                    splashthread.Start();
                }
                else
                {
                    LlistaInfo(Color.Black, "Instalando el puerto de comunicación. Espere un momento, por favor");
                }

                //Si no existeix el parell li diu de crear-lo
                resposta = ExecutarComandes("install 7 * *");
                // The combo and the CNCA7 side get COM1 as their first name.
                CB_portSerie.Text = "COM1";
                resposta = ExecutarComandes("change CNCA7 PortName=" + CB_portSerie.Text);
            }

            // Matches the list output, or the output of the rename just above, whenever it
            // mentions CNCB7.
            if (resposta.IndexOf("CNCB7") >= 0)
            {
                resposta = ExecutarComandes("change CNCB7 PortName=COM11"); 
            }

            if (resposta.IndexOf("COM11") >= 0)
            {
                exist = true;
            }
            else
            {
                LlistaInfo(Color.Red, resposta);
            }

            // Startup path: up to 6 tries to open the port, 10 seconds apart. The name check above
            // no longer counts.
            if (texte_splash != "")
            {
                exist = false;
                texte_splash = "Abriendo el puerto de comunicaciones...";
                int attempts = 6;
                while (attempts > 0)
                {
                    if (ObrirPortSerie())
                    {
                        exist = true;
                        attempts = 0;
                    }
                    else
                    {
                        // Also sleeps after the last failed try, so all six failures take about a
                        // minute.
                        System.Threading.Thread.Sleep(10000);
                        attempts--;
                    }
                }
                texte_splash = "";
                Cursor.Current = Cursors.Default;
                splashthread.Abort();
            }
            else
            {

                // Interactive path: an already open port keeps the result of the name check.
                if (!SP_portSerie.IsOpen)
                {
                    if (ObrirPortSerie())
                    {
                        exist = true;
                    }
                    else
                    {
                        exist = false;
                    }
                }
            }

            return exist;                
        }
        /// <summary>
        /// Reads the CNCA7 name from the setup tool's output: the text after the last "CNCA7
        /// PortName=" up to the next newline. Example: "CNCA7 PortName=COM5\n" gives "COM5". With
        /// no such text the combo is cleared. The result is saved either way.
        /// </summary>
        private void BuscaCNCA7(string resposta)
        {
                //BUSCA QUIN PORT S'HA CREAT EN EL SETUPC (CNCA7)         
                string nouport = "";

                int indexNouport = resposta.LastIndexOf("CNCA7 PortName=");
                if (indexNouport >= 0)
                {
                    resposta = resposta.Substring(indexNouport);
                    int retorn = resposta.IndexOf("\n");
                    int igual = resposta.IndexOf("=");
                    nouport = resposta.Substring(igual + 1, retorn - igual - 1);
                    if (!CB_portSerie.Items.Contains(nouport))
                    {
                        CB_portSerie.Items.Add(nouport);
                    }
                }
                CB_portSerie.Text = nouport;
                GuardaValorsRegEdit();
            
            
        }
        //Omple les llistes --------------------------------------------------------------
        private void displayLlistaInfo(object sender, EventArgs e)
        {
            // Runs on the UI thread through Invoke. It appends the stored message in its colour at
            // the end of the log and scrolls to it.
            TB_Rebre.SelectionStart = TB_Rebre.TextLength;
            TB_Rebre.SelectionLength = 0;
            TB_Rebre.SelectionColor = colorLlistaErr;
            TB_Rebre.AppendText(strLlistaErr);
            TB_Rebre.ScrollToCaret();
        }
        /// <summary>
        /// Builds the log line with a timestamp and shows it synchronously. "hh" is the 12-hour
        /// clock, so 01 can mean 1 am or 1 pm. Invoke waits until displayLlistaInfo has read the
        /// shared fields, and it needs the form's window handle to exist.
        /// </summary>
        private void LlistaInfo(System.Drawing.Color color, string missatge)
        {


            //Construye el comentario
            strLlistaErr = "\n" + String.Format("{0:dd/MM/yyy hh:mm:ss.fff}", DateTime.Now) + " ->   " + missatge;
            colorLlistaErr = color;
            Invoke(new EventHandler(displayLlistaInfo));

        }
        /// <summary>
        /// Target of the delegate used when SetLlistaRebre or SetLlistaCOMHexa is called off the UI
        /// thread.
        /// </summary>
        private void SetLListaRebreContents(string text, Color ColorLlista)
        {
            this.TB_Rebre.SelectionStart = TB_Rebre.TextLength;
            this.TB_Rebre.SelectionLength = 0;
            this.TB_Rebre.SelectionColor = ColorLlista;
            this.TB_Rebre.AppendText(text);
            this.TB_Rebre.ScrollToCaret();
        }        
        /// <summary>
        /// Logs traffic bytes. A new timestamped line starts when the colour changes, more than 300
        /// ms have passed, or the colour is DarkGreen, Lime, Chocolate or DarkKhaki; otherwise one
        /// space is appended. Chocolate marks bytes to the program. DarkGreen marks program bytes
        /// sent on, and DarkKhaki program bytes held back. Lime is logged only with mostravalors.
        /// </summary>
        public void SetLlistaCOMHexa(System.Drawing.Color color, byte[] buffer, int nbytes)
        {
            diaHoraAra = DateTime.Now;            
            TicksPassats = diaHoraAra.Ticks - diaHoraAbans.Ticks;
            TimeSpan dif = new TimeSpan(TicksPassats);
            string strbytes = " ";
            if ((colorAbans != color) || (dif.TotalMilliseconds > 300) || color == Color.DarkGreen || color == Color.Lime || color == Color.Chocolate || color == Color.DarkKhaki)
            {
                if (color == Color.Chocolate)
                {
                    if (mostravalors)
                        strbytes = "<< Data recv: " + BitConverter.ToString(buffer, 0, nbytes);
                    else
                    {
                        strbytes = "<< Data recv:  ";
                        // Values hidden: one dot per byte plus four, so 3 bytes show 7 dots.
                        for (int i = 0; i < nbytes + 4; i++)
                            strbytes += "· ";
                    }
                }
                else if (color == Color.Lime && mostravalors)
                {
                    strbytes = "<< Data recv: " + BitConverter.ToString(buffer, 0, nbytes);
                }
                else if (color == Color.DarkGreen || color == Color.Purple || color == Color.DarkKhaki)
                {
                    if (mostravalors)
                        strbytes = ">> Data send: " + BitConverter.ToString(buffer, 0, nbytes);
                    else
                    {
                        strbytes = ">> Data send:  ";
                        for (int i = 0; i < nbytes + 4; i++)
                            strbytes += "· ";
                    }
                }
                else
                    return;

                // The header timestamp. Colour and time are stored only when a new line starts.
                strbytes = "\n" + String.Format("{0:dd/MM/yyy hh:mm:ss.fff}", DateTime.Now) + " ->   " + strbytes;

                colorAbans = color;
                diaHoraAbans = diaHoraAra;
            }

            try
            {
                // Invoke waits for the UI thread; any error, such as a closed form, is ignored.
                if (TB_Rebre.InvokeRequired)
                {
                    this.Invoke(new SetLListaRebreContentsDelegate(this.SetLListaRebreContents), new object[] { strbytes, color });
                }
                else
                {
                    this.TB_Rebre.SelectionStart = TB_Rebre.TextLength;
                    this.TB_Rebre.SelectionLength = 0;
                    this.TB_Rebre.SelectionColor = color;
                    this.TB_Rebre.AppendText(strbytes);
                    this.TB_Rebre.ScrollToCaret();
                }
            }
            catch { }
        }
        /// <summary>
        /// Empty messages are ignored, which lets callers pass "" to log nothing. CR and LF are
        /// shown as '&lt;' and '~', so "OK\r\n" appears as "OK&lt;~".
        /// </summary>
        public void SetLlistaRebre(Color color, string missatge)
        {
            if (missatge == "")
            {
                return;
            }
            else
            {
                missatge = missatge.Replace("\r", "<");
                missatge = missatge.Replace("\n", "~");
                strLlista = "\n" + String.Format("{0:dd/MM/yyy hh:mm:ss.fff}", DateTime.Now) + " ->   " + missatge;
            }
            try
            {
                if (TB_Rebre.InvokeRequired)
                {
                    this.Invoke(new SetLListaRebreContentsDelegate(this.SetLListaRebreContents), new object[] { strLlista, color });
                }
                else
                {
                    this.TB_Rebre.SelectionStart = TB_Rebre.TextLength;
                    this.TB_Rebre.SelectionLength = 0;
                    this.TB_Rebre.SelectionColor = color;
                    this.TB_Rebre.AppendText(strLlista);
                    this.TB_Rebre.ScrollToCaret();
                }
            }
            catch { };

        }
        /// <summary>
        /// Empty text hides the button; otherwise the button is shown with the given colour and
        /// text.
        /// </summary>
        private void SetBotoConnectarContents(string text, Color ColorLlista)
        {
            if (text == string.Empty)
            {
                this.bConnectar.Visible = false;                
            }
            else
            {
                this.bConnectar.Visible = true;
                this.bConnectar.BackColor = ColorLlista;                
                this.bConnectar.Text = text;                
            }
        }
        /// <summary>
        /// The colour also works as state: bConnectar_Click starts a request only while it is Lime.
        /// </summary>
        public void SetBotoConnectar(Color color, string missatge)
        {
            try
            {
                if (bConnectar.InvokeRequired)
                {
                    this.Invoke(new SetBotoConnectarContentsDelegate(this.SetBotoConnectarContents), new object[] { missatge, color });
                }
                else
                {                    
                    if (missatge == string.Empty)
                    {
                        this.bConnectar.Visible = false;
                    }
                    else
                    {
                        this.bConnectar.Visible = true;
                        this.bConnectar.BackColor = color;
                        this.bConnectar.Text = missatge;
                    }
                }
            }
            catch { };
        }
        private delegate void SetBotoConnectarContentsDelegate(string text, Color ColorLlista);
        private delegate void SetBotoDesconnectarContentsDelegate(bool estat);
        private delegate void SetLListaRebreContentsDelegate(string text, Color ColorLlista);
        /// <summary>
        /// true shows the cancel button and locks the request fields. false also sets
        /// PrimeraConnexioTalvazo again, so the next wait binds a new socket.
        /// </summary>
        private void SetBotoDesconnectarContents(bool estat)
        {
            this.bDesconnectar.Visible = estat;
            this.P_GPRS.Enabled = !estat;
            if (!estat)
            {
                PrimeraConnexioTalvazo = true;
            }
        }
        public void SetBotoDesconnectar(bool estat)
        {
            try
            {
                if (bDesconnectar.InvokeRequired)
                {
                    this.Invoke(new SetBotoDesconnectarContentsDelegate(this.SetBotoDesconnectarContents), new object[] {estat});
                }
                else
                {
                    this.bDesconnectar.Visible = estat;
                    this.P_GPRS.Enabled = !estat;
                    if (!estat)
                    {
                        PrimeraConnexioTalvazo = true;
                    }
                }
            }
            catch { }
        }

        // -----------------------------------------------------------------------------
        // Serveis auxiliars
        // Busquen el part del parametre ajustat a la variable
        private void GuardaParamCentral(string central, string param)
        {
            // Replaces, in memory only, the first line containing the name with the name and the
            // new fields. CarregaCentrals reading the file again discards the change.
            int contaPanel = 0;
            bool trobat = false;
            while (!trobat && !string.IsNullOrEmpty(TipusCentrals[contaPanel]))
            {
                if (TipusCentrals[contaPanel].Contains(central))
                {
                    trobat = true;
                    TipusCentrals[contaPanel] = central + ',' + param;
                }
                else
                {
                    contaPanel++;
                }
            }
        }
        private void CB_tipusPanel_SelectedValueChanged(object sender, EventArgs e)
        {
        }
        
        //---------------------------------------------------------------
        //COM DE LA CONNEXIO AMB EL MODEM
        private void CB_portSerie_DropDown(object sender, EventArgs e)
        {
            //TROBA ELS PORTS DEL SISTEMA !!!!!
            string[] listaPorts = System.IO.Ports.SerialPort.GetPortNames();
            // Offers the names COM1 to COM29 that no port on the system uses now, since the chosen
            // name goes to a port the setup tool creates.
            CB_portSerie.Items.Clear();            
            for (int i=1; i < 30; i++)
            {
                string com = "COM" + Convert.ToString(i);
                if (Array.IndexOf(listaPorts,com)< 0)
                {
                    CB_portSerie.Items.Add(com);
                }                                
            }
        }
        /// <summary>
        /// Renames the CNCA7 side of the pair to the chosen free name and logs the name the tool
        /// reports. ExisteixParell first makes sure the pair exists and SP_portSerie is open.
        /// </summary>
        private void CB_portSerie_DropDownClosed(object sender, EventArgs e)
        {
            
            string resposta;
            
            string valor = CB_portSerie.Text;
            if (valor == "")
            {
                LlistaInfo(Color.Red, "No se ha elegido ningún puerto");
                return;
            }            
            if (ExisteixParell())
            {
                resposta = ExecutarComandes("change CNCA7 PortName=" + valor);

                if(resposta.IndexOf("Error") >=0)
                {
                    LlistaInfo(Color.Red, resposta);
                    return;
                }

                // "CNCA7 PortName=" has 15 characters, so the index lands just after "=". Example:
                // "...CNCA7 PortName=COM5\n..." gives "COM5".
                int index = resposta.LastIndexOf("CNCA7 PortName=") + "CNCA7 PortName=".Length;
                string retorn = resposta.Substring(index);                
                index = retorn.IndexOf("\n");
                valor = retorn.Substring(0, index);

                LlistaInfo(Color.Black, "Puerto serie conectado :    " + valor);                
                // Parses the same output again and saves the settings.
                BuscaCNCA7(resposta);
            }
        }
        

        /// <summary>
        /// Lists the system's serial ports that do not belong to the virtual pair, as candidates
        /// for the link to the relay unit.
        /// </summary>
        private void CB_Com_DropDown(object sender, EventArgs e)
        {
            //TROBA ELS PORTS DEL SISTEMA
            string[] listaPorts = System.IO.Ports.SerialPort.GetPortNames();
            string resposta = ExecutarComandes("list");
            int index, retorn;
            string[] ports = new string[20];
            int j = 0;
            // Each pass takes the next "COM" name up to the end of its line, such as "COM11" from
            // "CNCB7 PortName=COM11\n". A "COM" not followed by a digit is skipped, and text
            // before "COM" on a later line is dropped. The loop stops when three or fewer
            // characters remain; ports holds up to 20 names.
            while(resposta.Length>3 )
            {
                index = resposta.IndexOf("COM");
                retorn = resposta.IndexOf('\n');
                if (retorn < index)
                {
                    resposta = resposta.Substring(index);
                }
                else if (! Char.IsDigit(resposta[index+3]))
                {
                    resposta = resposta.Substring(index+3);                    
                }
                else
                {
                    if (retorn<0)
                    {
                        retorn = resposta.Length;
                    }
                    ports[j] = resposta.Substring(index, retorn - index);
                    
                    j++;
                    resposta = resposta.Substring(retorn + 1);
                }                
            }
            // Removes every pair name found, then anything not containing "COM". The null slots of
            // ports remove nothing.
            foreach (string port in ports)
            {
                listaPorts = listaPorts.Where(w => w != port).ToArray();
                listaPorts = listaPorts.Where(w => w.Contains("COM")).ToArray();
            }

            CB_Com.Items.Clear();
            CB_Com.Items.AddRange(listaPorts);
            
        }
        /// <summary>
        /// Reopens SP_Com on the chosen port. ReadTimeout 540000 ms is 9 minutes, which is how long
        /// SP_Com_DataReceived and read_from_client block on a silent unit before their timeout
        /// handling runs. A failed open clears ComCOM, so no dial is tried on it.
        /// </summary>
        private void CB_Com_DropDownClosed(object sender, EventArgs e)
        {
            //Tanca port si estava obert
            if (SP_Com.IsOpen)
            {
                    SP_Com.Close();
                    LlistaInfo(Color.Black, "Port COM: Tancat");
            }
            //Obra port
            if (CB_Com.Text != "")
            {
                SP_Com.Encoding = System.Text.Encoding.GetEncoding(1252);
                SP_Com.PortName = CB_Com.Text;
                SP_Com.BaudRate = 115200;
                SP_Com.ReadTimeout = 540000;
                try
                {
                    SP_Com.Open();
                    LlistaInfo(Color.Black, "Port COM: " + SP_Com.PortName);
                    ComCOM = SP_Com.PortName;
                    CB_Com.ForeColor = Color.Green;
                    GuardaValorsRegEdit();                    
                }
                catch (Exception ex)
                {
                    LlistaInfo(Color.Red, "Error al abrir el puerto serie: " + ex.Message);
                    CB_Com.ForeColor = Color.Red;
                    ComCOM = "";
                }
            }
            else
            {                
                // No selection means no link, and the empty value is saved.
                ComCOM = "";
                CB_Com.BackColor = SystemColors.Control;
                CB_Com.ForeColor = SystemColors.WindowText;             
                GuardaValorsRegEdit();
            }
        }


        //---------------------------------------------------------------
        //RECEPCIÓ DE DADES PEL PUERT I PASO A TRUCADES O COMANDES
        private bool ObrirPortSerie()
        {
            // Always closes and reopens SP_portSerie on COM11, the CNCB7 side named by
            // ExisteixParell. CB_portSerie holds the name given to the CNCA7 side. Both buffers
            // are set to 16 KB.
            bool retorn = false;
            try
            {
                if (SP_portSerie.IsOpen)
                {
                    SP_portSerie.Close();
                }
 
                SP_portSerie.Encoding = System.Text.Encoding.GetEncoding(1252);
                SP_portSerie.RtsEnable = true;
                SP_portSerie.DtrEnable = true;
                SP_portSerie.BaudRate = 115200;
                SP_portSerie.PortName = "COM11";
                SP_portSerie.DtrEnable = true;
                SP_portSerie.RtsEnable = true;
                SP_portSerie.ReadBufferSize = 16384;
                SP_portSerie.WriteBufferSize = 16384;
                SP_portSerie.Handshake = Handshake.None;
                SP_portSerie.Open();
                LlistaInfo(Color.Black, "Puerto de comunicación conectado :   " + CB_portSerie.Text);
                CB_portSerie.ForeColor = Color.Green;

                retorn = true;
            }
            catch (Exception e)
            {
                LlistaInfo(Color.Red, "No se ha podido conectar el puerto de comunicación: " + e.Message);
                CB_portSerie.ForeColor = Color.Red;
                retorn = false;
            }
            return retorn;
        }
        /// <summary>
        /// Runs on the serial port's event thread for every chunk from the program. In command mode
        /// the text goes to SP_portSerie_DataReceivedCmd. In data mode the chunk is first checked
        /// for an escape: up to 3 bytes, after at least 0.9 s of silence, each byte '+' or the
        /// letter of "ATH" at its position. A partial match is held back and completed by later
        /// chunks. Example: "++" then "+" gives cmdLen 2, then 3.
        /// </summary>
        private void SP_portSerie_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (modemMode == ModemModeType.comanda)
            {
                cfgEnviat = false;
                SP_portSerie_DataReceivedCmd();
                return;
            }
            byte[] buffer = new byte[4096];
            // Letters matched by position in the escape check.
            byte[] delimitador = new byte[3] { 0x41, 0x54, 0x48 };   //ATH
            
            try
            {
                int bytes = SP_portSerie.Read(buffer, 0, buffer.Length);
                                               
                // UDP session: each chunk goes straight to the unit as one datagram.
                if (jaestemconnectats && RB_GPRS.Checked)
                {
                    //mira si ha passat un temps esperant ---------------------------

                    if (DateTime.Now.AddSeconds(-0.9) >= cmdTS)
                    {
                        this.cmdLen = 0;
                        // Only a short lone chunk can start an escape.
                        if (bytes <= 3)
                        {
                            for (int i = 0; i < bytes; i++)
                            {
                                if (buffer[i] == 0x2b)
                                {
                                    this.cmdLen++;
                                }
                                else if (buffer[i] == delimitador[i])
                                {
                                    this.cmdLen++;
                                }
                            }
                        }
                        // All bytes matched, so the chunk is held back by emptying buffer, which
                        // also keeps it from being forwarded.
                        if (this.cmdLen == bytes)
                        {
                            buffer = new byte[0];
                        }
                        else
                        {
                            this.cmdLen = 0;
                        }
                    }
                    else if (this.cmdLen > 0)
                    {
                        int temp = this.cmdLen;
                        // Continuation: the new bytes must fit into the places left and match from
                        // the current position.
                        if (bytes <= 3 - this.cmdLen)
                        {
                            for (int i = 0; i < bytes; i++)
                            {
                                if (buffer[i] == 0x2b)
                                {
                                    this.cmdLen++;
                                }
                                else if (buffer[i] == delimitador[this.cmdLen])
                                {
                                    this.cmdLen++;
                                }
                            }
                        }
                        if (this.cmdLen - temp == bytes)
                        {
                            buffer = new byte[0];
                        }
                        else
                        {
                            this.cmdLen = 0;
                        }
                    }
                    /////////////////----------------------

                    if (this.cmdLen == 3)
                    {
                        // Escape complete: OK to the program and back to command mode. For all
                        // panel types but one, the UDP session is also closed.
                        RespostaAT(RespostaATType.OK);
                        if (centralactual.IndexOf("Napco") < 0)
                        {
                            TancaConnexioTalvazo("Ha finalizado la conexión GPRS/ADSL");
                            tempssenseresposta = 0;
                        }

                        modemMode = ModemModeType.comanda;
                    TransmetDades();
                    colorAbans = Color.Black;
                    }
                    else
                    {
                        bool copiaRepe = false;

                        // After 0.4 s of silence, the frames sent so far are copied to tramaRepe
                        // for the repeat check. When vegadesrepeParadox runs down to 0, tramaBidi
                        // is cleared.
                        if (DateTime.Now.AddSeconds(-0.4) >= cmdTS)
                        {
                           
                            copiaRepe = true;
                            tramaRepe = new byte[1024];
                            numtramaRepe = 0;
                            while (numtramaRepe < numtramaBidi)
                            {
                                tramaRepe[numtramaRepe] = tramaBidi[numtramaRepe];
                                numtramaRepe++;
                            }
                            vegadesrepeParadox--;
                            if (vegadesrepeParadox == 0)
                            {
                                tramaBidi = new byte[1024];
                                numtramaBidi = 0;
                                vegadesrepeParadox = 4;
                            }
                        }

                        // Also updated for chunks held back, so a continuation is timed from them.
                        cmdTS = DateTime.Now;
                        ////AQUI VA EL GPRS     
                        if (bytes > 0 && buffer.Length > 0)
                        {
                            try
                            {
                                // evita que surti el no carrier de la central quan es rep la trama enviada per la central
                                if (!rebutGPRS)
                                {
                                    //Guardem la trama per evitar que surti la trama que arriba de la central
                                    copia = arraysiguals(bufferCopia, numbufferCopia, buffer, bytes);
                                    // copia is true when this chunk lies inside the previous one;
                                    // this chunk then becomes the previous one.
                                    bufferCopia = new byte[bytes];
                                    Array.Copy(buffer, bufferCopia, bytes);
                                    numbufferCopia = bytes;
                                    if (centralactual == "Napco")
                                    {
                                        // This panel type forwards only while enviaNapco is set.
                                        // Otherwise, once tempsNapco is 0 in data mode, the flag
                                        // is set for the next chunk. The current chunk is kept in
                                        // tramaBidi and goes out later from RebreDadesTalvazo or
                                        // ATS7=30A.
                                        if (this.enviaNapco)
                                        {
                                            SocketTalvazo.SendTo(buffer, bytes, SocketFlags.None, EndPointTalvazo);
                                            SetLlistaCOMHexa(Color.DarkGreen, buffer, bytes);
                                            TransmetDades();
                                        }
                                        else
                                        {
                                            if (tempsNapco == 0 && modemMode == ModemModeType.Data) //Evita que el tx se congele cuando espera la respuesta
                                            {
                                                enviaNapco = true;
                                            }
                                        }
                                        //Guardem comanda per by-directional
                                        tramaBidi = new byte[bytes];
                                        Array.Copy(buffer, tramaBidi, bytes);
                                        numtramaBidi = bytes;
                                    }
                                    else if (centralactual == "Paradox")
                                    {

                                        // The repeat check starts once two datagrams have come
                                        // from the unit, and only for a chunk that came after a
                                        // pause.
                                        if (miraParadox > 0)
                                        {
                                            if (copiaRepe)
                                            {
                                                igualstramaBidi = arraysiguals(tramaRepe, numtramaRepe, buffer, bytes);
                                            }
                                        }
                                        // While igualstramaBidi holds a found repeat, chunks are
                                        // not sent and are logged in DarkKhaki. Otherwise they are
                                        // sent and appended to tramaBidi.
                                        if (!igualstramaBidi)
                                        {

                                            SocketTalvazo.SendTo(buffer, bytes, SocketFlags.None, EndPointTalvazo);

                                            
                                            
                                            SetLlistaCOMHexa(Color.DarkGreen, buffer, bytes);
                                            TransmetDades();
                                            
                                            for (int repe = 0; repe < bytes; repe++)
                                            {
                                                tramaBidi[numtramaBidi] = buffer[repe];
                                                numtramaBidi++;
                                            }
                                        }
                                        else
                                        {
                                            if (vegadesrepeParadox == 0)
                                            {
                                                tramaBidi = new byte[1024];
                                                numtramaBidi = 0;
                                                vegadesrepeParadox = 4;
                                            }
                                            SetLlistaCOMHexa(Color.DarkKhaki, buffer, bytes);
                                        }
                                    }
                                    else
                                    {
                                        SocketTalvazo.SendTo(buffer, bytes, SocketFlags.None, EndPointTalvazo);

                                        
                                        
                                        SetLlistaCOMHexa(Color.DarkGreen, buffer, bytes);
                                        TransmetDades();
                                    }
                                    // One panel type skips the next program chunk after each one
                                    // it forwards.
                                    if (centralactual == "Bosch")
                                    {
                                        rebutGPRS = true;
                                    }
                                }
                                else
                                {
                                    rebutGPRS = false;
                                }
                                //Eliminam el buffer
                                bufferrecv = new byte[1024];
                                // Reply collection starts again after each forwarded chunk, and
                                // the next 0x10 0x34 pair from the unit will be dropped.
                                indexrecv = 0;
                                enviat1034 = 1;
                            }
                            catch (System.ObjectDisposedException)
                            {
                            }
                            catch (Exception ex)
                            {
                                SetLlistaRebre(Color.Red, "Error recep: " + ex.Message);
                            }
                        }
                    }
                }
                else
                {
                    // Serial session: the chunk goes into rb_buffer for work_COM, under the same
                    // lock that work_COM waits on.
                    bool lockTaken = false;
                    try
                    { 
                        Monitor.Enter(this.rb_buffer, ref lockTaken);

                        //mira si ha passat un temps esperant ---------------------------

                        if (DateTime.Now.AddSeconds(-0.9) >= cmdTS)
                        {
                            this.cmdLen = 0;
                            if (bytes <= 3)
                            {
                                for (int i = 0; i < bytes; i++)
                                {
                                    if (buffer[i] == 0x2b)
                                    {
                                        this.cmdLen++;
                                    }
                                    else if (buffer[i] == delimitador[i])
                                    {
                                        this.cmdLen++;
                                    }
                                }
                            }
                            if (this.cmdLen == bytes)
                            {
                                buffer = new byte[0];
                            }
                            else
                            {
                                this.cmdLen = 0;
                            }
                        }
                        else if (this.cmdLen > 0)
                        {
                            int temp = this.cmdLen;
                            if (bytes <= 3 - this.cmdLen)
                            {
                                for (int i = 0; i < bytes; i++)
                                {
                                    if (buffer[i] == 0x2b)
                                    {
                                        this.cmdLen++;
                                    }
                                    else if (buffer[i] == delimitador[this.cmdLen])
                                    {
                                        this.cmdLen++;
                                    }
                                }
                            }
                            if (this.cmdLen - temp == bytes)
                            {
                                buffer = new byte[0];
                            }
                            else
                            {
                                this.cmdLen = 0;
                                // Incomplete escape: one '+' is put back in rb_buffer for each
                                // byte held back, ahead of this chunk.
                                for (int i = 0; i < temp; i++)
                                {
                                    this.rb_buffer.Enqueue(0x2b);
                                }
                            }
                        }
                        /////////////////----------------------

                        if (this.cmdLen == 3)
                        {
                            // Escape complete in serial mode. Except for one panel type matched by
                            // name, the unit gets an escape, a pause and a hang-up (the remote
                            // form also ends the unit's data call), and the session flag is
                            // cleared. The Pulse lets work_COM see this and leave its loop.
                            RespostaAT(RespostaATType.OK);
                            if (centralactual.IndexOf("Napco") < 0) 
                            {
                                if (thCom != null)
                                {
                                    thCom = null; 
                                }
                                if (RB_Remot.Checked)
                                {
                                    EnviaCOM("+++");
                                    System.Threading.Thread.Sleep(200);
                                    EnviaCOM("\rsc+Stra\rATH0\r+++\r");
                                }
                                else if (RB_Com.Checked)
                                {
                                    EnviaCOM("+++");
                                    System.Threading.Thread.Sleep(200);
                                    EnviaCOM("\rATH0\r");
                                }

                                this.jaestemconnectats = false;                                                                                                
                                EstatLinia = EstatLiniaType.Penjat;
                                tempssenseresposta = 0;
                                TB_EstatModem("Desconectado", Color.DarkGray);
                            }
                            modemMode = ModemModeType.comanda;
                            Monitor.Pulse(this.rb_buffer);
                            TransmetDades();
                            colorAbans = Color.Black;
                        }
                        else
                        {
                            cmdTS = DateTime.Now;
                            // The loop also guards buffer's length, which is 0 when the chunk was
                            // held back.
                            for (int i = 0; i < bytes && buffer.Length > i; i++)
                            {
                                this.rb_buffer.Enqueue(buffer[i]);
                            }
                            Monitor.Pulse(this.rb_buffer);
                        }
                    }
                    finally
                    {
                        if (lockTaken) Monitor.Exit(this.rb_buffer);
                    }

                }
            }
            catch (System.TimeoutException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Checks whether cadena[0..numcadena) appears in principal[0..numprincipal), trying only
        /// the first position where principal equals cadena[0]. Example: principal {1,2,1,3} and
        /// cadena {1,3}: the first 1 is at 0 and principal[1] is 2, so the result is false although
        /// {1,3} sits at index 2. An empty principal gives false.
        /// </summary>
        private bool arraysiguals(byte[] principal, int numprincipal, byte[] cadena, int numcadena)
        {
            int i = 0;
            bool trobat = false;

            while (i < numprincipal && trobat == false)
            {
                if (!principal[i].Equals(cadena[0]))
                {
                    i++;
                }
                else
                {
                    trobat = true;
                }
            }
            if (!trobat)
            {
                return false;
            }
            else
            {
                int j = 0;
                while (j < numcadena && trobat != false)
                {
                    // Running off the end of principal before cadena is used up counts as no
                    // match.
                    if (i >= numprincipal) {trobat = false; }
                    else if (principal[i].Equals(cadena[j]))
                    {
                        i++;
                        j++;
                    }
                    else
                    {
                        trobat = false;
                    }
                }
                return trobat;
            }
            
        }

        /// <summary>
        /// Command mode: text is gathered until a carriage return, and each complete line is
        /// handled. The line's text from "AT" (any case) is echoed with its CR and passed to
        /// ProcessATcomanda; anything before "AT" is dropped. An unterminated tail is echoed as it
        /// arrives.
        /// </summary>
        private void SP_portSerie_DataReceivedCmd()
        {
            String buff = SP_portSerie.ReadExisting();
            strbuffer += buff;
            int retorn = strbuffer.IndexOf('\r');
            while (retorn >= 0)
            {
                // Searched in the whole buffer, so "AT" counts only if it lies before this line's
                // CR.
                int inici = strbuffer.ToUpper().IndexOf("AT");
                if (inici >= 0 && retorn > inici)
                {
                    // Any AT line restarts the idle countdown.
                    tempstimer = 10;
                    string commandsleft = strbuffer.Substring(inici, retorn - inici);
                    EnviaEcho(commandsleft + "\r");
                    ProcessATcomanda(commandsleft);
                }
                else if (EstatLinia == EstatLiniaType.Trucant || EstatLinia == EstatLiniaType.Marcant)
                {
                    // While dialling or ringing, a line without AT, such as a lone CR, cancels the
                    // call. The reader thread is told to stop, the unit gets a hang-up (over UDP
                    // the session closes), and the line goes on-hook.
                    if (thCom != null)
                    {
                        thCom = null;
                    }
                    if (RB_Remot.Checked)
                    {
                        EnviaCOM("\rsc+Stra\rATH0\r+++\r");
                    }
                    else if (RB_Com.Checked)
                    {
                        EnviaCOM("\rATH0\r");
                    }   
                    else
                    {
                        TancaConnexioTalvazo("Ha finalizado la conexión GPRS/ADSL");
                    }

                    TransmetDades();
                    EstatLinia = EstatLiniaType.Penjat;
                    TB_EstatModem("Desconectado", Color.DarkGray);
                }

                strbuffer = strbuffer.Substring(retorn + 1);
                retorn = strbuffer.IndexOf('\r');
                // After the last full line, buff holds only the unterminated rest, which is echoed
                // below.
                if (retorn < 0) { buff = strbuffer; }
            }
            if (buff.Length>0)
            {
                EnviaEcho(buff);                
            }
        }

        private void SP_portSerie_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            SetLlistaRebre(Color.Red, "Port sèrie : Error de recepció --> " + e.EventType);
        }
        /// <summary>
        /// Handles one upper-cased command line. Reset and format options are applied first and may
        /// combine with the action picked by the later chain. That chain tests ATI, a dial, ATH,
        /// ATA, ATS7=30A and any other AT, in that order, and only the first match runs.
        /// </summary>
        private void ProcessATcomanda(string comanda)
        {
            if (comanda.StartsWith("+++"))
            {
                comanda = comanda.Substring(3);
            }
            comanda = comanda.ToUpper();

            // A reset during a call ends it, except that one panel type in command mode only gets
            // OK, and nothing happens while a second call is awaited. When idle or connecting, the
            // same panel type still ends the connection; the others only show that the modem is
            // starting.
            if (comanda.Contains("&F") || comanda.Contains("ATZ"))
            {
                if (EstatLinia != EstatLiniaType.Penjat && EstatLinia != EstatLiniaType.Connectant)
                {
                    if (centralactual.IndexOf("Napco") >= 0 && modemMode == ModemModeType.comanda)
                    {
                        RespostaAT(RespostaATType.OK);
                    }
                    else if (segonatrucada == 0)
                    {
                        Acabar_Connexio();
                    }
                }
                else if (centralactual == "Napco")
                {
                    Acabar_Connexio();
                }
                else
                {
                    TB_EstatModem("Inicializando el módem", Color.Green);
                    SetLlistaRebre(Color.DarkGreen, "Inicializando el módem");

                }
            }
            // V1 or a reset selects reply words; V0 selects numeric codes.
            if (comanda.Contains("V1") || comanda.Contains("&F") || comanda.Contains("ATZ"))
            {
                r_respostacurta = false;
            }
            else if (comanda.Contains("V0"))
            {
                r_respostacurta = true;
            }
            // Any other command containing E, such as "ATE0", turns echo off.
            if (comanda.Contains("E1") || comanda.Contains("ATZ") || comanda.Contains("&F"))
            {
                r_echo = true;
            }
            else if (comanda.Contains("E"))
            {
                r_echo = false;
            }

            if (comanda.StartsWith("ATI", StringComparison.InvariantCultureIgnoreCase))
            {
                // Identification reply to ATI.
                SP_portSerie.Write("\r\nTalvaZo Modem\r\n");
            }
            else if (matchATD(comanda))
            {                
                // During a data session, a dial without ';' returns to data mode. A dial with ';'
                // only answers OK and stays in command mode.
                if (EstatLinia == EstatLiniaType.Transmissio)
                {
                    if (numTelefonTalvaZo.EndsWith(";"))  //posa el diaaltono
                    {                        
                            RespostaAT(RespostaATType.OK);
                    }
                    else
                    {
                    //Posa el data
                    modemMode = ModemModeType.Data;
                    RespostaAT(RespostaATType.OK);
                    }
                }
                else
                {
                    // Idle or ringing: a number ending in ';' is acknowledged at once.
                    if (numTelefonTalvaZo.EndsWith(";"))
                    {
                        RespostaAT(RespostaATType.OK);
                    }
                    // Already ringing: the unit is told to go on with ATN.
                    if (EstatLinia == EstatLiniaType.Trucant)
                    {
                        if (RB_GPRS.Checked)
                        {
                            EnviaGPRS("ATN\r");
                        }
                        else
                        {
                            EnviaCOM("ATN\r");
                        }
                    }

                    else //EstatLinia == EstatLiniaType.Penjat
                    {
                        // Idle: a new call, over UDP or over the serial link.
                        if (RB_GPRS.Checked)
                        {
                            this.SimulaTrucadaTalvazo();
                        }
                        else
                        {
                            SetLlistaRebre(Color.Black, "Estableciendo la conexión con el TalvaZo: " + this.numTelefonTalvaZo);
                            EstablirConnexio();
                        }
                    }
                }
            }
            else if (comanda.StartsWith("ATH"))
            {
                // ATH with the double-call option during dialling or ringing: after the first ring
                // (segonatrucada 1) the hang-up is not passed on, the unit gets ATN and the
                // program gets OK. In every other case the call ends, except that an ATH
                // containing S7 only gets OK for one panel type.
                if (cB_DobleTrucada.Checked)
                {
                    if (EstatLinia == EstatLiniaType.Trucant2 || EstatLinia == EstatLiniaType.Trucant || EstatLinia == EstatLiniaType.Marcant)
                    {
                        if (segonatrucada == 1)
                        {
                            if (RB_GPRS.Checked)
                            {
                                EnviaGPRS("ATN\r");
                            }
                            else
                            {
                                EnviaCOM("ATN\r");
                            }
                            TransmetDades();
                            RespostaAT(RespostaATType.OK);
                        }
                        else
                        {
                            if (centralactual.IndexOf("Napco") < 0) //Nomes si es diferent de Napco
                            {
                                Acabar_Connexio();
                                // Also called in serial mode; EnviaGPRS swallows any socket
                                // exception.
                                EnviaGPRS("ATH0\r");
                            }
                            else
                            {
                                if(comanda.Contains("S7"))
                                {
                                    RespostaAT(RespostaATType.OK);
                                }
                                else
                                {
                                    Acabar_Connexio();
                                    EnviaGPRS("ATH0\r");
                                }                                
                            }
                        }
                    }
                    else
                    {
                        if (centralactual.IndexOf("Napco") < 0) //Nomes si es diferent de Napco
                        {
                            Acabar_Connexio();
                            EnviaGPRS("ATH0\r");
                        }
                        else
                        {
                            if (comanda.Contains("S7"))
                            {
                                RespostaAT(RespostaATType.OK);
                            }
                            else
                            {
                                Acabar_Connexio();
                                EnviaGPRS("ATH0\r");
                            }
                        }
                    }
                }
                else
                {
                    if (centralactual.IndexOf("Napco") < 0) //Nomes si es diferent de Napco
                    {
                        Acabar_Connexio();
                        EnviaGPRS("ATH0\r");
                    }
                    else
                    {
                        if (comanda.Contains("S7"))
                        {
                            RespostaAT(RespostaATType.OK);
                        }
                        else
                        {
                            Acabar_Connexio();
                            EnviaGPRS("ATH0\r");
                        }
                    }
                }
            }
            else if (comanda.StartsWith("ATA"))
            {
                // During a session, ATA returns to data mode. While ringing it sends ATD to the
                // unit. When idle it is stored in ata_pending and answered later with CONNECT or
                // NO_CARRIER.
                if (EstatLinia == EstatLiniaType.Transmissio)
                {
                    this.ata_pending = false;
                    RespostaAT(RespostaATType.OK);
                    modemMode = ModemModeType.Data;
                }
                else if (EstatLinia == EstatLiniaType.Trucant || EstatLinia == EstatLiniaType.Trucant2)
                {
                    if (RB_GPRS.Checked)
                    {
                        EnviaGPRS("ATD\r");
                    }
                    else
                    {
                        EnviaCOM("ATD\r");
                    }
                }
                else //EstatLinia == EstatLiniaType.Penjat
                {
                    this.ata_pending = true;
                }
            }
            else if (comanda.StartsWith("ATS7=30A"))
            {
                // ATS7=30A is tested before the generic AT branch. In a session it returns to data
                // mode, and for one panel type the stored program frame is also resent. When idle
                // it is stored and passed to the unit over the serial link; in other states it
                // gets ERROR.
                if (EstatLinia == EstatLiniaType.Transmissio)
                {
                    RespostaAT(RespostaATType.OK);
                    modemMode = ModemModeType.Data;
                    if (centralactual == "Napco")
                    {
                        enviaNapco = true;
                        SocketTalvazo.SendTo(tramaBidi, numtramaBidi, SocketFlags.None, EndPointTalvazo);
                    }
                }
                else if (EstatLinia == EstatLiniaType.Penjat)
                {
                    ata_pending = true;
                    EnviaCOM("ATS7=30A\r");
                }
                else
                {
                   RespostaAT(RespostaATType.ERROR);
                }
            }
            else if (comanda.StartsWith("AT"))
            {
                RespostaAT(RespostaATType.OK);

                // A command with ATH or "+++" after other text also hangs up, except for one panel
                // type.
                if (comanda.IndexOf("ATH") >= 0 || comanda.IndexOf("+++") >= 0)
                {
                    if (centralactual.IndexOf("Napco") < 0)
                    {
                        EstatLinia = EstatLiniaType.Penjat;
                        if (RB_GPRS.Checked)
                        {
                            TancaConnexioTalvazo("Ha finalizado la conexión GPRS/ADSL");
                        }

                        TB_EstatModem("Desconectado", Color.DarkGray);
                        colorAbans = Color.Black;
                    }
                }
            }
            else
            {
                RespostaAT(RespostaATType.ERROR);                
            }
        }
        /// <summary>
        /// Hangs up from any state. The thread fields are cleared so their loops stop at their next
        /// check, with a 200 ms pause after each (800 ms in all) before OK goes to the program. If
        /// the serial link is open, an escape goes out first in data mode, then the hang-up in its
        /// local or remote form.
        /// </summary>
        private void Acabar_Connexio()
        {
            segonatrucada = 0;
            if (th != null)
            {
                th = null;
            }
            Thread.Sleep(200);
            if (th2 != null)
            {
                th2 = null;
            }
            Thread.Sleep(200);

            if (th3 != null)
            {
                th3 = null;
            }
            Thread.Sleep(200);
            if (thCom != null)
            {
                thCom = null;
            }
            Thread.Sleep(200);
            RespostaAT(RespostaATType.OK);
            if (SP_Com.IsOpen)
            {
                try
                {
                    if (modemMode == ModemModeType.Data)
                    {
                        EnviaCOM("+++\r");

                        System.Threading.Thread.Sleep(200);
                    }

                    if (RB_Remot.Checked)
                    {
                        EnviaCOM("\rsc+Stra\rATH0\r+++\r");
                    }
                    else if (RB_Com.Checked)
                    {
                        EnviaCOM("\rATH0\r");
                    }
                    // Fixed idle colours for both indicators.
                    TransmetDades(Color.DarkOliveGreen);
                    RepDades(Color.Brown);
                }
                catch (Exception ex)
                {
                    SetLlistaRebre(Color.Red,"ERROR puerto RS232 : " + ex.Message);
                    RespostaAT(RespostaATType.ERROR);
                }
            }
            EstatLinia = EstatLiniaType.Penjat;
            colorAbans = Color.Black;
            // In UDP mode the connect button is offered again.
            if (RB_GPRS.Checked)
            {
                SetBotoConnectar(Color.Lime, "CONECTAR");
            }
            TB_EstatModem("Desconectado", Color.DarkGray);
        }
        /// <summary>
        /// Writes text to the relay unit's serial link; errors are logged, not thrown.
        /// </summary>
        private void EnviaCOM(String str)
        {
            try
            {
                SP_Com.Write(str);
            }
            catch (Exception ex)
            {
                SetLlistaRebre(Color.Red,"Error de escritura en el puerto COM: " + ex.Message);
            }
        }
        /// <summary>
        /// Writes to the program's side of the virtual pair; errors are logged, not thrown.
        /// </summary>
        private void EscriuPortSerie(String str)
        {
            try
            {
                SP_portSerie.Write(str);
            }
            catch (Exception ex)
            {
                SetLlistaRebre(Color.Red,"Error de escritura en el puerto RS232: " + ex.Message);
            }
        }
        private void EnviaEcho(String echo)
        {
            if (r_echo)
            {
                EscriuPortSerie(echo);
            }
        }

        /// <summary>
        /// Writes a result to the program after a 20 ms pause. The short form is the numeric value
        /// and CR; the word form is CR LF, the member name, then CR LF. Example: CONNECT_1200 gives
        /// "5\r" or "\r\nCONNECT_1200\r\n".
        /// </summary>
        private void RespostaAT(RespostaATType resposta)
        {

            System.Threading.Thread.Sleep(20);
            if (r_respostacurta)
            {
                EscriuPortSerie(Convert.ToString((int)resposta) + "\r");
            }
            else
            {
                EscriuPortSerie("\r\n" + resposta + "\r\n");
            }
        }
        /// <summary>
        /// Checks a dial and stores its number. Spaces are removed first, and the number starts
        /// after the first 'D'. "L" keeps the stored number for a redial, and a leading 'P' or 'T'
        /// is skipped. Example: "ATDT 123,4;" stores "123;". An empty dial string stores "" and
        /// still returns true.
        /// </summary>
        private Boolean matchATD(string comanda)
        {
            comanda = comanda.Replace(" ", "");
            if (atd_re.Match(comanda).Success)
            {
                int indexd = comanda.IndexOf("D");
                if (indexd < 0)
                {
                    return false;
                }
                String terminacio = comanda.Substring(indexd + 1); //copia des de la terminacio cap endavant

                if (terminacio.Length == 0) { numTelefonTalvaZo = ""; return true; }

                switch (terminacio[0])
                {
                    case 'L':
                    case 'l':
                        if (numTelefonTalvaZo == "")
                        {
                            SetLlistaRebre(Color.Red, "No se ha marcado ningún número anteriormente, por lo tanto no se puede repetir");
                        }
                        return true;
                    case 'P':
                    case 'p':
                    case 'T':
                    case 't':
                        terminacio = terminacio.Substring(1);
                        break;
                }
                numTelefonTalvaZo = "";
                for (int i = 0; i < terminacio.Length; i++)
                {
                    if (Char.IsDigit(terminacio[i]) || terminacio[i] == '+')
                    {
                        //copies en telefon els digits del numero de l'AT
                        numTelefonTalvaZo += terminacio[i];
                    }
                    else
                    {
                        // Stops the copy at the first character that is neither a digit nor '+'.
                        i = terminacio.Length;
                    }
                }
                if (terminacio.EndsWith(";"))
                {
                    numTelefonTalvaZo += ';';
                }
                return true;

            }
            return false;
        }
        /// <summary>
        /// Serial dial. It needs ComCOM, opens SP_Com if closed, and for a remote data call sends
        /// the call-start command first with a 100 ms pause. The first call dials the stored number
        /// without ';'; the second call of a double call sends a bare ATD. SP_Com_DataReceived is
        /// started to read the results unless one is already running. Every failure answers the
        /// program and puts the line on-hook.
        /// </summary>
        private void EstablirConnexio()
        {
            if (ComCOM == "")
            {
                SetLlistaRebre(Color.Red, "No se ha encontrado ningún TalvaZo en el puerto RS232");
                RespostaAT(RespostaATType.NO_DIALTONE);
                EstatLinia = EstatLiniaType.Penjat;
                TB_EstatModem("Desconectado", Color.DarkGray);
                return;
            }

            //intentar obrir port...
            try
            {
                if (!SP_Com.IsOpen)
                {
                    SP_Com.Encoding = System.Text.Encoding.GetEncoding(1252);
                    SP_Com.PortName = this.ComCOM;
                    SP_Com.BaudRate = 115200;
                    SP_Com.ReadTimeout = 540000;
                    SP_Com.Open();
                }
                else
                {
                    // Drops old input, so it is not read as a reply to this dial.
                    SP_Com.ReadExisting();
                }
            }
            catch (Exception e1)
            {
                SetLlistaRebre(Color.Red,"Conexión con el TalvaZo a través del puerto RS232. Error al abrir el puerto: " + e1.Message);
                RespostaAT(RespostaATType.NO_DIALTONE);
                EstatLinia = EstatLiniaType.Penjat;
                TB_EstatModem("Desconectado", Color.DarkGray);
                return;
            }
            //intentar connectar-se a un TalvaZo
            try
            { 
                if (RB_Remot.Checked)
                {
                    EnviaCOM("\rsc+Stra\r");
                    TransmetDades();
                    SetLlistaRebre(Color.DarkGreen, "Llamada de datos");
                    System.Threading.Thread.Sleep(100);
                }
                string num = this.numTelefonTalvaZo;
                num = num.TrimEnd(';');
                string comanda = "";
                if (segonatrucada == 0)
                {
                    comanda = "ATD" + num + "\r";
                }
                else
                {
                    comanda = "ATD\r";
                }
                EnviaCOM(comanda);
                TransmetDades();
                EstatLinia = EstatLiniaType.Marcant;
                TB_EstatModem("Marcando el n. de teléfono", Color.YellowGreen);
                SetLlistaRebre(Color.DarkGreen, "Marcando el n. de teléfono " + num);
                if (thCom == null)
                {
                    tempsATA = -1;
                    thCom = new Thread(new ThreadStart(this.SP_Com_DataReceived));
                    thCom.Start();
                }
            }
            catch (System.TimeoutException)
            {
                SetLlistaRebre(Color.Red,"No se ha encontrado ningún TalvaZo conectado al puerto RS232");
                RespostaAT(RespostaATType.NO_DIALTONE);
                EstatLinia = EstatLiniaType.Penjat;
                TB_EstatModem("Desconectado", Color.DarkGray);
            }
            catch (Exception e2)
            {
                SetLlistaRebre(Color.Red,"Error al conectarse con el TalvaZo a través del puerto RS232: " + e2.Message);
                RespostaAT(RespostaATType.ERROR);
                EstatLinia = EstatLiniaType.Penjat;
                TB_EstatModem("Desconectado", Color.DarkGray);
            }
        }
        /// <summary>
        /// Reader thread for call results from the unit, line by line. It runs until the call
        /// connects, thCom is cleared, or a read times out after 9 minutes. The tests run in order,
        /// and "NO_RING" comes before "RING" because it contains it. Result lines such as BUSY
        /// answer the program and put the line on-hook, but the loop keeps reading. A connection
        /// leads to ConnectarPanel from the finally block.
        /// </summary>
        private void SP_Com_DataReceived()
        {
            bool CONNEC = false;
            String strbuffer = "";
            // Starts the 10-second redial countdown; in serial mode temps_Tick only counts it
            // down.
            this.tempsRing = 10;

            try
            {
                while (thCom != null && !CONNEC)
                {
                    TransmetDades();
                    byte[] buffer = new byte[4096];
                    int bytes = SP_Com.Read(buffer, 0, buffer.Length);
                    if (bytes > 0 && thCom != null)
                    {
                        strbuffer += System.Text.Encoding.UTF8.GetString(buffer, 0, bytes);
                        int retorn = strbuffer.IndexOf("\r");
                        while (retorn >= 0 && (!CONNEC))
                        {
                            // The whole buffered text is logged, not only the current line.
                            SetLlistaRebre(Color.Maroon, "<<- " + strbuffer);
                            string bufferretorn = strbuffer.Substring(0, retorn);
                            if (bufferretorn.ToUpper().IndexOf("CONNECT") >= 0)
                            {
                                // A local link connects at once; a remote call waits for further
                                // lines.
                                if (RB_Com.Checked)
                                {
                                    CONNEC = true; 

                                }
                                else
                                {
                                    EstatLinia = EstatLiniaType.Connectant;
                                    TB_EstatModem("Estableciendo la comunicación", Color.Yellow);
                                }                                                                  
                            }
                            else if (bufferretorn.ToUpper().IndexOf("NO_RING") >= 0)
                            {
                                EstatLinia = EstatLiniaType.Trucant2;

                            }
                            else if (bufferretorn.ToUpper().IndexOf("RING") >= 0)
                            {
                                this.tempsRing = 0;
                                EstatLinia = EstatLiniaType.Trucant;
                                TB_EstatModem("RING ...", Color.GreenYellow);
                                SetLlistaRebre(Color.Green, "RING");
                                TransmetDades();

                                // First ring with the double-call option: the unit is told to go
                                // on, and the second call is awaited.
                                if (cB_DobleTrucada.Checked && segonatrucada == 0)
                                {
                                    segonatrucada = 1;
                                    EnviaCOM("ATN\r");
                                    TB_EstatModem("Esperando la segunda llamada", Color.GreenYellow);
                                    SetLlistaRebre(Color.Green, "Esperando la segunda llamada");

                                }                                
                            }
                            else if (bufferretorn.ToUpper().IndexOf("CPI: 1,2") >= 0 || bufferretorn.ToUpper().IndexOf("CPI: 2,2") >= 0)
                            {
                                EstatLinia = EstatLiniaType.Trucant;
                                TB_EstatModem(" ", Color.GreenYellow);

                            }
                            else if (bufferretorn.ToUpper().IndexOf("NO CARRIER") >= 0)
                            {
                                RespostaAT(RespostaATType.NO_CARRIER);
                                EstatLinia = EstatLiniaType.Penjat;
                                TB_EstatModem("Desconectado", Color.DarkGray);
                                SetLlistaRebre(Color.Black, "No se ha encontrado ningún TalvaZo en el puerto serie");

                            }
                            else if (bufferretorn.ToUpper().IndexOf("BUSY") >= 0)
                            {
                                RespostaAT(RespostaATType.BUSY);
                                EstatLinia = EstatLiniaType.Penjat;
                                TB_EstatModem("Desconectado", Color.DarkGray);

                            }
                            else if (bufferretorn.ToUpper().IndexOf("NO ANSWER") >= 0)
                            {
                                RespostaAT(RespostaATType.NO_ANSWER);
                                EstatLinia = EstatLiniaType.Penjat;
                                TB_EstatModem("Desconectado", Color.DarkGray);

                            }
                            else if (bufferretorn.ToUpper().IndexOf("NO DIALTONE") >= 0)
                            {
                                RespostaAT(RespostaATType.NO_DIALTONE);
                                EstatLinia = EstatLiniaType.Penjat;
                                TB_EstatModem("Desconectado", Color.DarkGray);

                            }
                            else if (bufferretorn.ToUpper().IndexOf("ERROR") >= 0)
                            {
                                SetLlistaRebre(Color.Red, "ERROR MODEM");
                                EscriuPortSerie("ERROR\r");

                            }
                            else if (bufferretorn.ToUpper().IndexOf("CONNECC") >= 0)
                            {
                                // Sends the configuration unless the banner exchange already did,
                                // then waits 500 ms. With an answer pending, the connection is put
                                // off 3 seconds through tempsATA; temps_Tick then clears thCom and
                                // calls ConnectarPanel.
                                if (!cfgEnviat)
                                {
                                    EnviaCOM("\rsc+cfg:" + strpar + "\r");
                                    TransmetDades();
                                    SetLlistaRebre(Color.DarkGreen, "Conectado, enviando la configuración ");

                                    System.Threading.Thread.Sleep(500);
                                }

                                if (!this.ata_pending)
                                {
                                    CONNEC = true;
                                }
                                else
                                {
                                    this.tempsATA = 3;
                                }
                            }
                            else if (bufferretorn.ToUpper() == "CP")
                            {
                                // A line that is exactly "CP" also counts as connected.
                                CONNEC = true;
                            }
                            else if (bufferretorn.IndexOf("TalvaZo Ver 9") >= 0)
                            {
                                // Version banner from the unit: the identification line, a 100 ms
                                // pause, then the configuration. cfgEnviat keeps CONNECC from
                                // sending the configuration again.
                                EnviaCOM("\rBidiCentral\r");                                
                                EstatLinia = EstatLiniaType.Connectant;
                                TB_EstatModem("Configurando", Color.Orange);
                                Thread.Sleep(100);
                                EnviaCOM("\rsc+cfg:" + strpar + "\r");
                                TransmetDades();
                                cfgEnviat = true;                                
                                SetLlistaRebre(Color.DarkGreen, "Configurando la comunicación con la Central " );
                                TransmetDades();
                            }

                            strbuffer = strbuffer.Substring(retorn + 1);
                            retorn = strbuffer.IndexOf("\r");
                        }

                    }
                }
            }
            catch (System.TimeoutException) //Si s'ha quedat esperant una resposta i no ha arribat (s'ha llançat una excepció).
            {
                
                // On a timeout the line goes on-hook, unless this thread was released or the call
                // connected.
                if (thCom != null && !CONNEC)
                {
                    EstatLinia = EstatLiniaType.Penjat;
                    TB_EstatModem("Desconectado", Color.DarkGray);
                }                
            }
            catch (Exception ex)
            {
                SetLlistaRebre(Color.Red, "Error mientras se recibían los datos: " + ex.Message);
                if (thCom != null)
                {

                    RespostaAT(RespostaATType.ERROR);
                    EstatLinia = EstatLiniaType.Penjat;
                    TB_EstatModem("Desconectado", Color.DarkGray);

                }
            }
            finally
            {
                // Only the current reader clears the field, so a newer reader started meanwhile is
                // kept.
                if (Thread.CurrentThread == thCom) //els referents al Thread
                { 
                    thCom = null;
                }

                if (CONNEC) //Aqui s'ha arribat perque es considera que la conexió esta establerta.
                {
                    tempsATA = -1;
                    tempsRing = 0;
                    ConnectarPanel();
                }
            }
        }
        /// <summary>
        /// Starts work_COM unless one is already running. It is called from the reader thread or
        /// from temps_Tick.
        /// </summary>
        private void ConnectarPanel()
        {
            segonatrucada = 0;
            if (th == null)
            {
                th = new Thread(new ThreadStart(this.work_COM));
                th.Start();
            }
            Thread.MemoryBarrier();
        }
        /// <summary>
        /// Serial data session. It reports CONNECT, throws away old input, and starts pump_serial
        /// (unit to program) and read_from_client (reading the unit). It then moves program bytes
        /// from rb_buffer to the unit until jaestemconnectats goes false or th changes. The finally
        /// block stops and joins both helpers before the line returns to idle.
        /// </summary>
        private void work_COM()
        {
            Thread.MemoryBarrier();
            try
            {
                if (ata_pending)
                {
                    this.ata_pending = false;
                }
                modemMode = ModemModeType.Data;

                RespostaAT(RespostaATType.CONNECT);
                EstatLinia = EstatLiniaType.Transmissio;
                TB_EstatModem("CONECTADO", Color.LawnGreen);                

                jaestemconnectats = true;
                //Neteja el port i el buffer
                bool lockTaken = false;

                try
                {
                    // Old input on the link and in rb_buffer is thrown away under the lock, so
                    // nothing sent before CONNECT is forwarded.
                    Monitor.Enter(this.rb_buffer, ref lockTaken);
                    this.SP_Com.ReadExisting();
                    this.rb_buffer.Clear();
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(this.rb_buffer);
                }
                bufferrecv = new byte[1024];
                indexrecv = 0;

                th2 = new Thread(new ThreadStart(this.pump_serial));
                th3 = new Thread(new ThreadStart(this.read_from_client));
                th2.Start();
                th3.Start();

                SetLlistaRebre(Color.DarkGreen, "Se ha establecido la comunicación con la Central");
                switch (centralactual)
                {
                    case "Ademco Vista":
                        // An Ademco Vista session starts with the two bytes 0x10 0x34 after a
                        // fixed delay. pump_serial and RebreDadesTalvazo handle the same pair
                        // later in the session.
                        System.Threading.Thread.Sleep(3200);
                        bufferrecv = new byte[2] { 0x10, 0x34 };
                        SP_portSerie.Write(bufferrecv, 0, bufferrecv.Length);
                        RepDades();
                        enviat1034 = 1;
                        break;
                }
                bufferrecv = new byte[1024];
                indexrecv = 0;

                //mentre estem connectats i no hem de d'abortar la connexió
                while (th == Thread.CurrentThread)
                {
                    if (!jaestemconnectats)
                    {
                        break;
                    }
                    //Mirem bytes al port i avisam
                    byte[] dades;
                    int bufferSize;
                    lockTaken = false;
                    try
                    {
                        Monitor.Enter(this.rb_buffer, ref lockTaken);
                        // Takes everything queued at once; the write happens outside the lock.
                        bufferSize = this.rb_buffer.Count;
                        dades = this.rb_buffer.ToArray();
                        this.rb_buffer.Clear();
                    }
                    finally
                    {
                        if (lockTaken) Monitor.Exit(this.rb_buffer);
                    }
                    if (bufferSize > 0)
                    {
                        SP_Com.Write(dades, 0, bufferSize);
                        SetLlistaCOMHexa(Color.DarkGreen, dades, bufferSize);
                        TransmetDades();
                        // Traffic restarts the 25-second keep-alive and sets enviat1034 again, so
                        // the next 0x10 0x34 pair from the unit is dropped.
                        tempssenseresposta = 25;
                        enviat1034 = 1;
                    }
                    else
                    {
                        lockTaken = false;

                        try
                        {
                            Monitor.Enter(this.rb_buffer, ref lockTaken);
                            // The wait happens only while th is set and rb_buffer is empty, so a
                            // Pulse given before this thread took the lock is not lost.
                            // read_from_client clears th and pulses rb_buffer so this wait ends.
                            if (th != null && this.rb_buffer.Count == 0)
                            {
                                Monitor.Wait(this.rb_buffer);
                            }
                        }
                        finally
                        {
                            if (lockTaken) Monitor.Exit(this.rb_buffer);
                        }

                    }
                }
            }
            catch (System.ObjectDisposedException)
            {

                SetLlistaRebre(Color.Red, "Error COM : Se ha cerrado la conexión");
            }
            catch (System.NullReferenceException ex)
            {
                SetLlistaRebre(Color.Red, "Error COM : " + ex.Message);
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                SetLlistaRebre(Color.Red, "Error COM : Connection thread killed");
            }
            catch (System.TimeoutException)
            {
                SetLlistaRebre(Color.Red, "Error COM : Excedido el tiempo sin recibir datos del TalvaZo");
            }
            finally
            {
                bool lockTaken = false;
                
                try
                {
                    Monitor.Enter(this.wb_buffer, ref lockTaken);
                    // th is cleared under wb_buffer's lock, the lock pump_serial waits on, so
                    // pump_serial sees the change when woken.
                    th = null;
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(this.wb_buffer);
                }
                Thread.MemoryBarrier();
                // In data mode pump_serial may be waiting; it is woken and given a second to
                // finish.
                if (modemMode == ModemModeType.Data) //Si esta en mode dades posa Pulse
                {
                    lockTaken = false;
                    
                    try
                    {
                        Monitor.Enter(this.wb_buffer, ref lockTaken);
                        Monitor.PulseAll(this.wb_buffer);
                    }
                    finally
                    {
                        if (lockTaken) Monitor.Exit(this.wb_buffer);
                    }

                    // Acabar les threads
                    System.Threading.Thread.Sleep(1000);
                }

                // Back to command mode and on-hook before the helpers are joined.
                modemMode = ModemModeType.comanda;
                EstatLinia = EstatLiniaType.Penjat;
                tempssenseresposta = 0;

                TB_EstatModem("Desconectado", Color.DarkGray);
                // Pump serial
                #region th2
                Thread th_2_local = th2;
                if (th_2_local != null)
                {
                    lockTaken = false;
                    
                    try
                    {
                        Monitor.Enter(this.wb_buffer, ref lockTaken);
                        Monitor.PulseAll(this.wb_buffer);
                    }
                    finally
                    {
                        if (lockTaken) Monitor.Exit(this.wb_buffer);
                    }
                    // Join returns once pump_serial leaves its loop; it checks th after every
                    // wake-up.
                    th_2_local.Join();
                }
                #endregion
                // Escoltar al port
                #region th3
                Thread th_3_local = th3;
                if (th_3_local != null)
                {
                    // read_from_client checks th only after each SP_Com.Read returns, so this join
                    // can wait for the next data or for the read timeout.
                    th_3_local.Join();
                }
                #endregion

                // una vegada ha acabat la conexió :)
                if (ata_pending)
                {
                    // An answer request that never connected is closed with NO_CARRIER.
                    RespostaAT(RespostaATType.NO_CARRIER);
                }

                ata_pending = false;
                Thread.MemoryBarrier();

                lockTaken = false;
                
                try
                {
                    Monitor.Enter(this.wb_buffer, ref lockTaken);
                    this.wb_buffer.Clear();
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(this.wb_buffer);
                }
            }
        }
        /// <summary>
        /// Copies bytes from wb_buffer to the program while th is set and this thread is th2. In
        /// command mode it only polls every 500 ms. Each pass takes up to 1024 bytes under the lock
        /// and also adds them to bufferrecv. It writes outside the lock, then waits on wb_buffer
        /// when the queue is empty.
        /// </summary>
        private void pump_serial()
        {            
            try
            {
                byte[] buffer = new byte[1024];
                while (th != null && th2 == Thread.CurrentThread)
                {
                    if (modemMode != ModemModeType.Data)
                    {
                        System.Threading.Thread.Sleep(500);
                        continue;
                    }

                    //buscam bytes al buffer i mentrestant el bloquejam                   

                    int bytes = 0;

                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(this.wb_buffer, ref lockTaken);

                        if (this.wb_buffer.Count > 0)
                        {
                            //clonam els bytes i buidam el buffer
                            while (this.wb_buffer.Count > 0 && bytes < buffer.Length)
                            {
                                byte b = this.wb_buffer.Peek();
                                this.wb_buffer.Dequeue();
                                buffer[bytes] = b;
                                bytes++;
                            }
                            AfegeixBufferRecv(buffer, bytes);
                        }
                    }
                    finally
                    {
                        if (lockTaken) Monitor.Exit(this.wb_buffer);
                    }
                    // ara escrivim els bytes per port
                    RepDades();
                    if (bytes > 0)
                    {
                        // Optional pause before writing, in ms, from the hidden nUDTimeout control
                        // (0 to 9000).
                        if (nUDTimeout.Value > 0)
                        {
                            System.Threading.Thread.Sleep(Convert.ToInt32(nUDTimeout.Value));
                        }
                        // One panel type's replies are held in bufferrecv until a 0x10 pair shows
                        // up. 0x10 0x03 writes everything held, then this code writes 0x10 0x34
                        // itself. 0x10 0x34 is dropped when enviat1034 is 1 and written through
                        // otherwise. Bytes with no pair stay held.
                        switch (centralactual)
                        {
                            case "Ademco Vista":
                                for (int i = 0; i < indexrecv; i++)
                                {
                                    if (bufferrecv[i] == 0x10 && i + 1 < indexrecv)
                                    {
                                        if (bufferrecv[i + 1] == 0x03)
                                        {
                                            SP_portSerie.Write(bufferrecv, 0, indexrecv);
                                            SetLlistaCOMHexa(Color.Chocolate, bufferrecv, indexrecv);

                                            bufferrecv = new byte[2] { 0x10, 0x34 };

                                            SP_portSerie.Write(bufferrecv, 0, bufferrecv.Length);
                                            // The logged bytes are a fixed marker, not the bytes
                                            // just written.
                                            SetLlistaCOMHexa(Color.Chocolate, new byte[2] { 0x28, 0x43 }, 2);

                                            bufferrecv = new byte[1024];
                                            indexrecv = 0;
                                            enviat1034 = 1;
                                            break;
                                        }
                                        else if (bufferrecv[i + 1] == 0x34)
                                        {
                                            if (enviat1034 == 0)
                                            {
                                                SP_portSerie.Write(bufferrecv, 0, indexrecv);
                                                SetLlistaCOMHexa(Color.Chocolate, new byte[2] { 0x4F, 0x67 }, 2);
                                                bufferrecv = new byte[1024];
                                                indexrecv = 0;
                                                break;
                                            }
                                            else
                                            {
                                                enviat1034 = 0;
                                                bufferrecv = new byte[1024];
                                                indexrecv = 0;
                                                break;
                                            }
                                        }
                                    }
                                }

                                break;
                            default:
                                // Other panel types get every byte at once, and the collection in
                                // bufferrecv starts over.
                                SP_portSerie.Write(buffer, 0, bytes);
                                SetLlistaCOMHexa(Color.Chocolate, buffer, bytes);
                                indexrecv = 0;
                                break;
                        }
                    }
                    lockTaken = false;
                   
                    try
                    {
                        Monitor.Enter(this.wb_buffer, ref lockTaken);

                        // Checked again under the lock, so bytes queued since the drain are
                        // handled before any wait.
                        if (this.wb_buffer.Count == 0 && th != null && th2 == Thread.CurrentThread)
                        {
                            RepDades();
                            Monitor.Wait(this.wb_buffer);
                        }
                    }
                    finally
                    {
                        if (lockTaken) Monitor.Exit(this.wb_buffer);
                    }
                }
            }
            catch (Exception e)
            {
                SetLlistaRebre(Color.Red, "Error al enviar por el puerto serie los datos recibidos por la IP: " + e.Message);
            }
            finally
            {
                // Only the current pump clears the field.
                if (th2 == Thread.CurrentThread)
                {
                    th2 = null;
                }
            }
        }
        /// <summary>
        /// Reads from the relay unit until the call ends. Text containing "CARRIER" or "TalvaZo
        /// &lt;" counts as the end of the call, all other bytes are data. A chunk with one of these
        /// texts is dropped in full, even if it also holds data.
        /// </summary>
        private void read_from_client()
        {            
            try
            {
                byte[] buffer = new byte[4096];

                // Only the serial modes read SP_Com here; in UDP mode the thread ends at once.
                if (RB_Com.Checked || RB_Remot.Checked)
                {
                    while (th != null && (EstatLinia == EstatLiniaType.Transmissio && jaestemconnectats))
                    {
                        // Blocks until the unit sends something or ReadTimeout expires; the loop
                        // condition is checked only between reads.
                        int bytes = SP_Com.Read(buffer, 0, buffer.Length);
                        if (bytes <= 0)
                        {
                            break;
                        }
                        tempssenseresposta = 25;
                        RepDades();
                        // The text form is used only to look for the end-of-call texts; the data
                        // itself goes on as raw bytes.
                        String textRebut = System.Text.Encoding.UTF8.GetString(buffer, 0, bytes);
                        if (textRebut.Length > 0)
                        {
                            if ((textRebut.ToUpper().IndexOf("CARRIER") >= 0) || (textRebut.IndexOf("TalvaZo <") >= 0))
                            {
                                if (textRebut.ToUpper().IndexOf("CARRIER") >= 0)
                                {
                                    SetLlistaRebre(Color.Green, "Ha finalizado la comunicación con la Central ");
                                }
                                else
                                {
                                    SetLlistaRebre(Color.Green, "Debido a una baja calidad de la señal se ha cortado la comunicación con la Central ");
                                }

                                // The unit gets an escape, a 200 ms pause and a hang-up, and the
                                // session flag is cleared. The finally block then wakes work_COM.
                                EnviaCOM("+++");
                                System.Threading.Thread.Sleep(200);
                                if (RB_Remot.Checked)
                                {
                                    EnviaCOM("\rsc+Stra\rATH0\r+++\r");
                                }
                                else
                                {
                                    EnviaCOM("\rATH0\r");
                                }

                                this.jaestemconnectats = false;
                                

                            }
                            else
                            {
                                bool lockTaken = false;

                                try
                                {
                                    // Data for the program is queued and pump_serial is woken.
                                    Monitor.Enter(this.wb_buffer, ref lockTaken);

                                    for (int i = 0; i < bytes; i++)
                                    {
                                        this.wb_buffer.Enqueue(buffer[i]);
                                    }

                                    Monitor.Pulse(this.wb_buffer);
                                }
                                finally
                                {
                                    if (lockTaken) Monitor.Exit(this.wb_buffer);
                                }
                            }
                        }
                    }
                }

            }
            catch (System.TimeoutException) // Excedido el tiempo de recepcion sin haber recibido ningún byte
            {
                // On a timeout during a session, the unit is hung up the same way and the line
                // goes idle.
                if (EstatLinia == EstatLiniaType.Transmissio)
                {
                    SetLlistaRebre(Color.Red, "Excedido el tiempo sin recibir respuesta");
                    if (RB_Remot.Checked)
                    {
                        EnviaCOM("+++");
                        System.Threading.Thread.Sleep(200);
                        EnviaCOM("\rsc+Stra\rATH0\r+++\r");
                    }
                    else
                    {
                        EnviaCOM("+++");
                        System.Threading.Thread.Sleep(200);
                        EnviaCOM("\rATH0\r");
                    }
                    EstatLinia = EstatLiniaType.Penjat;
                    TB_EstatModem("Desconectado", Color.DarkGray);
                    colorAbans = Color.Black;
                }
                
            }
            catch (System.ObjectDisposedException)
            {
                //no cridam RespostaAT ja que el tancament no l'ha d'iniciar el PC
            }
            catch (Exception ex)
            {
                SetLlistaRebre(Color.Red, "Error mientras se recibían datos de la Central: " + ex.Message);
            }
            finally
            {
                if (th3 == Thread.CurrentThread) //els referents al Thread
                {
                    th3 = null;
                }
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(this.wb_buffer, ref lockTaken);
                    // Clearing th here stops work_COM and pump_serial. Both monitors are pulsed,
                    // so neither thread stays waiting.
                    th = null;
                    Monitor.PulseAll(this.wb_buffer);
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(this.wb_buffer);
                }
                bool lockTaken2 = false;
                try
                {
                    Monitor.Enter(this.rb_buffer, ref lockTaken2);
                    Monitor.PulseAll(this.rb_buffer);
                }
                finally
                {
                    if (lockTaken2) Monitor.Exit(this.rb_buffer);
                }
                // Stops the keep-alive.
                tempssenseresposta = 0;
            }
        }

        //Bloc d'internet--------------------------------------
        private void bConnectar_Click(object sender, EventArgs e)
        {
            // Each octet is checked for 0–255.
            Regex valida = new Regex(@"^(([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");
            // The public address is checked against the pattern above, so the error texts that
            // GetExternalIp can put in the field are refused.
            if (!string.IsNullOrEmpty(TB_IPPublica.Text))
            {
                if (!valida.IsMatch(TB_IPPublica.Text))
                {
                    SetLlistaRebre(Color.Red, "Compruebe que la dirección IP pública sea correcta");
                    return;
                }
            }
            else
            {
                SetLlistaRebre(Color.Red, "La dirección IP pública no puede estar vacía");
                return;
            }
            if (TB_PortPublic.Text == "")
            {
                SetLlistaRebre(Color.Red, "Compruebe que el puerto de escucha sea correcto");
                return;
            }
            // Both the modem port and the panel type must be set before a request is sent.
            if (CB_portSerie.Text == "" || CB_tipusPanel.Text == "")
            {
                SetLlistaRebre(Color.Red, "Compruebe que el puerto de comunicación del módem y el tipo de central sean correctos y no estén vacíos");
                return;
            }
            // Only a Lime button means idle; during waits the button shows a countdown and clicks
            // do nothing.
            if (bConnectar.BackColor == Color.Lime)
            {
                EnviarPeticioConnexio();
            }
        }
        /// <summary>
        /// Sends a connection request for the unit to the receiving central over UDP and waits on
        /// the UI thread up to 3 seconds for the answer. The request is "Connex=" followed by
        /// subscriber, identifier, public address, listening port and access code, comma-separated,
        /// in ASCII. A positive answer starts the countdown and the listening socket.
        /// </summary>
        private void EnviarPeticioConnexio()
        {
            string valip = TB_IP.Text;
            string valabonat = string.Empty;
            byte[] buffer = null;

            if (TB_AbonatTalvazo.Text == string.Empty)
            {
                SetLlistaRebre(Color.Red, "No se ha programado el abonado");
                TB_EstatModem("Desconectado", Color.DarkGray);
                return;
            }
            // Only a length check: an address shorter than 6 characters is refused.
            // IPAddress.Parse below rejects other bad forms, which ends in the catch.
            if (valip == string.Empty || valip.Length < 6)
            {
                SetLlistaRebre(Color.Red, "Dirección IP incorrecta");
                TB_EstatModem("Desconectado", Color.DarkGray);
                return;
            }
            // A one-digit port is refused, as is an empty one.
            if (TB_Port.Text == string.Empty || TB_Port.Text.Length == 1)
            {
                SetLlistaRebre(Color.Red, "No se ha programado ningún puerto");
                TB_EstatModem("Desconectado", Color.DarkGray);
                return;
            }

            int valport = Convert.ToInt32(TB_Port.Text);

            if (TB_CodiAccesCRA.Text == string.Empty)
            {
                SetLlistaRebre(Color.Red, "No se ha programado el código de acceso a la Central Receptora");
                TB_EstatModem("Desconectado", Color.DarkGray);
                return;
            }

            try
            {
                valabonat = "Connex=" + TB_AbonatTalvazo.Text + "," + TB_IdentificadorTalvazo.Text + "," + TB_IPPublica.Text + "," + TB_PortPublic.Text + "," + TB_CodiAccesCRA.Text;
                buffer = Encoding.ASCII.GetBytes(valabonat);
                IPendPointCra = new IPEndPoint(IPAddress.Parse(valip), valport);
                SocketCra = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                SocketCra.ReceiveTimeout = 3000;
                SocketCra.SendTimeout = 1000;
                SocketCra.SendTo(buffer, buffer.Length, SocketFlags.None, IPendPointCra);

                SetBotoConnectar(Color.Gray, "Esperando respuesta");
                // A negative result means no usable answer.
                if (RebrePeticioConnexio() < 0)
                {
                    TancaConnexioTalvazo("");
                }
                else
                {
                    this.EstatGPRS = EstatGPRSType.EsperantTalvaZo;
                    SetBotoConnectar(Color.Yellow, Convert.ToString(tempsconnex) + " seg.");
                    TB_EstatModem("Esperando la conexión del TalvaZo", Color.Yellow);
                    SetLlistaRebre(Color.Black, "TalvaZo Virtual Modem 5.2.   Esperando la conexión del TalvaZo " + TB_AbonatTalvazo.Text + "-" + TB_IdentificadorTalvazo.Text);
                    SetBotoDesconnectar(true);
                    EsperaConnexioTalvazo();
                }
            }
            catch (System.ObjectDisposedException)
            {
            }
            catch (Exception)
            {
                TancaConnexioTalvazo("Error al conectarse a internet. Compruebe que la dirección IP y el puerto de la Central Receptora sean correctos.");
            }
        }
        private int RebrePeticioConnexio()
        {
            this.timerConnex.Enabled = false;
            // -1 is the failure result unless an answer sets a count.
            this.tempsconnex = -1;
            try
            {
                byte[] buffer = new byte[256];
                // A placeholder only: ReceiveFrom replaces it with the sender's address. The
                // socket receives on the port that SendTo bound, not on the public port.
                EndPoint endPoint = new IPEndPoint(IPAddress.Any, Convert.ToInt32(this.TB_PortPublic.Text));
                int bytes = this.SocketCra.ReceiveFrom(buffer, ref endPoint);

                if (bytes > 0)
                {
                    string rebut = Encoding.ASCII.GetString(buffer, 0, bytes);
                    if (rebut.IndexOf("OK") >= 0)
                    {
                        int inici, retorn;
                        inici = rebut.IndexOf(",");
                        retorn = rebut.IndexOf("\r");
                        if (inici > 0 && retorn > inici)
                        {
                            // The count sits between the first comma and the CR. Example:
                            // "OK,120\r" gives 120 seconds.
                            this.tempsconnex = Convert.ToInt32(rebut.Substring(inici + 1, retorn - inici - 1));
                            this.timerConnex.Enabled = true; 
                        }
                        else
                        {
                            SetLlistaRebre(Color.Red, "La respuesta recibida de la Central Receptora no es correcta");
                        }
                    }
                    else if (rebut.IndexOf("abN") >= 0)
                    {
                        SetLlistaRebre(Color.Red, "Este equipo es antiguo y no permite la conexión por GPRS/ADSL");
                    }
                    else if (rebut.IndexOf("cqN") >= 0)
                    {
                        SetLlistaRebre(Color.Red, "No se ha recibido ningún chequeo de este equipo por lo que no se puede acceder por GPRS/ADSL");
                    }
                    else if (rebut.IndexOf("coN") >= 0)
                    {
                        SetLlistaRebre(Color.Red, "No tiene permiso de la Central Receptora de Alarmas para acceder por GPRS/ADSL");
                    }
                    else if (rebut.IndexOf("abP") >= 0)
                    {
                        SetLlistaRebre(Color.Red, "Este equipo no se encuentra activo");
                    }
                    else if (rebut.IndexOf("abX") >= 0)
                    {
                        SetLlistaRebre(Color.Red, "Este equipo no existe");
                    }
                    else if (rebut.IndexOf("coR") >= 0)
                    {
                        // A request is already pending, so the wait goes on with 900 seconds.
                        this.tempsconnex = 900; 
                        this.timerConnex.Enabled = true;
                        SetLlistaRebre(Color.Red, "Ya se ha enviado la petición de conexión para este equipo");
                    }
                    else if (rebut.IndexOf("abL") >= 0)
                    {
                        SetLlistaRebre(Color.Red, "Ya se está accediendo remotamente a este equipo. Pruebe de nuevo más tarde");
                    }
                    else
                    {
                        SetLlistaRebre(Color.Red, "La Central Receptora no ha recibido correctamente la petición de conexión. Compruebe el estado de las comunicaciones");
                    }
                }
                else
                {
                    SetLlistaRebre(Color.Red, "No se ha recibido respuesta de la Central Receptora. Se cierra la conexión GPRS/ADSL");
                }
            }
            catch (Exception e)
            {
                SetLlistaRebre(Color.Red, "Error internet :" + e.Message);
            }
            finally
            {
                try
                {
                    this.SocketCra.Close();
                }
                catch
                {
                }
            }
            // A positive value means waiting for the unit; -1 means closing.
            return this.tempsconnex;
        }
        /// <summary>
        /// The listening socket on the public port is created only once per connection attempt
        /// (PrimeraConnexioTalvazo). Later calls only post another receive.
        /// </summary>
        private void EsperaConnexioTalvazo()
        {
            try
            {
                if (this.PrimeraConnexioTalvazo)
                {
                    // Bound to the public port on any local address, with address reuse enabled.
                    int port = Convert.ToInt32(this.TB_PortPublic.Text);
                    this.IPendPointTalvazo = new IPEndPoint(IPAddress.Any, port);
                    this.SocketTalvazo = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    this.SocketTalvazo.SendTimeout = 5000;
                    this.SocketTalvazo.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    this.SocketTalvazo.ReceiveBufferSize = 65535;
                    this.SocketTalvazo.Bind(IPendPointTalvazo);

                    // Each receive fills it with the sender's address.
                    this.EndPointTalvazo = new IPEndPoint(IPAddress.Any, 0);
                    PrimeraConnexioTalvazo = false;
                    EndPointTalvazoConnectat = null;
                }
                // flagSocketTalvazo marks which callback owns the next receive: 1 for the
                // handshake, 2 for the call. A callback that finds another value closes the
                // socket.
                this.flagSocketTalvazo = 1;
                this.SocketTalvazo.BeginReceiveFrom(this.dadesRebudesTalvazo, 0, dadesRebudesTalvazo.Length, SocketFlags.None, ref EndPointTalvazo, new AsyncCallback(this.RebreConnexioTalvazo), this.EndPointTalvazo);
            }
            catch (Exception e)
            {
                TancaConnexioTalvazo("Error conexión del TalvaZo :" + e.Message);
            }
        }
        /// <summary>
        /// Handshake callback. It needs flag 1, reads the version banner, and checks the version
        /// and the identity. On success it remembers the sender, sends the identification line and
        /// the configuration, and gives the program 60 seconds to dial. A datagram without the
        /// banner posts another receive; an empty one closes the session.
        /// </summary>
        private void RebreConnexioTalvazo(IAsyncResult ar)
        {
            try
            {
                RepDades();
                // The sender of this datagram is written here, so EnviaGPRS replies go back to it.
                this.EndPointTalvazo = new IPEndPoint(IPAddress.Any, 0);

                int bytes = this.SocketTalvazo.EndReceiveFrom(ar, ref EndPointTalvazo);
                if (this.flagSocketTalvazo != 1)
                {
                    this.SocketTalvazo.Close();
                    return;
                }
                this.flagSocketTalvazo = 0;
                if (bytes > 0)
                {
                    String data = System.Text.Encoding.UTF8.GetString(this.dadesRebudesTalvazo, 0, bytes);
                    int inici = data.IndexOf("TalvaZo Ver");
                    if (inici >= 0)
                    {
                        int versiosiscom;
                        // The version digit follows "TalvaZo Ver" and a space.
                        // Example: "TalvaZo Ver 9:..." gives data[inici + 12] == '9'. A version
                        // of two digits is read as its first digit.
                        int.TryParse(data[inici + 12].ToString(), out versiosiscom);
                        if (versiosiscom == versio)
                        {
                            inici = data.IndexOf(":");
                            int separador = data.IndexOf(",");
                            string valabonat = "";
                            string validen = "";
                            bool iguals = false;

                            // With a comma, the identifier after it must match
                            // TB_IdentificadorTalvazo. Without one, the subscriber after ':',
                            // minus the last character, must match TB_AbonatTalvazo. Example:
                            // ":00A1B2" plus one final character gives "00A1B2".
                            if (separador > 0)
                            {
                                valabonat = data.Substring(inici + 1, separador - inici - 1);
                                validen = data.Substring(separador + 1, data.Length - separador - 1);

                                if (validen == this.TB_IdentificadorTalvazo.Text)
                                {
                                    iguals = true;
                                }
                            }
                            else
                            {
                                valabonat = data.Substring(inici + 1, data.Length - inici - 2);

                                if (valabonat == this.TB_AbonatTalvazo.Text)
                                {
                                    iguals = true;
                                }
                            }
                            if (iguals)
                            {
                                // Later callbacks accept data only from this address.
                                this.EndPointTalvazoConnectat = this.EndPointTalvazo;
                                // Hides the cancel button and unlocks the request fields.
                                SetBotoDesconnectar(false);
                                this.EnviaGPRS("\rBidiCentral\r");
                                // Pause between the identification line and the configuration.
                                System.Threading.Thread.Sleep(1000);
                                this.EstatLinia = EstatLiniaType.Connectant;
                                this.TB_EstatModem("Configurando", Color.Orange);
                                this.EnviaGPRS("\rsc+cfg:" + this.strpar + "\r");
                                TransmetDades();
                                this.cfgEnviat = true;
                                SetLlistaRebre(Color.Green, "Configurando la comunicación con una Central " + this.centralactual + " ");
                                this.tempsconnex = 60;
                                SetBotoConnectar(Color.LimeGreen, "Conectar el programa bidi antes de " + Convert.ToString(tempsconnex) + " seg.");
                                SetLlistaRebre(Color.DarkGreen, "El equipo TalvaZo está conectado, ahora debe conectarse el programa bidi");
                                TB_EstatModem("Conectado al equipo TalvaZo", Color.LimeGreen);
                                this.EstatGPRS = EstatGPRSType.Connectat;
                            }
                            else
                            {
                                TancaConnexioTalvazo("El identificador y/o el abonado de este programa no se corresponde con el del equipo");
                            }
                        }
                        else
                        {
                            TancaConnexioTalvazo("La versión del equipo no permite esta conexión");
                        }
                    }
                    else
                    {
                        this.flagSocketTalvazo = 1;
                        this.SocketTalvazo.BeginReceiveFrom(this.dadesRebudesTalvazo, 0, dadesRebudesTalvazo.Length, SocketFlags.None, ref EndPointTalvazo, new AsyncCallback(this.RebreConnexioTalvazo), this.EndPointTalvazo);
                    }
                }
                else
                {
                    TancaConnexioTalvazo("No se ha recibido respuesta de la Central Receptora. Se cierra la conexión GPRS/ADSL");
                }
            }
            catch (System.ObjectDisposedException)
            {
            }
            catch (Exception)
            {
                TancaConnexioTalvazo("");
            }
        }
        /// <summary>
        /// Dials over UDP. The identifier must equal the dialled number, unless this is the second
        /// call or no identifier is set. The unit's replies then go to RebreTrucadaTalvazo, with
        /// 30 s to answer (tempsTalvazo).
        /// </summary>
        private void SimulaTrucadaTalvazo()
        {
            // The unit must have passed the handshake first.
            if (this.EstatGPRS != EstatGPRSType.Connectat)
            {
                SetLlistaRebre(Color.Red, "Antes de llamar debe establecerse la conexión GPRS/ADSL con el TalvaZo");
                return;
            }
            // Only the first call is checked, and only when an identifier is set.
            if (this.segonatrucada == 0 && this.TB_IdentificadorTalvazo.Text != string.Empty)
            {
                if (this.numTelefonTalvaZo.TrimEnd(';') != this.TB_IdentificadorTalvazo.Text)
                {
                    SetLlistaRebre(Color.Black, "El número al que llama: " + this.numTelefonTalvaZo + " es distinto al identificador del TalvaZo: " + this.TB_IdentificadorTalvazo.Text);
                    return;
                }
            }
            // Stops the wait countdown and hides the connect button.
            this.timerConnex.Enabled = false;
            SetBotoConnectar(Color.Lime, "");
            try
            {
                string num = this.numTelefonTalvaZo;
                num = num.TrimEnd(';');
                string comanda = "";
                if (this.segonatrucada == 0)
                {
                    comanda = "ATD" + num + "\r";
                    this.flagSocketTalvazo = 2;
                    // The first call posts the receive for the call results. For a second call,
                    // the receive posted for the first call is still pending, because
                    // RebreTrucadaTalvazo keeps posting it until there is a result.
                    this.SocketTalvazo.BeginReceiveFrom(this.dadesRebudesTalvazo, 0, dadesRebudesTalvazo.Length, SocketFlags.None, ref EndPointTalvazo, new AsyncCallback(this.RebreTrucadaTalvazo), this.EndPointTalvazo);
                }
                else
                {
                    comanda = "ATD\r";
                }
                EnviaGPRS(comanda);
                TransmetDades();
                this.EstatLinia = EstatLiniaType.Marcant;
                TB_EstatModem("Marcando el n. de teléfono", Color.YellowGreen);
                SetLlistaRebre(Color.Green, "Marcando el n. de teléfono " + num);

                this.tempsATA = -1;
                this.strbufferGPRS = "";
                this.tempsTalvazo = 30;
            }
            catch (System.TimeoutException)
            {
                RespostaAT(RespostaATType.NO_DIALTONE);
                TancaConnexioTalvazo("El circuito TalvaZo no responde, se cierra la conexión GPRS/ADSL");
            }
            catch (System.ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                RespostaAT(RespostaATType.ERROR);
                TancaConnexioTalvazo("Error en la conexión GPRS/ADSL con el TalvaZo: " + ex.Message);
            }
        }
        /// <summary>
        /// Call-result callback over UDP. Any datagram ends the 30-second first-reply wait and
        /// restarts the 10-second redial. Lines are parsed as on the serial link, except that NO
        /// CARRIER, BUSY, NO ANSWER and NO DIALTONE close the UDP session. On connection, work_GPRS
        /// runs on this callback thread and holds it until the session ends.
        /// </summary>
        private void RebreTrucadaTalvazo(IAsyncResult ar)
        {
            tempsTalvazo = 0;
            connectGPRS = false;
            bool errorsisCom = false;
            this.tempsRing = 10;
            try
            {
                RepDades();
                // The sender is kept apart, so a datagram from another address does not change
                // EndPointTalvazo, where the program sends to the unit.
                EndPoint endpointsiscom = new IPEndPoint(IPAddress.Any, 0);

                int bytes = this.SocketTalvazo.EndReceiveFrom(ar, ref endpointsiscom);

                if (endpointsiscom.ToString() == EndPointTalvazoConnectat.ToString())  //Només treballam amb el IP que volem
                {

                    // Only a receive posted by the call path may go on.
                    if (this.flagSocketTalvazo != 2)
                    {
                        this.SocketTalvazo.Close();
                        return;
                    }
                    this.flagSocketTalvazo = 0;
                    if (bytes > 0)
                    {
                        strbufferGPRS += System.Text.Encoding.UTF8.GetString(this.dadesRebudesTalvazo, 0, bytes);
                        int retorn = strbufferGPRS.IndexOf("\r");
                        // Lines are handled until one means connected; the rest stays in
                        // strbufferGPRS.
                        while (retorn >= 0 && (!connectGPRS))
                        {
                            string bufferretorn = strbufferGPRS.Substring(0, retorn);

                            if (bufferretorn.ToUpper().IndexOf("CONNECT") >= 0)
                            {
                                connectGPRS = true;
                            }

                            else if (bufferretorn.ToUpper().IndexOf("NO_RING") >= 0)
                            {
                                EstatLinia = EstatLiniaType.Trucant2;
                            }
                            else if (bufferretorn.ToUpper().IndexOf("RING") >= 0)
                            {
                                this.tempsRing = 0;
                                EstatLinia = EstatLiniaType.Trucant;
                                TB_EstatModem("RING ...", Color.GreenYellow);
                                SetLlistaRebre(Color.Green, "RING");
                                TransmetDades();

                                if (cB_DobleTrucada.Checked && segonatrucada == 0)
                                {
                                    segonatrucada = 1;
                                    EnviaGPRS("ATN\r");
                                    TB_EstatModem("Esperando la segunda llamada", Color.GreenYellow);
                                    SetLlistaRebre(Color.Green, "Esperando la segunda llamada");

                                }
                            }
                            else if (bufferretorn.ToUpper().IndexOf("CPI: 1,2") >= 0 || bufferretorn.ToUpper().IndexOf("CPI: 2,2") >= 0)
                            {
                                EstatLinia = EstatLiniaType.Trucant;
                                TB_EstatModem(" ", Color.GreenYellow);
                                TransmetDades();

                            }
                            else if (bufferretorn.ToUpper().IndexOf("NO CARRIER") >= 0)
                            {
                                RespostaAT(RespostaATType.NO_CARRIER);
                                errorsisCom = true;
                                TancaConnexioTalvazo("No se ha encontrado portadora");
                            }
                            else if (bufferretorn.ToUpper().IndexOf("BUSY") >= 0)
                            {
                                RespostaAT(RespostaATType.BUSY);
                                errorsisCom = true;
                                TancaConnexioTalvazo("La central está comunicando");
                            }
                            else if (bufferretorn.ToUpper().IndexOf("NO ANSWER") >= 0)
                            {
                                RespostaAT(RespostaATType.NO_ANSWER);
                                errorsisCom = true;
                                TancaConnexioTalvazo("La central no responde");
                            }
                            else if (bufferretorn.ToUpper().IndexOf("NO DIALTONE") >= 0)
                            {
                                RespostaAT(RespostaATType.NO_DIALTONE);
                                errorsisCom = true;
                                TancaConnexioTalvazo("No se ha encontrado tono");
                            }
                            else if (bufferretorn.ToUpper().IndexOf("ERROR") >= 0)
                            {
                                SetLlistaRebre(Color.Red, "ERROR MODEM");
                                errorsisCom = true;
                                EscriuPortSerie("ERROR\r");
                            }
                            else if (bufferretorn.ToUpper().IndexOf("CONNECC") >= 0)
                            {
                                connectGPRS = true;
                            }
                            else if (bufferretorn.ToUpper() == "CP")
                            {
                                connectGPRS = true;
                            }
                            strbufferGPRS = strbufferGPRS.Substring(retorn + 1);
                            retorn = strbufferGPRS.IndexOf("\r");
                        }
                    }
                    // If there was no error and no connection yet, the receive is posted again. On
                    // an error the line only goes on-hook here, because TancaConnexioTalvazo has
                    // already run.
                    if (errorsisCom)
                    {
                        EstatLinia = EstatLiniaType.Penjat;
                    }
                    else if (!connectGPRS)
                    {
                        this.flagSocketTalvazo = 2;
                        this.SocketTalvazo.BeginReceiveFrom(this.dadesRebudesTalvazo, 0, dadesRebudesTalvazo.Length, SocketFlags.None, ref EndPointTalvazo, new AsyncCallback(this.RebreTrucadaTalvazo), this.EndPointTalvazo);
                    }
                    else
                    {
                        tempsATA = -1;
                        tempsRing = 0;
                        ConnectarPanelGPRS();
                    }
                }
                else  // No és el IP que volem
                {
                    // Another sender: a new receive is posted and the flag is left as it is.
                    this.SocketTalvazo.BeginReceiveFrom(this.dadesRebudesTalvazo, 0, dadesRebudesTalvazo.Length, SocketFlags.None, ref EndPointTalvazo, new AsyncCallback(this.RebreTrucadaTalvazo), this.EndPointTalvazo);

                }
            }
            catch (System.ObjectDisposedException)
            {
            }
            catch (System.TimeoutException)
            {
                // A timeout closes the session only before a connection.
                if (!connectGPRS)
                {
                    TancaConnexioTalvazo("No se puede realizar la comunicación con el TalvaZo de forma correcta, se cierra la conexión GPRS/ADSL");
                }
            }
            catch (Exception ex)
            {
                RespostaAT(RespostaATType.ERROR);
                TancaConnexioTalvazo("Error en la comunicación de los datos: " + ex.Message);
            }
        }
        private void ConnectarPanelGPRS()
        {
            // Clears the double-call counter and runs work_GPRS on the current thread.
            segonatrucada = 0;

            work_GPRS();
        }
        /// <summary>
        /// The GPRS relay. It runs on the thread of the receive callback and spins until the
        /// session ends or 30 s pass with no data (tempsRebreDades). RebreDadesTalvazo does the
        /// data forwarding. The finally block always hangs up the unit and closes the sockets.
        /// </summary>
        private void work_GPRS()
        {
            try
            {

                if (ata_pending)
                {
                    this.ata_pending = false;
                }
                modemMode = ModemModeType.Data;                
                // One panel type gets CONNECT_1200; all others get CONNECT.
                if (centralactual == "Galaxy")
                {
                    RespostaAT(RespostaATType.CONNECT_1200);                    
                }
                else
                {
                    RespostaAT(RespostaATType.CONNECT);
                }
                EstatLinia = EstatLiniaType.Transmissio;
                TB_EstatModem("CONECTADO", Color.LawnGreen);
                
                jaestemconnectats = true;

                this.dadesRebudesTalvazo = new byte[1024];
                this.rebutGPRS = false;
                this.tempsRebreDades = 30;
                // The first data receive is posted before any panel-specific start-up.
                this.SocketTalvazo.BeginReceiveFrom(this.dadesRebudesTalvazo, 0, this.dadesRebudesTalvazo.Length, SocketFlags.None, ref EndPointTalvazo, new AsyncCallback(this.RebreDadesTalvazo), this.EndPointTalvazo);

                SetLlistaRebre(Color.DarkGreen, "Se ha establecido la comunicación con la Central");

                
                // One panel type's session starts with this code writing 0x10 0x34 to the program
                // after 2.5 s. Another starts with sending held back and tempsNapco at 10. The
                // repeat-checking type starts with empty trackers.
                switch (this.centralactual)
                {
                    case "Ademco Vista":
                        System.Threading.Thread.Sleep(2500);
                        this.bufferrecv = new byte[2] { 0x10, 0x34 };
                        SP_portSerie.Write(this.bufferrecv, 0, this.bufferrecv.Length);
                        RepDades();
                        enviat1034 = 1;
                        break;
                    case "Napco":
                        this.enviaNapco = false;
                        this.tramaBidi = new byte[1024];
                        this.numtramaBidi = 0;
                        this.tempsNapco = 10;
                        break;
                    case "Paradox":
                        tramaBidi = new byte[1024];
                        numtramaBidi = 0;
                        tramaRepe = new byte[1024];
                        numtramaRepe = 0;
                        miraParadox = -1;
                        vegadesrepeParadox = 4;
                        break;
                }
                // The wait below has no pause. It ends when jaestemconnectats is cleared (end
                // text, escape, errors or TancaConnexioTalvazo) or when temps_Tick brings
                // tempsRebreDades to 0.
                bufferrecv = new byte[1024];
                indexrecv = 0;
                //mentre estem connectats i no hem de d'abortar la connexió
                //La propia funció de rebre del socket ja escriu a la COM
                while (jaestemconnectats && tempsRebreDades > 0)
                {
                }
            }
            catch (Exception ex)
            {
                TancaConnexioTalvazo("Error en la conexión GPRS/ADSL: " + ex.Message);
            }
            finally
            {
                // abortar
                segonatrucada = 0;
                //ENVIA PETICIÓ PER INTERNET

                EnviaGPRS("+++");
                System.Threading.Thread.Sleep(200);
                EnviaGPRS("\rATH0\r");

                // The unit has been hung up whatever ended the session; now the program returns to
                // command mode.
                modemMode = ModemModeType.comanda;
                
                tempssenseresposta = 0;
                // una vegada ha acabat la conexió :)
                if (ata_pending)
                {
                    RespostaAT(RespostaATType.NO_CARRIER);
                }

                ata_pending = false;
                Thread.MemoryBarrier();

                bool lockTaken = false;
                
                    try
                    {
                        Monitor.Enter(this.wb_buffer, ref lockTaken);
                        this.wb_buffer.Clear();                        
                    }
                    finally
                    {
                        if (lockTaken) Monitor.Exit(this.wb_buffer);
                    }


                    lockTaken = false;

                    try
                    {
                        Monitor.Enter(this.rb_buffer, ref lockTaken);
                        Monitor.PulseAll(this.rb_buffer);
                    }
                    finally
                    {
                        if (lockTaken) Monitor.Exit(this.rb_buffer);
                    }

                // Closes the sockets and resets the state, using the message RebreDadesTalvazo
                // last stored.
                TancaConnexioTalvazo(missatgefinalrebredades);
            }

        }
        /// <summary>
        /// Data callback for the UDP session. Each datagram from the accepted address is added to
        /// bufferrecv, checked for end-of-call text and written to the program according to the
        /// panel type; then the next receive is posted with a fresh 30 seconds. Datagrams from
        /// other addresses get a new receive. No receive is posted outside a session, after an
        /// empty datagram or after an error, which ends the data path.
        /// </summary>
        private void RebreDadesTalvazo(IAsyncResult ar)
        {
            try
            {

                // The sender is kept apart, as in RebreTrucadaTalvazo.
                EndPoint endpointsiscom = new IPEndPoint(IPAddress.Any, 0);

                int bytes = this.SocketTalvazo.EndReceiveFrom(ar, ref endpointsiscom);
                if (bytes > 0)
                {

                    if (EstatLinia == EstatLiniaType.Transmissio && jaestemconnectats)
                    {

                        if (endpointsiscom.ToString() == EndPointTalvazoConnectat.ToString())  //Només treballam amb el IP que volem
                        {
                            AfegeixBufferRecv(dadesRebudesTalvazo, bytes);
                            RepDades();

                            // The whole of bufferrecv is decoded, so an end text split across two
                            // datagrams is still found, until the next program chunk resets the
                            // buffer.
                            strbufferGPRS = System.Text.Encoding.UTF8.GetString(bufferrecv, 0, indexrecv);
                            if (strbufferGPRS.Length > 0)
                            {
                                // End of call: the unit is hung up, work_GPRS's loop ends and the
                                // program gets NO_CARRIER. The second text means a weak signal,
                                // the first a normal end.
                                if ((strbufferGPRS.ToUpper().IndexOf("NO CARRI") >= 0) || (strbufferGPRS.IndexOf("TalvaZo <") >= 0))
                                {
                                    if (strbufferGPRS.IndexOf("TalvaZo <") >= 0)
                                    {
                                        missatgefinalrebredades = "Sin señal o muy débil, se ha cortado la comunicación con la Central";
                                    }
                                    else
                                    {
                                        missatgefinalrebredades = "Ha finalizado la comunicación con la Central";
                                    }

                                    EnviaGPRS("+++");
                                    System.Threading.Thread.Sleep(200);
                                    EnviaGPRS("\rATH0\r");

                                    jaestemconnectats = false;

                                    RespostaAT(RespostaATType.NO_CARRIER);
                                }
                                else
                                {

                                    switch (centralactual)
                                    {

                                        case "Ademco Vista":
                                            // The same marker scan as in pump_serial, run on the
                                            // bytes held in bufferrecv.
                                            for (int i = 0; i < indexrecv; i++)
                                            {
                                                if (bufferrecv[i] == 0x10 && i + 1 < indexrecv)
                                                {
                                                    if (bufferrecv[i + 1] == 0x03)
                                                    {
                                                        SP_portSerie.Write(bufferrecv, 0, indexrecv);
                                                        SetLlistaCOMHexa(Color.Chocolate, bufferrecv, indexrecv);

                                                        bufferrecv = new byte[2] { 0x10, 0x34 };

                                                        SP_portSerie.Write(bufferrecv, 0, bufferrecv.Length);
                                                        SetLlistaCOMHexa(Color.Chocolate, new byte[2] { 0x28, 0x43 }, 2);

                                                        bufferrecv = new byte[1024];
                                                        indexrecv = 0;
                                                        enviat1034 = 1;
                                                        break;
                                                    }
                                                    else if (bufferrecv[i + 1] == 0x34)
                                                    {
                                                        if (enviat1034 == 0)
                                                        {
                                                            SP_portSerie.Write(bufferrecv, 0, indexrecv);
                                                            SetLlistaCOMHexa(Color.Chocolate, new byte[2] { 0x4F, 0x67 }, 2);
                                                            bufferrecv = new byte[1024];
                                                            indexrecv = 0;
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            enviat1034 = 0;
                                                            bufferrecv = new byte[1024];
                                                            indexrecv = 0;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        case "Napco":
                                            // This panel type alternates in data mode. With
                                            // enviaNapco set, the stored program frame goes to the
                                            // unit again and the datagram goes to the program.
                                            // Otherwise enviaNapco is set and the stored frame is
                                            // resent, without passing the datagram on.
                                            if (modemMode == ModemModeType.Data)
                                            {
                                                if (enviaNapco)
                                                {
                                                    this.enviaNapco = false;
                                                    SocketTalvazo.SendTo(this.tramaBidi, numtramaBidi, SocketFlags.None, EndPointTalvazo);
                                                    SP_portSerie.Write(dadesRebudesTalvazo, 0, bytes);
                                                    SetLlistaCOMHexa(Color.Chocolate, dadesRebudesTalvazo, bytes);
                                                }
                                                else
                                                {
                                                    enviaNapco = true;
                                                    //Quan s'envia la trama de Napco cap a la Central
                                                    //Ha d'estar activa per a tornar a enviar cap a Robot la resposta automatica de la Central
                                                    if (numtramaBidi > 0)
                                                    {
                                                        SocketTalvazo.SendTo(this.tramaBidi, numtramaBidi, SocketFlags.None, EndPointTalvazo);
                                                        SetLlistaCOMHexa(Color.DarkGreen, tramaBidi, numtramaBidi);
                                                    }                                                    
                                                }
                                            }
                                            // Restarts the 10-second hold on enviaNapco.
                                            this.tempsNapco = 10;
                                            this.rebutGPRS = false;
                                            break;
                                        case "Paradox":
                                            miraParadox++;
                                            // If 0.3 s have passed since the last program chunk,
                                            // the repeat trackers start over.
                                            if(System.DateTime.Now.AddSeconds(-0.3) >= cmdTS)
                                            {
                                                this.tramaBidi = new byte[1024];
                                                this.numtramaBidi = 0;
                                                this.tramaRepe = new byte[1024];
                                                this.numtramaRepe = 0;
                                                igualstramaBidi = false;
                                                vegadesrepeParadox = 4;
                                            }

                                            break;
                                    } //switch per a les central Ademco i Napco
                                    //Part per les centrals que el segueixen
                                    if (centralactual != "Ademco Vista" && centralactual != "Napco")
                                    {
                                        // Other panel types get the datagram as it came. When the
                                        // last program chunk lay inside the previous one, a
                                        // leading '+' is moved to the end. Example: 2B 41 42
                                        // becomes 41 42 2B.
                                        if (copia)
                                        {
                                            if (dadesRebudesTalvazo[0] == 0x2B)
                                            {
                                                Array.Copy(dadesRebudesTalvazo, 1, dadesRebudesTalvazo, 0, bytes);
                                                dadesRebudesTalvazo[bytes - 1] = 0x2B;
                                            }
                                        }

                                        SP_portSerie.Write(dadesRebudesTalvazo, 0, bytes);
                                        SetLlistaCOMHexa(Color.Chocolate, dadesRebudesTalvazo, bytes);
                                        this.rebutGPRS = false;
                                    }
                                }
                            }
                            // No new receive if the session ended above.
                            if (jaestemconnectats)  //Per si ens ha retornat del case Napco, que hem tancat la connexió
                            {
                                this.dadesRebudesTalvazo = new byte[1024];
                                this.tempsRebreDades = 30;
                                this.SocketTalvazo.BeginReceiveFrom(this.dadesRebudesTalvazo, 0, dadesRebudesTalvazo.Length, SocketFlags.None, ref EndPointTalvazo, new AsyncCallback(this.RebreDadesTalvazo), this.EndPointTalvazo);
                            }
                        }
                        else // No és l'IP correcte
                        {
                            // Tornam a demanar dades
                            this.dadesRebudesTalvazo = new byte[1024];
                            this.SocketTalvazo.BeginReceiveFrom(this.dadesRebudesTalvazo, 0, dadesRebudesTalvazo.Length, SocketFlags.None, ref EndPointTalvazo, new AsyncCallback(this.RebreDadesTalvazo), this.EndPointTalvazo);
                        }
                    }

                }
                else
                {
                    // An empty datagram ends the session.
                    jaestemconnectats = false;
                    missatgefinalrebredades = "Fallo en la comunicación por GPRS/ADSL, finaliza la conexión con la Central";
                }
            }
            catch (System.ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                missatgefinalrebredades = "Error mientras se recibían datos de la Central: " + e.Message;
                this.jaestemconnectats = false;
            }
        }
        /// <summary>
        /// Appends received bytes, keeping the newest ones when bufferrecv is full. Example: with
        /// 1024 places, indexrecv 1000 and 100 new bytes, the last 924 held bytes move to the front
        /// and the new ones fill places 924 to 1023. The array grows only when a single chunk is
        /// larger than it.
        /// </summary>
        private void AfegeixBufferRecv(byte[] dades, int nbytes)
        {
            // A fill level past the end is clamped first.
            if (indexrecv > bufferrecv.Length)
            {
                indexrecv = bufferrecv.Length;
            }
            if (indexrecv + nbytes > bufferrecv.Length)
            {
                int conserva = Math.Max(0, Math.Min(indexrecv, bufferrecv.Length - nbytes));
                if (conserva > 0)
                {
                    Array.Copy(bufferrecv, indexrecv - conserva, bufferrecv, 0, conserva);
                }
                indexrecv = conserva;
                if (nbytes > bufferrecv.Length)
                {
                    Array.Resize(ref bufferrecv, nbytes);
                }
            }
            Array.Copy(dades, 0, bufferrecv, indexrecv, nbytes);
            indexrecv += nbytes;
        }
        /// <summary>
        /// Ends any UDP session or request and resets the line, the link, the flags, the buttons
        /// and the tab to idle. A message containing "finaliza" or "cortado" after its first
        /// character is logged in dark green, others in red, and an empty one not at all. Both
        /// sockets are closed with errors ignored; a pending receive then ends with
        /// ObjectDisposedException, which the callbacks ignore.
        /// </summary>
        private void TancaConnexioTalvazo(string error)
        {
            try
            {
                EstatLinia = EstatLiniaType.Penjat;
                this.EstatGPRS = EstatGPRSType.Desconnectat;
                this.segonatrucada = 0;
                // A callback that arrives later finds flag 0 and closes the socket.
                this.flagSocketTalvazo = 0;
                this.PrimeraConnexioTalvazo = true;
                this.timerConnex.Enabled = false;
                this.jaestemconnectats = false;
                SetBotoConnectar(Color.Lime, "CONECTAR");   
                TabControlGPRS();

                if (error.IndexOf("finaliza") > 0 || error.IndexOf("cortado") > 0)
                {
                    SetLlistaRebre(Color.DarkGreen, error);
                }
                else
                {
                    SetLlistaRebre(Color.Red, error);                    
                }
                TB_EstatModem("Desconectado", Color.DarkGray);
                colorAbans = Color.Black;
                SetBotoDesconnectar(false);

                try
                {
                    SocketCra.Close();
                }
                catch
                {

                }

                try
                {
                    SocketTalvazo.Close();
                }
                catch
                {

                }
            }
            catch (System.ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                SetLlistaRebre(Color.Red, "Error al cerrar la conexión con el equipo: " + e.Message);
            }
        }
        private void EnviaGPRS(string strsiscom)
        {

            try
            {
                // ASCII only, so other characters go out as '?'. The datagram goes to the last
                // sender seen, and every error is ignored.
                byte[] buff = Encoding.ASCII.GetBytes(strsiscom);
                SocketTalvazo.SendTo(buff, buff.Length, SocketFlags.None, this.EndPointTalvazo);
            }
            catch (System.ObjectDisposedException)
            {
            }
            catch (Exception)
            {
            }

        }
        //-------------------------------------------------------------------

        //-------------------------------------------------------------------
        // Serveis auxiliars
        // El thread no pot accedir directament els camps del formulari
        private void TransmetDades()
        {
            // Toggles the TX indicator between lit and dark. From other threads the call is queued
            // to the UI thread with BeginInvoke and returns without waiting.
            if (tB_TX.InvokeRequired)
            {
                tB_TX.BeginInvoke(new System.Action(() => { TransmetDades(); }));
                return;
            }
            if (tB_TX.BackColor == Color.Lime)
            {
                tB_TX.BackColor = Color.DarkOliveGreen;
            }
            else
            {
                tB_TX.BackColor = Color.Lime;
            }
        }
        private void TransmetDades(Color color)
        {
            if (tB_TX.InvokeRequired)
            {
                tB_TX.BeginInvoke(new System.Action(() => { TransmetDades(color); }));
                return;
            }
            tB_TX.BackColor = color;
        }
        /// <summary>
        /// Toggles the RX indicator between red and maroon; temps_Tick turns red to brown each
        /// second.
        /// </summary>
        private void RepDades()
        {
            if (tB_RX.InvokeRequired)
            {
                tB_RX.BeginInvoke(new System.Action(() => { RepDades(); }));
                return;
            }
            if (tB_RX.BackColor == Color.Red)
            {
                tB_RX.BackColor = Color.Maroon;
            }
            else
            {
                tB_RX.BackColor = Color.Red;
            }
        }
        private void RepDades(Color color)
        {
            if (tB_RX.InvokeRequired)
            {
                tB_RX.BeginInvoke(new System.Action(() => { RepDades(color); }));
                return;
            }
            tB_RX.BackColor = color;
        }
        /// <summary>
        /// Shows the status text and colour. When both the line and the UDP link are idle, both
        /// indicators are reset as well.
        /// </summary>
        private void TB_EstatModem(string estat, Color color)
        {
            if (tB_Modem.InvokeRequired)
            {
                tB_Modem.BeginInvoke(new System.Action(() => { TB_EstatModem(estat, color); }));
                return;
            }

            this.tB_Modem.Text = estat;
            this.tB_Modem.BackColor = color;
            if (EstatLinia == EstatLiniaType.Penjat && this.EstatGPRS==EstatGPRSType.Desconnectat)
            {
                RepDades(Color.Maroon);
                TransmetDades(Color.DarkOliveGreen);
            }
        }

        //------------------------------------------------------------

        #region Radio buttons
        private void RB_Com_Click(object sender, EventArgs e)
        {
            // RB_GPRS sits in another group box, so checking this button does not clear it; this
            // handler clears it and disables the UDP controls. tipuscom is saved later with the
            // other settings. The serial link is opened if it is closed, and the combo colours end
            // as the defaults.
            if (RB_Com.Checked)
            {
                this.RB_Com.Font = new System.Drawing.Font(this.Font, FontStyle.Bold);
                RB_Com.BackColor = Color.Cyan;
                this.RB_Remot.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                RB_Remot.BackColor = SystemColors.Control;

                L_Com.Enabled = true;
                CB_Com.Enabled = true;
                RB_GPRS.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                RB_GPRS.BackColor = SystemColors.Control;
                RB_GPRS.Checked = false;
                TC_GPRS.Enabled = false;
                P_GPRS.Enabled = false;
                P_SMS.Enabled = false;
                SetBotoConnectar(Color.Lime, "");
                tipuscom = "Local";
                TB_IPPublica.Enabled = false;
                TB_PortPublic.Enabled = false;
                bTestInternet.Enabled = false;
                if (this.CB_Com.Text == "")
                {
                    LlistaInfo(Color.Red, "No se ha encontrado ningún equipo TalvaZo conectado a un puerto serie del ordenador");
                    return;
                }
                if (!this.SP_Com.IsOpen)
                {
                    //intentar obrir port...
                    try
                    {
                        SP_Com.Encoding = System.Text.Encoding.GetEncoding(1252);

                        SP_Com.PortName = this.CB_Com.Text;
                        SP_Com.BaudRate = 115200;
                        SP_Com.ReadTimeout = 540000;
                        SP_Com.Open();
                        LlistaInfo(Color.Black, "Puerto COM: " + SP_Com.PortName);
                        ComCOM = this.CB_Com.Text;
                        this.CB_Com.ForeColor = Color.Green;
                        CB_Com.BackColor = SystemColors.Control;
                        CB_Com.ForeColor = SystemColors.WindowText;
                    }
                    catch (Exception e1)
                    {
                        LlistaInfo(Color.Red, "Error puerto RS232: " + e1.Message);

                        this.CB_Com.ForeColor = Color.Red;
                        ComCOM = "";
                    }
                }


            }
        }
        /// <summary>
        /// The same as RB_Com_Click, for a remote data call through the unit; only the saved type
        /// differs.
        /// </summary>
        private void RB_Dades_Click(object sender, EventArgs e)
        {
            if (RB_Remot.Checked)
            {
                this.RB_Remot.Font = new System.Drawing.Font(this.Font, FontStyle.Bold);
                this.RB_Remot.BackColor = Color.Cyan;
                this.RB_Com.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                RB_Com.BackColor = SystemColors.Control;
                L_Com.Enabled = true;
                CB_Com.Enabled = true;
                RB_GPRS.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                RB_GPRS.BackColor = SystemColors.Control;
                RB_GPRS.Checked = false;
                TC_GPRS.Enabled = false;
                P_GPRS.Enabled = false;
                P_SMS.Enabled = false;
                SetBotoConnectar(Color.Lime, "");
                tipuscom = "Remota";
                TB_IPPublica.Enabled = false;
                TB_PortPublic.Enabled = false;
                bTestInternet.Enabled = false;

                if (this.CB_Com.Text == "")
                {
                    LlistaInfo(Color.Red, "No se ha encontrado ningún equipo TalvaZo conectado a un puerto serie del ordenador");
                    return;
                }
                if (!this.SP_Com.IsOpen)
                {
                    //intentar obrir port...
                    try
                    {
                        SP_Com.Encoding = System.Text.Encoding.GetEncoding(1252);
                        SP_Com.PortName = this.CB_Com.Text;
                        SP_Com.BaudRate = 115200;
                        SP_Com.ReadTimeout = 540000;
                        SP_Com.Open();
                        LlistaInfo(Color.Black, "Puerto COM: " + SP_Com.PortName);
                        ComCOM = this.CB_Com.Text;
                        this.CB_Com.ForeColor = Color.Green;
                        CB_Com.BackColor = SystemColors.Control;
                        CB_Com.ForeColor = SystemColors.WindowText;

                        
                    }
                    catch (Exception e1)
                    {
                        LlistaInfo(Color.Red, "Error puerto RS232: " + e1.Message);
                        this.CB_Com.ForeColor = Color.Red;
                        ComCOM = "";
                    }
                }


            }
        }
        private void RB_GPRS_Click(object sender, EventArgs e)
        {
            // Switches to UDP mode. It clears both serial buttons, enables the request fields and
            // the connect button, and closes the serial link, which this mode does not use.
            if (RB_GPRS.Checked)
            {
                this.RB_GPRS.Font = new System.Drawing.Font(this.Font, FontStyle.Bold);
                RB_GPRS.BackColor = Color.Cyan;
                this.RB_Com.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                RB_Com.BackColor = SystemColors.Control;
                RB_Com.Checked = false;
                L_Com.Enabled = false;
                CB_Com.Enabled = false;
                this.RB_Remot.Font = new System.Drawing.Font(this.Font, FontStyle.Regular);
                RB_Remot.BackColor = SystemColors.Control;
                RB_Remot.Checked = false;

                TC_GPRS.Enabled = true;
                P_GPRS.Enabled = true;
                P_SMS.Enabled = true;
                SetBotoConnectar(Color.Lime, "CONECTAR");
                tipuscom = "GPRS";
                TB_IPPublica.Enabled = true;
                TB_PortPublic.Enabled = true;
                bTestInternet.Enabled = true;
                try
                {
                    if (this.SP_Com.IsOpen)
                    {
                        SP_Com.Close();
                        LlistaInfo(Color.Black, "Puerto cerrado COM: " + SP_Com.PortName);
                    }
                }
                catch (Exception e1)
                {
                    LlistaInfo(Color.Red, "Error al cerrar el puerto RS232: " + e1.Message);
                    this.CB_Com.ForeColor = Color.Red;

                }
            }
        }
        
        #endregion

        /// <summary>
        /// Ends the current call. In UDP mode it also asks the receiving central to cancel a
        /// pending request for this unit, waiting on the UI thread up to 3 seconds. Only the answer
        /// that the request was already sent is logged; errors are ignored, and the UDP state is
        /// always reset.
        /// </summary>
        private void bReset_Click(object sender, EventArgs e)
        {
            Acabar_Connexio();
            jaestemconnectats = false;
            if (RB_GPRS.Checked)
            {
                string valip = TB_IP.Text;

                try
                {
                    int valport = Convert.ToInt32(TB_Port.Text);

                    string valabonat = "Anul.la=" + TB_AbonatTalvazo.Text + "," + TB_IdentificadorTalvazo.Text;
                    byte[] buffer = Encoding.ASCII.GetBytes(valabonat);
                    IPendPointCra = new IPEndPoint(IPAddress.Parse(valip), valport);
                    SocketCra = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    this.SocketCra.ReceiveTimeout = 3000;
                    this.SocketCra.SendTimeout = 1000;
                    SocketCra.SendTo(buffer, buffer.Length, SocketFlags.None, IPendPointCra);

                    byte[] buffer2 = new byte[256];
                    EndPoint endPoint = new IPEndPoint(IPAddress.Any, Convert.ToInt32(TB_PortPublic.Text));
                    int bytes = this.SocketCra.ReceiveFrom(buffer2, ref endPoint);

                    if (bytes > 0)
                    {
                        string rebut = Encoding.ASCII.GetString(buffer2, 0, bytes);
                        if (rebut.IndexOf("anB") >= 0)
                        {
                            SetLlistaRebre(Color.Red, "Ya se ha enviado la petición al equipo: " + TB_AbonatTalvazo.Text + "-" + TB_IdentificadorTalvazo.Text + ", no se puede anular");
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    TancaConnexioTalvazo("");
                }
            }
        }
        
        private void bBuscaInternet_Click(object sender, EventArgs e)
        {
            // Blocks the UI thread during the download.
            TB_IPPublica.Text = GetExternalIp();
            LlistaInfo(Color.Black, "IP publica : " + TB_IPPublica.Text);
        }
        private void bTestInternet_Click(object sender, EventArgs e)
        {
            // Runs only while idle, since the test binds the public port that a live session also
            // uses.
            if (EstatGPRS != EstatGPRSType.Desconnectat)
            {
                SetLlistaRebre(Color.Black, "No se puede comprobar el puerto puesto que ya está conectado o se está conectando");
                return;
            }
            try
            { 
                Cursor.Current = Cursors.WaitCursor;
                // Test text; the same bytes must come back.
                string strsiscom = "Aquest test s''envia a = " + TB_IPPublica.Text + ":" + TB_PortPublic.Text;
                byteTest = Encoding.ASCII.GetBytes(strsiscom);
                SocketTest = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                SocketTest.SendTimeout = 2000;
                // The socket is bound to the listening port before the send, so a datagram that
                // comes straight back is not lost.
                //Link to receive data
                SocketTest.Bind(new IPEndPoint(IPAddress.Any, Convert.ToInt32(TB_PortPublic.Text)));                
                // Sent to the public address and port. The bytes reach the bound socket only if
                // that address and port lead back to this host.
                IPTest = new IPEndPoint(IPAddress.Parse(TB_IPPublica.Text), Convert.ToInt32(TB_PortPublic.Text));                
                SocketTest.SendTo(byteTest, byteTest.Length, SocketFlags.None, IPTest);
                SocketTest.ReceiveTimeout = 5000;
                IPTest = new IPEndPoint(IPAddress.Any, 0);
                EndPointTest = IPTest;
                // The same length as the text sent, so equality means the same text came back; a
                // shorter datagram leaves zeros and fails.
                byte[] bytestest = new byte[byteTest.Length];
                SocketTest.ReceiveFrom(bytestest, ref EndPointTest);
                if (Enumerable.SequenceEqual(bytestest, byteTest))
                {
                    LlistaInfo(Color.Green, "IP y puerto de escucha correctos: " + TB_IPPublica.Text + ":" + TB_PortPublic.Text);                    
                    bTestInternet.BackColor = Color.Lime;
                    TB_IPPublica.BackColor = Color.Lime;
                    TB_PortPublic.BackColor = Color.Lime;
                    
                }
                else
                {
                    LlistaInfo(Color.Red, "Los datos enviados y recibidos son distintos, compruebe que esté conectado a internet y que el puerto esté abierto");
                    
                    bTestInternet.BackColor = Color.Red;
                    TB_IPPublica.BackColor = Color.Red;
                    TB_PortPublic.BackColor = Color.Red;
                }

            }
            catch (System.TimeoutException exc)
            {
                LlistaInfo(Color.Red, "Error tiempo test: " + exc.Message);
                bTestInternet.BackColor = Color.Red;
                TB_IPPublica.BackColor = Color.Red;
                TB_PortPublic.BackColor = Color.Red;
            }
            catch (Exception)
            {
                LlistaInfo(Color.Red, "Error IP: Compruebe que la dirección IP y el puerto de la Central Receptora sea correctos");
                
                bTestInternet.BackColor = Color.Red;
                TB_IPPublica.BackColor = Color.Red;
                TB_PortPublic.BackColor = Color.Red;
            }
            finally
            {
                SocketTest.Close();
                Cursor.Current = Cursors.Default;
            }
        }
        /// <summary>
        /// Cancels a pending wait. On the first tab the central is asked to cancel the request, and
        /// its answer picks the message; "anX" only logs and keeps the current state. On the SMS
        /// tab the state is reset locally.
        /// </summary>
        private void bDesconnectar_Click(object sender, EventArgs e)
        {
            string valip = TB_IP.Text;
            if (TC_GPRS.SelectedIndex== 0)
            {
                try
                {
                    int valport = Convert.ToInt32(TB_Port.Text);
                    
                    string valabonat = "Anul.la=" + TB_AbonatTalvazo.Text + "," + TB_IdentificadorTalvazo.Text;
                    byte[] buffer = Encoding.ASCII.GetBytes(valabonat);
                   
                    IPendPointCra = new IPEndPoint(IPAddress.Parse(valip), valport);
                    SocketCra = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    this.SocketCra.ReceiveTimeout = 3000;
                    this.SocketCra.SendTimeout = 1000;
                    SocketCra.SendTo(buffer, buffer.Length, SocketFlags.None, IPendPointCra);

                    byte[] buffer2 = new byte[256];
                    EndPoint endPoint = new IPEndPoint(IPAddress.Any, Convert.ToInt32(TB_PortPublic.Text));
                    int bytes = this.SocketCra.ReceiveFrom(buffer2, ref endPoint);

                    if (bytes > 0)
                    {
                        string rebut = Encoding.ASCII.GetString(buffer2, 0, bytes);
                        if (rebut.IndexOf("anC") >= 0)
                        {
                            TancaConnexioTalvazo("Petición anulada: " + TB_AbonatTalvazo.Text + "-" + TB_IdentificadorTalvazo.Text);
                        }
                        else if (rebut.IndexOf("anN") >= 0)
                        {
                            TancaConnexioTalvazo("No se ha enviado una petición anterior o ya ha sido procesada: " + TB_AbonatTalvazo.Text + "-" + TB_IdentificadorTalvazo.Text);
                        }
                        else if (rebut.IndexOf("anB") >= 0)
                        {
                            TancaConnexioTalvazo("Ya se ha enviado la petición al equipo: " + TB_AbonatTalvazo.Text + "-" + TB_IdentificadorTalvazo.Text);
                        }
                        else if (rebut.IndexOf("anX") >= 0)
                        {
                            SetLlistaRebre(Color.Red, "Este abonado no existe: " + TB_AbonatTalvazo.Text + "-" + TB_IdentificadorTalvazo.Text);
                        }
                        else
                        {
                            TancaConnexioTalvazo("Error al anular la petición a la Central Receptora: " + TB_AbonatTalvazo.Text + "-" + TB_IdentificadorTalvazo.Text);
                        }
                    }
                }
                catch (Exception ex)
                {
                    TancaConnexioTalvazo("Error al anular la petición a la Central Receptora: " + ex.Message);
                }
                finally
                {
                    SetBotoDesconnectar(false);
                }
            }
            else
            {
                TancaConnexioTalvazo("Se ha anulado la petición de conexión realizada al equipo TalvaZo a través de un SMS");
            }
        }
        #region Control de lectura-escriptura
        private void textBox1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Toggles the hex display in the traffic log.
            mostravalors = !mostravalors;
            //CTRL C en la llista Rebre (per a que el copi al portapapers)
            this.splitContainer2.Panel2.Focus();

        }
        private void textBox1_MouseClick(object sender, MouseEventArgs e)
        {
            //CTRL C en la llista Rebre (per a que el copi al portapapers)
            this.splitContainer2.Panel2.Focus();

        }
        #endregion
        #region Pestanyes de connexió pels diferents mètodes de comunicació
        /// <summary>
        /// Enabling or disabling the tabs always goes back to the first tab.
        /// </summary>
        private void TC_GPRS_EnabledChanged(object sender, EventArgs e)
        {
            this.TC_GPRS.SelectedIndex = 0;
        }
        private void TabControlGPRS()
        {

            // Queued to the UI thread when called from a worker thread.
            if (TC_GPRS.InvokeRequired)
            {
                TC_GPRS.BeginInvoke(new System.Action(() => { TabControlGPRS(); }));
                return;
            }
            this.TC_GPRS.SelectedIndex = 0;
        }
        private void TC_GPRS_Selecting(object sender, TabControlCancelEventArgs e)
        {
            if (this.EstatGPRS == EstatGPRSType.Connectat)
            {
                e.Cancel = true;
                this.TC_GPRS.SelectedIndex = indexGPRS;
                return;
            }

            switch (this.TC_GPRS.SelectedIndex)
            {
                case 0:
                    if (this.EstatGPRS == EstatGPRSType.EsperantTalvaZo)
                    {
                        TancaConnexioTalvazo("Se ha anulado la petición de conexión al equipo TalvaZo a través de un SMS");
                    }
                    else
                    {
                        TancaConnexioTalvazo("");
                    }
                    break;
                case 1:
                    if (this.EstatGPRS == EstatGPRSType.EsperantTalvaZo)
                    {
                        string valip = TB_IP.Text;
                        try
                        {
                            int valport = Convert.ToInt32(TB_Port.Text);

                            string valabonat = "Anul.la=" + TB_AbonatTalvazo.Text + "," + TB_IdentificadorTalvazo.Text;
                            byte[] buffer = Encoding.ASCII.GetBytes(valabonat);
                            IPendPointCra = new IPEndPoint(IPAddress.Parse(valip), valport);
                            SocketCra = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                            this.SocketCra.ReceiveTimeout = 3000;
                            this.SocketCra.SendTimeout = 1000;
                            SocketCra.SendTo(buffer, buffer.Length, SocketFlags.None, IPendPointCra);

                            byte[] buffer2 = new byte[256];
                            EndPoint endPoint = new IPEndPoint(IPAddress.Any, Convert.ToInt32(TB_PortPublic.Text));
                            int bytes = this.SocketCra.ReceiveFrom(buffer2, ref endPoint);

                            if (bytes > 0)
                            {
                                string rebut = Encoding.ASCII.GetString(buffer2, 0, bytes);
                                if (rebut.IndexOf("anC") >= 0)
                                {
                                    TancaConnexioTalvazo("Se ha anulado la petición de: " + TB_AbonatTalvazo.Text + "-" + TB_IdentificadorTalvazo.Text);
                                }
                                else
                                {
                                    TancaConnexioTalvazo("Error al anular la petición a la Central Receptora: " + TB_AbonatTalvazo.Text + "-" + TB_IdentificadorTalvazo.Text);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            TancaConnexioTalvazo("Error al anular la petición a la Central Receptora: " + ex.Message);
                        }
                        finally
                        {
                            indexGPRS = 1;
                            this.TC_GPRS.SelectedIndex = indexGPRS;
                        }
                    }
                    if (string.IsNullOrEmpty(TB_CodiAccesGPRS.Text))
                    {
                        SetLlistaRebre(Color.Red, "No se puede enviar un SMS: El código de acceso no puede estar vacío");
                        indexGPRS = 0;
                        this.TC_GPRS.SelectedIndex = indexGPRS;
                        e.Cancel = true;
                        return;
                    }
                    if (string.IsNullOrEmpty(TB_AbonatTalvazo.Text))
                    {
                        SetLlistaRebre(Color.Red, "No se puede enviar un SMS: El código de abonado no puede estar vacío");
                        indexGPRS = 0;
                        this.TC_GPRS.SelectedIndex = indexGPRS;
                        e.Cancel = true;
                        return;
                    }
                    Regex valida = new Regex(@"^(([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([1-9]?[0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");
                    if (!string.IsNullOrEmpty(TB_IPPublica.Text))
                    {
                        if (!valida.IsMatch(TB_IPPublica.Text))
                        {
                            SetLlistaRebre(Color.Red, "No se puede enviar un SMS: Compruebe que la dirección IP pública sea correcta");
                            indexGPRS = 0;
                            this.TC_GPRS.SelectedIndex = indexGPRS;
                            e.Cancel = true;
                            return;
                        }
                    }
                    else
                    {
                        SetLlistaRebre(Color.Red, "No se puede enviar un SMS: La dirección IP pública no puede estar vacía");
                        indexGPRS = 0;
                        this.TC_GPRS.SelectedIndex = indexGPRS;
                        e.Cancel = true;
                        return;
                    }
                    if (TB_PortPublic.Text == "")
                    {
                        SetLlistaRebre(Color.Red, "No se puede enviar un SMS: Compruebe que el puerto de escucha sea correcto");
                        indexGPRS = 0;
                        this.TC_GPRS.SelectedIndex = indexGPRS;
                        e.Cancel = true;
                        return;
                    }

                    if (this.EstatGPRS != EstatGPRSType.EsperantTalvaZo)
                    {
                        this.TB_SMS.Text = "*" + TB_CodiAccesGPRS.Text + "*ipbidi=\"" + this.TB_IPPublica.Text + "\"," + TB_PortPublic.Text;
                        this.EstatGPRS = EstatGPRSType.EsperantTalvaZo;
                        this.tempsconnex = 60;
                        this.timerConnex.Enabled = true;
                        SetBotoConnectar(Color.Yellow, Convert.ToString(tempsconnex) + " seg.");
                        TB_EstatModem("Esperando la conexión del TalvaZo", Color.Yellow);
                        SetLlistaRebre(Color.Blue, "Enviar un SMS al equipo TalvaZo con el texto indicado en verde para conectar");
                        SetBotoDesconnectar(true);
                        EsperaConnexioTalvazo();
                    }
                    break;
            }
        }
        #endregion
    }
}
