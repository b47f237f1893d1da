/*
 * Runs a step-by-step telephony check in a Windows Forms window. One Start/Continue button on a
 * list of check items moves a stage counter forward, and most stages run chosen items through a
 * test object built on either a TAPI2 wrapper or a TAPI3 OCX control. When the OCX is not
 * registered, the constructor registers it with regsvr32 and the form unregisters it again on
 * closing. The stages go in order: connect and count lines, list the lines, open the chosen line
 * and show dialing settings from the registry, wait for an incoming call, translate a typed
 * number, and place the call. The log text box is shared with the test object and can be saved to
 * a file or uploaded by FTP.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using ALVORIA.TI;
using ALVORIA.TI.Tapi2Wrapper;
using ALVORIA.TI.TAPI2CallOut.Controller;
using ALVORIA.TI.TAPI2CallOut.UserControls;
using System.Threading;
namespace ALVORIA.TI.TAPI2CallOut{
	/// <summary>
	/// Test-Tool for CallOut Plugin
	/// 
	/// supported Features:
	///     Supports both TAPI2(Interface PIA) and TAPI3.0(preprocessed with KDTele.ocx)
	///     Tests for local Telephony
	///     tests for TAPI-Lines
	///     tests for detection of incoming Calls
	///     tests for Initiating OutBound-Calls
	/// 
	/// </summary>

	#region test concept
	/*
	 * Main Steps to start TAPI and make outbound Calls:
	 * 
	 *  (1) initialize Tapi                              == CreateTapi2Wrapper                               (TAPI2)
	 *  (2) check if min 1 Line is found                 == Automatically called with Step 1                 (TAPI2)
	 *  (3) create a Line usable for TAPI Calls          == CreateTapi2Line                                  (TAPI2)
	 *       (generate and store a new callHandle)       
	 *  (4) check the local Telephony                    == CheckTelephonieSettings                          (TAPI2)  
	 *  (5) test incoming Calls                          == Register an TAPI Event to detect an Incoming     (TAPI2)
	 *                                                      call and get the data for CallerId(Number+Name)
	 *  (6) translate the desired callout number         == PrepareNumberForCalling
	 *  (7) start outbound dialing a number              == RunCallOut - include Start/Continue in                               (TAPI2)
	 *                                                      correct box then TAPI initiates an outbound call
	 */
	#endregion
	public class FrmTAPICheck : System.Windows.Forms.Form{
		#region vars
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Panel pnlCenter;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel pnlTop;
		private System.Windows.Forms.Panel pnlDetailRight;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Panel pnlTopSpacer3;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel pnlDetailLeft;
		private System.Windows.Forms.GroupBox groupBox1;
		private ucCheckItemContainer ucCheckItemContainer1;
		private System.Windows.Forms.Panel pnlTopSpacer2;
		private System.Windows.Forms.Panel pnlDetailTop;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Panel pnlSettings;
		private System.Windows.Forms.ListView lvLines;
		private System.Windows.Forms.Panel pnlTopSpacer1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.Panel pnlAlert;	
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblAlert;
		private System.Windows.Forms.TextBox tbRemoveAreaCode;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox tbRemoveCountryCode;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox tbLocalLoopNbr;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox gpTelDetails;
		/// <summary>
		/// Current step of BeginTapiTest's state machine. Only BeginTapiTest and
		/// tmrIncomingCall_Tick change it, and nothing resets it to 0.
		/// </summary>
		private int stage = 0;
		/// <summary>
		/// Test object behind every check item. rbTapi2_CheckedChanged replaces it without copying
		/// LineName, CallNumber or IncomingReport from the old instance.
		/// </summary>
		private TestBase testInstance=null;
		private System.Windows.Forms.GroupBox gbCallDetails;
		private System.Windows.Forms.TextBox tbCallNumber;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox tbTranslated;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		/// <summary>
		/// Read-only box that the test instance fills with caller data. Non-empty text here is the
		/// only signal tmrIncomingCall_Tick uses to decide that a call arrived.
		/// </summary>
		private System.Windows.Forms.TextBox tbIncoming;
		/// <summary>
		/// Ticks every 1000 ms once stage 20 starts it, and is stopped by its own tick handler as
		/// soon as tbIncoming has text.
		/// </summary>
		private System.Windows.Forms.Timer tmrIncomingCall;
		private System.Windows.Forms.Button btnSaveLog;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.TextBox tbLog;
		/// <summary>
		/// Checked by default in the designer, so a successful call uploads the log unless the user
		/// clears it first.
		/// </summary>
		private System.Windows.Forms.CheckBox cbSendTest;
		private System.Windows.Forms.Button btnFTPSend;
		/// <summary>
		/// Checked by default in the designer, so the constructor creates the OCX-based test
		/// instance unless the user switches before starting.
		/// </summary>
		private System.Windows.Forms.RadioButton rbTapi3;
		private System.Windows.Forms.RadioButton rbTapi2;
		private System.Windows.Forms.CheckBox cbPauseAfterLocalLoop;
		/// <summary>
		/// True only when this run registered the OCX, so the Closing handler unregisters only what
		/// this run registered.
		/// </summary>
		private bool unregisterOnExit=false;
		#endregion vars
		#region constructor/init
        /// <summary>
        /// Constructor
        /// </summary>
        public FrmTAPICheck() {
            InitializeComponent();
            try{
				// If the resource lookup fails, the exception is swallowed and the image set in
				// InitializeComponent stays in place.
				pictureBox1.Image = RessourceController.GetRessourceImage("logo");
			}catch{}
            // Registration runs only when the OCX is missing, and the same condition decides
            // unregistration on exit.
            if (!ALVORIA.KDTeleWrapper.KDTeleCtrl.CheckOCXRegistered())
            {
                unregisterOnExit = true;
                // The path is lowercased so the lowercase executable name below can match. The
                // executable's file name is swapped for the OCX file name plus a closing quote, so
                // the control is expected next to the executable. If the executable has another
                // file name, nothing is replaced.
                string exePfad = Application.ExecutablePath.ToLower();
                exePfad = exePfad.Replace("alvoria.ti.tapi2callout.exe", "\\KDTele.ocx\"");
                
                // Proceß zur Initialisierung / Deinitialisierung des KD-TeleOCX (TAPI-Treiber) starten
                System.Diagnostics.Process proc=new System.Diagnostics.Process();
                proc.StartInfo.FileName="regsvr32.exe";
                // /s suppresses regsvr32's dialogs. The opening quote here pairs with the closing
                // quote added by the Replace above.
                proc.StartInfo.Arguments=" /s \"" + exePfad;
                proc.StartInfo.CreateNoWindow=false;
                proc.StartInfo.UseShellExecute=true;
                proc.Start();
                // Blocks until regsvr32 ends, so the OCX is registered before the test instance is
                // created below.
                proc.WaitForExit();
            }

            // Test - Ebene ( Wrapper / OCX ) initialisieren
            if(rbTapi3.Checked)
                testInstance = new KDTeleToolTest(tbLog);
            else
                testInstance = new TAPI2Test(tbLog);

            // Tests hinzufügen
            this.AddTests();

            // OnClick EventHandler registrieren
            this.ucCheckItemContainer1.OnButtonClicked+=new ucCheckItemContainer.ButtonEvent(this.ucCheckItemContainer1_OnButtonClicked);

            // ersten Button freigeben
            ((ucCheckItem) this.ucCheckItemContainer1.Items[0]).IsButtonVisible = true;
            ((ucCheckItem) this.ucCheckItemContainer1.Items[0]).ButtonText = "Start";
        }
		
		/// <summary>
		/// fügt die einzelnen Tests dem UserControl hinzu
		/// </summary>
		private void AddTests(){
            // The order of AddItem calls fixes the item indices that BeginTapiTest and
            // tmrIncomingCall_Tick pass to RunTests and use for button visibility: 0 connect, 1
            // lines, 2 line, 3 settings, 4 incoming, 5 translate, 6 call. Inserting or reordering
            // an item shifts all of them.
            this.ucCheckItemContainer1.AddItem("Connect with TAPI", testInstance,"CreateTapi2Wrapper");
            this.ucCheckItemContainer1.AddItem("Check for Lines TAPI", testInstance, "CheckTAPI2LinesFound");
            this.ucCheckItemContainer1.AddItem("Connect to Line", testInstance, "CreateTapi2Line");
            this.ucCheckItemContainer1.AddItem("Retrieve Windows Settings", testInstance, "CheckTelephonieSettings");
            // Items 4 and 5 run DummyTest. The real work of these steps is done by the form:
            // tmrIncomingCall_Tick waits for the call, and BeginTapiTest translates the number.
            this.ucCheckItemContainer1.AddItem("Have someone call you",testInstance, "DummyTest");
            this.ucCheckItemContainer1.AddItem("Translate Number",testInstance, "DummyTest");
            // Stage 3 sets CallNumber on the test instance from tbTranslated just before it runs
            // this item.
            this.ucCheckItemContainer1.AddItem("Create outbound call",testInstance,"RunCallOut");
        }
		#endregion constructor/init
		#region dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ){
			// The timer and the other designer components are disposed only on an explicit
			// Dispose, not on the finalizer path.
			if( disposing ){
				if(components != null){
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion dispose
		#region controls
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent(){
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmTAPICheck));
            this.pnlCenter = new System.Windows.Forms.Panel();
            this.rbTapi2 = new System.Windows.Forms.RadioButton();
            this.rbTapi3 = new System.Windows.Forms.RadioButton();
            this.label6 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnSaveLog = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.pnlAlert = new System.Windows.Forms.Panel();
            this.lblAlert = new System.Windows.Forms.Label();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.pnlDetailRight = new System.Windows.Forms.Panel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tbLog = new System.Windows.Forms.TextBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.btnFTPSend = new System.Windows.Forms.Button();
            this.cbSendTest = new System.Windows.Forms.CheckBox();
            this.pnlTopSpacer3 = new System.Windows.Forms.Panel();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.pnlDetailLeft = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.ucCheckItemContainer1 = new ALVORIA.TI.TAPI2CallOut.UserControls.ucCheckItemContainer();
            this.pnlTopSpacer2 = new System.Windows.Forms.Panel();
            this.pnlDetailTop = new System.Windows.Forms.Panel();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.pnlSettings = new System.Windows.Forms.Panel();
            this.gbCallDetails = new System.Windows.Forms.GroupBox();
            this.cbPauseAfterLocalLoop = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tbIncoming = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tbTranslated = new System.Windows.Forms.TextBox();
            this.tbCallNumber = new System.Windows.Forms.TextBox();
            this.gpTelDetails = new System.Windows.Forms.GroupBox();
            this.tbRemoveAreaCode = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tbRemoveCountryCode = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbLocalLoopNbr = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lvLines = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.pnlTopSpacer1 = new System.Windows.Forms.Panel();
            this.tmrIncomingCall = new System.Windows.Forms.Timer(this.components);
            this.pnlCenter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.pnlAlert.SuspendLayout();
            this.pnlTop.SuspendLayout();
            this.pnlDetailRight.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.panel2.SuspendLayout();
            this.pnlDetailLeft.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.pnlDetailTop.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.pnlSettings.SuspendLayout();
            this.gbCallDetails.SuspendLayout();
            this.gpTelDetails.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlCenter
            // 
            this.pnlCenter.BackColor = System.Drawing.Color.White;
            this.pnlCenter.Controls.Add(this.rbTapi2);
            this.pnlCenter.Controls.Add(this.rbTapi3);
            this.pnlCenter.Controls.Add(this.label6);
            this.pnlCenter.Controls.Add(this.pictureBox1);
            this.pnlCenter.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlCenter.ForeColor = System.Drawing.Color.Black;
            this.pnlCenter.Location = new System.Drawing.Point(0, 0);
            this.pnlCenter.Name = "pnlCenter";
            this.pnlCenter.Size = new System.Drawing.Size(792, 72);
            this.pnlCenter.TabIndex = 1;
            // 
            // rbTapi2
            // 
            this.rbTapi2.Location = new System.Drawing.Point(128, 40);
            this.rbTapi2.Name = "rbTapi2";
            this.rbTapi2.Size = new System.Drawing.Size(56, 24);
            this.rbTapi2.TabIndex = 3;
            this.rbTapi2.Text = "TAPI2";
            this.rbTapi2.CheckedChanged += new System.EventHandler(this.rbTapi2_CheckedChanged);
            // 
            // rbTapi3
            // 
            this.rbTapi3.Checked = true;
            this.rbTapi3.Location = new System.Drawing.Point(24, 40);
            this.rbTapi3.Name = "rbTapi3";
            this.rbTapi3.Size = new System.Drawing.Size(56, 24);
            this.rbTapi3.TabIndex = 2;
            this.rbTapi3.TabStop = true;
            this.rbTapi3.Text = "TAPI3";
            // 
            // label6
            // 
            this.label6.Font = new System.Drawing.Font("Verdana", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(16, 8);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(136, 23);
            this.label6.TabIndex = 1;
            this.label6.Text = "TAPI - Test";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Right;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(288, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(504, 72);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnSaveLog);
            this.panel1.Controls.Add(this.btnClose);
            this.panel1.Controls.Add(this.pnlAlert);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 625);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(792, 48);
            this.panel1.TabIndex = 3;
            // 
            // btnSaveLog
            // 
            this.btnSaveLog.Location = new System.Drawing.Point(624, 13);
            this.btnSaveLog.Name = "btnSaveLog";
            this.btnSaveLog.Size = new System.Drawing.Size(75, 23);
            this.btnSaveLog.TabIndex = 5;
            this.btnSaveLog.Text = "Save log";
            this.btnSaveLog.Click += new System.EventHandler(this.btnSaveLog_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(704, 13);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // pnlAlert
            // 
            this.pnlAlert.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlAlert.BackgroundImage")));
            this.pnlAlert.Controls.Add(this.lblAlert);
            this.pnlAlert.Location = new System.Drawing.Point(8, 8);
            this.pnlAlert.Name = "pnlAlert";
            this.pnlAlert.Size = new System.Drawing.Size(500, 32);
            this.pnlAlert.TabIndex = 4;
            this.pnlAlert.Visible = false;
            // 
            // lblAlert
            // 
            this.lblAlert.BackColor = System.Drawing.Color.Transparent;
            this.lblAlert.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAlert.Location = new System.Drawing.Point(8, 8);
            this.lblAlert.Name = "lblAlert";
            this.lblAlert.Size = new System.Drawing.Size(480, 18);
            this.lblAlert.TabIndex = 0;
            this.lblAlert.Text = "label1";
            this.lblAlert.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlTop
            // 
            this.pnlTop.Controls.Add(this.pnlDetailRight);
            this.pnlTop.Controls.Add(this.splitter1);
            this.pnlTop.Controls.Add(this.pnlDetailLeft);
            this.pnlTop.Controls.Add(this.pnlDetailTop);
            this.pnlTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTop.Location = new System.Drawing.Point(0, 72);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(792, 553);
            this.pnlTop.TabIndex = 4;
            // 
            // pnlDetailRight
            // 
            this.pnlDetailRight.Controls.Add(this.groupBox2);
            this.pnlDetailRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDetailRight.Location = new System.Drawing.Point(387, 176);
            this.pnlDetailRight.Name = "pnlDetailRight";
            this.pnlDetailRight.Size = new System.Drawing.Size(405, 377);
            this.pnlDetailRight.TabIndex = 3;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.tbLog);
            this.groupBox2.Controls.Add(this.panel2);
            this.groupBox2.Controls.Add(this.pnlTopSpacer3);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.groupBox2.Location = new System.Drawing.Point(0, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(405, 377);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Log-Information";
            // 
            // tbLog
            // 
            this.tbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbLog.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbLog.Location = new System.Drawing.Point(3, 25);
            this.tbLog.Multiline = true;
            this.tbLog.Name = "tbLog";
            this.tbLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbLog.Size = new System.Drawing.Size(399, 317);
            this.tbLog.TabIndex = 4;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.btnFTPSend);
            this.panel2.Controls.Add(this.cbSendTest);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(3, 342);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(399, 32);
            this.panel2.TabIndex = 3;
            // 
            // btnFTPSend
            // 
            this.btnFTPSend.Location = new System.Drawing.Point(352, 8);
            this.btnFTPSend.Name = "btnFTPSend";
            this.btnFTPSend.Size = new System.Drawing.Size(40, 16);
            this.btnFTPSend.TabIndex = 1;
            this.btnFTPSend.Text = "send";
            this.btnFTPSend.Click += new System.EventHandler(this.btnFTPSend_Click);
            // 
            // cbSendTest
            // 
            this.cbSendTest.Checked = true;
            this.cbSendTest.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbSendTest.Location = new System.Drawing.Point(8, 8);
            this.cbSendTest.Name = "cbSendTest";
            this.cbSendTest.Size = new System.Drawing.Size(344, 16);
            this.cbSendTest.TabIndex = 0;
            this.cbSendTest.Text = "Submit test results  (No personal data will be included)";
            // 
            // pnlTopSpacer3
            // 
            this.pnlTopSpacer3.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTopSpacer3.Location = new System.Drawing.Point(3, 17);
            this.pnlTopSpacer3.Name = "pnlTopSpacer3";
            this.pnlTopSpacer3.Size = new System.Drawing.Size(399, 8);
            this.pnlTopSpacer3.TabIndex = 1;
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(384, 176);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 377);
            this.splitter1.TabIndex = 2;
            this.splitter1.TabStop = false;
            // 
            // pnlDetailLeft
            // 
            this.pnlDetailLeft.Controls.Add(this.groupBox1);
            this.pnlDetailLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlDetailLeft.Location = new System.Drawing.Point(0, 176);
            this.pnlDetailLeft.Name = "pnlDetailLeft";
            this.pnlDetailLeft.Size = new System.Drawing.Size(384, 377);
            this.pnlDetailLeft.TabIndex = 1;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.ucCheckItemContainer1);
            this.groupBox1.Controls.Add(this.pnlTopSpacer2);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(384, 377);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Testresults";
            // 
            // ucCheckItemContainer1
            // 
            this.ucCheckItemContainer1.BackColor = System.Drawing.SystemColors.Control;
            this.ucCheckItemContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ucCheckItemContainer1.Header = "CheckItemControl";
            this.ucCheckItemContainer1.Items = ((System.Collections.ArrayList)(resources.GetObject("ucCheckItemContainer1.Items")));
            this.ucCheckItemContainer1.Location = new System.Drawing.Point(3, 25);
            this.ucCheckItemContainer1.Name = "ucCheckItemContainer1";
            this.ucCheckItemContainer1.ShowFooter = false;
            this.ucCheckItemContainer1.ShowHeader = false;
            this.ucCheckItemContainer1.Size = new System.Drawing.Size(378, 349);
            this.ucCheckItemContainer1.TabIndex = 1;
            // 
            // pnlTopSpacer2
            // 
            this.pnlTopSpacer2.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTopSpacer2.Location = new System.Drawing.Point(3, 17);
            this.pnlTopSpacer2.Name = "pnlTopSpacer2";
            this.pnlTopSpacer2.Size = new System.Drawing.Size(378, 8);
            this.pnlTopSpacer2.TabIndex = 0;
            // 
            // pnlDetailTop
            // 
            this.pnlDetailTop.Controls.Add(this.groupBox3);
            this.pnlDetailTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlDetailTop.Location = new System.Drawing.Point(0, 0);
            this.pnlDetailTop.Name = "pnlDetailTop";
            this.pnlDetailTop.Size = new System.Drawing.Size(792, 176);
            this.pnlDetailTop.TabIndex = 0;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.pnlSettings);
            this.groupBox3.Controls.Add(this.pnlTopSpacer1);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox3.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.groupBox3.Location = new System.Drawing.Point(0, 0);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(792, 176);
            this.groupBox3.TabIndex = 1;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Settings";
            // 
            // pnlSettings
            // 
            this.pnlSettings.Controls.Add(this.gbCallDetails);
            this.pnlSettings.Controls.Add(this.gpTelDetails);
            this.pnlSettings.Controls.Add(this.lvLines);
            this.pnlSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlSettings.Location = new System.Drawing.Point(3, 25);
            this.pnlSettings.Name = "pnlSettings";
            this.pnlSettings.Size = new System.Drawing.Size(786, 148);
            this.pnlSettings.TabIndex = 2;
            // 
            // gbCallDetails
            // 
            this.gbCallDetails.Controls.Add(this.cbPauseAfterLocalLoop);
            this.gbCallDetails.Controls.Add(this.label7);
            this.gbCallDetails.Controls.Add(this.tbIncoming);
            this.gbCallDetails.Controls.Add(this.label4);
            this.gbCallDetails.Controls.Add(this.label2);
            this.gbCallDetails.Controls.Add(this.tbTranslated);
            this.gbCallDetails.Controls.Add(this.tbCallNumber);
            this.gbCallDetails.Location = new System.Drawing.Point(504, 4);
            this.gbCallDetails.Name = "gbCallDetails";
            this.gbCallDetails.Size = new System.Drawing.Size(272, 136);
            this.gbCallDetails.TabIndex = 32;
            this.gbCallDetails.TabStop = false;
            this.gbCallDetails.Text = "Call Details";
            this.gbCallDetails.Visible = false;
            // 
            // cbPauseAfterLocalLoop
            // 
            this.cbPauseAfterLocalLoop.Location = new System.Drawing.Point(80, 104);
            this.cbPauseAfterLocalLoop.Name = "cbPauseAfterLocalLoop";
            this.cbPauseAfterLocalLoop.Size = new System.Drawing.Size(168, 24);
            this.cbPauseAfterLocalLoop.TabIndex = 37;
            this.cbPauseAfterLocalLoop.Text = "Pause after Local Loop";
            this.cbPauseAfterLocalLoop.CheckedChanged += new System.EventHandler(this.cbPauseAfterLocalLoop_CheckedChanged);
            // 
            // label7
            // 
            this.label7.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(8, 76);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(64, 16);
            this.label7.TabIndex = 36;
            this.label7.Text = "Incoming:";
            // 
            // tbIncoming
            // 
            this.tbIncoming.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbIncoming.Location = new System.Drawing.Point(80, 72);
            this.tbIncoming.Name = "tbIncoming";
            this.tbIncoming.ReadOnly = true;
            this.tbIncoming.Size = new System.Drawing.Size(176, 21);
            this.tbIncoming.TabIndex = 35;
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(8, 52);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(64, 16);
            this.label4.TabIndex = 34;
            this.label4.Text = "Translated:";
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(16, 28);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 16);
            this.label2.TabIndex = 33;
            this.label2.Text = "Number:";
            // 
            // tbTranslated
            // 
            this.tbTranslated.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbTranslated.Location = new System.Drawing.Point(80, 48);
            this.tbTranslated.Name = "tbTranslated";
            this.tbTranslated.Size = new System.Drawing.Size(176, 21);
            this.tbTranslated.TabIndex = 32;
            // 
            // tbCallNumber
            // 
            this.tbCallNumber.Location = new System.Drawing.Point(80, 24);
            this.tbCallNumber.Name = "tbCallNumber";
            this.tbCallNumber.Size = new System.Drawing.Size(176, 21);
            this.tbCallNumber.TabIndex = 0;
            // 
            // gpTelDetails
            // 
            this.gpTelDetails.Controls.Add(this.tbRemoveAreaCode);
            this.gpTelDetails.Controls.Add(this.label5);
            this.gpTelDetails.Controls.Add(this.tbRemoveCountryCode);
            this.gpTelDetails.Controls.Add(this.label3);
            this.gpTelDetails.Controls.Add(this.tbLocalLoopNbr);
            this.gpTelDetails.Controls.Add(this.label1);
            this.gpTelDetails.Location = new System.Drawing.Point(216, 4);
            this.gpTelDetails.Name = "gpTelDetails";
            this.gpTelDetails.Size = new System.Drawing.Size(272, 136);
            this.gpTelDetails.TabIndex = 2;
            this.gpTelDetails.TabStop = false;
            this.gpTelDetails.Text = "Telephonie Details";
            this.gpTelDetails.Visible = false;
            // 
            // tbRemoveAreaCode
            // 
            this.tbRemoveAreaCode.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbRemoveAreaCode.Location = new System.Drawing.Point(200, 80);
            this.tbRemoveAreaCode.Name = "tbRemoveAreaCode";
            this.tbRemoveAreaCode.ReadOnly = true;
            this.tbRemoveAreaCode.Size = new System.Drawing.Size(60, 21);
            this.tbRemoveAreaCode.TabIndex = 30;
            // 
            // label5
            // 
            this.label5.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(16, 80);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(176, 16);
            this.label5.TabIndex = 29;
            this.label5.Text = "Remove this Area-Code:";
            // 
            // tbRemoveCountryCode
            // 
            this.tbRemoveCountryCode.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbRemoveCountryCode.Location = new System.Drawing.Point(200, 56);
            this.tbRemoveCountryCode.Name = "tbRemoveCountryCode";
            this.tbRemoveCountryCode.ReadOnly = true;
            this.tbRemoveCountryCode.Size = new System.Drawing.Size(60, 21);
            this.tbRemoveCountryCode.TabIndex = 28;
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(16, 56);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(176, 16);
            this.label3.TabIndex = 27;
            this.label3.Text = "Remove this Country-Code:";
            // 
            // tbLocalLoopNbr
            // 
            this.tbLocalLoopNbr.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbLocalLoopNbr.Location = new System.Drawing.Point(200, 32);
            this.tbLocalLoopNbr.Name = "tbLocalLoopNbr";
            this.tbLocalLoopNbr.ReadOnly = true;
            this.tbLocalLoopNbr.Size = new System.Drawing.Size(60, 21);
            this.tbLocalLoopNbr.TabIndex = 26;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(16, 32);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(144, 16);
            this.label1.TabIndex = 25;
            this.label1.Text = "Local Loop Number:";
            // 
            // lvLines
            // 
            this.lvLines.BackColor = System.Drawing.SystemColors.Window;
            this.lvLines.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.lvLines.ForeColor = System.Drawing.SystemColors.WindowText;
            this.lvLines.HideSelection = false;
            this.lvLines.Location = new System.Drawing.Point(0, 10);
            this.lvLines.MultiSelect = false;
            this.lvLines.Name = "lvLines";
            this.lvLines.Size = new System.Drawing.Size(192, 130);
            this.lvLines.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvLines.TabIndex = 1;
            this.lvLines.UseCompatibleStateImageBehavior = false;
            this.lvLines.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Linename";
            this.columnHeader1.Width = 188;
            // 
            // pnlTopSpacer1
            // 
            this.pnlTopSpacer1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTopSpacer1.Location = new System.Drawing.Point(3, 17);
            this.pnlTopSpacer1.Name = "pnlTopSpacer1";
            this.pnlTopSpacer1.Size = new System.Drawing.Size(786, 8);
            this.pnlTopSpacer1.TabIndex = 1;
            // 
            // tmrIncomingCall
            // 
            this.tmrIncomingCall.Interval = 1000;
            this.tmrIncomingCall.Tick += new System.EventHandler(this.tmrIncomingCall_Tick);
            // 
            // FrmTAPICheck
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(792, 673);
            this.Controls.Add(this.pnlTop);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pnlCenter);
            this.Name = "FrmTAPICheck";
            this.Text = "FrmTAPICheck";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmTAPICheck_Closing);
            this.pnlCenter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.pnlAlert.ResumeLayout(false);
            this.pnlTop.ResumeLayout(false);
            this.pnlDetailRight.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.pnlDetailLeft.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.pnlDetailTop.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.pnlSettings.ResumeLayout(false);
            this.gbCallDetails.ResumeLayout(false);
            this.gbCallDetails.PerformLayout();
            this.gpTelDetails.ResumeLayout(false);
            this.gpTelDetails.PerformLayout();
            this.ResumeLayout(false);
        }
		#endregion Windows Form Designer generated code

		#region EventHandler
		/// <summary>
		/// Button- Handler
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e){
			this.ucCheckItemContainer1.AddItem();
        }
		
		/// <summary>
		/// liest die TAPI2-Lines aus und trägt sie ein
		/// </summary>
		private void InitializeListBox() {

            // TAPI2
            if(UIController.Instance.Tapi2Wrapper!=null) {
                // The TAPI2 wrapper takes priority. The TAPI3 control's lines are listed only when
                // no wrapper exists.
                TAPI2Line[] lines=UIController.Instance.Tapi2Wrapper.Lines;
			    foreach(TAPI2Line ln in lines) {
				    // Device capabilities are read before LineName. Lines whose name is still null
				    // are skipped, so the list can hold fewer entries than Lines.
				    ln.GetDeviceCaps();

				    if (ln.LineName!=null)
					    this.lvLines.Items.Add(ln.LineName, 0);
			    }
            } 

            // TAPI3
            else {
                // Items are appended without clearing the list. Stage 0 calls this once because it
                // moves to stage 1 right after. lvLines sorts ascending, so the shown order need
                // not match this array.
                string[] lines=UIController.Instance.CalloutTapi3Ctrl.Lines;
                foreach(string s in lines)
                    this.lvLines.Items.Add(s,0);
            }
        }
		
		/// <summary>
		/// liest die selektierte TAPI-Line aus
		/// </summary>
		/// <returns></returns>
		private string GetSelectedLineItem() {
			// Returns the empty string when nothing is selected, and stage 1 reports that as "No
			// line selected!". MultiSelect is off, so at most one item matches.
			string result = string.Empty;
			for (int i = 0; i < this.lvLines.Items.Count; i++) {
				if (this.lvLines.Items[i].Selected) {
					result = this.lvLines.Items[i].Text;
					break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Start-Listner
		/// </summary>
		private void BeginTapiTest() {
			// This is the state machine for the single Start/Continue button. Stages go 0, 1, 20,
			// 21, 2, 3, 4. Stage 21 is set only by tmrIncomingCall_Tick. Stage 4 has no branch, so
			// clicks after a successful call do nothing.
			bool result=true;

			if(this.stage==0) {
				// Connect and line count run together. If either fails the stage stays 0, so
				// pressing Start again retries both items.
				result=ucCheckItemContainer1.RunTests(new int[2]{0,1});
				if(result) {
					((ucCheckItem) this.ucCheckItemContainer1.Items[0]).IsButtonVisible=false;
					((ucCheckItem) this.ucCheckItemContainer1.Items[2]).IsButtonVisible=true;
					// The list is filled only after the connect step succeeds, because it reads
					// the wrapper or control from UIController.
					this.InitializeListBox();
					this.lblAlert.Text="Select Line in Settings section";
					this.pnlAlert.Visible=true;
					this.stage=1;
				} else {
					this.lblAlert.Text="Minimum requirements not met";
					this.pnlAlert.Visible=true;
				}
			} else if(this.stage==1) {
				pnlAlert.Visible = false;
				// The selection is read at the moment of the click, so the user can change lines
				// between failed attempts.
				string selectedLineName = this.GetSelectedLineItem();
                if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg("[TEST] Using line [" + selectedLineName + "]", false);

				if(selectedLineName != null && selectedLineName!=string.Empty) {
					// LineName is set before item 2 runs, so the test works with the line chosen
					// in lvLines.
					testInstance.LineName=selectedLineName;
					this.pnlAlert.Visible=false;
					result=ucCheckItemContainer1.RunTests(new int[1]{2});

					if(result) {
						((ucCheckItem)ucCheckItemContainer1.Items[2]).IsButtonVisible=false;
						((ucCheckItem)ucCheckItemContainer1.Items[4]).IsButtonVisible=true;
                            
						// These registry values are shown read-only after the line opens and
						// before item 3 runs.
						this.tbLocalLoopNbr.Text=RegistryController.Instance.OutsideAccess;
						this.tbRemoveAreaCode.Text=RegistryController.Instance.AreaCode;
						this.tbRemoveCountryCode.Text=RegistryController.Instance.CountryCode;
                        if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg("[LOCAL]" + this.tbLocalLoopNbr.Text);
                        if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg("[LOCAL]" + this.tbRemoveAreaCode.Text);
                        if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg("[LOCAL]" + this.tbRemoveCountryCode.Text);
                        gpTelDetails.Visible=true;

						// If item 3 fails the stage stays 1, so the next click runs item 2 again
						// before it retries item 3.
						result=ucCheckItemContainer1.RunTests(new int[1]{3});
						if(result) {
							stage=20;
							gbCallDetails.Visible=true;
							this.lblAlert.Text="Have someone call you. Press Continue to start waiting";
							this.pnlAlert.Visible=true;
						} else {
							this.lblAlert.Text="Failed to retrieve Windows telephonie Settings";
							this.pnlAlert.Visible=true;
						}
					} else {
						this.lblAlert.Text="Minimum requirements not met";
						this.pnlAlert.Visible=true;
					}
				} else {
					this.lblAlert.Text="No line selected!";
					this.pnlAlert.Visible=true;
				}
			} else if(stage==20) {
				// The test instance writes the caller data into tbIncoming, and tmrIncomingCall polls
				// that text box once per second. Pressing Continue again in stage 20 calls
				// UpdateCallInfo again and restarts the timer.
				testInstance.IncomingReport=tbIncoming;
				this.pnlAlert.Visible=true;
				this.lblAlert.Text="Waiting for call...";
				testInstance.UpdateCallInfo();
				tmrIncomingCall.Start();
			} else if(stage==21) {
				((ucCheckItem)ucCheckItemContainer1.Items[4]).IsButtonVisible=false;
				((ucCheckItem)ucCheckItemContainer1.Items[5]).IsButtonVisible=true;
				this.lblAlert.Text="Enter telephone Number for external test Call";
				this.pnlAlert.Visible=true;
				// This branch only moves the buttons on and sets stage 2. The number is checked on
				// the next click.
				this.stage = 2;
			} else if(this.stage==2) {
				this.pnlAlert.Visible=false;
				// With an empty number the stage stays 2 and item 5 does not run.
				if(this.tbCallNumber.Text != null && this.tbCallNumber.Text!=string.Empty) {
					result=ucCheckItemContainer1.RunTests(new int[1]{5});
					if(result) {
						((ucCheckItem)ucCheckItemContainer1.Items[5]).IsButtonVisible=false;
						((ucCheckItem)ucCheckItemContainer1.Items[6]).IsButtonVisible=true;
						// The translated number goes into an editable box. Stage 3 dials whatever
						// text is there, not tbCallNumber, so the user can correct it.
						this.tbTranslated.Text=UIController.Instance.PrepareNumberForCalling(this.tbCallNumber.Text);
						this.lblAlert.Text="Please check the translated number!";
						this.pnlAlert.Visible=true;
						stage=3;
					} else {
						this.lblAlert.Text="Please check the number!";
						this.pnlAlert.Visible=true;
					}
				} else {
					this.lblAlert.Text="Please enter number!";
					this.pnlAlert.Visible=true;
				}
			} else if(this.stage==3) {
				this.pnlAlert.Visible=false;
				if(this.tbTranslated.Text != null && this.tbTranslated.Text!=string.Empty) {
					// Taken from the editable translated box, so edits made after translation are
					// what gets dialed.
					string number=this.tbTranslated.Text;
					testInstance.CallNumber=number;
					result=ucCheckItemContainer1.RunTests(new int[1]{6});
					if(result) {
						((ucCheckItem)ucCheckItemContainer1.Items[6]).IsButtonVisible=false;
						this.lblAlert.Text="Your telephone is now making a call!";
						this.pnlAlert.Visible=true;
						this.stage=4;
                        // The message box is modal, so the upload below starts only after the user
                        // closes it.
                        MessageBox.Show("TEST SUCCESSFULL!");
                        if(cbSendTest.Checked)
                            SendReportViaFTP();
					} else {
						this.lblAlert.Text="Minimum requirements not met";
						this.pnlAlert.Visible=true;
					}
				} else {
					this.lblAlert.Text="Please enter data in translated number!";
					this.pnlAlert.Visible=true;
				}
			}
		}

        private void SendReportViaFTP()
        {
            try
            {
                // A failure in login, upload or close ends in the catch block below. Nothing is
                // written locally here.
                FTPClient ftp = new FTPClient();
                ftp.Login();

                // The name is a prefix, the short date, a new GUID and ".txt". The GUID keeps two
                // uploads on the same day apart, since the date alone repeats.
                string sFileName = "TapiTest" + DateTime.Today.ToShortDateString() + Guid.NewGuid() + ".txt";
                // Characters that Windows does not allow in file names, including the '/' that
                // some short date formats use, become '_'. Dots and hyphens stay.
                sFileName = sFileName.Replace("/", "_");
                sFileName = sFileName.Replace("\\", "_");
                sFileName = sFileName.Replace(":", "_");
                sFileName = sFileName.Replace("?", "_");
                sFileName = sFileName.Replace("\"", "_");
                sFileName = sFileName.Replace("<", "_");
                sFileName = sFileName.Replace(">", "_");

                ftp.UploadContent(tbLog.Text, sFileName, false);
                ftp.CloseConnection();

                MessageBox.Show("Data submitted!");
            }
            catch (Exception ftpEx)
            {
                System.Windows.Forms.MessageBox.Show("The error " + ftpEx.Message + " has occured! " + System.Environment.NewLine + " Please sent the log file to support@addon-vendor.example", "FTP Submit failed");
            }
        }

		/// <summary>
		/// Starten des Tests
		/// </summary>
		private void btnStartTest_Click(object sender, System.EventArgs e) {
            // Both the item button (through ucCheckItemContainer1_OnButtonClicked) and this
            // handler end here, so every click moves the same state machine.
            this.BeginTapiTest();
        }
		
		/// <summary>
		/// Timer-event-handler zum detektieren eingehender Anrufe
		/// </summary>
		private void tmrIncomingCall_Tick(object sender, System.EventArgs e) {
			// Any non-empty text counts as a received call. While the box stays empty the timer
			// keeps ticking with no time limit.
			if(this.tbIncoming.Text != null && this.tbIncoming.Text != string.Empty) {
				// The stage is set first, so the next Continue click goes to the stage 21 branch.
				this.stage=21;  
				// The result of item 4 is ignored, so the flow moves on to stage 21 whatever that
				// item reports.
				this.ucCheckItemContainer1.RunTests(new int[1]{4});
				this.pnlAlert.Visible=true;
				this.lblAlert.Text="Received call from "+this.tbIncoming.Text;
				// The timer is stopped so this branch runs once per wait. Pressing Continue in
				// stage 20 starts it again.
				this.tmrIncomingCall.Stop();
			}
		}
		
		/// <summary>
		/// Speichern des Logs
		/// </summary>
		private void btnSaveLog_Click(object sender, System.EventArgs e) {
			// Any exception, such as an unwritable program folder, is passed to UIController as a
			// user-relevant error instead of being thrown.
			try	{
				string savePath = Application.StartupPath;
				// The file is always log.txt in the program folder. File.CreateText overwrites it,
				// so each save replaces the previous log.
				savePath+="\\log.txt";
				using System.IO.StreamWriter sw = System.IO.File.CreateText(savePath);
				sw.Write(this.tbLog.Text);
				sw.Close();
                if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg("[SAVE] File saved in " + savePath);
            } catch(Exception ex) {
                UIController.Instance.ReportUserrelevantError("[ERROR]"+ex.Message);
            }
        }
		
		/// <summary>
		/// Startet den Test
		/// </summary>
		private void ucCheckItemContainer1_OnButtonClicked(ucCheckItem item) {
            // The clicked item is ignored. Which step runs depends only on the stage field.
            this.btnStartTest_Click(null,null);
        }
		
		/// <summary>
		/// Schliesst die Anwendung
		/// </summary>
		private void btnClose_Click(object sender, System.EventArgs e) {
            // Close raises the Closing event, which unregisters the OCX if needed, before
            // Application.Exit ends the message loop.
            this.Close();
            Application.Exit();
        }
		
		/// <summary>
		/// Sendet den Log per FTP
		/// </summary>
		private void btnFTPSend_Click(object sender, System.EventArgs e)
        {
            this.SendReportViaFTP();
        }
		
		/// <summary>
		/// deregistriert das KDTele.OCX aus der RegistrySection
		/// </summary>
		private void FrmTAPICheck_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Mirrors the constructor's registration with /u. It waits for regsvr32 so
            // unregistration finishes before the form closes.
            if (this.unregisterOnExit) {
                string exePfad = Application.ExecutablePath.ToLower();
                exePfad = exePfad.Replace("alvoria.ti.tapi2callout.exe", "\\KDTele.ocx\"");
                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo.FileName = "regsvr32.exe";
                proc.StartInfo.Arguments = " /u /s \"" + exePfad;
                proc.StartInfo.CreateNoWindow = false;
                proc.StartInfo.UseShellExecute = true;
                proc.Start();
                proc.WaitForExit();
            }
        }
		
		/// <summary>
		/// je nach ausgewähltem RadioButton TAPI2 oder TAPI3/KDTele einsetzen
		/// </summary>
		private void rbTapi2_CheckedChanged(object sender, System.EventArgs e) {
			// Only rbTapi2 has this handler. It still covers both directions, since rbTapi2
			// changes state whenever either radio button is chosen. The new choice is then read
			// from rbTapi3.
			if(this.rbTapi3.Checked) {
				this.testInstance=new KDTeleToolTest(tbLog);
				// The pause option is enabled only for the OCX-based test, and the designer
				// default matches the default TAPI3 choice.
				this.cbPauseAfterLocalLoop.Enabled=true;
			}  else {
                this.testInstance=new TAPI2Test(tbLog);
				this.cbPauseAfterLocalLoop.Enabled=false;
			}
			// Each item gets the new instance, so later RunTests calls use it. The stage is not
			// reset, so switching mid-run continues at the current step.
			foreach(ucCheckItem item in this.ucCheckItemContainer1.Items)
				item.TestInstance=this.testInstance;
        }
		
		/// <summary>
		/// pauseAfterLocal Setting
		/// </summary>
		private void cbPauseAfterLocalLoop_CheckedChanged(object sender, System.EventArgs e) {
			// The form keeps no copy of this flag. It is written straight into the shared
			// UIController each time the box changes.
			UIController.Instance.InterruptOutBound=this.cbPauseAfterLocalLoop.Checked;
		}
		#endregion EventHandler
	}
	#endregion controls

}
