using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using OpenNWNPatcher.Domain;
using OpenNWNPatcher.Properties;

namespace OpenNWNPatcher.Gui
{
	/// <summary>
	/// Main form of application where all controls are placed
	/// </summary>
	public class MainFrame : Form
	{

		private ClientInfo _clientInfo;
		private NwnSettings _nwnSettings;
		private ApplicationSettings _appSettings;
		private IContainer components;
		private TextBox tboxServerInfo;
		private Button btnAddServer;
		private ComboBox cboxServerSel;
		private Label lblSelServer;
		private Label lblLoginInfo;
		private Label lblLoginUsr;
		private Label lblLoginPswrd;
		private TextBox tbLoginUsr;
		private TextBox tbLoginPswrd;
		private CheckBox cbSavePass;
		private TextBox tboxStatus;
		private ProgressBar pbarStatus;
		private Label lblStatusBar;
		private Button btnPlay;
		private TextBox tbVidHeight;
		private TextBox tbVidWidth;
		private Label lblVidHeight;
		private Label lblVidWidth;
		private CheckBox cbWindowed;
		private Label lblVidRes;
		private CheckBox cbDMClient;
		private Label lblServPass;
		private TextBox tbServPass;

		/// <summary>
		/// The order matters. ClientPath has to be set before NwnSettings is built, because that
		/// constructor reads the ini files under that path and fills the rest of _clientInfo. If an
		/// ini file is missing, it shows a message box and rethrows, so the form is never created.
		/// </summary>
		public MainFrame()
		{
			//Initializate graphic controls
			InitializeComponent();
			//Start new instance of class for saving strings
			_clientInfo = new ClientInfo();
			//Start new instance of class for retrieving database info
			_appSettings = new ApplicationSettings();
			//Send the path of nwn to the client info from retrieved from the database by the Appsettings class
			_clientInfo.ClientPath = _appSettings.GetNwnPath();
			//Create new instance of Nwnsettings class to read configuration files of NWN and details of NWN install
			_nwnSettings = new NwnSettings(_clientInfo);
			//Set debug mode to false
			DebugMode = false;
		}
		/// <summary>
		/// NwnSettings reads this when an ini file fails to load: true shows the full exception
		/// text, false shows only its message. It is set to false only after NwnSettings has
		/// already run, so that first load sees the default value.
		/// </summary>
		public static bool DebugMode { get; set; }
		/// <summary>
		/// Load event where all data on form gets loaded
		/// </summary>
		private void MainFrame_Load(object sender, EventArgs e)
		{
			tboxStatus.Text += "\r\nApplication settings set, NWN folder located";
			tboxStatus.Text += "\r\nNeverwinter nights local settings loaded";
			//Fill in username and password
			tbLoginUsr.Text = _clientInfo.UserName;
			tbLoginPswrd.Text = _clientInfo.UserPassword;
			//Check for saved password and load it if present
			if (_clientInfo.SavePassword == "1")
			{
				// Only the exact string "1" ticks the box. "0", an empty value or the "NOT FOUND"
				// returned for a missing key all leave it unticked.
				cbSavePass.Checked = true;
			}
			else
			{
				cbSavePass.Checked = false;
			}

			//Get the video resolution width and height
			tbVidWidth.Text = _clientInfo.VidRes.Width.ToString();
			tbVidHeight.Text = _clientInfo.VidRes.Height.ToString();
			//Get the windowed mode of game
			if (_clientInfo.VidFullscreen == "1")
			{
				// FullScreen is the inverse of the checkbox: "1" means not windowed, and any other
				// value shows as windowed.
				cbWindowed.Checked = false;
			}
			else
			{
				cbWindowed.Checked = true;
			}

			//Retrieve list of servers from database in ApplicationSettings class
			List<ServerInfo> servers = _appSettings.GetServers();
			tboxStatus.Text += "\r\nNeverwinter nights server loaded";

			// No DisplayMember is set, so each entry is shown by its ServerInfo ToString.
			foreach (var server in servers)
			{
				//Add each retrieved server into the combobox for selection
				cboxServerSel.Items.Add(server);
			}
		}

		/// <summary>
		/// Function to show information about the NWN server selected in selection combobox.
		/// Sends query and retrieves the status or players, detironment of server, if its up or down and current players online, and password protection
		/// </summary>
		/// <param name="serverInfo"></param>
		private void ShowServerInfo(ServerInfo serverInfo)
		{

			// ServerStatus and ServerDescript are overwritten below on the same object held in the
			// combobox, so the changed text stays on that item.
			this.tboxServerInfo.ScrollBars = ScrollBars.Vertical;

			//Get status of the server, done behind the scenes
			var serverStatus = new ServerStatus();
			//Recieve the data into the serverinfo details
			serverStatus.GetServerStatus(serverInfo);
			//Check and change the information of the server
			if (serverInfo.ServerStatus == "openplaying") serverInfo.ServerStatus = "Running, login at will";
			//Convert new lines in the description to new lines in the display of the information
			serverInfo.ServerDescript = (serverInfo.ServerDescript ?? "").Replace("\n", "\r\n\t");

			//Display all server information on textbox
			tboxServerInfo.Text = "Server Information:\r\nServer Name:\t" + serverInfo.GameName +
"\r\nGame Category:\t" + serverInfo.GameCategory +
"\r\nModule Name:\t" + serverInfo.ModuleName +
"\r\nServer Status:\t" + serverInfo.ServerStatus +
"\r\nPlayers: \t\t" + serverInfo.CurrentPlaying + "/" + serverInfo.MaxPlayers +
"\r\nPasswordProtected:\t" + serverInfo.PasswrdProt +
"\r\nServer Version:\t" + serverInfo.Build + " " + serverInfo.Expansion +
"\r\nServer Description:\t" + serverInfo.ServerDescript +
"\r\n\r\nAdditional information:\r\nCharacter Vault:\t" + serverInfo.CharacterVault +
"\r\nServer IP: \t" + serverInfo.ServerIP + ":" + serverInfo.ServerPort +
"\r\nLevel Range:\t" + serverInfo.MinLevel + "-" + serverInfo.MaxLevel +
"\r\nPlayerVsPlayer:\t" + serverInfo.PvP +
"\r\nOnly one Party:\t" + serverInfo.OneParty +
"\r\nPlayer Pause:\t" + serverInfo.PlayerPause +
"\r\nItem level rest:\t" + serverInfo.ItemLvlRest +
"\r\nEnforce leg char:\t" + serverInfo.EnfLegChars;

		}

		/// <summary>
		/// Event when a different server is selected from the selection combobox from the servers in the profile
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cboxServerSel_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The cast holds because MainFrame_Load adds only ServerInfo objects to the combobox.
			var cb = (ComboBox)sender;
			var item = (ServerInfo)cb.SelectedItem;
			tboxStatus.Text += "\r\nServer selected";
			//Update textbox with server information
			ShowServerInfo(item);
			//Check if there are version conflicts or missing custom content
			CheckServerDepend(item);
			//Turn on play button
			this.btnPlay.Enabled = true;
		}

		/// <summary>
		/// Function to check if selected server can be ran using your current client settings
		/// </summary>
		/// <param name="servInfo"></param>
		private void CheckServerDepend(ServerInfo servInfo)
		{
			//Check if compiled version is the same for both
			tboxStatus.Text += _clientInfo.Build != servInfo.Build
				? "\r\nVersion conflict, you are not running same version as the serve"
				: "\r\nNWN and Server are running same version";

			//Create instance of Custom content class
			var customCont = new CustomContent(servInfo, _clientInfo);
			//Check for all custom content requirements
			var contentThere = false;
			if (customCont.GetMissingContentType(CustomContent.enCustomContType.hak).Count > 0)
			{
				tboxStatus.Text += "\r\nMissing Hak(s):";
				foreach (var info in customCont.GetMissingContentType(CustomContent.enCustomContType.hak))
				{
					tboxStatus.Text += "\r\n" + info.Name;
				}
				contentThere = true;
			}
			if (customCont.GetMissingContentType(CustomContent.enCustomContType.tlk).Count > 0)
			{
				tboxStatus.Text += "\r\nMissing Tlk(s):";
				foreach (var info in customCont.GetMissingContentType(CustomContent.enCustomContType.tlk))
				{
					tboxStatus.Text += "\r\n" + info.Name;
				}
				contentThere = true;
			}
			if (customCont.GetMissingContentType(CustomContent.enCustomContType.port).Count > 0)
			{
				tboxStatus.Text += "\r\nMissing Portrait(s):";
				foreach (var info in customCont.GetMissingContentType(CustomContent.enCustomContType.port))
				{
					tboxStatus.Text += "\r\n" + info.Name;
				}
				contentThere = true;
			}
			if (customCont.GetMissingContentType(CustomContent.enCustomContType.over).Count > 0)
			{
				tboxStatus.Text += "\r\nMissing Override file(s):";
				foreach (var info in customCont.GetMissingContentType(CustomContent.enCustomContType.over))
				{
					tboxStatus.Text += "\r\n" + info.Name;
				}
				contentThere = true;
			}
			// contentThere is set once any category lists a missing file. The all-installed line
			// is written only when all four lists were empty.
			if (!contentThere)
			{
				tboxStatus.Text += "\r\nAll custom content for server installed";
			}
			
			

		}

		/// <summary>
		/// Event when play button is pressed, get login information, save login information and settings of video, and starts NWN with command arguments
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnPlay_Click(object sender, EventArgs e)
		{
			// Play stays disabled until a server has been selected, so SelectedItem is expected to
			// hold a ServerInfo here.
			var servInfo = (ServerInfo)cboxServerSel.SelectedItem;
			//Get the login credentials of client
			_clientInfo.UserName = tbLoginUsr.Text;
			_clientInfo.UserPassword = tbLoginPswrd.Text;
			//Check if password should be saved
			if (cbSavePass.Checked)
			{
				_clientInfo.SavePassword = "1";
			}
			else
			{
				_clientInfo.SavePassword = "0";
			}

			//Get video resolution from the text inputs into a video resolution size struct
			if (!float.TryParse(tbVidWidth.Text, out float vidWidth) || !float.TryParse(tbVidHeight.Text, out float vidHeight))
			{
				// Both fields are parsed with the current culture before anything is stored. If
				// either fails, the handler returns before any setting is saved or the game is
				// started. For example, "1024" and "768" give SizeF(1024, 768).
				MessageBox.Show("Video resolution width and height have to be numbers");
				return;
			}
			// Below this point, the settings are saved to the ini files and then the game is
			// launched from ClientPath + "nwmain.exe", so ClientPath must end with a path
			// separator. The form then minimises and blocks on WaitForExit, so it does not respond
			// until the game exits, after which it closes.
			_clientInfo.VidRes = new SizeF(vidWidth, vidHeight);
			//Get how to display the window by checkbox
			if (cbWindowed.Checked)
			{
				// This mirrors the load: a ticked Windowed box stores FullScreen "0".
				_clientInfo.VidFullscreen = "0";
			}
			else
			{
				_clientInfo.VidFullscreen = "1";
			}

			//Save all settings with the NwnSettings class
			_nwnSettings.SaveSettings(_clientInfo);

			//Create new process to start the program
			var NWNClient = new Process();
			//Start NWN launcher Executable
			NWNClient.StartInfo.FileName = _clientInfo.ClientPath + @"nwmain.exe";
			//Create the arguments to start the client
			var args = "";
			//Check if DM client is to be started
			if (cbDMClient.Checked)
			{
				// "-dmc" goes first, ahead of +connect and +password. With the DM box ticked and a
				// password entered, the result is "-dmc +connect host:port +password secret ".
				args += @"-dmc ";
			}
			//Build the rest of the arguments of starting the client
			args += @"+connect " + servInfo.ServerIP + ":" + servInfo.ServerPort + @" ";
			//Check if password is present
			if (!String.IsNullOrEmpty(tbServPass.Text))
			{
				// The server password is taken straight from the textbox each time and is never
				// stored in ClientInfo or the ini files.
				args += @"+password " + tbServPass.Text + @" ";
			}
			
			//Set arguments on process
			NWNClient.StartInfo.Arguments = args;
			//Set directory for client to launch in
			NWNClient.StartInfo.WorkingDirectory = _clientInfo.ClientPath;
			//Minimize the window 
			this.WindowState = FormWindowState.Minimized;
			//Start the process
			NWNClient.Start();
			//Wait for close
			NWNClient.WaitForExit();
			//Close when process ends
			this.Close();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates and lays out all controls of the form
		/// </summary>
		private void InitializeComponent()
		{
			this.tboxServerInfo = new TextBox();
			this.btnAddServer = new Button();
			this.cboxServerSel = new ComboBox();
			this.lblSelServer = new Label();
			this.lblLoginInfo = new Label();
			this.lblLoginUsr = new Label();
			this.lblLoginPswrd = new Label();
			this.tbLoginUsr = new TextBox();
			this.tbLoginPswrd = new TextBox();
			this.cbSavePass = new CheckBox();
			this.tboxStatus = new TextBox();
			this.pbarStatus = new ProgressBar();
			this.lblStatusBar = new Label();
			this.btnPlay = new Button();
			this.tbVidHeight = new TextBox();
			this.tbVidWidth = new TextBox();
			this.lblVidHeight = new Label();
			this.lblVidWidth = new Label();
			this.cbWindowed = new CheckBox();
			this.lblVidRes = new Label();
			this.cbDMClient = new CheckBox();
			this.lblServPass = new Label();
			this.tbServPass = new TextBox();
			this.SuspendLayout();
			// 
			// tboxServerInfo
			// 
			this.tboxServerInfo.BackColor = Color.Black;
			this.tboxServerInfo.BorderStyle = BorderStyle.None;
			this.tboxServerInfo.ForeColor = Color.White;
			this.tboxServerInfo.Location = new Point(537, 148);
			this.tboxServerInfo.Margin = new Padding(5);
			this.tboxServerInfo.Multiline = true;
			this.tboxServerInfo.Name = "tboxServerInfo";
			this.tboxServerInfo.ReadOnly = true;
			this.tboxServerInfo.Size = new Size(333, 197);
			this.tboxServerInfo.TabIndex = 3;
			this.tboxServerInfo.Text = "Server Information:";
			// 
			// btnAddServer
			// 
			this.btnAddServer.BackColor = SystemColors.ButtonFace;
			this.btnAddServer.Enabled = false;
			this.btnAddServer.ForeColor = SystemColors.ControlText;
			this.btnAddServer.Location = new Point(375, 169);
			this.btnAddServer.Name = "btnAddServer";
			this.btnAddServer.Size = new Size(113, 21);
			this.btnAddServer.TabIndex = 2;
			this.btnAddServer.Text = "Manage Servers";
			this.btnAddServer.UseVisualStyleBackColor = false;
			// 
			// cboxServerSel
			// 
			this.cboxServerSel.BackColor = SystemColors.Window;
			this.cboxServerSel.FormattingEnabled = true;
			this.cboxServerSel.Location = new Point(155, 169);
			this.cboxServerSel.Name = "cboxServerSel";
			this.cboxServerSel.Size = new Size(214, 21);
			this.cboxServerSel.TabIndex = 1;
			this.cboxServerSel.SelectedIndexChanged += new EventHandler(this.cboxServerSel_SelectedIndexChanged);
			// 
			// lblSelServer
			// 
			this.lblSelServer.ForeColor = Color.White;
			this.lblSelServer.Location = new Point(155, 148);
			this.lblSelServer.Name = "lblSelServer";
			this.lblSelServer.Size = new Size(333, 18);
			this.lblSelServer.TabIndex = 4;
			this.lblSelServer.Text = "Select Server:";
			// 
			// lblLoginInfo
			// 
			this.lblLoginInfo.Location = new Point(155, 205);
			this.lblLoginInfo.Name = "lblLoginInfo";
			this.lblLoginInfo.Size = new Size(333, 18);
			this.lblLoginInfo.TabIndex = 5;
			this.lblLoginInfo.Text = "Login information: (Optional)";
			// 
			// lblLoginUsr
			// 
			this.lblLoginUsr.Location = new Point(155, 226);
			this.lblLoginUsr.Name = "lblLoginUsr";
			this.lblLoginUsr.Size = new Size(172, 20);
			this.lblLoginUsr.TabIndex = 6;
			this.lblLoginUsr.Text = "Username:";
			// 
			// lblLoginPswrd
			// 
			this.lblLoginPswrd.Location = new Point(155, 252);
			this.lblLoginPswrd.Name = "lblLoginPswrd";
			this.lblLoginPswrd.Size = new Size(172, 20);
			this.lblLoginPswrd.TabIndex = 7;
			this.lblLoginPswrd.Text = "Password:";
			// 
			// tbLoginUsr
			// 
			this.tbLoginUsr.Location = new Point(333, 226);
			this.tbLoginUsr.Name = "tbLoginUsr";
			this.tbLoginUsr.Size = new Size(155, 20);
			this.tbLoginUsr.TabIndex = 8;
			// 
			// tbLoginPswrd
			// 
			this.tbLoginPswrd.Location = new Point(333, 252);
			this.tbLoginPswrd.Name = "tbLoginPswrd";
			this.tbLoginPswrd.PasswordChar = '*';
			this.tbLoginPswrd.Size = new Size(155, 20);
			this.tbLoginPswrd.TabIndex = 9;
			// 
			// cbSavePass
			// 
			this.cbSavePass.Location = new Point(333, 278);
			this.cbSavePass.Name = "cbSavePass";
			this.cbSavePass.Size = new Size(155, 20);
			this.cbSavePass.TabIndex = 11;
			this.cbSavePass.Text = "Remember Password?";
			this.cbSavePass.UseVisualStyleBackColor = true;
			// 
			// tboxStatus
			// 
			this.tboxStatus.BackColor = Color.Black;
			this.tboxStatus.BorderStyle = BorderStyle.None;
			this.tboxStatus.ForeColor = Color.White;
			this.tboxStatus.Location = new Point(537, 354);
			this.tboxStatus.Multiline = true;
			this.tboxStatus.Name = "tboxStatus";
			this.tboxStatus.Size = new Size(333, 197);
			this.tboxStatus.TabIndex = 12;
			this.tboxStatus.Text = "Status:";
			// 
			// pbarStatus
			// 
			this.pbarStatus.Location = new Point(155, 600);
			this.pbarStatus.Name = "pbarStatus";
			this.pbarStatus.Size = new Size(715, 23);
			this.pbarStatus.TabIndex = 13;
			this.pbarStatus.Visible = false;
			// 
			// lblStatusBar
			// 
			this.lblStatusBar.Location = new Point(155, 626);
			this.lblStatusBar.Name = "lblStatusBar";
			this.lblStatusBar.Size = new Size(715, 20);
			this.lblStatusBar.TabIndex = 14;
			this.lblStatusBar.Text = "Status:";
			this.lblStatusBar.TextAlign = ContentAlignment.TopCenter;
			this.lblStatusBar.Visible = false;
			// 
			// btnPlay
			// 
			this.btnPlay.Enabled = false;
			this.btnPlay.ForeColor = SystemColors.ControlText;
			this.btnPlay.Location = new Point(474, 649);
			this.btnPlay.Name = "btnPlay";
			this.btnPlay.Size = new Size(75, 23);
			this.btnPlay.TabIndex = 15;
			this.btnPlay.Text = "Play";
			this.btnPlay.UseVisualStyleBackColor = true;
			this.btnPlay.Click += new EventHandler(this.btnPlay_Click);
			// 
			// tbVidHeight
			// 
			this.tbVidHeight.Location = new Point(260, 347);
			this.tbVidHeight.Name = "tbVidHeight";
			this.tbVidHeight.Size = new Size(100, 20);
			this.tbVidHeight.TabIndex = 16;
			// 
			// tbVidWidth
			// 
			this.tbVidWidth.Location = new Point(154, 347);
			this.tbVidWidth.Name = "tbVidWidth";
			this.tbVidWidth.Size = new Size(100, 20);
			this.tbVidWidth.TabIndex = 17;
			// 
			// lblVidHeight
			// 
			this.lblVidHeight.Location = new Point(261, 324);
			this.lblVidHeight.Name = "lblVidHeight";
			this.lblVidHeight.Size = new Size(100, 20);
			this.lblVidHeight.TabIndex = 18;
			this.lblVidHeight.Text = "Height";
			// 
			// lblVidWidth
			// 
			this.lblVidWidth.Location = new Point(155, 324);
			this.lblVidWidth.Name = "lblVidWidth";
			this.lblVidWidth.Size = new Size(100, 20);
			this.lblVidWidth.TabIndex = 19;
			this.lblVidWidth.Text = "Width";
			// 
			// cbWindowed
			// 
			this.cbWindowed.Location = new Point(367, 347);
			this.cbWindowed.Name = "cbWindowed";
			this.cbWindowed.Size = new Size(120, 20);
			this.cbWindowed.TabIndex = 20;
			this.cbWindowed.Text = "Windowed?";
			this.cbWindowed.UseVisualStyleBackColor = true;
			// 
			// lblVidRes
			// 
			this.lblVidRes.Location = new Point(155, 301);
			this.lblVidRes.Name = "lblVidRes";
			this.lblVidRes.Size = new Size(206, 20);
			this.lblVidRes.TabIndex = 21;
			this.lblVidRes.Text = "Video Resolution";
			// 
			// cbDMClient
			// 
			this.cbDMClient.AutoSize = true;
			this.cbDMClient.Location = new Point(155, 542);
			this.cbDMClient.Name = "cbDMClient";
			this.cbDMClient.Size = new Size(78, 17);
			this.cbDMClient.TabIndex = 22;
			this.cbDMClient.Text = "DM Client?";
			this.cbDMClient.UseVisualStyleBackColor = true;
			// 
			// lblServPass
			// 
			this.lblServPass.Location = new Point(155, 492);
			this.lblServPass.Name = "lblServPass";
			this.lblServPass.Size = new Size(205, 20);
			this.lblServPass.TabIndex = 23;
			this.lblServPass.Text = "Server Password";
			// 
			// tbServPass
			// 
			this.tbServPass.Location = new Point(155, 516);
			this.tbServPass.Name = "tbServPass";
			this.tbServPass.PasswordChar = '*';
			this.tbServPass.Size = new Size(205, 20);
			this.tbServPass.TabIndex = 24;
			// 
			// MainFrame
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = SystemColors.ControlText;
			this.BackgroundImage = global::OpenNWNPatcher.Properties.Resources.Background;
			this.ClientSize = new Size(1025, 767);
			this.Controls.Add(this.tbServPass);
			this.Controls.Add(this.lblServPass);
			this.Controls.Add(this.cbDMClient);
			this.Controls.Add(this.lblVidRes);
			this.Controls.Add(this.cbWindowed);
			this.Controls.Add(this.lblVidWidth);
			this.Controls.Add(this.lblVidHeight);
			this.Controls.Add(this.tbVidWidth);
			this.Controls.Add(this.tbVidHeight);
			this.Controls.Add(this.btnPlay);
			this.Controls.Add(this.lblStatusBar);
			this.Controls.Add(this.pbarStatus);
			this.Controls.Add(this.tboxStatus);
			this.Controls.Add(this.cbSavePass);
			this.Controls.Add(this.tbLoginPswrd);
			this.Controls.Add(this.tbLoginUsr);
			this.Controls.Add(this.lblLoginPswrd);
			this.Controls.Add(this.lblLoginUsr);
			this.Controls.Add(this.lblLoginInfo);
			this.Controls.Add(this.cboxServerSel);
			this.Controls.Add(this.btnAddServer);
			this.Controls.Add(this.lblSelServer);
			this.Controls.Add(this.tboxServerInfo);
			this.ForeColor = SystemColors.ControlLight;
			this.Name = "MainFrame";
			this.Text = "Open Neverwinter Nights Patcher";
			this.Load += new EventHandler(this.MainFrame_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
