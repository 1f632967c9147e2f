/*
 * A modal preferences dialog that moves settings between its controls and the native configuration
 * record from Module1.GetConfig(0), which it reads and writes through raw pointers. initControls
 * fills the controls from that record before the dialog is shown, and OK runs acceptControls,
 * which writes them back and calls Module1.SavePreferences. A simulation picked with Choose is
 * stored in the record at once, so Cancel does not undo it. The constructor enables either the
 * serial-number fields or the account and update controls, depending on Module1.showWelcome. The
 * data download and the version check use a WebClient built from the proxy fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace FreefallExp
{
	public partial class Preferences : Form
	{
		private Panel panel1;

		private Button softwareUpdate;

		private Button cancel;

		private Button ok;

		private Panel panel2;

		private TableLayoutPanel tableLayoutPanel1;

		private GroupBox groupBox1;

		private GroupBox groupBox2;

		private GroupBox groupBox3;

		private GroupBox groupBox4;

		private Button btRegister;

		private ComboBox simulation;

		private Button btChoose;

		private ComboBox puResolution;

		private Label label1;

		private CheckBox cbAntialias;

		private TextBox sn4;

		private TextBox sn2;

		private TextBox sn3;

		private TextBox sn1;

		private Label label3;

		private Label label2;

		private Button btImport;

		private Button btUpdate;

		private TextBox password;

		private TextBox username;

		private ComboBox puAnimation;

		private Label label4;

		private CheckBox cbRemember;

		private OpenFileDialog openFileDialog1;

		private GroupBox groupBox5;

		private TextBox proxyHost;

		private Label label5;

		private Label label6;

		private CheckBox btUseProxy;

		private TextBox proxyPort;

		private Button btDetectProxy;

		private Container components;

		private Freefall freefall;

		/// <summary>
		/// Count of serial numbers that RegisterSerial has rejected since this dialog was created.
		/// </summary>
		private int failures;

		/// <summary>
		/// Result of Module1.showWelcome at construction; nonzero selects the registration controls
		/// over the account and update controls.
		/// </summary>
		private int sWelcome;

		public Preferences(Freefall freefall)
		{
			this.freefall = freefall;
			failures = 0;
			// Stays false if any step below throws, so the finally block disposes the partly built
			// form before the exception leaves the constructor.
			bool constructed = false;
			try
			{
				InitializeComponent();
				sWelcome = Module1.showWelcome();
				// Nonzero means only registration is offered: the account fields, TLE import, data
				// update and software update are all disabled.
				if (sWelcome != 0)
				{
					username.Enabled = false;
					password.Enabled = false;
					btImport.Enabled = false;
					btUpdate.Enabled = false;
					cbRemember.Enabled = false;
					softwareUpdate.Enabled = false;
					sn1.Enabled = true;
					sn2.Enabled = true;
					sn3.Enabled = true;
					sn4.Enabled = true;
					btRegister.Enabled = true;
				}
				else
				{
					sn1.Enabled = false;
					sn2.Enabled = false;
					sn3.Enabled = false;
					sn4.Enabled = false;
					btRegister.Enabled = false;
				}
				unsafe
				{
					iConfig* config = Module1.GetConfig(0);
					// The string is read as ANSI bytes up to the first zero byte.
					openFileDialog1.InitialDirectory = new string(config->initialDirectory);
				}
				openFileDialog1.Filter = "Freefall simulations (*.ffs)|*.ffs|All files (*.*)|*.*";
				openFileDialog1.FilterIndex = 0;
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					base.Dispose(disposing: true);
				}
			}
		}

		/// <summary>
		/// Called from Dispose(true); does nothing while components is null.
		/// </summary>
		private void DisposeComponents()
		{
			if (components != null)
			{
				components.Dispose();
			}
		}

		/// <summary>
		/// Creates the controls and applies their texts, positions and sizes from the form's
		/// resources. The five group boxes fill one column of tableLayoutPanel1, rows 0 to 4:
		/// serial number, simulation, display, account and proxy. The item lists of puAnimation
		/// (six entries) and puResolution (five) come from resource strings, and their positions
		/// are the indexes stored in the config.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(Preferences));
			panel1 = new Panel();
			softwareUpdate = new Button();
			cancel = new Button();
			ok = new Button();
			panel2 = new Panel();
			tableLayoutPanel1 = new TableLayoutPanel();
			groupBox5 = new GroupBox();
			btDetectProxy = new Button();
			proxyPort = new TextBox();
			proxyHost = new TextBox();
			label5 = new Label();
			label6 = new Label();
			btUseProxy = new CheckBox();
			groupBox1 = new GroupBox();
			sn4 = new TextBox();
			sn2 = new TextBox();
			sn3 = new TextBox();
			sn1 = new TextBox();
			btRegister = new Button();
			groupBox2 = new GroupBox();
			simulation = new ComboBox();
			btChoose = new Button();
			groupBox3 = new GroupBox();
			puAnimation = new ComboBox();
			label4 = new Label();
			puResolution = new ComboBox();
			label1 = new Label();
			cbAntialias = new CheckBox();
			groupBox4 = new GroupBox();
			cbRemember = new CheckBox();
			btImport = new Button();
			btUpdate = new Button();
			password = new TextBox();
			username = new TextBox();
			label3 = new Label();
			label2 = new Label();
			openFileDialog1 = new OpenFileDialog();
			panel1.SuspendLayout();
			panel2.SuspendLayout();
			tableLayoutPanel1.SuspendLayout();
			groupBox5.SuspendLayout();
			groupBox1.SuspendLayout();
			groupBox2.SuspendLayout();
			groupBox3.SuspendLayout();
			groupBox4.SuspendLayout();
			SuspendLayout();
			panel1.Controls.Add(softwareUpdate);
			panel1.Controls.Add(cancel);
			panel1.Controls.Add(ok);
			componentResourceManager.ApplyResources(panel1, "panel1");
			panel1.Name = "panel1";
			componentResourceManager.ApplyResources(softwareUpdate, "softwareUpdate");
			softwareUpdate.Name = "softwareUpdate";
			softwareUpdate.UseVisualStyleBackColor = true;
			softwareUpdate.Click += new EventHandler(softwareUpdate_Click);
			componentResourceManager.ApplyResources(cancel, "cancel");
			cancel.DialogResult = DialogResult.Cancel;
			cancel.Name = "cancel";
			cancel.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(ok, "ok");
			ok.Name = "ok";
			ok.UseVisualStyleBackColor = true;
			ok.Click += new EventHandler(ok_Click);
			panel2.Controls.Add(tableLayoutPanel1);
			componentResourceManager.ApplyResources(panel2, "panel2");
			panel2.Name = "panel2";
			componentResourceManager.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
			tableLayoutPanel1.Controls.Add(groupBox5, 0, 4);
			tableLayoutPanel1.Controls.Add(groupBox1, 0, 0);
			tableLayoutPanel1.Controls.Add(groupBox2, 0, 1);
			tableLayoutPanel1.Controls.Add(groupBox3, 0, 2);
			tableLayoutPanel1.Controls.Add(groupBox4, 0, 3);
			tableLayoutPanel1.Name = "tableLayoutPanel1";
			groupBox5.Controls.Add(btDetectProxy);
			groupBox5.Controls.Add(proxyPort);
			groupBox5.Controls.Add(proxyHost);
			groupBox5.Controls.Add(label5);
			groupBox5.Controls.Add(label6);
			groupBox5.Controls.Add(btUseProxy);
			componentResourceManager.ApplyResources(groupBox5, "groupBox5");
			groupBox5.Name = "groupBox5";
			groupBox5.TabStop = false;
			componentResourceManager.ApplyResources(btDetectProxy, "btDetectProxy");
			btDetectProxy.Name = "btDetectProxy";
			btDetectProxy.UseVisualStyleBackColor = true;
			btDetectProxy.Click += new EventHandler(btDetectProxy_Click);
			componentResourceManager.ApplyResources(proxyPort, "proxyPort");
			proxyPort.Name = "proxyPort";
			componentResourceManager.ApplyResources(proxyHost, "proxyHost");
			proxyHost.Name = "proxyHost";
			componentResourceManager.ApplyResources(label5, "label5");
			label5.Name = "label5";
			componentResourceManager.ApplyResources(label6, "label6");
			label6.Name = "label6";
			componentResourceManager.ApplyResources(btUseProxy, "btUseProxy");
			btUseProxy.Name = "btUseProxy";
			btUseProxy.UseVisualStyleBackColor = true;
			btUseProxy.CheckedChanged += new EventHandler(btUseProxy_CheckedChanged);
			groupBox1.Controls.Add(sn4);
			groupBox1.Controls.Add(sn2);
			groupBox1.Controls.Add(sn3);
			groupBox1.Controls.Add(sn1);
			groupBox1.Controls.Add(btRegister);
			componentResourceManager.ApplyResources(groupBox1, "groupBox1");
			groupBox1.Name = "groupBox1";
			groupBox1.TabStop = false;
			componentResourceManager.ApplyResources(sn4, "sn4");
			sn4.Name = "sn4";
			componentResourceManager.ApplyResources(sn2, "sn2");
			sn2.Name = "sn2";
			componentResourceManager.ApplyResources(sn3, "sn3");
			sn3.Name = "sn3";
			componentResourceManager.ApplyResources(sn1, "sn1");
			sn1.Name = "sn1";
			componentResourceManager.ApplyResources(btRegister, "btRegister");
			btRegister.Name = "btRegister";
			btRegister.UseVisualStyleBackColor = true;
			btRegister.Click += new EventHandler(btRegister_Click);
			groupBox2.Controls.Add(simulation);
			groupBox2.Controls.Add(btChoose);
			componentResourceManager.ApplyResources(groupBox2, "groupBox2");
			groupBox2.Name = "groupBox2";
			groupBox2.TabStop = false;
			simulation.DropDownStyle = ComboBoxStyle.DropDownList;
			simulation.FormattingEnabled = true;
			componentResourceManager.ApplyResources(simulation, "simulation");
			simulation.Name = "simulation";
			componentResourceManager.ApplyResources(btChoose, "btChoose");
			btChoose.Name = "btChoose";
			btChoose.UseVisualStyleBackColor = true;
			btChoose.Click += new EventHandler(btChoose_Click);
			groupBox3.Controls.Add(puAnimation);
			groupBox3.Controls.Add(label4);
			groupBox3.Controls.Add(puResolution);
			groupBox3.Controls.Add(label1);
			groupBox3.Controls.Add(cbAntialias);
			componentResourceManager.ApplyResources(groupBox3, "groupBox3");
			groupBox3.Name = "groupBox3";
			groupBox3.TabStop = false;
			puAnimation.DropDownStyle = ComboBoxStyle.DropDownList;
			puAnimation.FormattingEnabled = true;
			puAnimation.Items.AddRange(new object[6]
			{
				componentResourceManager.GetString("puAnimation.Items"),
				componentResourceManager.GetString("puAnimation.Items1"),
				componentResourceManager.GetString("puAnimation.Items2"),
				componentResourceManager.GetString("puAnimation.Items3"),
				componentResourceManager.GetString("puAnimation.Items4"),
				componentResourceManager.GetString("puAnimation.Items5")
			});
			componentResourceManager.ApplyResources(puAnimation, "puAnimation");
			puAnimation.Name = "puAnimation";
			componentResourceManager.ApplyResources(label4, "label4");
			label4.Name = "label4";
			puResolution.DropDownStyle = ComboBoxStyle.DropDownList;
			puResolution.FormattingEnabled = true;
			puResolution.Items.AddRange(new object[5]
			{
				componentResourceManager.GetString("puResolution.Items"),
				componentResourceManager.GetString("puResolution.Items1"),
				componentResourceManager.GetString("puResolution.Items2"),
				componentResourceManager.GetString("puResolution.Items3"),
				componentResourceManager.GetString("puResolution.Items4")
			});
			componentResourceManager.ApplyResources(puResolution, "puResolution");
			puResolution.Name = "puResolution";
			componentResourceManager.ApplyResources(label1, "label1");
			label1.Name = "label1";
			componentResourceManager.ApplyResources(cbAntialias, "cbAntialias");
			cbAntialias.Name = "cbAntialias";
			cbAntialias.UseVisualStyleBackColor = true;
			groupBox4.Controls.Add(cbRemember);
			groupBox4.Controls.Add(btImport);
			groupBox4.Controls.Add(btUpdate);
			groupBox4.Controls.Add(password);
			groupBox4.Controls.Add(username);
			groupBox4.Controls.Add(label3);
			groupBox4.Controls.Add(label2);
			componentResourceManager.ApplyResources(groupBox4, "groupBox4");
			groupBox4.Name = "groupBox4";
			groupBox4.TabStop = false;
			componentResourceManager.ApplyResources(cbRemember, "cbRemember");
			cbRemember.Name = "cbRemember";
			cbRemember.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(btImport, "btImport");
			btImport.Name = "btImport";
			btImport.UseVisualStyleBackColor = true;
			btImport.Click += new EventHandler(btImport_Click);
			componentResourceManager.ApplyResources(btUpdate, "btUpdate");
			btUpdate.Name = "btUpdate";
			btUpdate.UseVisualStyleBackColor = true;
			btUpdate.Click += new EventHandler(btUpdate_Click);
			componentResourceManager.ApplyResources(password, "password");
			password.Name = "password";
			componentResourceManager.ApplyResources(username, "username");
			username.Name = "username";
			componentResourceManager.ApplyResources(label3, "label3");
			label3.Name = "label3";
			componentResourceManager.ApplyResources(label2, "label2");
			label2.Name = "label2";
			openFileDialog1.FileName = "openFileDialog1";
			componentResourceManager.ApplyResources(this, "$this");
			base.AutoScaleMode = AutoScaleMode.Font;
			base.Controls.Add(panel2);
			base.Controls.Add(panel1);
			base.Name = "Preferences";
			base.ShowInTaskbar = false;
			panel1.ResumeLayout(false);
			panel2.ResumeLayout(false);
			tableLayoutPanel1.ResumeLayout(false);
			groupBox5.ResumeLayout(false);
			groupBox5.PerformLayout();
			groupBox1.ResumeLayout(false);
			groupBox1.PerformLayout();
			groupBox2.ResumeLayout(false);
			groupBox3.ResumeLayout(false);
			groupBox3.PerformLayout();
			groupBox4.ResumeLayout(false);
			groupBox4.PerformLayout();
			ResumeLayout(false);
		}

		private void btImport_Click(object sender, EventArgs e)
		{
			// Import without a path; btUpdate_Click uses the overload that takes the downloaded
			// file.
			freefall.importTLE();
		}

		private void btChoose_Click(object sender, EventArgs e)
		{
			if (openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				unsafe
				{
					// The path goes into the record immediately, before OK or Cancel, and the ANSI
					// copy is freed once strncpy has copied it.
					sbyte* path = (sbyte*)(void*)Marshal.StringToHGlobalAnsi(openFileDialog1.FileName);
					Module1.strncpy(Module1.GetConfig(0)->startupSimulation, path, 1024u);
					Marshal.FreeHGlobal(new IntPtr(path));
				}
				// Refreshes the combo so it shows the new file name.
				initSimulation();
			}
		}

		private void ok_Click(object sender, EventArgs e)
		{
			acceptControls();
			// Setting DialogResult closes the modal dialog, after the config has been written.
			base.DialogResult = DialogResult.OK;
		}

		private void btUseProxy_CheckedChanged(object sender, EventArgs e)
		{
			// The host and port texts stay as typed either way; only whether they can be edited
			// changes.
			if (btUseProxy.Checked == true)
			{
				proxyHost.Enabled = true;
				proxyPort.Enabled = true;
				btDetectProxy.Enabled = true;
			}
			else
			{
				proxyHost.Enabled = false;
				proxyPort.Enabled = false;
				btDetectProxy.Enabled = false;
			}
		}

		/// <summary>
		/// Every control from the config, before the dialog is shown.
		/// </summary>
		public void initControls()
		{
			sn1.Text = "";
			sn2.Text = "";
			sn3.Text = "";
			sn4.Text = "";
			initSimulation();
			unsafe
			{
				iConfig* config = Module1.GetConfig(0);
				// The stored indexes must fall within the item lists (0 to 4 for resolution, 0 to
				// 5 for animation); SelectedIndex throws ArgumentOutOfRangeException for other
				// values except -1, which clears the selection.
				puResolution.SelectedIndex = config->resolution;
				puAnimation.SelectedIndex = config->animation;
				cbAntialias.Checked = config->antialias != 0;
				username.Text = new string(config->username);
				password.Text = new string(config->password);
				cbRemember.Checked = config->rememberAccount != 0;
				btUseProxy.Checked = config->useProxy != 0;
				proxyHost.Text = new string(config->proxyHost);
				// A stored port of 0 shows as an empty field, while 8080 shows as 8080.
				proxyPort.Text = (config->proxyPort != 0) ? config->proxyPort.ToString() : "";
			}
			// The proxy fields follow the check box also when its state did not change.
			btUseProxy_CheckedChanged(btUseProxy, EventArgs.Empty);
		}

		/// <summary>
		/// The controls back into the config, then the preferences file written. The password is
		/// kept only when it is to be remembered.
		/// </summary>
		private void acceptControls()
		{
			unsafe
			{
				iConfig* config = Module1.GetConfig(0);
				config->resolution = puResolution.SelectedIndex;
				config->animation = puAnimation.SelectedIndex;
				config->antialias = (sbyte)(cbAntialias.Checked ? 1 : 0);
				// copyString limits each field to its buffer: 127 bytes plus a closing zero for
				// the account fields, 255 for the proxy host.
				copyString(config->username, username.Text, 128u);
				copyString(config->password, cbRemember.Checked ? password.Text : "", 128u);
				config->rememberAccount = (sbyte)(cbRemember.Checked ? 1 : 0);
				config->useProxy = (sbyte)(btUseProxy.Checked ? 1 : 0);
				copyString(config->proxyHost, proxyHost.Text, 256u);
				int port;
				// An empty or non-numeric port fails TryParse, which sets port to 0, so the stored
				// port becomes 0 and initControls later shows it blank.
				int.TryParse(proxyPort.Text, out port);
				config->proxyPort = port;
			}
			Module1.SavePreferences(0);
		}

		/// <summary>
		/// strncpy of an unmanaged ANSI copy of the text, leaving room for the closing zero.
		/// </summary>
		private unsafe void copyString(sbyte* dst, string text, uint size)
		{
			// With size 128, at most 127 bytes are copied and byte 127 is set to zero, so a
			// 200-character name is cut to 127 bytes and still ends with a zero.
			sbyte* ptr = (sbyte*)(void*)Marshal.StringToHGlobalAnsi(text);
			Module1.strncpy(dst, ptr, size - 1);
			dst[size - 1] = 0;
			Marshal.FreeHGlobal(new IntPtr(ptr));
		}

		/// <summary>
		/// The simulation combo shows the file name of the startup simulation, or the default one
		/// when none is set.
		/// </summary>
		private void initSimulation()
		{
			string path;
			unsafe
			{
				path = new string(Module1.GetConfig(0)->startupSimulation);
			}
			simulation.Items.Clear();
			// A path whose first byte is zero reads as length 0 and shows the default entry;
			// otherwise only the file name is shown, e.g. C:\Sims\orbit.ffs shows as orbit.ffs.
			if (path.Length == 0)
			{
				simulation.Items.Add("Default simulation");
			}
			else
			{
				simulation.Items.Add(Path.GetFileName(path));
			}
			// The combo always holds exactly one item at this point, so index 0 is valid.
			simulation.SelectedIndex = 0;
		}

		private void btRegister_Click(object sender, EventArgs e)
		{
			// The four parts are joined with dashes, e.g. AB12, CD34, EF56, GH78 gives
			// AB12-CD34-EF56-GH78; empty parts still leave their dashes.
			string serial = sn1.Text + "-" + sn2.Text + "-" + sn3.Text + "-" + sn4.Text;
			int registered;
			unsafe
			{
				sbyte* ptr = (sbyte*)(void*)Marshal.StringToHGlobalAnsi(serial);
				registered = Module1.RegisterSerial(ptr);
				Marshal.FreeHGlobal(new IntPtr(ptr));
			}
			// Zero from RegisterSerial counts as rejection; any other value shows no message.
			if (registered == 0)
			{
				failures++;
				MessageBox.Show(this, "The serial number " + serial + " was not accepted.", "Registration failed");
			}
		}

		/// <summary>
		/// A web client that goes through the proxy of the Proxy box when it is on, else direct.
		/// </summary>
		private WebClient createWebClient()
		{
			WebClient client = new WebClient();
			// A null Proxy makes requests go direct rather than through the system's default
			// proxy.
			client.Proxy = null;
			if (btUseProxy.Checked)
			{
				// int.Parse throws FormatException for an empty or non-numeric port; both callers
				// create the client inside their try blocks, so the error ends up in their failure
				// message.
				client.Proxy = new WebProxy(proxyHost.Text, int.Parse(proxyPort.Text));
			}
			return client;
		}

		/// <summary>
		/// Downloads the satellite data with the account into a temporary file named as on the
		/// server, and imports it as a TLE file.
		/// </summary>
		private void btUpdate_Click(object sender, EventArgs e)
		{
			// A missing DataServer key gives null, and new Uri(null) then throws, which also ends
			// in the failure message.
			string address = ConfigurationManager.AppSettings["DataServer"];
			try
			{
				string folder = Path.Combine(Path.GetTempPath(), "FreefallExp");
				Directory.CreateDirectory(folder);
				// The file name is the last segment of the address path, e.g. an address ending in
				// /data/sats.tle saves to sats.tle in the FreefallExp folder under the temp path.
				string path = Path.Combine(folder, Path.GetFileName(new Uri(address).LocalPath));
				using (WebClient client = createWebClient())
				{
					// Uses the username and password typed into the dialog, not those stored in
					// the config.
					client.Credentials = new NetworkCredential(username.Text, password.Text);
					client.DownloadFile(address, path);
				}
				freefall.importTLE(path);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, "Couldn't download the satellite data from " + address + ":\n\n" + ex.Message, "Update failed");
			}
		}

		/// <summary>
		/// Asks the update server for the newest version and says whether this one is current.
		/// </summary>
		private void softwareUpdate_Click(object sender, EventArgs e)
		{
			string address = ConfigurationManager.AppSettings["UpdateServer"];
			try
			{
				Version newest;
				using (WebClient client = createWebClient())
				{
					newest = new Version(client.DownloadString(address).Trim());
				}
				Version current = Assembly.GetExecutingAssembly().GetName().Version;
				// Versions compare component by component, e.g. 2.1 is newer than 2.0.5.
				if (newest > current)
				{
					MessageBox.Show(this, "A newer version of Freefall (" + newest + ") is available. This is version " + current + ".", "Software Update available");
				}
				else
				{
					MessageBox.Show(this, "This version of Freefall (" + current + ") is current.", "Software Update");
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, "Couldn't reach the update server " + address + ":\n\n" + ex.Message, "Software Update failed");
			}
		}

		/// <summary>
		/// The system's proxy for web addresses goes into the host and port fields.
		/// </summary>
		private void btDetectProxy_Click(object sender, EventArgs e)
		{
			// Any web address serves as the probe; GetProxy returns the address itself when the
			// system would connect directly, which is why equality means no proxy.
			Uri address = new Uri("http://www.example.com/");
			Uri proxy = WebRequest.GetSystemWebProxy().GetProxy(address);
			if (proxy != null && proxy != address)
			{
				proxyHost.Text = proxy.Host;
				proxyPort.Text = proxy.Port.ToString();
			}
			else
			{
				MessageBox.Show(this, "No proxy is set on this computer.", "Proxy");
			}
		}

		/// <summary>
		/// The finally makes base.Dispose(true) run even if DisposeComponents throws, and the
		/// return keeps base.Dispose(false) from also running.
		/// </summary>
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					DisposeComponents();
					return;
				}
				finally
				{
					base.Dispose(disposing: true);
				}
			}
			base.Dispose(disposing: false);
		}
	}
}
