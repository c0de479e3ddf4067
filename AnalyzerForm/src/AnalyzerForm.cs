/*
 * A desktop form that requests one URL with a chosen HTTP version, User-Agent and Accept-Encoding,
 * optionally through a proxy, then shows the response headers and the decoded body. The decoded
 * bytes are also fed through three compression meters, and their sizes drive the size and speed
 * charts on the Analysis tab. Proxy settings are kept in an XML file in isolated storage: the
 * constructor reads it and the Closing handler rewrites it. The proxy password in that file is
 * protected with ProtectedData for the current user. The Analyze button is enabled only while the
 * URL text matches the validator pattern.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Net;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Xml;
using System.Text.RegularExpressions;
using System.IO.Compression;
using Ixdalia.Web.Performance;
using Microsoft.Win32.SafeHandles;

public class AnalyzerForm :	Form
{
	private Regex validator=new Regex("^(http|https)://([\\w.]+/?)\\S*(?x)$",RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
	private Button cmdGo;
    private SizeChart sizeAnalysis1;
    private System.Windows.Forms.Label label1;
    private SpeedChart speedAnalysis1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.GroupBox grpProxy;
    private System.Windows.Forms.TextBox txtProxyDomain;
    private System.Windows.Forms.TextBox txtProxyPassword;
    private System.Windows.Forms.TextBox txtProxyUsername;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.CheckBox chkProxyAuthentication;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.NumericUpDown numProxyPort;
    private System.Windows.Forms.TextBox txtProxyAddress;
    private System.Windows.Forms.CheckBox chkUseProxy;
    private System.Windows.Forms.ComboBox cboVersion;
	private System.Windows.Forms.Label label12;
	private System.Windows.Forms.ComboBox cboAgent;
	private System.Windows.Forms.ComboBox cboCompression;
	private System.Windows.Forms.CheckBox chkUseCompression;
	private System.Windows.Forms.ListView lstHeaders;
    private System.Windows.Forms.TabPage tabResponse;
    private System.Windows.Forms.TabPage tabRequest;
	private System.Windows.Forms.TabPage tabAnalysis;
	private System.Windows.Forms.Label label10;
	private System.Windows.Forms.TabControl tabControl;
	private System.Windows.Forms.ColumnHeader colHeader;
	private System.Windows.Forms.ColumnHeader colValue;
	private System.Windows.Forms.Label label11;
	private System.Windows.Forms.Label label13;
	private System.Windows.Forms.Label label14;
	private System.Windows.Forms.Label lblStatus;
	private System.Windows.Forms.Label label15;
	private System.Windows.Forms.LinkLabel linkLabel1;
	private System.Windows.Forms.Label lblStatus2;
	private System.Windows.Forms.Label label9;
    private System.Windows.Forms.ProgressBar progress;
	private AutoCompleteComboBox cboUrl;
    private System.Windows.Forms.RichTextBox txtContent;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

	public AnalyzerForm()
	{
		//
		// Required for Windows Form Designer support
		//
		InitializeComponent();
		// Items are added inside InitializeComponent, so index 0 can only be set afterwards; it
		// selects the first agent string, "gzip, deflate" and "HTTP/1.1".
		cboAgent.SelectedIndex=0;
		cboCompression.SelectedIndex=0;
		cboVersion.SelectedIndex=0;

        // Load proxy settings from Internet Explorer
        try
        {
// Any exception in this block, including a null key, a missing value or a failed cast, is
// swallowed so that settings loading below still runs.
Microsoft.Win32.RegistryKey RegKey =  Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\CurrentVersion\\Internet Settings"); 
            object oProxyServer = RegKey.GetValue("ProxyServer");
            if (oProxyServer != null)
            {
                MessageBox.Show((string)oProxyServer);
            }

            object oProxyEnable = RegKey.GetValue("ProxyEnable");

            if (oProxyEnable != null)
            {
                MessageBox.Show((string)oProxyEnable);
            }
        }
        catch { }

        // Load configuration
        try
        {
            // FileMode.Open throws when no settings file exists yet, such as on first run; the
            // empty catch then leaves the designer defaults in place.
            IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForDomain();
            IsolatedStorageFileStream sS=new IsolatedStorageFileStream("settings.xml", FileMode.Open, storage);         
            StreamReader sR=new StreamReader(sS);
            XmlTextReader xR = new XmlTextReader(sR);
            // With a null resolver, no external DTDs or entities are fetched while the settings
            // are parsed.
            xR.XmlResolver = null;
            while(xR.Read()) 
            {
                // Attributes are matched by name in any order, and unknown names are ignored. A
                // port outside numProxyPort's 0 to 16000 range makes the Value setter throw, which
                // ends loading for every later attribute.
                if(xR.NodeType.Equals(XmlNodeType.Element) && xR.Name.Equals("proxy") && xR.HasAttributes)
                {
                    while(xR.MoveToNextAttribute())
                    {
                        if(xR.Name.Equals("useProxy"))
                            chkUseProxy.Checked = System.Convert.ToBoolean(xR.Value);
                        if(xR.Name.Equals("address"))
                            txtProxyAddress.Text = xR.Value;
                        if(xR.Name.Equals("port"))
                            numProxyPort.Value = System.Convert.ToInt32(xR.Value);
                    }
                }

                if(xR.NodeType == XmlNodeType.Element && xR.Name == "authentication" && xR.HasAttributes)
                {
                    while(xR.MoveToNextAttribute())
                    {      
                        if(xR.Name.Equals("useAuthentication"))
                            chkProxyAuthentication.Checked = System.Convert.ToBoolean(xR.Value);
                        if(xR.Name.Equals("username"))
                            txtProxyUsername.Text = xR.Value;
                        // A value that cannot be unprotected is used as stored; see
                        // UnprotectSetting.
                        if(xR.Name.Equals("password"))
                            txtProxyPassword.Text = UnprotectSetting(xR.Value);
                        if(xR.Name.Equals("domain"))
                            txtProxyDomain.Text = xR.Value;
                    }
                }
            }
            xR.Close();
            sR.Close();
            storage.Close();
            this.Show();
        }
        catch { }
	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing )
		{
			if(components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose( disposing );
	}

	#region Windows Form Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
        System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AnalyzerForm));
        this.cmdGo = new System.Windows.Forms.Button();
        this.sizeAnalysis1 = new SizeChart();
        this.label1 = new System.Windows.Forms.Label();
        this.speedAnalysis1 = new SpeedChart();
        this.label2 = new System.Windows.Forms.Label();
        this.label3 = new System.Windows.Forms.Label();
        this.grpProxy = new System.Windows.Forms.GroupBox();
        this.txtProxyDomain = new System.Windows.Forms.TextBox();
        this.txtProxyPassword = new System.Windows.Forms.TextBox();
        this.txtProxyUsername = new System.Windows.Forms.TextBox();
        this.label6 = new System.Windows.Forms.Label();
        this.label5 = new System.Windows.Forms.Label();
        this.label4 = new System.Windows.Forms.Label();
        this.chkProxyAuthentication = new System.Windows.Forms.CheckBox();
        this.label7 = new System.Windows.Forms.Label();
        this.label8 = new System.Windows.Forms.Label();
        this.numProxyPort = new System.Windows.Forms.NumericUpDown();
        this.txtProxyAddress = new System.Windows.Forms.TextBox();
        this.chkUseProxy = new System.Windows.Forms.CheckBox();
        this.cboVersion = new System.Windows.Forms.ComboBox();
        this.label12 = new System.Windows.Forms.Label();
        this.cboAgent = new System.Windows.Forms.ComboBox();
        this.cboCompression = new System.Windows.Forms.ComboBox();
        this.chkUseCompression = new System.Windows.Forms.CheckBox();
        this.lstHeaders = new System.Windows.Forms.ListView();
        this.colHeader = new System.Windows.Forms.ColumnHeader();
        this.colValue = new System.Windows.Forms.ColumnHeader();
        this.tabControl = new System.Windows.Forms.TabControl();
        this.tabRequest = new System.Windows.Forms.TabPage();
        this.cboUrl = new AutoCompleteComboBox();
        this.progress = new System.Windows.Forms.ProgressBar();
        this.label9 = new System.Windows.Forms.Label();
        this.lblStatus2 = new System.Windows.Forms.Label();
        this.lblStatus = new System.Windows.Forms.Label();
        this.label14 = new System.Windows.Forms.Label();
        this.label10 = new System.Windows.Forms.Label();
        this.tabResponse = new System.Windows.Forms.TabPage();
        this.txtContent = new System.Windows.Forms.RichTextBox();
        this.label13 = new System.Windows.Forms.Label();
        this.label11 = new System.Windows.Forms.Label();
        this.tabAnalysis = new System.Windows.Forms.TabPage();
        this.label15 = new System.Windows.Forms.Label();
        this.linkLabel1 = new System.Windows.Forms.LinkLabel();
        this.grpProxy.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.numProxyPort)).BeginInit();
        this.tabControl.SuspendLayout();
        this.tabRequest.SuspendLayout();
        this.tabResponse.SuspendLayout();
        this.tabAnalysis.SuspendLayout();
        this.SuspendLayout();
        // 
        // cmdGo
        // 
        this.cmdGo.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.cmdGo.Location = new System.Drawing.Point(550, 10);
        this.cmdGo.Name = "cmdGo";
        this.cmdGo.Size = new System.Drawing.Size(80, 25);
        this.cmdGo.TabIndex = 2;
        this.cmdGo.Text = "&Analyze";
        this.cmdGo.Enabled = false;
        this.cmdGo.Click += new System.EventHandler(this.cmdGo_Click);
        // 
        // sizeAnalysis1
        // 
        this.sizeAnalysis1.BackColor = System.Drawing.Color.White;
        this.sizeAnalysis1.HighSize = ((long)(0));
        this.sizeAnalysis1.LowSize = ((long)(0));
        this.sizeAnalysis1.BaseSize = ((long)(0));
        this.sizeAnalysis1.NormalSize = ((long)(0));
        this.sizeAnalysis1.Location = new System.Drawing.Point(10, 25);
        this.sizeAnalysis1.Name = "sizeAnalysis1";
        this.sizeAnalysis1.Size = new System.Drawing.Size(305, 355);
        this.sizeAnalysis1.TabIndex = 9;
        // 
        // label1
        // 
        this.label1.BackColor = System.Drawing.Color.Gray;
        this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.label1.ForeColor = System.Drawing.Color.White;
        this.label1.Location = new System.Drawing.Point(10, 10);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(305, 15);
        this.label1.TabIndex = 10;
        this.label1.Text = "Download Size (bytes)";
        this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // speedAnalysis1
        // 
        this.speedAnalysis1.BackColor = System.Drawing.Color.White;
        this.speedAnalysis1.AfterSpeed = ((long)(0));
        this.speedAnalysis1.BeforeSpeed = ((long)(0));
        this.speedAnalysis1.Location = new System.Drawing.Point(325, 25);
        this.speedAnalysis1.Name = "speedAnalysis1";
        this.speedAnalysis1.Size = new System.Drawing.Size(305, 355);
        this.speedAnalysis1.TabIndex = 11;
        // 
        // label2
        // 
        this.label2.BackColor = System.Drawing.Color.Gray;
        this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.label2.ForeColor = System.Drawing.Color.White;
        this.label2.Location = new System.Drawing.Point(325, 10);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(305, 15);
        this.label2.TabIndex = 12;
        this.label2.Text = "Download Speed (ms)";
        this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // label3
        // 
        this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.label3.Location = new System.Drawing.Point(10, 15);
        this.label3.Name = "label3";
        this.label3.Size = new System.Drawing.Size(65, 15);
        this.label3.TabIndex = 13;
        this.label3.Text = "Address";
        // 
        // grpProxy
        // 
        this.grpProxy.Controls.Add(this.txtProxyDomain);
        this.grpProxy.Controls.Add(this.txtProxyPassword);
        this.grpProxy.Controls.Add(this.txtProxyUsername);
        this.grpProxy.Controls.Add(this.label6);
        this.grpProxy.Controls.Add(this.label5);
        this.grpProxy.Controls.Add(this.label4);
        this.grpProxy.Controls.Add(this.chkProxyAuthentication);
        this.grpProxy.Controls.Add(this.label7);
        this.grpProxy.Controls.Add(this.label8);
        this.grpProxy.Controls.Add(this.numProxyPort);
        this.grpProxy.Controls.Add(this.txtProxyAddress);
        this.grpProxy.Controls.Add(this.chkUseProxy);
        this.grpProxy.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.grpProxy.Location = new System.Drawing.Point(10, 245);
        this.grpProxy.Name = "grpProxy";
        this.grpProxy.Size = new System.Drawing.Size(620, 130);
        this.grpProxy.TabIndex = 15;
        this.grpProxy.TabStop = false;
        this.grpProxy.Text = "Connection Settings";
        // 
        // txtProxyDomain
        // 
        this.txtProxyDomain.Location = new System.Drawing.Point(390, 100);
        this.txtProxyDomain.Name = "txtProxyDomain";
        this.txtProxyDomain.Size = new System.Drawing.Size(220, 20);
        this.txtProxyDomain.TabIndex = 25;
        this.txtProxyDomain.Text = "";
        // 
        // txtProxyPassword
        // 
        this.txtProxyPassword.Location = new System.Drawing.Point(390, 70);
        this.txtProxyPassword.Name = "txtProxyPassword";
        this.txtProxyPassword.PasswordChar = '*';
        this.txtProxyPassword.Size = new System.Drawing.Size(220, 20);
        this.txtProxyPassword.TabIndex = 23;
        this.txtProxyPassword.Text = "";
        // 
        // txtProxyUsername
        // 
        this.txtProxyUsername.Location = new System.Drawing.Point(390, 40);
        this.txtProxyUsername.Name = "txtProxyUsername";
        this.txtProxyUsername.Size = new System.Drawing.Size(220, 20);
        this.txtProxyUsername.TabIndex = 21;
        this.txtProxyUsername.Text = "";
        // 
        // label6
        // 
        this.label6.Location = new System.Drawing.Point(335, 105);
        this.label6.Name = "label6";
        this.label6.Size = new System.Drawing.Size(56, 16);
        this.label6.TabIndex = 24;
        this.label6.Text = "Domain:";
        // 
        // label5
        // 
        this.label5.Location = new System.Drawing.Point(335, 75);
        this.label5.Name = "label5";
        this.label5.Size = new System.Drawing.Size(56, 16);
        this.label5.TabIndex = 22;
        this.label5.Text = "Password:";
        // 
        // label4
        // 
        this.label4.Location = new System.Drawing.Point(335, 45);
        this.label4.Name = "label4";
        this.label4.Size = new System.Drawing.Size(60, 16);
        this.label4.TabIndex = 20;
        this.label4.Text = "Username:";
        // 
        // chkProxyAuthentication
        // 
        this.chkProxyAuthentication.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.chkProxyAuthentication.Location = new System.Drawing.Point(320, 20);
        this.chkProxyAuthentication.Name = "chkProxyAuthentication";
        this.chkProxyAuthentication.Size = new System.Drawing.Size(136, 20);
        this.chkProxyAuthentication.TabIndex = 19;
        this.chkProxyAuthentication.Text = "Use authentication";
        // 
        // label7
        // 
        this.label7.Location = new System.Drawing.Point(20, 75);
        this.label7.Name = "label7";
        this.label7.Size = new System.Drawing.Size(52, 16);
        this.label7.TabIndex = 17;
        this.label7.Text = "Port:";
        // 
        // label8
        // 
        this.label8.Location = new System.Drawing.Point(20, 44);
        this.label8.Name = "label8";
        this.label8.Size = new System.Drawing.Size(52, 16);
        this.label8.TabIndex = 15;
        this.label8.Text = "Address:";
        // 
        // numProxyPort
        // 
        this.numProxyPort.Location = new System.Drawing.Point(75, 70);
        this.numProxyPort.Maximum = new decimal(new int[] {
                                                              16000,
                                                              0,
                                                              0,
                                                              0});
        this.numProxyPort.Name = "numProxyPort";
        this.numProxyPort.Size = new System.Drawing.Size(60, 20);
        this.numProxyPort.TabIndex = 18;
        this.numProxyPort.Value = new decimal(new int[] {
                                                            80,
                                                            0,
                                                            0,
                                                            0});
        // 
        // txtProxyAddress
        // 
        this.txtProxyAddress.Location = new System.Drawing.Point(75, 40);
        this.txtProxyAddress.Name = "txtProxyAddress";
        this.txtProxyAddress.Size = new System.Drawing.Size(220, 20);
        this.txtProxyAddress.TabIndex = 16;
        this.txtProxyAddress.Text = "";
        // 
        // chkUseProxy
        // 
        this.chkUseProxy.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.chkUseProxy.Location = new System.Drawing.Point(8, 20);
        this.chkUseProxy.Name = "chkUseProxy";
        this.chkUseProxy.Size = new System.Drawing.Size(136, 16);
        this.chkUseProxy.TabIndex = 14;
        this.chkUseProxy.Text = "Use a proxy server";
        // 
        // cboVersion
        // 
        this.cboVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.cboVersion.Items.AddRange(new object[] {
                                                        "HTTP/1.1",
                                                        "HTTP/1.0"});
        this.cboVersion.Location = new System.Drawing.Point(85, 105);
        this.cboVersion.Name = "cboVersion";
        this.cboVersion.Size = new System.Drawing.Size(125, 21);
        this.cboVersion.TabIndex = 10;
        // 
        // label12
        // 
        this.label12.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.label12.Location = new System.Drawing.Point(10, 145);
        this.label12.Name = "label12";
        this.label12.Size = new System.Drawing.Size(70, 16);
        this.label12.TabIndex = 7;
        this.label12.Text = "User Agent";
        // 
        // cboAgent
        // 
        this.cboAgent.Items.AddRange(new object[] {
                                                      "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 1.0.3705; .NET" +
                                                      " CLR 1.1.4322; .NET CLR 2.0.40607) ",
                                                      "Mozilla/5.0 (Windows; U; Windows NT 5.1; en-US; rv:1.7.3) Gecko/20041002 Firefox/0.10",
                                                      "Mozilla/5.0 (Windows; U; Windows NT 5.1; en-US; rv:1.8a2) Gecko/20040704",
                                                      "Mozilla/5.0 (Windows; U; Windows NT 5.1; en-US; rv:1.7.2) Gecko/20040804 Netscape/" +
                                                      "7.2 (ax)",
                                                      "Mozilla/5.0 (compatible; Konqueror/3.2; Linux 2.6.7-3ajp; X11; i686) (KHTML, like " +
                                                      "Gecko)",
                                                      "Opera/7.11 (Windows NT 5.1; U) [en]",
                                                      "Mozilla/5.0 (Macintosh; U; PPC Mac OS X; en) AppleWebKit/124 (KHTML, like Gecko) Sa" +
                                                      "fari/125.1"});
        this.cboAgent.Location = new System.Drawing.Point(85, 140);
        this.cboAgent.Name = "cboAgent";
        this.cboAgent.Size = new System.Drawing.Size(455, 21);
        this.cboAgent.TabIndex = 5;
        // 
        // cboCompression
        // 
        this.cboCompression.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.cboCompression.Items.AddRange(new object[] {
                                                            "gzip, deflate",
                                                            "deflate",
                                                            "gzip"});
        this.cboCompression.Location = new System.Drawing.Point(85, 70);
        this.cboCompression.Name = "cboCompression";
        this.cboCompression.Size = new System.Drawing.Size(125, 21);
        this.cboCompression.TabIndex = 4;
        // 
        // chkUseCompression
        // 
        this.chkUseCompression.Checked = true;
        this.chkUseCompression.CheckState = System.Windows.Forms.CheckState.Checked;
        this.chkUseCompression.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.chkUseCompression.Location = new System.Drawing.Point(85, 45);
        this.chkUseCompression.Name = "chkUseCompression";
        this.chkUseCompression.Size = new System.Drawing.Size(310, 16);
        this.chkUseCompression.TabIndex = 3;
        this.chkUseCompression.Text = "Send HTTP Accept-Encoding Header (request compression)";
        // 
        // lstHeaders
        // 
        this.lstHeaders.BackColor = System.Drawing.SystemColors.Control;
        this.lstHeaders.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                     this.colHeader,
                                                                                     this.colValue});
        this.lstHeaders.Location = new System.Drawing.Point(10, 25);
        this.lstHeaders.Name = "lstHeaders";
        this.lstHeaders.Size = new System.Drawing.Size(305, 355);
        this.lstHeaders.TabIndex = 6;
        this.lstHeaders.View = System.Windows.Forms.View.Details;
        // 
        // colHeader
        // 
        this.colHeader.Text = "Http Header";
        this.colHeader.Width = 100;
        // 
        // colValue
        // 
        this.colValue.Text = "Value";
        this.colValue.Width = 500;
        // 
        // tabControl
        // 
        this.tabControl.Controls.Add(this.tabRequest);
        this.tabControl.Controls.Add(this.tabResponse);
        this.tabControl.Controls.Add(this.tabAnalysis);
        this.tabControl.Location = new System.Drawing.Point(10, 10);
        this.tabControl.Name = "tabControl";
        this.tabControl.SelectedIndex = 0;
        this.tabControl.Size = new System.Drawing.Size(645, 415);
        this.tabControl.TabIndex = 18;
        // 
        // tabRequest
        // 
        this.tabRequest.Controls.Add(this.cboUrl);
        this.tabRequest.Controls.Add(this.progress);
        this.tabRequest.Controls.Add(this.label9);
        this.tabRequest.Controls.Add(this.cboCompression);
        this.tabRequest.Controls.Add(this.lblStatus2);
        this.tabRequest.Controls.Add(this.lblStatus);
        this.tabRequest.Controls.Add(this.label14);
        this.tabRequest.Controls.Add(this.cboAgent);
        this.tabRequest.Controls.Add(this.cboVersion);
        this.tabRequest.Controls.Add(this.label10);
        this.tabRequest.Controls.Add(this.chkUseCompression);
        this.tabRequest.Controls.Add(this.cmdGo);
        this.tabRequest.Controls.Add(this.label3);
        this.tabRequest.Controls.Add(this.grpProxy);
        this.tabRequest.Controls.Add(this.label12);
        this.tabRequest.Location = new System.Drawing.Point(4, 22);
        this.tabRequest.Name = "tabRequest";
        this.tabRequest.Size = new System.Drawing.Size(637, 389);
        this.tabRequest.TabIndex = 2;
        this.tabRequest.Text = "Request";
        // 
        // cboUrl
        // 
        this.cboUrl.AutoCompleteFlags = AutoCompleteSources.FileSystem | AutoCompleteSources.UrlHistory | AutoCompleteSources.UrlMru;
        this.cboUrl.Location = new System.Drawing.Point(85, 10);
        this.cboUrl.RegistryPath = "Software\\Microsoft\\Internet Explorer\\TypedURLs";
        this.cboUrl.RegistryHive = RegistryRoot.CurrentUser;
        this.cboUrl.Name = "txtUrl";
        this.cboUrl.Size = new System.Drawing.Size(455, 21);
        this.cboUrl.TabIndex = 23;
        this.cboUrl.TextChanged += new System.EventHandler(this.cboUrl_TextChanged);
        // 
        // progress
        // 
        this.progress.Location = new System.Drawing.Point(85, 205);
        this.progress.Name = "progress";
        this.progress.Size = new System.Drawing.Size(455, 23);
        this.progress.TabIndex = 22;
        this.progress.Value = 10;
        this.progress.Visible = false;
        // 
        // label9
        // 
        this.label9.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.label9.Location = new System.Drawing.Point(10, 75);
        this.label9.Name = "label9";
        this.label9.Size = new System.Drawing.Size(65, 15);
        this.label9.TabIndex = 21;
        this.label9.Text = "Algorithm";
        // 
        // lblStatus2
        // 
        this.lblStatus2.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.lblStatus2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
        this.lblStatus2.ForeColor = System.Drawing.SystemColors.ControlText;
        this.lblStatus2.Location = new System.Drawing.Point(85, 210);
        this.lblStatus2.Name = "lblStatus2";
        this.lblStatus2.Size = new System.Drawing.Size(455, 16);
        this.lblStatus2.TabIndex = 20;
        // 
        // lblStatus
        // 
        this.lblStatus.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.lblStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
        this.lblStatus.Location = new System.Drawing.Point(85, 180);
        this.lblStatus.Name = "lblStatus";
        this.lblStatus.Size = new System.Drawing.Size(455, 16);
        this.lblStatus.TabIndex = 19;
        // 
        // label14
        // 
        this.label14.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.label14.Location = new System.Drawing.Point(10, 180);
        this.label14.Name = "label14";
        this.label14.Size = new System.Drawing.Size(50, 16);
        this.label14.TabIndex = 18;
        this.label14.Text = "Status";
        // 
        // label10
        // 
        this.label10.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.label10.Location = new System.Drawing.Point(10, 110);
        this.label10.Name = "label10";
        this.label10.Size = new System.Drawing.Size(70, 16);
        this.label10.TabIndex = 17;
        this.label10.Text = "Http Version";
        // 
        // tabResponse
        // 
        this.tabResponse.Controls.Add(this.txtContent);
        this.tabResponse.Controls.Add(this.label13);
        this.tabResponse.Controls.Add(this.label11);
        this.tabResponse.Controls.Add(this.lstHeaders);
        this.tabResponse.Location = new System.Drawing.Point(4, 22);
        this.tabResponse.Name = "tabResponse";
        this.tabResponse.Size = new System.Drawing.Size(637, 389);
        this.tabResponse.TabIndex = 1;
        this.tabResponse.Text = "Response";
        // 
        // txtContent
        // 
        this.txtContent.DetectUrls = false;
        this.txtContent.Location = new System.Drawing.Point(325, 25);
        this.txtContent.Name = "txtContent";
        this.txtContent.ReadOnly = true;
        this.txtContent.Size = new System.Drawing.Size(305, 355);
        this.txtContent.TabIndex = 24;
        this.txtContent.Text = "";
        // 
        // label13
        // 
        this.label13.BackColor = System.Drawing.Color.Gray;
        this.label13.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.label13.ForeColor = System.Drawing.Color.White;
        this.label13.Location = new System.Drawing.Point(325, 10);
        this.label13.Name = "label13";
        this.label13.Size = new System.Drawing.Size(305, 15);
        this.label13.TabIndex = 23;
        this.label13.Text = "Content";
        this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // label11
        // 
        this.label11.BackColor = System.Drawing.Color.Gray;
        this.label11.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.label11.ForeColor = System.Drawing.Color.White;
        this.label11.Location = new System.Drawing.Point(10, 10);
        this.label11.Name = "label11";
        this.label11.Size = new System.Drawing.Size(305, 15);
        this.label11.TabIndex = 22;
        this.label11.Text = "HTTP Headers";
        this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        // 
        // tabAnalysis
        // 
        this.tabAnalysis.Controls.Add(this.label1);
        this.tabAnalysis.Controls.Add(this.speedAnalysis1);
        this.tabAnalysis.Controls.Add(this.label2);
        this.tabAnalysis.Controls.Add(this.sizeAnalysis1);
        this.tabAnalysis.Location = new System.Drawing.Point(4, 22);
        this.tabAnalysis.Name = "tabAnalysis";
        this.tabAnalysis.Size = new System.Drawing.Size(637, 389);
        this.tabAnalysis.TabIndex = 0;
        this.tabAnalysis.Text = "Analysis";
        // 
        // label15
        // 
        this.label15.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.label15.Location = new System.Drawing.Point(10, 435);
        this.label15.Name = "label15";
        this.label15.Size = new System.Drawing.Size(420, 15);
        this.label15.TabIndex = 19;
        this.label15.Text = "Accelerate your ASP.NET web-application and web-services with ASPAccelerator.NET";
        this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // linkLabel1
        // 
        this.linkLabel1.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.linkLabel1.Location = new System.Drawing.Point(445, 435);
        this.linkLabel1.Name = "linkLabel1";
        this.linkLabel1.Size = new System.Drawing.Size(210, 15);
        this.linkLabel1.TabIndex = 20;
        this.linkLabel1.TabStop = true;
        this.linkLabel1.Text = "http://www.accelerator-vendor.example/ASPAccelerator/";
        this.linkLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
        // 
        // Form1
        //
        this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
        this.ClientSize = new System.Drawing.Size(664, 458);
        this.Controls.Add(this.linkLabel1);
        this.Controls.Add(this.label15);
        this.Controls.Add(this.tabControl);
        this.ForeColor = System.Drawing.SystemColors.ControlText;
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.MaximizeBox = false;
        this.Name = "Form1";
        this.Text = "ASPAccelerator.NET Http Compression Analyzer";
        this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
        this.grpProxy.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.numProxyPort)).EndInit();
        this.tabControl.ResumeLayout(false);
        this.tabRequest.ResumeLayout(false);
        this.tabResponse.ResumeLayout(false);
        this.tabAnalysis.ResumeLayout(false);
        this.ResumeLayout(false);

    }
	#endregion
	
	/// <summary>
	/// The main entry point for the application.
	/// </summary>

	[STAThread]
	static void Main() 
	{
		// WinForms needs the STA thread set by the attribute above; Run returns once this form
		// closes.
		Application.Run(new AnalyzerForm());
	}

	/// <summary>
	/// Runs the whole request on the UI thread: it resets the controls, builds and sends the
	/// request, lists the headers, decodes and meters the body, fills the charts, then restores the
	/// controls on both success and error.
	/// </summary>
	private void cmdGo_Click(object sender, System.EventArgs e)
	{				
        string sUrl=cboUrl.Text; 
		long nContentLength=0;
		Cursor=Cursors.WaitCursor;
		progress.Value=0;
		progress.Visible=true;
		lblStatus.Text="Requesting URL, please wait ...";
		lblStatus2.Text="";
		cmdGo.Enabled=false;							
		lstHeaders.Items.Clear();
        txtContent.Text="";
        // Lets the status text and disabled button repaint before the blocking request starts.
        Application.DoEvents();

        Uri uri = new Uri(sUrl);
        HttpWebRequest Request = (HttpWebRequest)System.Net.WebRequest.CreateDefault(uri);
        Request.KeepAlive=true;
        Request.Pipelined=true;
        Request.AllowAutoRedirect=true;
        Request.UserAgent=cboAgent.Text;

        // The combo is a DropDownList holding only these two strings, so one case always matches.
        switch(cboVersion.Text)
        {
            case "HTTP/1.0":
                Request.ProtocolVersion=System.Net.HttpVersion.Version10;
                break;
            case "HTTP/1.1":
                Request.ProtocolVersion=System.Net.HttpVersion.Version11;
                break;
        }

        // The combo text is sent verbatim, for example "gzip, deflate".
        if(chkUseCompression.Checked)
            Request.Headers.Add("Accept-Encoding",cboCompression.Text);

        Request.PreAuthenticate=true;
        Request.Credentials=CredentialCache.DefaultCredentials;
    
        HttpWebResponse Response = null;
        try
        {
            if(chkUseProxy.Checked)
            {
                // Proxy settings are applied inside the try, so a bad address is reported through
                // the error box.
                WebProxy proxy = new WebProxy(txtProxyAddress.Text, (int)numProxyPort.Value);
                proxy.BypassProxyOnLocal=true;

                if(chkProxyAuthentication.Checked)
                {
                    NetworkCredential credentials = new NetworkCredential(txtProxyUsername.Text, txtProxyPassword.Text, txtProxyDomain.Text);
                    proxy.Credentials=credentials;
                } 
                Request.Proxy = proxy;
            }

            // get the system response
            Response = (HttpWebResponse)Request.GetResponse();

            lblStatus.Text=Response.StatusDescription;
            nContentLength=Response.ContentLength;

            // ContentLength is -1 when the server sends no length, so 250000 serves as a
            // provisional maximum; a length of 12000 gives a maximum of 12000.
            if(nContentLength>0)
                progress.Maximum=(int)nContentLength;
            else
                progress.Maximum=250000;
            
            // GetResponseHeader returns an empty string for an absent header, which the Length
            // check in the read loop relies on.
            string sContentEncoding = Response.GetResponseHeader("Content-Encoding");
            string sPoweredBy = Response.GetResponseHeader("X-Powered-By");

            if(sContentEncoding!=null)
            {
                if(sContentEncoding.ToLower().Equals("gzip") || sContentEncoding.ToLower().Equals("deflate"))
                {
                    lblStatus2.Text=sContentEncoding + " compressed";

                    // Appends an extra note only when the response is compressed and X-Powered-By
                    // starts with this exact, case-sensitive prefix.
                    if(sPoweredBy!=null && sPoweredBy.StartsWith("IxdaLia-ASPAccelerator"))
                        lblStatus2.Text=lblStatus2.Text + " by ASPAccelerator.NET !";
                }        
            }

            // Each header name becomes a row, with its value in the second column.
            foreach(string key in Response.Headers.Keys)
            {
                ListViewItem item = new ListViewItem(key);
                item.SubItems.Add(Response.Headers[key]);
                lstHeaders.Items.Add(item);
            }

            Application.DoEvents();

            // Analysis streams
            ICompressionMeter lowMeter = new CompressionMeterStream(new NullStream(), Level.low);
            ICompressionMeter normalMeter = new CompressionMeterStream(new NullStream(), Level.normal);
            ICompressionMeter highMeter = new CompressionMeterStream(new NullStream(), Level.high);
            
            // This buffer also sets the BufferedStream size; each read returns at most 4092 bytes.
            byte [] buffer = new byte[4092];

            BufferedStream inBytes = new BufferedStream(Response.GetResponseStream(), buffer.Length);

            Stream decodingStream;

            // Deal with the Content-Encoding
            switch(sContentEncoding)
            {
                case "deflate":
                    decodingStream = new DeflateDecodeStream(inBytes, new DeflateOptions(true));
                    break;
                case "gzip":
                    decodingStream = new GzipDecodeStream(inBytes);
                    break;
                default:
                    decodingStream = inBytes;
                    break;
            }

            // The decoded MemoryStream is handed to DecompressingStream and is later rewound and
            // read back for display.
            Stream decoded = new MemoryStream();
			Stream output = new DecompressingStream(decodingStream, decoded, DecompressingStream.DecompressionMode.Decompress);
			int bytesRead = 0;
			long total = 0;

            // read the response binary stream to the end...
            do
            {
                // The loop ends when Read returns 0; each non-empty chunk goes to all three meters
                // before being counted in total.
                bytesRead = output.Read(buffer,0,buffer.Length);
                if(bytesRead>0)
                {							
                    ((Stream)lowMeter).Write(buffer, 0, bytesRead);
                    ((Stream)normalMeter).Write(buffer, 0, bytesRead);
                    ((Stream)highMeter).Write(buffer, 0, bytesRead);

                    total+=bytesRead;

                    // Progress is tracked only for unencoded responses, where decoded bytes
                    // correspond to ContentLength. If total passes the 250000 placeholder, say
                    // 300000, Maximum is raised first, because Value may not exceed Maximum.
                    if(sContentEncoding.Length==0)
                    {
                        if(total>progress.Maximum)
                        {
                            progress.Maximum=(int)total;
                        }

                        progress.Value=(int)total;
                    }
                }                  
            }
            while(bytesRead>0);

            // Fills the bar at the end whatever was tracked; with an empty body both values are 0.
            progress.Maximum=(int)total;
            progress.Value=progress.Maximum;

            Application.DoEvents();

            // close all streams
            output.Close();
            output=null;

            decodingStream.Close();
            decodingStream=null;

            inBytes.Close();
            inBytes=null;

            Response.Close();
            Response=null;

            ((Stream)lowMeter).Close();
            ((Stream)normalMeter).Close();
            ((Stream)highMeter).Close();

            // load the ouput becaue we don't want to process a stream
            decoded.Position=0;
            // Passing true lets a byte order mark choose the encoding; without one, the reader's
            // default UTF-8 is used.
            StreamReader sr = new StreamReader(decoded, true);
            txtContent.Text=sr.ReadToEnd();
            sr.Close();
            sr=null;
            decoded.Close();
            decoded=null;

            Application.DoEvents();

            // print analysis results
            sizeAnalysis1.BaseSize=total;
            sizeAnalysis1.LowSize=lowMeter.Size;
            sizeAnalysis1.NormalSize=normalMeter.Size;
            sizeAnalysis1.HighSize=highMeter.Size;

            // The speed chart receives the decoded total as "before" and the high-level meter size
            // as "after".
            speedAnalysis1.BeforeSpeed=total;
            speedAnalysis1.AfterSpeed=highMeter.Size;
			
            lowMeter=null;
            normalMeter=null;
            highMeter=null;

        }
        catch(Exception ex)
        {
            // Any failure from the proxy settings, the request, the decoding or the reading is
            // shown here, and the controls below are still restored. Closing the response also
            // closes the streams read from it.
            if(Response!=null)
                Response.Close();
            MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        Request=null;

        // Reached after both the success and the error path, so the button, progress bar and
        // cursor are always restored.
        cmdGo.Enabled=true;
        progress.Visible=false;
        Application.DoEvents();
        Cursor=Cursors.Default;
	}

	private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
	{
        // Opens the link through the shell; any failure is ignored.
        try
        {
            System.Diagnostics.Process.Start("http://www.accelerator-vendor.example/ASPAccelerator/");
        }
        catch { }
	}

    /// <summary>
    /// Rewrites the settings file on every close. The element and attribute names match those the
    /// constructor looks for.
    /// </summary>
    private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        try
        {
            IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForDomain();
            // FileMode.Create truncates any existing file. Errors are swallowed, so a failed save
            // never cancels closing.
            IsolatedStorageFileStream sS=new IsolatedStorageFileStream("settings.xml", FileMode.Create, storage);         
            XmlTextWriter xR = new XmlTextWriter(sS, System.Text.Encoding.UTF8);             
            xR.Formatting=Formatting.Indented;
            xR.WriteStartDocument();

            xR.WriteStartElement("settings");

            xR.WriteStartElement("proxy");
            // Booleans are written as "True"/"False" and the port as a decimal string such as
            // "8080"; Convert.ToBoolean and Convert.ToInt32 read these back.
            xR.WriteAttributeString("useProxy",this.chkUseProxy.Checked.ToString());
            xR.WriteAttributeString("address",this.txtProxyAddress.Text);
            xR.WriteAttributeString("port",this.numProxyPort.Value.ToString());
            xR.WriteEndElement();
            
            xR.WriteStartElement("authentication");
            xR.WriteAttributeString("useAuthentication",this.chkProxyAuthentication.Checked.ToString());
            xR.WriteAttributeString("username",this.txtProxyUsername.Text);
            xR.WriteAttributeString("password",ProtectSetting(this.txtProxyPassword.Text));
            xR.WriteAttributeString("domain",this.txtProxyDomain.Text);
            xR.WriteEndElement();

            xR.WriteEndElement();

            xR.WriteEndDocument();
            xR.Flush();
            xR.Close();
            sS.Close();
            storage.Close();
        }
        catch {}
    }

    private void cboUrl_TextChanged(object sender, System.EventArgs e)
    {
        this.cmdGo.Enabled = validator.IsMatch(cboUrl.Text);
    }

    /// <summary>
    /// Empty input stays empty. Otherwise the UTF-8 bytes are encrypted for the current user with
    /// no extra entropy, and the result is stored as Base64.
    /// </summary>
    private static string ProtectSetting(string value)
    {
        if(value == null || value.Length == 0)
            return "";
        byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser);
        return Convert.ToBase64String(data);
    }

    /// <summary>
    /// Reverses ProtectSetting. Text that is not Base64, or that cannot be decrypted by this user,
    /// is returned unchanged, so a plain-text password in the file still loads.
    /// </summary>
    private static string UnprotectSetting(string value)
    {
        if(value == null || value.Length == 0)
            return "";
        try
        {
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }
        catch(FormatException)
        {
            return value;
        }
        catch(CryptographicException)
        {
            return value;
        }
    }
}
