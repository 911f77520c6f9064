namespace FenraVia
{
    partial class FPrincipal
    {
        /// <summary>
        /// Variable del diseñador requerida.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Limpiar los recursos que se estén usando.
        /// </summary>
        /// <param name="disposing">true si los recursos administrados se deben desechar; false en caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de Windows Forms

        /// <summary>
        /// Método necesario para admitir el Diseñador. No se puede modificar
        /// el contenido de este método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FPrincipal));
            this.SP_portSerie = new System.IO.Ports.SerialPort(this.components);
            this.SP_Com = new System.IO.Ports.SerialPort(this.components);
            this.temps = new System.Windows.Forms.Timer(this.components);
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.bDesconnectar = new System.Windows.Forms.Button();
            this.bConnectar = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.nUDTimeout = new System.Windows.Forms.NumericUpDown();
            this.bReset = new System.Windows.Forms.Button();
            this.cB_DobleTrucada = new System.Windows.Forms.CheckBox();
            this.CB_tipusPanel = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.CB_portSerie = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.TC_GPRS = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.P_GPRS = new System.Windows.Forms.Panel();
            this.TB_CodiAccesGPRS = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.TB_AbonatTalvazo = new System.Windows.Forms.TextBox();
            this.TB_IdentificadorTalvazo = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.TB_CodiAccesCRA = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.TB_Port = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.TB_IP = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.P_SMS = new System.Windows.Forms.Panel();
            this.TB_SMS = new System.Windows.Forms.TextBox();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.bBuscaInternet = new System.Windows.Forms.Button();
            this.bTestInternet = new System.Windows.Forms.Button();
            this.TB_PortPublic = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.TB_IPPublica = new System.Windows.Forms.TextBox();
            this.RB_GPRS = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.L_Com = new System.Windows.Forms.Label();
            this.CB_Com = new System.Windows.Forms.ComboBox();
            this.RB_Com = new System.Windows.Forms.RadioButton();
            this.RB_Remot = new System.Windows.Forms.RadioButton();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.TB_Rebre = new System.Windows.Forms.RichTextBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.tB_Modem = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.tB_TX = new System.Windows.Forms.TextBox();
            this.tB_RX = new System.Windows.Forms.TextBox();
            this.timerConnex = new System.Windows.Forms.Timer(this.components);
            this.TT_info = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nUDTimeout)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.TC_GPRS.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.P_GPRS.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.P_SMS.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            // 
            // SP_portSerie
            // 
            this.SP_portSerie.BaudRate = 115200;
            this.SP_portSerie.PortName = "COM10";
            this.SP_portSerie.ReadTimeout = 500;
            this.SP_portSerie.RtsEnable = true;
            this.SP_portSerie.WriteTimeout = 1000;
            this.SP_portSerie.ErrorReceived += new System.IO.Ports.SerialErrorReceivedEventHandler(this.SP_portSerie_ErrorReceived);
            this.SP_portSerie.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.SP_portSerie_DataReceived);
            // 
            // SP_Com
            // 
            this.SP_Com.BaudRate = 115200;
            this.SP_Com.PortName = "COM10";
            // 
            // temps
            // 
            this.temps.Interval = 1000;
            this.temps.Tick += new System.EventHandler(this.temps_Tick);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.bDesconnectar);
            this.splitContainer1.Panel1.Controls.Add(this.bConnectar);
            this.splitContainer1.Panel1.Controls.Add(this.groupBox1);
            this.splitContainer1.Panel1.Controls.Add(this.groupBox2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(581, 602);
            this.splitContainer1.SplitterDistance = 321;
            this.splitContainer1.TabIndex = 64;
            // 
            // bDesconnectar
            // 
            this.bDesconnectar.BackColor = System.Drawing.Color.Magenta;
            this.bDesconnectar.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.bDesconnectar.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bDesconnectar.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bDesconnectar.Image = ((System.Drawing.Image)(resources.GetObject("bDesconnectar.Image")));
            this.bDesconnectar.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.bDesconnectar.Location = new System.Drawing.Point(429, 217);
            this.bDesconnectar.Name = "bDesconnectar";
            this.bDesconnectar.Size = new System.Drawing.Size(121, 33);
            this.bDesconnectar.TabIndex = 64;
            this.bDesconnectar.Text = "Cancelar";
            this.bDesconnectar.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.bDesconnectar.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.bDesconnectar.UseVisualStyleBackColor = false;
            this.bDesconnectar.Visible = false;
            this.bDesconnectar.Click += new System.EventHandler(this.bDesconnectar_Click);
            // 
            // bConnectar
            // 
            this.bConnectar.BackColor = System.Drawing.Color.Lime;
            this.bConnectar.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bConnectar.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bConnectar.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.bConnectar.Location = new System.Drawing.Point(409, 260);
            this.bConnectar.Name = "bConnectar";
            this.bConnectar.Size = new System.Drawing.Size(165, 48);
            this.bConnectar.TabIndex = 3;
            this.bConnectar.Text = "CONECTAR";
            this.bConnectar.UseVisualStyleBackColor = false;
            this.bConnectar.Visible = false;
            this.bConnectar.Click += new System.EventHandler(this.bConnectar_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.nUDTimeout);
            this.groupBox1.Controls.Add(this.bReset);
            this.groupBox1.Controls.Add(this.cB_DobleTrucada);
            this.groupBox1.Controls.Add(this.CB_tipusPanel);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.CB_portSerie);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.Location = new System.Drawing.Point(409, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(165, 193);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = " Configuración módem ";
            // 
            // nUDTimeout
            // 
            this.nUDTimeout.AutoSize = true;
            this.nUDTimeout.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.nUDTimeout.Location = new System.Drawing.Point(9, 165);
            this.nUDTimeout.Maximum = new decimal(new int[] {
            9000,
            0,
            0,
            0});
            this.nUDTimeout.Name = "nUDTimeout";
            this.nUDTimeout.Size = new System.Drawing.Size(50, 20);
            this.nUDTimeout.TabIndex = 3;
            this.nUDTimeout.Visible = false;
            // 
            // bReset
            // 
            this.bReset.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bReset.Location = new System.Drawing.Point(107, 162);
            this.bReset.Name = "bReset";
            this.bReset.Size = new System.Drawing.Size(49, 23);
            this.bReset.TabIndex = 4;
            this.bReset.Text = "Reset";
            this.bReset.UseVisualStyleBackColor = true;
            this.bReset.Click += new System.EventHandler(this.bReset_Click);
            // 
            // cB_DobleTrucada
            // 
            this.cB_DobleTrucada.AutoSize = true;
            this.cB_DobleTrucada.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cB_DobleTrucada.ForeColor = System.Drawing.Color.Green;
            this.cB_DobleTrucada.Location = new System.Drawing.Point(9, 139);
            this.cB_DobleTrucada.Name = "cB_DobleTrucada";
            this.cB_DobleTrucada.Size = new System.Drawing.Size(106, 17);
            this.cB_DobleTrucada.TabIndex = 2;
            this.cB_DobleTrucada.Text = "Doble llamada";
            this.cB_DobleTrucada.UseVisualStyleBackColor = true;
            // 
            // CB_tipusPanel
            // 
            this.CB_tipusPanel.BackColor = System.Drawing.SystemColors.Window;
            this.CB_tipusPanel.DropDownHeight = 100;
            this.CB_tipusPanel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CB_tipusPanel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CB_tipusPanel.ForeColor = System.Drawing.Color.Green;
            this.CB_tipusPanel.FormattingEnabled = true;
            this.CB_tipusPanel.IntegralHeight = false;
            this.CB_tipusPanel.Location = new System.Drawing.Point(9, 103);
            this.CB_tipusPanel.Name = "CB_tipusPanel";
            this.CB_tipusPanel.Size = new System.Drawing.Size(147, 21);
            this.CB_tipusPanel.TabIndex = 1;
            this.CB_tipusPanel.DropDownClosed += new System.EventHandler(this.CB_tipusPanel_DropDownClosed);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(6, 87);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(87, 13);
            this.label2.TabIndex = 52;
            this.label2.Text = "Tipo de central : ";
            // 
            // CB_portSerie
            // 
            this.CB_portSerie.DropDownHeight = 50;
            this.CB_portSerie.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CB_portSerie.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.CB_portSerie.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CB_portSerie.FormattingEnabled = true;
            this.CB_portSerie.IntegralHeight = false;
            this.CB_portSerie.Location = new System.Drawing.Point(9, 44);
            this.CB_portSerie.Name = "CB_portSerie";
            this.CB_portSerie.Size = new System.Drawing.Size(69, 21);
            this.CB_portSerie.TabIndex = 0;
            this.CB_portSerie.DropDown += new System.EventHandler(this.CB_portSerie_DropDown);
            this.CB_portSerie.DropDownClosed += new System.EventHandler(this.CB_portSerie_DropDownClosed);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(6, 28);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(128, 13);
            this.label1.TabIndex = 50;
            this.label1.Text = "Puerto de comunicación :";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.groupBox4);
            this.groupBox2.Controls.Add(this.groupBox3);
            this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox2.Location = new System.Drawing.Point(6, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(397, 311);
            this.groupBox2.TabIndex = 63;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = " Tipo de conexión ";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.TC_GPRS);
            this.groupBox4.Controls.Add(this.bBuscaInternet);
            this.groupBox4.Controls.Add(this.bTestInternet);
            this.groupBox4.Controls.Add(this.TB_PortPublic);
            this.groupBox4.Controls.Add(this.label6);
            this.groupBox4.Controls.Add(this.TB_IPPublica);
            this.groupBox4.Controls.Add(this.RB_GPRS);
            this.groupBox4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox4.Location = new System.Drawing.Point(9, 118);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(382, 183);
            this.groupBox4.TabIndex = 1;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = " Internet ";
            // 
            // TC_GPRS
            // 
            this.TC_GPRS.Controls.Add(this.tabPage1);
            this.TC_GPRS.Controls.Add(this.tabPage2);
            this.TC_GPRS.Enabled = false;
            this.TC_GPRS.Location = new System.Drawing.Point(61, 10);
            this.TC_GPRS.Name = "TC_GPRS";
            this.TC_GPRS.SelectedIndex = 0;
            this.TC_GPRS.Size = new System.Drawing.Size(320, 144);
            this.TC_GPRS.TabIndex = 77;
            this.TC_GPRS.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.TC_GPRS_Selecting);
            this.TC_GPRS.EnabledChanged += new System.EventHandler(this.TC_GPRS_EnabledChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.P_GPRS);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(312, 118);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "A través de CRA";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // P_GPRS
            // 
            this.P_GPRS.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.P_GPRS.Controls.Add(this.TB_CodiAccesGPRS);
            this.P_GPRS.Controls.Add(this.label13);
            this.P_GPRS.Controls.Add(this.label12);
            this.P_GPRS.Controls.Add(this.TB_AbonatTalvazo);
            this.P_GPRS.Controls.Add(this.TB_IdentificadorTalvazo);
            this.P_GPRS.Controls.Add(this.label11);
            this.P_GPRS.Controls.Add(this.label4);
            this.P_GPRS.Controls.Add(this.TB_CodiAccesCRA);
            this.P_GPRS.Controls.Add(this.label9);
            this.P_GPRS.Controls.Add(this.TB_Port);
            this.P_GPRS.Controls.Add(this.label7);
            this.P_GPRS.Controls.Add(this.TB_IP);
            this.P_GPRS.Controls.Add(this.label5);
            this.P_GPRS.Controls.Add(this.label3);
            this.P_GPRS.Location = new System.Drawing.Point(1, 1);
            this.P_GPRS.Name = "P_GPRS";
            this.P_GPRS.Size = new System.Drawing.Size(313, 114);
            this.P_GPRS.TabIndex = 2;
            // 
            // TB_CodiAccesGPRS
            // 
            this.TB_CodiAccesGPRS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TB_CodiAccesGPRS.Location = new System.Drawing.Point(215, 32);
            this.TB_CodiAccesGPRS.MaxLength = 6;
            this.TB_CodiAccesGPRS.Name = "TB_CodiAccesGPRS";
            this.TB_CodiAccesGPRS.Size = new System.Drawing.Size(52, 20);
            this.TB_CodiAccesGPRS.TabIndex = 80;
            this.TB_CodiAccesGPRS.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_nomesHexa);
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label13.Location = new System.Drawing.Point(212, 18);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(78, 13);
            this.label13.TabIndex = 77;
            this.label13.Text = "Código acceso";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label12.Location = new System.Drawing.Point(3, 18);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(50, 13);
            this.label12.TabIndex = 76;
            this.label12.Text = "Abonado";
            // 
            // TB_AbonatTalvazo
            // 
            this.TB_AbonatTalvazo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TB_AbonatTalvazo.Location = new System.Drawing.Point(6, 33);
            this.TB_AbonatTalvazo.MaxLength = 6;
            this.TB_AbonatTalvazo.Name = "TB_AbonatTalvazo";
            this.TB_AbonatTalvazo.Size = new System.Drawing.Size(55, 20);
            this.TB_AbonatTalvazo.TabIndex = 0;
            this.TB_AbonatTalvazo.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_nomesHexa);
            // 
            // TB_IdentificadorTalvazo
            // 
            this.TB_IdentificadorTalvazo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TB_IdentificadorTalvazo.Location = new System.Drawing.Point(78, 33);
            this.TB_IdentificadorTalvazo.MaxLength = 16;
            this.TB_IdentificadorTalvazo.Name = "TB_IdentificadorTalvazo";
            this.TB_IdentificadorTalvazo.Size = new System.Drawing.Size(119, 20);
            this.TB_IdentificadorTalvazo.TabIndex = 1;
            this.TB_IdentificadorTalvazo.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_nomesHexa);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label11.Location = new System.Drawing.Point(75, 18);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(65, 13);
            this.label11.TabIndex = 74;
            this.label11.Text = "Identificador";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(1, 1);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(56, 15);
            this.label4.TabIndex = 72;
            this.label4.Text = "TALVAZO";
            this.label4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // TB_CodiAccesCRA
            // 
            this.TB_CodiAccesCRA.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TB_CodiAccesCRA.Location = new System.Drawing.Point(236, 90);
            this.TB_CodiAccesCRA.MaxLength = 6;
            this.TB_CodiAccesCRA.Name = "TB_CodiAccesCRA";
            this.TB_CodiAccesCRA.Size = new System.Drawing.Size(72, 20);
            this.TB_CodiAccesCRA.TabIndex = 4;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label9.Location = new System.Drawing.Point(233, 74);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(78, 13);
            this.label9.TabIndex = 66;
            this.label9.Text = "Código acceso";
            // 
            // TB_Port
            // 
            this.TB_Port.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TB_Port.Location = new System.Drawing.Point(180, 90);
            this.TB_Port.MaxLength = 5;
            this.TB_Port.Name = "TB_Port";
            this.TB_Port.Size = new System.Drawing.Size(44, 20);
            this.TB_Port.TabIndex = 3;
            this.TB_Port.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_nomesNumeros);
            this.TB_Port.Leave += new System.EventHandler(this.PortValid);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(177, 74);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(38, 13);
            this.label7.TabIndex = 64;
            this.label7.Text = "Puerto";
            // 
            // TB_IP
            // 
            this.TB_IP.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TB_IP.Location = new System.Drawing.Point(3, 90);
            this.TB_IP.MaxLength = 15;
            this.TB_IP.Name = "TB_IP";
            this.TB_IP.Size = new System.Drawing.Size(161, 20);
            this.TB_IP.TabIndex = 2;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(3, 74);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(17, 13);
            this.label5.TabIndex = 62;
            this.label5.Text = "IP";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(2, 58);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(228, 15);
            this.label3.TabIndex = 60;
            this.label3.Text = "CENTRAL RECEPTORA DE ALARMAS";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.P_SMS);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(312, 118);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "por SMS";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // P_SMS
            // 
            this.P_SMS.Controls.Add(this.TB_SMS);
            this.P_SMS.Controls.Add(this.richTextBox1);
            this.P_SMS.Location = new System.Drawing.Point(1, 1);
            this.P_SMS.Name = "P_SMS";
            this.P_SMS.Size = new System.Drawing.Size(313, 114);
            this.P_SMS.TabIndex = 2;
            // 
            // TB_SMS
            // 
            this.TB_SMS.BackColor = System.Drawing.Color.LightGreen;
            this.TB_SMS.Cursor = System.Windows.Forms.Cursors.Default;
            this.TB_SMS.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TB_SMS.ForeColor = System.Drawing.SystemColors.InfoText;
            this.TB_SMS.Location = new System.Drawing.Point(10, 88);
            this.TB_SMS.Name = "TB_SMS";
            this.TB_SMS.ReadOnly = true;
            this.TB_SMS.Size = new System.Drawing.Size(290, 23);
            this.TB_SMS.TabIndex = 77;
            this.TB_SMS.Text = "*1234*ipbidi=\"255.255.255.255\",65000";
            this.TB_SMS.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // richTextBox1
            // 
            this.richTextBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.richTextBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.richTextBox1.Location = new System.Drawing.Point(10, 13);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(290, 69);
            this.richTextBox1.TabIndex = 1;
            this.richTextBox1.Text = resources.GetString("richTextBox1.Text");
            // 
            // bBuscaInternet
            // 
            this.bBuscaInternet.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.bBuscaInternet.Location = new System.Drawing.Point(7, 155);
            this.bBuscaInternet.Name = "bBuscaInternet";
            this.bBuscaInternet.Size = new System.Drawing.Size(24, 24);
            this.bBuscaInternet.TabIndex = 84;
            this.bBuscaInternet.UseVisualStyleBackColor = false;
            this.bBuscaInternet.Click += new System.EventHandler(this.bBuscaInternet_Click);
            // 
            // bTestInternet
            // 
            this.bTestInternet.Enabled = false;
            this.bTestInternet.Image = ((System.Drawing.Image)(resources.GetObject("bTestInternet.Image")));
            this.bTestInternet.Location = new System.Drawing.Point(340, 155);
            this.bTestInternet.Name = "bTestInternet";
            this.bTestInternet.Size = new System.Drawing.Size(26, 26);
            this.bTestInternet.TabIndex = 83;
            this.bTestInternet.UseVisualStyleBackColor = true;
            this.bTestInternet.Click += new System.EventHandler(this.bTestInternet_Click);
            // 
            // TB_PortPublic
            // 
            this.TB_PortPublic.Enabled = false;
            this.TB_PortPublic.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TB_PortPublic.Location = new System.Drawing.Point(290, 158);
            this.TB_PortPublic.MaxLength = 5;
            this.TB_PortPublic.Name = "TB_PortPublic";
            this.TB_PortPublic.Size = new System.Drawing.Size(44, 20);
            this.TB_PortPublic.TabIndex = 3;
            this.TB_PortPublic.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_nomesNumeros);
            this.TB_PortPublic.Leave += new System.EventHandler(this.PortValid);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(202, 161);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(82, 13);
            this.label6.TabIndex = 82;
            this.label6.Text = "Puerto escucha";
            // 
            // TB_IPPublica
            // 
            this.TB_IPPublica.BackColor = System.Drawing.SystemColors.ControlDark;
            this.TB_IPPublica.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.TB_IPPublica.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.TB_IPPublica.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TB_IPPublica.ForeColor = System.Drawing.SystemColors.InfoText;
            this.TB_IPPublica.Location = new System.Drawing.Point(37, 158);
            this.TB_IPPublica.Name = "TB_IPPublica";
            this.TB_IPPublica.Size = new System.Drawing.Size(159, 20);
            this.TB_IPPublica.TabIndex = 2;
            this.TB_IPPublica.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // RB_GPRS
            // 
            this.RB_GPRS.BackColor = System.Drawing.SystemColors.Control;
            this.RB_GPRS.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RB_GPRS.Location = new System.Drawing.Point(6, 59);
            this.RB_GPRS.Name = "RB_GPRS";
            this.RB_GPRS.Size = new System.Drawing.Size(81, 35);
            this.RB_GPRS.TabIndex = 0;
            this.RB_GPRS.Text = "GPRS / ADSL";
            this.RB_GPRS.UseVisualStyleBackColor = false;
            this.RB_GPRS.Click += new System.EventHandler(this.RB_GPRS_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.panel1);
            this.groupBox3.Controls.Add(this.RB_Com);
            this.groupBox3.Controls.Add(this.RB_Remot);
            this.groupBox3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox3.Location = new System.Drawing.Point(9, 19);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(357, 93);
            this.groupBox3.TabIndex = 0;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = " Datos ";
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.L_Com);
            this.panel1.Controls.Add(this.CB_Com);
            this.panel1.Location = new System.Drawing.Point(166, 10);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(140, 72);
            this.panel1.TabIndex = 2;
            // 
            // L_Com
            // 
            this.L_Com.AutoSize = true;
            this.L_Com.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.L_Com.Location = new System.Drawing.Point(3, 9);
            this.L_Com.Name = "L_Com";
            this.L_Com.Size = new System.Drawing.Size(131, 13);
            this.L_Com.TabIndex = 87;
            this.L_Com.Text = "Puerto RS232 TalvaZo";
            // 
            // CB_Com
            // 
            this.CB_Com.DropDownHeight = 50;
            this.CB_Com.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CB_Com.FormattingEnabled = true;
            this.CB_Com.IntegralHeight = false;
            this.CB_Com.Location = new System.Drawing.Point(27, 37);
            this.CB_Com.MaxDropDownItems = 5;
            this.CB_Com.Name = "CB_Com";
            this.CB_Com.Size = new System.Drawing.Size(69, 21);
            this.CB_Com.TabIndex = 0;
            this.CB_Com.DropDown += new System.EventHandler(this.CB_Com_DropDown);
            this.CB_Com.DropDownClosed += new System.EventHandler(this.CB_Com_DropDownClosed);
            // 
            // RB_Com
            // 
            this.RB_Com.BackColor = System.Drawing.SystemColors.Control;
            this.RB_Com.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RB_Com.ForeColor = System.Drawing.SystemColors.ControlText;
            this.RB_Com.Location = new System.Drawing.Point(29, 27);
            this.RB_Com.Name = "RB_Com";
            this.RB_Com.Size = new System.Drawing.Size(103, 17);
            this.RB_Com.TabIndex = 0;
            this.RB_Com.Text = "local RS232";
            this.RB_Com.UseVisualStyleBackColor = false;
            this.RB_Com.Click += new System.EventHandler(this.RB_Com_Click);
            // 
            // RB_Remot
            // 
            this.RB_Remot.BackColor = System.Drawing.SystemColors.Control;
            this.RB_Remot.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RB_Remot.Location = new System.Drawing.Point(29, 58);
            this.RB_Remot.Name = "RB_Remot";
            this.RB_Remot.Size = new System.Drawing.Size(103, 17);
            this.RB_Remot.TabIndex = 1;
            this.RB_Remot.Text = "Llamada remota";
            this.RB_Remot.UseVisualStyleBackColor = false;
            this.RB_Remot.Click += new System.EventHandler(this.RB_Dades_Click);
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer2.IsSplitterFixed = true;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.TB_Rebre);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.textBox1);
            this.splitContainer2.Panel2.Controls.Add(this.tB_Modem);
            this.splitContainer2.Panel2.Controls.Add(this.label8);
            this.splitContainer2.Panel2.Controls.Add(this.tB_TX);
            this.splitContainer2.Panel2.Controls.Add(this.tB_RX);
            this.splitContainer2.Panel2MinSize = 40;
            this.splitContainer2.Size = new System.Drawing.Size(581, 277);
            this.splitContainer2.SplitterDistance = 227;
            this.splitContainer2.TabIndex = 59;
            // 
            // TB_Rebre
            // 
            this.TB_Rebre.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TB_Rebre.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TB_Rebre.ForeColor = System.Drawing.Color.Black;
            this.TB_Rebre.Location = new System.Drawing.Point(0, 0);
            this.TB_Rebre.Name = "TB_Rebre";
            this.TB_Rebre.ReadOnly = true;
            this.TB_Rebre.Size = new System.Drawing.Size(581, 227);
            this.TB_Rebre.TabIndex = 59;
            this.TB_Rebre.Text = "";
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.Control;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.CausesValidation = false;
            this.textBox1.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.textBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox1.Location = new System.Drawing.Point(552, 16);
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(13, 16);
            this.textBox1.TabIndex = 77;
            this.textBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.textBox1.WordWrap = false;
            this.textBox1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.textBox1_MouseClick);
            this.textBox1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.textBox1_MouseDoubleClick);
            // 
            // tB_Modem
            // 
            this.tB_Modem.BackColor = System.Drawing.Color.Yellow;
            this.tB_Modem.Cursor = System.Windows.Forms.Cursors.Default;
            this.tB_Modem.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tB_Modem.ForeColor = System.Drawing.SystemColors.InfoText;
            this.tB_Modem.Location = new System.Drawing.Point(63, 14);
            this.tB_Modem.Name = "tB_Modem";
            this.tB_Modem.ReadOnly = true;
            this.tB_Modem.Size = new System.Drawing.Size(351, 23);
            this.tB_Modem.TabIndex = 76;
            this.tB_Modem.Text = "hola";
            this.tB_Modem.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new System.Drawing.Point(12, 17);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(45, 15);
            this.label8.TabIndex = 73;
            this.label8.Text = "Estado";
            // 
            // tB_TX
            // 
            this.tB_TX.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.FileSystem;
            this.tB_TX.BackColor = System.Drawing.Color.DarkOliveGreen;
            this.tB_TX.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tB_TX.Cursor = System.Windows.Forms.Cursors.Default;
            this.tB_TX.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tB_TX.Location = new System.Drawing.Point(514, 16);
            this.tB_TX.Name = "tB_TX";
            this.tB_TX.ReadOnly = true;
            this.tB_TX.Size = new System.Drawing.Size(36, 16);
            this.tB_TX.TabIndex = 72;
            this.tB_TX.Text = " TX ";
            this.tB_TX.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // tB_RX
            // 
            this.tB_RX.BackColor = System.Drawing.Color.Brown;
            this.tB_RX.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tB_RX.Cursor = System.Windows.Forms.Cursors.Default;
            this.tB_RX.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tB_RX.Location = new System.Drawing.Point(478, 16);
            this.tB_RX.Name = "tB_RX";
            this.tB_RX.ReadOnly = true;
            this.tB_RX.Size = new System.Drawing.Size(36, 16);
            this.tB_RX.TabIndex = 71;
            this.tB_RX.Text = " RX ";
            this.tB_RX.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // timerConnex
            // 
            this.timerConnex.Interval = 1000;
            this.timerConnex.Tick += new System.EventHandler(this.timerConnex_Tick);
            // 
            // TT_info
            // 
            this.TT_info.AutoPopDelay = 8000;
            this.TT_info.InitialDelay = 500;
            this.TT_info.IsBalloon = true;
            this.TT_info.ReshowDelay = 100;
            this.TT_info.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.TT_info.ToolTipTitle = "Información";
            // 
            // FPrincipal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(581, 602);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "FPrincipal";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TalvaZo Virtual  Modem   (Ver. 5.2)";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FPrincipal_FormClosing);
            this.Load += new System.EventHandler(this.FPrincipal_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nUDTimeout)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.TC_GPRS.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.P_GPRS.ResumeLayout(false);
            this.P_GPRS.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.P_SMS.ResumeLayout(false);
            this.P_SMS.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        

        #endregion
        private System.IO.Ports.SerialPort SP_portSerie;
        private System.IO.Ports.SerialPort SP_Com;
        private System.Windows.Forms.Timer temps;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox CB_tipusPanel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox CB_portSerie;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.RichTextBox TB_Rebre;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox tB_TX;
        private System.Windows.Forms.TextBox tB_RX;
        private System.Windows.Forms.TextBox tB_Modem;
        private System.Windows.Forms.CheckBox cB_DobleTrucada;
        private System.Windows.Forms.Button bReset;
        private System.Windows.Forms.NumericUpDown nUDTimeout;
        private System.Windows.Forms.RadioButton RB_GPRS;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.TextBox TB_PortPublic;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox TB_IPPublica;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label L_Com;
        private System.Windows.Forms.ComboBox CB_Com;
        private System.Windows.Forms.RadioButton RB_Com;
        private System.Windows.Forms.RadioButton RB_Remot;
        private System.Windows.Forms.Button bConnectar;
        private System.Windows.Forms.Timer timerConnex;
        private System.Windows.Forms.ToolTip TT_info;
        private System.Windows.Forms.Button bTestInternet;
        private System.Windows.Forms.Button bDesconnectar;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button bBuscaInternet;
        private System.Windows.Forms.TabControl TC_GPRS;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Panel P_GPRS;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox TB_AbonatTalvazo;
        private System.Windows.Forms.TextBox TB_IdentificadorTalvazo;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox TB_CodiAccesCRA;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox TB_Port;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox TB_IP;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Panel P_SMS;
        private System.Windows.Forms.TextBox TB_SMS;
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.TextBox TB_CodiAccesGPRS;
        private System.Windows.Forms.Label label13;
    }
}
