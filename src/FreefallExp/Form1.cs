/*
 * Hosts the main window of the simulator: a menu bar, a toolbar, and a split view whose right
 * panel holds the Freefall view and whose left panel shows one of several side forms, each created
 * on first use. Menu and toolbar handlers read and write the shared native state reached through
 * the pointers from Module1.GetConfig, GetSimulation and GetView. They then call UpdateToolbar,
 * updateTitle or Invalidate so the controls and the view match that state. Side panels are
 * switched by SameContent, which moves the check marks and reports whether the panel is already
 * shown, followed by ReplaceContent, which docks the form. New, Open and Save share openImpl and
 * the modified flag, which drives the title and the save prompt shown before New, Open and
 * closing.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FreefallExp
{
	public partial class Form1 : Form
	{
		private MenuStrip menuStrip1;
		private ToolStripMenuItem fileToolStripMenuItem;
		private ToolStripMenuItem newSimulationToolStripMenuItem;
		private ToolStripMenuItem openSimulationToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem saveSimulationToolStripMenuItem;
		private ToolStripMenuItem saveSimulationAsToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem iconImportToolStripMenuItem;
		private ToolStripMenuItem editToolStripMenuItem;
		private ToolStripMenuItem cutToolStripMenuItem;
		private ToolStripMenuItem copyToolStripMenuItem;
		private ToolStripMenuItem pastToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripMenuItem selectAllToolStripMenuItem;
		private ToolStripMenuItem deselectToolStripMenuItem;
		private ToolStripMenuItem simulationToolStripMenuItem;
		private ToolStripMenuItem simulationSpeedToolStripMenuItem;
		private ToolStripMenuItem realtimeToolStripMenuItem;
		private ToolStripMenuItem xToolStripMenuItem;
		private ToolStripMenuItem xToolStripMenuItem1;
		private ToolStripMenuItem xToolStripMenuItem2;
		private ToolStripMenuItem xToolStripMenuItem3;
		private ToolStripMenuItem xToolStripMenuItem4;
		private ToolStripMenuItem xToolStripMenuItem5;
		private ToolStripMenuItem xToolStripMenuItem6;
		private ToolStripMenuItem xToolStripMenuItem7;
		private ToolStripMenuItem xToolStripMenuItem8;
		private ToolStripMenuItem startSimulationToolStripMenuItem;
		private ToolStripMenuItem stepSimulationToolStripMenuItem;
		private ToolStripMenuItem simulationStepIncrementToolStripMenuItem;
		private ToolStripMenuItem secondToolStripMenuItem;
		private ToolStripMenuItem secondsToolStripMenuItem;
		private ToolStripMenuItem secondsToolStripMenuItem1;
		private ToolStripMenuItem secondsToolStripMenuItem2;
		private ToolStripMenuItem secondsToolStripMenuItem3;
		private ToolStripMenuItem secondsToolStripMenuItem4;
		private ToolStripMenuItem minuteToolStripMenuItem;
		private ToolStripMenuItem minutesToolStripMenuItem;
		private ToolStripMenuItem viewToolStripMenuItem;
		private ToolStripMenuItem transitionSceneToolStripMenuItem;
		private ToolStripMenuItem perspectiveToolStripMenuItem;
		private ToolStripMenuItem earthSurfaceFixedToolStripMenuItem;
		private ToolStripMenuItem earthCenteredInertialToolStripMenuItem;
		private ToolStripMenuItem satelliteToolStripMenuItem;
		private ToolStripMenuItem helpToolStripMenuItem;
		private ToolStripMenuItem aboutFreefallToolStripMenuItem;
		private ToolStripMenuItem onlineHelpToolStripMenuItem;
		private ToolStrip toolbar;
		private SplitContainer splitContainer1;
		private ToolStripSeparator toolStripSeparator7;
		private ToolStripMenuItem exitToolStripMenuItem;
		private Container components;
		private ToolStripButton Play;
		private ToolStripButton Pause;
		private ToolStripSeparator toolStripSeparator8;
		private ToolStripButton Appearance;
		private ToolStripButton Scenes;
		private ToolStripButton Satellites;
		private ToolStripButton Cities;
		private ToolStripButton Info;
		private ToolStripSeparator toolStripSeparator9;
		private ToolStripButton Help;
		private ToolStripComboBox puSpeed;
		private Freefall freefall;
		/// <summary>
		/// Name of the side panel now in the left pane ("Appearance", "Scenes", "Music",
		/// "Satellites", "Cities" or "Info"); SameContent compares against it to tell a repeat
		/// click from a switch.
		/// </summary>
		private string lastContent;
		private FormAppearance formAppearance;
		private FormMusic formMusic;
		private FormScenes formScenes;
		private FormSatellites formSatellites;
		private FormCities formCities;
		private Preferences prefs;
		private Welcome welcome;
		/// <summary>
		/// Toolbar button that carries the check for the current side panel, so SameContent can
		/// uncheck it without visiting every button.
		/// </summary>
		private ToolStripButton lastToolStripButton;
		/// <summary>
		/// Value from Module1.showWelcome; while nonzero, the welcome dialog is shown at startup,
		/// the save prompt is skipped and the import, new and save items of the File menu are
		/// disabled.
		/// </summary>
		private int sWelcome;
		/// <summary>
		/// Nonzero when the simulation has unsaved changes; changed through setModified so the
		/// title follows, and cleared directly by openImpl.
		/// </summary>
		private int modified;
		private ToolStripButton pSurface;
		private ToolStripButton pCenter;
		private ToolStripButton pSatellite;
		private ToolStripMenuItem appearanceToolStripMenuItem;
		private ToolStripMenuItem scenesToolStripMenuItem;
		private ToolStripMenuItem satellitesToolStripMenuItem;
		private ToolStripMenuItem citiesToolStripMenuItem;
		private ToolStripMenuItem infoToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator10;
		private ToolStripMenuItem preferencesToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator4;
		private ToolStripSeparator toolStripSeparator5;
		private OpenFileDialog openFileDialog1;
		private SaveFileDialog saveFileDialog1;
		private ToolStripButton Music;
		private ToolStripMenuItem musicToolStripMenuItem;
		private ToolStripMenuItem tLEImportToolStripMenuItem;
		private FormInfo formInfo;

		/// <summary>
		/// Builds the Freefall view before InitializeComponent so it can be docked into the split
		/// container right after, and sets WindowState before InitializeComponent so a saved size
		/// of 0 by 0 opens maximized. If any step throws, the partly built form is disposed and the
		/// exception is passed on.
		/// </summary>
		public unsafe Form1()
		{
			try
			{
				this.formAppearance = null;
				this.formScenes = null;
				this.formMusic = null;
				this.formSatellites = null;
				this.formCities = null;
				this.freefall = new Freefall(this);
				this.formInfo = new FormInfo(this.freefall);
				this.freefall.Dock = DockStyle.Fill;
				this.modified = 0;
				// Index 0 is the only configuration, simulation and view instance used anywhere in
				// this form.
				iConfig* config = Module1.GetConfig(0);
				int windowWidth = config->windowWidth;
				int windowHeight = config->windowHeight;
				int maximized = 0;
				if (windowWidth == 0 && windowHeight == 0)
				{
					this.WindowState = FormWindowState.Maximized;
					maximized = 1;
				}
				// Designer layout; the explicit size and centering below only apply when the
				// window is not maximized.
				this.InitializeComponent();
				if (maximized == 0)
				{
					this.Size = new Size(windowWidth, windowHeight);
					this.StartPosition = FormStartPosition.CenterScreen;
				}
				this.splitContainer1.Panel2.Controls.Add(this.freefall);
				this.splitContainer1.Panel2.ResumeLayout(false);
				// These entries must stay in the same order as the speed menu's items (Tags 1, 2,
				// 5 … 1000), since UpdateToolbar and puSpeed_SelectedIndexChanged map between them
				// by index.
				this.puSpeed.Items.Add("Real-time");
				this.puSpeed.Items.Add("2x");
				this.puSpeed.Items.Add("5x");
				this.puSpeed.Items.Add("10x");
				this.puSpeed.Items.Add("20x");
				this.puSpeed.Items.Add("50x");
				this.puSpeed.Items.Add("100x");
				this.puSpeed.Items.Add("200x");
				this.puSpeed.Items.Add("500x");
				this.puSpeed.Items.Add("1000x");
				this.formAppearance = new FormAppearance(this.freefall);
				this.formAppearance.UpdateAppearance();
				this.sWelcome = Module1.showWelcome();
				// ReplaceContent is called directly instead of through Appearance_Click, because
				// SameContent would otherwise have to run first; lastContent and the check marks
				// are then set by hand to match.
				this.ReplaceContent(this.formAppearance);
				this.lastContent = "Appearance";
				this.appearanceToolStripMenuItem.CheckState = CheckState.Checked;
				this.Appearance.CheckState = CheckState.Checked;
				this.Appearance.Checked = true;
				this.lastToolStripButton = this.Appearance;
				this.updateTitle();
				// Setting puSpeed.SelectedIndex here raises puSpeed_SelectedIndexChanged, which
				// applies the configured speed once more; its nested UpdateToolbar sets the same
				// index again, which raises no further event.
				this.UpdateToolbar();
				// The configured directory is a NUL-terminated byte string in native memory,
				// copied into a managed string for both dialogs.
				sbyte* initialDirectory = config->initialDirectory;
				this.openFileDialog1.InitialDirectory = new string(initialDirectory);
				this.openFileDialog1.Filter = "Freefall simulations (*.ffs)|*.ffs|All files (*.*)|*.*";
				this.openFileDialog1.FilterIndex = 0;
				this.saveFileDialog1.InitialDirectory = new string(initialDirectory);
				this.saveFileDialog1.DefaultExt = "ffs";
				this.saveFileDialog1.AddExtension = true;
				this.saveFileDialog1.Filter = "Freefall simulations (*.ffs)|*.ffs|All files (*.*)|*.*";
				this.saveFileDialog1.FilterIndex = 0;
			}
			catch (Exception)
			{
				base.Dispose(true);
				throw;
			}
		}

		/// <summary>
		/// Shows "Freefall" when no simulation path is set, otherwise "Freefall - " plus the part
		/// after the last backslash and a "[modified]" suffix while modified is nonzero. For
		/// "C:\sims\orbit.ffs" the loop ends with lastBackslash at 7, so the title shows
		/// "orbit.ffs"; with no backslash lastBackslash stays -1 and the whole string is used.
		/// </summary>
		public unsafe void updateTitle()
		{
			sbyte* path = Module1.GetConfig(0)->simulationPath;
			if (*path == 0)
			{
				this.Text = "Freefall";
				return;
			}
			int lastBackslash = -1;
			int i = 0;
			sbyte c;
			do
			{
				c = path[i];
				if (c == '\\')
				{
					lastBackslash = i;
				}
				i++;
			}
			while (c != 0);
			string fileName = new string(path + lastBackslash + 1);
			if (this.modified != 0)
			{
				this.Text = "Freefall - " + fileName + " [modified]";
				return;
			}
			this.Text = "Freefall - " + fileName;
		}

		/// <summary>
		/// Updates the title only when the flag actually changes, so repeated calls with the same
		/// value cost nothing.
		/// </summary>
		public void setModified(int m)
		{
			int previous = this.modified;
			this.modified = m;
			if (m != previous)
			{
				this.updateTitle();
			}
		}

		/// <summary>
		/// Offers only Yes or No, so closing, New or Open always goes on afterwards; a Yes with no
		/// saved path leads to Save As, and cancelling that dialog saves nothing.
		/// </summary>
		public void promptSaveIfModified()
		{
			if (this.modified != 0 && this.sWelcome == 0 && MessageBox.Show(this, "The current simulation has been modified.  Would you like to save the changes before continuing?", "Save Modifications?", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				this.saveSimulationToolStripMenuItem_Click(null, null);
			}
		}

		private void DisposeComponents()
		{
			if (this.components != null)
			{
				this.components.Dispose();
			}
		}

		/// <summary>
		/// Builds the menus and toolbar and wires their events. The speed, step-increment and
		/// perspective items carry their numeric value as a Tag string, which the DropDownOpening,
		/// DropDownItemClicked and UpdateToolbar code parses with Convert.ToInt32, so new items
		/// there need such a Tag. Perspective Tags (surface 2, centered 0, satellite 1) match the
		/// values the pSurface, pCenter and pSatellite buttons pass to setPerspective.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(Form1));
			this.menuStrip1 = new MenuStrip();
			this.fileToolStripMenuItem = new ToolStripMenuItem();
			this.preferencesToolStripMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator4 = new ToolStripSeparator();
			this.newSimulationToolStripMenuItem = new ToolStripMenuItem();
			this.openSimulationToolStripMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.saveSimulationToolStripMenuItem = new ToolStripMenuItem();
			this.saveSimulationAsToolStripMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator2 = new ToolStripSeparator();
			this.tLEImportToolStripMenuItem = new ToolStripMenuItem();
			this.iconImportToolStripMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator7 = new ToolStripSeparator();
			this.exitToolStripMenuItem = new ToolStripMenuItem();
			this.editToolStripMenuItem = new ToolStripMenuItem();
			this.cutToolStripMenuItem = new ToolStripMenuItem();
			this.copyToolStripMenuItem = new ToolStripMenuItem();
			this.pastToolStripMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator3 = new ToolStripSeparator();
			this.selectAllToolStripMenuItem = new ToolStripMenuItem();
			this.deselectToolStripMenuItem = new ToolStripMenuItem();
			this.simulationToolStripMenuItem = new ToolStripMenuItem();
			this.startSimulationToolStripMenuItem = new ToolStripMenuItem();
			this.simulationSpeedToolStripMenuItem = new ToolStripMenuItem();
			this.realtimeToolStripMenuItem = new ToolStripMenuItem();
			this.xToolStripMenuItem = new ToolStripMenuItem();
			this.xToolStripMenuItem1 = new ToolStripMenuItem();
			this.xToolStripMenuItem2 = new ToolStripMenuItem();
			this.xToolStripMenuItem3 = new ToolStripMenuItem();
			this.xToolStripMenuItem4 = new ToolStripMenuItem();
			this.xToolStripMenuItem5 = new ToolStripMenuItem();
			this.xToolStripMenuItem6 = new ToolStripMenuItem();
			this.xToolStripMenuItem7 = new ToolStripMenuItem();
			this.xToolStripMenuItem8 = new ToolStripMenuItem();
			this.stepSimulationToolStripMenuItem = new ToolStripMenuItem();
			this.simulationStepIncrementToolStripMenuItem = new ToolStripMenuItem();
			this.secondToolStripMenuItem = new ToolStripMenuItem();
			this.secondsToolStripMenuItem = new ToolStripMenuItem();
			this.secondsToolStripMenuItem1 = new ToolStripMenuItem();
			this.secondsToolStripMenuItem2 = new ToolStripMenuItem();
			this.secondsToolStripMenuItem3 = new ToolStripMenuItem();
			this.secondsToolStripMenuItem4 = new ToolStripMenuItem();
			this.minuteToolStripMenuItem = new ToolStripMenuItem();
			this.minutesToolStripMenuItem = new ToolStripMenuItem();
			this.viewToolStripMenuItem = new ToolStripMenuItem();
			this.appearanceToolStripMenuItem = new ToolStripMenuItem();
			this.scenesToolStripMenuItem = new ToolStripMenuItem();
			this.musicToolStripMenuItem = new ToolStripMenuItem();
			this.satellitesToolStripMenuItem = new ToolStripMenuItem();
			this.citiesToolStripMenuItem = new ToolStripMenuItem();
			this.infoToolStripMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator10 = new ToolStripSeparator();
			this.transitionSceneToolStripMenuItem = new ToolStripMenuItem();
			this.perspectiveToolStripMenuItem = new ToolStripMenuItem();
			this.earthSurfaceFixedToolStripMenuItem = new ToolStripMenuItem();
			this.earthCenteredInertialToolStripMenuItem = new ToolStripMenuItem();
			this.satelliteToolStripMenuItem = new ToolStripMenuItem();
			this.helpToolStripMenuItem = new ToolStripMenuItem();
			this.aboutFreefallToolStripMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator5 = new ToolStripSeparator();
			this.onlineHelpToolStripMenuItem = new ToolStripMenuItem();
			this.toolbar = new ToolStrip();
			this.Play = new ToolStripButton();
			this.Pause = new ToolStripButton();
			this.toolStripSeparator8 = new ToolStripSeparator();
			this.Appearance = new ToolStripButton();
			this.Scenes = new ToolStripButton();
			this.Music = new ToolStripButton();
			this.Satellites = new ToolStripButton();
			this.Cities = new ToolStripButton();
			this.Info = new ToolStripButton();
			this.toolStripSeparator9 = new ToolStripSeparator();
			this.Help = new ToolStripButton();
			this.puSpeed = new ToolStripComboBox();
			this.pSurface = new ToolStripButton();
			this.pCenter = new ToolStripButton();
			this.pSatellite = new ToolStripButton();
			this.splitContainer1 = new SplitContainer();
			this.openFileDialog1 = new OpenFileDialog();
			this.saveFileDialog1 = new SaveFileDialog();
			this.menuStrip1.SuspendLayout();
			this.toolbar.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			this.menuStrip1.Items.AddRange(new ToolStripItem[]
			{
				this.fileToolStripMenuItem,
				this.editToolStripMenuItem,
				this.simulationToolStripMenuItem,
				this.viewToolStripMenuItem,
				this.helpToolStripMenuItem
			});
			componentResourceManager.ApplyResources(this.menuStrip1, "menuStrip1");
			this.menuStrip1.Name = "menuStrip1";
			this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
			{
				this.preferencesToolStripMenuItem,
				this.toolStripSeparator4,
				this.newSimulationToolStripMenuItem,
				this.openSimulationToolStripMenuItem,
				this.toolStripSeparator1,
				this.saveSimulationToolStripMenuItem,
				this.saveSimulationAsToolStripMenuItem,
				this.toolStripSeparator2,
				this.tLEImportToolStripMenuItem,
				this.iconImportToolStripMenuItem,
				this.toolStripSeparator7,
				this.exitToolStripMenuItem
			});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			componentResourceManager.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
			this.fileToolStripMenuItem.DropDownOpening += this.fileToolStripMenuItem_DropDownOpening;
			this.fileToolStripMenuItem.Click += this.fileToolStripMenuItem_Click;
			this.preferencesToolStripMenuItem.Name = "preferencesToolStripMenuItem";
			componentResourceManager.ApplyResources(this.preferencesToolStripMenuItem, "preferencesToolStripMenuItem");
			this.preferencesToolStripMenuItem.Click += this.preferencesToolStripMenuItem_Click;
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			componentResourceManager.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
			this.newSimulationToolStripMenuItem.Name = "newSimulationToolStripMenuItem";
			componentResourceManager.ApplyResources(this.newSimulationToolStripMenuItem, "newSimulationToolStripMenuItem");
			this.newSimulationToolStripMenuItem.Click += this.newSimulationToolStripMenuItem_Click;
			this.openSimulationToolStripMenuItem.Name = "openSimulationToolStripMenuItem";
			componentResourceManager.ApplyResources(this.openSimulationToolStripMenuItem, "openSimulationToolStripMenuItem");
			this.openSimulationToolStripMenuItem.Click += this.openSimulationToolStripMenuItem_Click;
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			componentResourceManager.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			this.saveSimulationToolStripMenuItem.Name = "saveSimulationToolStripMenuItem";
			componentResourceManager.ApplyResources(this.saveSimulationToolStripMenuItem, "saveSimulationToolStripMenuItem");
			this.saveSimulationToolStripMenuItem.Click += this.saveSimulationToolStripMenuItem_Click;
			this.saveSimulationAsToolStripMenuItem.Name = "saveSimulationAsToolStripMenuItem";
			componentResourceManager.ApplyResources(this.saveSimulationAsToolStripMenuItem, "saveSimulationAsToolStripMenuItem");
			this.saveSimulationAsToolStripMenuItem.Click += this.saveSimulationAsToolStripMenuItem_Click;
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			componentResourceManager.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			this.tLEImportToolStripMenuItem.Name = "tLEImportToolStripMenuItem";
			componentResourceManager.ApplyResources(this.tLEImportToolStripMenuItem, "tLEImportToolStripMenuItem");
			this.tLEImportToolStripMenuItem.Click += this.tLEImportToolStripMenuItem_Click;
			this.iconImportToolStripMenuItem.Name = "iconImportToolStripMenuItem";
			componentResourceManager.ApplyResources(this.iconImportToolStripMenuItem, "iconImportToolStripMenuItem");
			this.iconImportToolStripMenuItem.Click += this.iconImportToolStripMenuItem_Click;
			this.toolStripSeparator7.Name = "toolStripSeparator7";
			componentResourceManager.ApplyResources(this.toolStripSeparator7, "toolStripSeparator7");
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			componentResourceManager.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
			this.exitToolStripMenuItem.Click += this.exitToolStripMenuItem_Click;
			this.editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
			{
				this.cutToolStripMenuItem,
				this.copyToolStripMenuItem,
				this.pastToolStripMenuItem,
				this.toolStripSeparator3,
				this.selectAllToolStripMenuItem,
				this.deselectToolStripMenuItem
			});
			this.editToolStripMenuItem.Name = "editToolStripMenuItem";
			componentResourceManager.ApplyResources(this.editToolStripMenuItem, "editToolStripMenuItem");
			componentResourceManager.ApplyResources(this.cutToolStripMenuItem, "cutToolStripMenuItem");
			this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
			componentResourceManager.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
			this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			componentResourceManager.ApplyResources(this.pastToolStripMenuItem, "pastToolStripMenuItem");
			this.pastToolStripMenuItem.Name = "pastToolStripMenuItem";
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			componentResourceManager.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
			this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
			componentResourceManager.ApplyResources(this.selectAllToolStripMenuItem, "selectAllToolStripMenuItem");
			this.selectAllToolStripMenuItem.Click += this.selectAllToolStripMenuItem_Click;
			this.deselectToolStripMenuItem.Name = "deselectToolStripMenuItem";
			componentResourceManager.ApplyResources(this.deselectToolStripMenuItem, "deselectToolStripMenuItem");
			this.deselectToolStripMenuItem.Click += this.deselectToolStripMenuItem_Click;
			this.simulationToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
			{
				this.startSimulationToolStripMenuItem,
				this.simulationSpeedToolStripMenuItem,
				this.stepSimulationToolStripMenuItem,
				this.simulationStepIncrementToolStripMenuItem
			});
			this.simulationToolStripMenuItem.Name = "simulationToolStripMenuItem";
			componentResourceManager.ApplyResources(this.simulationToolStripMenuItem, "simulationToolStripMenuItem");
			this.startSimulationToolStripMenuItem.Name = "startSimulationToolStripMenuItem";
			componentResourceManager.ApplyResources(this.startSimulationToolStripMenuItem, "startSimulationToolStripMenuItem");
			this.startSimulationToolStripMenuItem.Click += this.startSimulationToolStripMenuItem_Click;
			this.simulationSpeedToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
			{
				this.realtimeToolStripMenuItem,
				this.xToolStripMenuItem,
				this.xToolStripMenuItem1,
				this.xToolStripMenuItem2,
				this.xToolStripMenuItem3,
				this.xToolStripMenuItem4,
				this.xToolStripMenuItem5,
				this.xToolStripMenuItem6,
				this.xToolStripMenuItem7,
				this.xToolStripMenuItem8
			});
			this.simulationSpeedToolStripMenuItem.Name = "simulationSpeedToolStripMenuItem";
			componentResourceManager.ApplyResources(this.simulationSpeedToolStripMenuItem, "simulationSpeedToolStripMenuItem");
			this.simulationSpeedToolStripMenuItem.DropDownOpening += this.simulationSpeedToolStripMenuItem_DropDownOpening;
			this.simulationSpeedToolStripMenuItem.DropDownItemClicked += this.simulationSpeedToolStripMenuItem_DropDownItemClicked;
			this.realtimeToolStripMenuItem.Name = "realtimeToolStripMenuItem";
			componentResourceManager.ApplyResources(this.realtimeToolStripMenuItem, "realtimeToolStripMenuItem");
			this.realtimeToolStripMenuItem.Tag = "1";
			this.xToolStripMenuItem.Name = "xToolStripMenuItem";
			componentResourceManager.ApplyResources(this.xToolStripMenuItem, "xToolStripMenuItem");
			this.xToolStripMenuItem.Tag = "2";
			this.xToolStripMenuItem1.Name = "xToolStripMenuItem1";
			componentResourceManager.ApplyResources(this.xToolStripMenuItem1, "xToolStripMenuItem1");
			this.xToolStripMenuItem1.Tag = "5";
			this.xToolStripMenuItem2.Name = "xToolStripMenuItem2";
			componentResourceManager.ApplyResources(this.xToolStripMenuItem2, "xToolStripMenuItem2");
			this.xToolStripMenuItem2.Tag = "10";
			this.xToolStripMenuItem3.Name = "xToolStripMenuItem3";
			componentResourceManager.ApplyResources(this.xToolStripMenuItem3, "xToolStripMenuItem3");
			this.xToolStripMenuItem3.Tag = "20";
			this.xToolStripMenuItem4.Name = "xToolStripMenuItem4";
			componentResourceManager.ApplyResources(this.xToolStripMenuItem4, "xToolStripMenuItem4");
			this.xToolStripMenuItem4.Tag = "50";
			this.xToolStripMenuItem5.Name = "xToolStripMenuItem5";
			componentResourceManager.ApplyResources(this.xToolStripMenuItem5, "xToolStripMenuItem5");
			this.xToolStripMenuItem5.Tag = "100";
			this.xToolStripMenuItem6.Name = "xToolStripMenuItem6";
			componentResourceManager.ApplyResources(this.xToolStripMenuItem6, "xToolStripMenuItem6");
			this.xToolStripMenuItem6.Tag = "200";
			this.xToolStripMenuItem7.Name = "xToolStripMenuItem7";
			componentResourceManager.ApplyResources(this.xToolStripMenuItem7, "xToolStripMenuItem7");
			this.xToolStripMenuItem7.Tag = "500";
			this.xToolStripMenuItem8.Name = "xToolStripMenuItem8";
			componentResourceManager.ApplyResources(this.xToolStripMenuItem8, "xToolStripMenuItem8");
			this.xToolStripMenuItem8.Tag = "1000";
			this.stepSimulationToolStripMenuItem.Name = "stepSimulationToolStripMenuItem";
			componentResourceManager.ApplyResources(this.stepSimulationToolStripMenuItem, "stepSimulationToolStripMenuItem");
			this.stepSimulationToolStripMenuItem.Click += this.stepSimulationToolStripMenuItem_Click;
			this.simulationStepIncrementToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
			{
				this.secondToolStripMenuItem,
				this.secondsToolStripMenuItem,
				this.secondsToolStripMenuItem1,
				this.secondsToolStripMenuItem2,
				this.secondsToolStripMenuItem3,
				this.secondsToolStripMenuItem4,
				this.minuteToolStripMenuItem,
				this.minutesToolStripMenuItem
			});
			this.simulationStepIncrementToolStripMenuItem.Name = "simulationStepIncrementToolStripMenuItem";
			componentResourceManager.ApplyResources(this.simulationStepIncrementToolStripMenuItem, "simulationStepIncrementToolStripMenuItem");
			this.simulationStepIncrementToolStripMenuItem.DropDownOpening += this.simulationStepIncrementToolStripMenuItem_DropDownOpening;
			this.simulationStepIncrementToolStripMenuItem.DropDownItemClicked += this.simulationStepIncrementToolStripMenuItem_DropDownItemClicked;
			this.secondToolStripMenuItem.Name = "secondToolStripMenuItem";
			componentResourceManager.ApplyResources(this.secondToolStripMenuItem, "secondToolStripMenuItem");
			this.secondToolStripMenuItem.Tag = "1";
			this.secondsToolStripMenuItem.Name = "secondsToolStripMenuItem";
			componentResourceManager.ApplyResources(this.secondsToolStripMenuItem, "secondsToolStripMenuItem");
			this.secondsToolStripMenuItem.Tag = "2";
			this.secondsToolStripMenuItem1.Name = "secondsToolStripMenuItem1";
			componentResourceManager.ApplyResources(this.secondsToolStripMenuItem1, "secondsToolStripMenuItem1");
			this.secondsToolStripMenuItem1.Tag = "5";
			this.secondsToolStripMenuItem2.Name = "secondsToolStripMenuItem2";
			componentResourceManager.ApplyResources(this.secondsToolStripMenuItem2, "secondsToolStripMenuItem2");
			this.secondsToolStripMenuItem2.Tag = "10";
			this.secondsToolStripMenuItem3.Name = "secondsToolStripMenuItem3";
			componentResourceManager.ApplyResources(this.secondsToolStripMenuItem3, "secondsToolStripMenuItem3");
			this.secondsToolStripMenuItem3.Tag = "15";
			this.secondsToolStripMenuItem4.Name = "secondsToolStripMenuItem4";
			componentResourceManager.ApplyResources(this.secondsToolStripMenuItem4, "secondsToolStripMenuItem4");
			this.secondsToolStripMenuItem4.Tag = "30";
			this.minuteToolStripMenuItem.Name = "minuteToolStripMenuItem";
			componentResourceManager.ApplyResources(this.minuteToolStripMenuItem, "minuteToolStripMenuItem");
			this.minuteToolStripMenuItem.Tag = "60";
			this.minutesToolStripMenuItem.Name = "minutesToolStripMenuItem";
			componentResourceManager.ApplyResources(this.minutesToolStripMenuItem, "minutesToolStripMenuItem");
			this.minutesToolStripMenuItem.Tag = "120";
			this.viewToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
			{
				this.appearanceToolStripMenuItem,
				this.scenesToolStripMenuItem,
				this.musicToolStripMenuItem,
				this.satellitesToolStripMenuItem,
				this.citiesToolStripMenuItem,
				this.infoToolStripMenuItem,
				this.toolStripSeparator10,
				this.transitionSceneToolStripMenuItem,
				this.perspectiveToolStripMenuItem
			});
			this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
			componentResourceManager.ApplyResources(this.viewToolStripMenuItem, "viewToolStripMenuItem");
			this.appearanceToolStripMenuItem.Name = "appearanceToolStripMenuItem";
			componentResourceManager.ApplyResources(this.appearanceToolStripMenuItem, "appearanceToolStripMenuItem");
			this.appearanceToolStripMenuItem.Click += this.Appearance_Click;
			this.scenesToolStripMenuItem.Name = "scenesToolStripMenuItem";
			componentResourceManager.ApplyResources(this.scenesToolStripMenuItem, "scenesToolStripMenuItem");
			this.scenesToolStripMenuItem.Click += this.Scenes_Click;
			this.musicToolStripMenuItem.Name = "musicToolStripMenuItem";
			componentResourceManager.ApplyResources(this.musicToolStripMenuItem, "musicToolStripMenuItem");
			this.musicToolStripMenuItem.Click += this.Music_Click;
			this.satellitesToolStripMenuItem.Name = "satellitesToolStripMenuItem";
			componentResourceManager.ApplyResources(this.satellitesToolStripMenuItem, "satellitesToolStripMenuItem");
			this.satellitesToolStripMenuItem.Click += this.Satellites_Click;
			this.citiesToolStripMenuItem.Name = "citiesToolStripMenuItem";
			componentResourceManager.ApplyResources(this.citiesToolStripMenuItem, "citiesToolStripMenuItem");
			this.citiesToolStripMenuItem.Click += this.Cities_Click;
			this.infoToolStripMenuItem.Name = "infoToolStripMenuItem";
			componentResourceManager.ApplyResources(this.infoToolStripMenuItem, "infoToolStripMenuItem");
			this.infoToolStripMenuItem.Click += this.Info_Click;
			this.toolStripSeparator10.Name = "toolStripSeparator10";
			componentResourceManager.ApplyResources(this.toolStripSeparator10, "toolStripSeparator10");
			this.transitionSceneToolStripMenuItem.Name = "transitionSceneToolStripMenuItem";
			componentResourceManager.ApplyResources(this.transitionSceneToolStripMenuItem, "transitionSceneToolStripMenuItem");
			this.transitionSceneToolStripMenuItem.Click += this.transitionSceneToolStripMenuItem_Click;
			this.perspectiveToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
			{
				this.earthSurfaceFixedToolStripMenuItem,
				this.earthCenteredInertialToolStripMenuItem,
				this.satelliteToolStripMenuItem
			});
			this.perspectiveToolStripMenuItem.Name = "perspectiveToolStripMenuItem";
			componentResourceManager.ApplyResources(this.perspectiveToolStripMenuItem, "perspectiveToolStripMenuItem");
			this.perspectiveToolStripMenuItem.DropDownOpening += this.perspectiveToolStripMenuItem_DropDownOpening;
			this.perspectiveToolStripMenuItem.DropDownItemClicked += this.perspectiveToolStripMenuItem_DropDownItemClicked;
			this.earthSurfaceFixedToolStripMenuItem.Name = "earthSurfaceFixedToolStripMenuItem";
			componentResourceManager.ApplyResources(this.earthSurfaceFixedToolStripMenuItem, "earthSurfaceFixedToolStripMenuItem");
			this.earthSurfaceFixedToolStripMenuItem.Tag = "2";
			this.earthCenteredInertialToolStripMenuItem.Name = "earthCenteredInertialToolStripMenuItem";
			componentResourceManager.ApplyResources(this.earthCenteredInertialToolStripMenuItem, "earthCenteredInertialToolStripMenuItem");
			this.earthCenteredInertialToolStripMenuItem.Tag = "0";
			this.satelliteToolStripMenuItem.Name = "satelliteToolStripMenuItem";
			componentResourceManager.ApplyResources(this.satelliteToolStripMenuItem, "satelliteToolStripMenuItem");
			this.satelliteToolStripMenuItem.Tag = "1";
			this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
			{
				this.aboutFreefallToolStripMenuItem,
				this.toolStripSeparator5,
				this.onlineHelpToolStripMenuItem
			});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			componentResourceManager.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
			this.aboutFreefallToolStripMenuItem.Name = "aboutFreefallToolStripMenuItem";
			componentResourceManager.ApplyResources(this.aboutFreefallToolStripMenuItem, "aboutFreefallToolStripMenuItem");
			this.aboutFreefallToolStripMenuItem.Click += this.aboutFreefallToolStripMenuItem_Click;
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			componentResourceManager.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
			this.onlineHelpToolStripMenuItem.Name = "onlineHelpToolStripMenuItem";
			componentResourceManager.ApplyResources(this.onlineHelpToolStripMenuItem, "onlineHelpToolStripMenuItem");
			this.onlineHelpToolStripMenuItem.Click += this.Help_Click;
			this.toolbar.ImageScalingSize = new Size(24, 24);
			this.toolbar.Items.AddRange(new ToolStripItem[]
			{
				this.Play,
				this.Pause,
				this.toolStripSeparator8,
				this.Appearance,
				this.Scenes,
				this.Music,
				this.Satellites,
				this.Cities,
				this.Info,
				this.toolStripSeparator9,
				this.Help,
				this.puSpeed,
				this.pSurface,
				this.pCenter,
				this.pSatellite
			});
			componentResourceManager.ApplyResources(this.toolbar, "toolbar");
			this.toolbar.Name = "toolbar";
			this.Play.DisplayStyle = ToolStripItemDisplayStyle.Image;
			componentResourceManager.ApplyResources(this.Play, "Play");
			this.Play.Margin = new Padding(1, 1, 1, 2);
			this.Play.Name = "Play";
			this.Play.Click += this.Play_Click;
			this.Pause.DisplayStyle = ToolStripItemDisplayStyle.Image;
			componentResourceManager.ApplyResources(this.Pause, "Pause");
			this.Pause.Margin = new Padding(1, 1, 1, 2);
			this.Pause.Name = "Pause";
			this.Pause.Click += this.Pause_Click;
			this.toolStripSeparator8.Name = "toolStripSeparator8";
			componentResourceManager.ApplyResources(this.toolStripSeparator8, "toolStripSeparator8");
			this.Appearance.DisplayStyle = ToolStripItemDisplayStyle.Image;
			componentResourceManager.ApplyResources(this.Appearance, "Appearance");
			this.Appearance.Margin = new Padding(1, 1, 1, 2);
			this.Appearance.Name = "Appearance";
			this.Appearance.Click += this.Appearance_Click;
			this.Scenes.DisplayStyle = ToolStripItemDisplayStyle.Image;
			componentResourceManager.ApplyResources(this.Scenes, "Scenes");
			this.Scenes.Margin = new Padding(1, 1, 1, 2);
			this.Scenes.Name = "Scenes";
			this.Scenes.Click += this.Scenes_Click;
			this.Music.DisplayStyle = ToolStripItemDisplayStyle.Image;
			componentResourceManager.ApplyResources(this.Music, "Music");
			this.Music.Name = "Music";
			this.Music.Click += this.Music_Click;
			this.Satellites.DisplayStyle = ToolStripItemDisplayStyle.Image;
			componentResourceManager.ApplyResources(this.Satellites, "Satellites");
			this.Satellites.Margin = new Padding(1, 1, 1, 2);
			this.Satellites.Name = "Satellites";
			this.Satellites.Click += this.Satellites_Click;
			this.Cities.DisplayStyle = ToolStripItemDisplayStyle.Image;
			componentResourceManager.ApplyResources(this.Cities, "Cities");
			this.Cities.Margin = new Padding(1, 1, 1, 2);
			this.Cities.Name = "Cities";
			this.Cities.Click += this.Cities_Click;
			this.Info.DisplayStyle = ToolStripItemDisplayStyle.Image;
			componentResourceManager.ApplyResources(this.Info, "Info");
			this.Info.Margin = new Padding(1, 1, 1, 2);
			this.Info.Name = "Info";
			this.Info.Click += this.Info_Click;
			this.toolStripSeparator9.Name = "toolStripSeparator9";
			componentResourceManager.ApplyResources(this.toolStripSeparator9, "toolStripSeparator9");
			this.Help.Alignment = ToolStripItemAlignment.Right;
			this.Help.DisplayStyle = ToolStripItemDisplayStyle.Image;
			componentResourceManager.ApplyResources(this.Help, "Help");
			this.Help.Margin = new Padding(1, 1, 1, 2);
			this.Help.Name = "Help";
			this.Help.Click += this.Help_Click;
			componentResourceManager.ApplyResources(this.puSpeed, "puSpeed");
			this.puSpeed.DropDownStyle = ComboBoxStyle.DropDownList;
			this.puSpeed.Margin = new Padding(6, 0, 1, 0);
			this.puSpeed.Name = "puSpeed";
			this.puSpeed.SelectedIndexChanged += this.puSpeed_SelectedIndexChanged;
			this.pSurface.DisplayStyle = ToolStripItemDisplayStyle.Image;
			componentResourceManager.ApplyResources(this.pSurface, "pSurface");
			this.pSurface.Name = "pSurface";
			this.pSurface.Click += this.pSurface_Click;
			this.pCenter.DisplayStyle = ToolStripItemDisplayStyle.Image;
			componentResourceManager.ApplyResources(this.pCenter, "pCenter");
			this.pCenter.Name = "pCenter";
			this.pCenter.Click += this.pCenter_Click;
			this.pSatellite.DisplayStyle = ToolStripItemDisplayStyle.Image;
			componentResourceManager.ApplyResources(this.pSatellite, "pSatellite");
			this.pSatellite.Name = "pSatellite";
			this.pSatellite.Click += this.pSatellite_Click;
			this.splitContainer1.BorderStyle = BorderStyle.Fixed3D;
			componentResourceManager.ApplyResources(this.splitContainer1, "splitContainer1");
			this.splitContainer1.FixedPanel = FixedPanel.Panel1;
			this.splitContainer1.Name = "splitContainer1";
			this.openFileDialog1.FileName = "openFileDialog1";
			componentResourceManager.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.toolbar);
			this.Controls.Add(this.menuStrip1);
			this.Name = "Form1";
			this.Shown += this.Form1_Shown;
			this.FormClosing += this.Form1_FormClosing;
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.toolbar.ResumeLayout(false);
			this.toolbar.PerformLayout();
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Returns true when the requested panel is already current, and then only toggles the
		/// collapse state of the left pane, so a second click hides the panel and a third shows it
		/// again. Otherwise it clears every View menu check, moves the button check to the new
		/// panel, records the name and passes it to freefall.content, returning false so the caller
		/// builds and shows the form. A name not in the list leaves no menu item checked and
		/// re-checks the previous button.
		/// </summary>
		public bool SameContent(string str)
		{
			if (str == this.lastContent)
			{
				this.splitContainer1.Panel1Collapsed = !this.splitContainer1.Panel1Collapsed;
				return true;
			}
			this.appearanceToolStripMenuItem.Checked = false;
			this.scenesToolStripMenuItem.Checked = false;
			this.satellitesToolStripMenuItem.Checked = false;
			this.citiesToolStripMenuItem.Checked = false;
			this.infoToolStripMenuItem.Checked = false;
			this.musicToolStripMenuItem.Checked = false;
			this.lastToolStripButton.Checked = false;
			this.lastToolStripButton.CheckState = CheckState.Unchecked;
			if (str == "Appearance")
			{
				this.appearanceToolStripMenuItem.Checked = true;
				this.lastToolStripButton = this.Appearance;
			}
			else if (str == "Scenes")
			{
				this.scenesToolStripMenuItem.Checked = true;
				this.lastToolStripButton = this.Scenes;
			}
			else if (str == "Satellites")
			{
				this.satellitesToolStripMenuItem.Checked = true;
				this.lastToolStripButton = this.Satellites;
			}
			else if (str == "Cities")
			{
				this.citiesToolStripMenuItem.Checked = true;
				this.lastToolStripButton = this.Cities;
			}
			else if (str == "Info")
			{
				this.infoToolStripMenuItem.Checked = true;
				this.lastToolStripButton = this.Info;
			}
			else if (str == "Music")
			{
				this.musicToolStripMenuItem.Checked = true;
				this.lastToolStripButton = this.Music;
			}
			this.lastToolStripButton.Checked = true;
			this.lastToolStripButton.CheckState = CheckState.Checked;
			this.lastContent = str;
			this.freefall.content = str;
			return false;
		}

		/// <summary>
		/// Always expands the left pane before swapping forms, so a panel chosen while the pane was
		/// collapsed is visible. Controls.Clear detaches the previous form without disposing it, so
		/// the cached side forms can be added again later.
		/// </summary>
		public void ReplaceContent(Form form)
		{
			this.splitContainer1.SuspendLayout();
			this.splitContainer1.Panel1.SuspendLayout();
			if (this.splitContainer1.Panel1Collapsed)
			{
				this.splitContainer1.Panel1Collapsed = false;
			}
			this.splitContainer1.Panel1.Controls.Clear();
			this.splitContainer1.Panel1.Controls.Add(form);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			form.Show();
			form.Dock = DockStyle.Fill;
			this.PerformLayout();
		}

		private void fileToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// The Appearance and Info panels refresh from the current state each time they are shown;
		/// the other panels are only created on first use.
		/// </summary>
		private void Appearance_Click(object sender, EventArgs e)
		{
			if (!this.SameContent("Appearance"))
			{
				if (this.formAppearance == null)
				{
					this.formAppearance = new FormAppearance(this.freefall);
				}
				this.formAppearance.UpdateAppearance();
				this.ReplaceContent(this.formAppearance);
			}
		}

		private void Scenes_Click(object sender, EventArgs e)
		{
			if (!this.SameContent("Scenes"))
			{
				if (this.formScenes == null)
				{
					this.formScenes = new FormScenes(this.freefall);
				}
				this.ReplaceContent(this.formScenes);
			}
		}

		private void Satellites_Click(object sender, EventArgs e)
		{
			if (!this.SameContent("Satellites"))
			{
				if (this.formSatellites == null)
				{
					this.formSatellites = new FormSatellites(this.freefall);
				}
				this.ReplaceContent(this.formSatellites);
			}
		}

		private void Cities_Click(object sender, EventArgs e)
		{
			if (!this.SameContent("Cities"))
			{
				if (this.formCities == null)
				{
					this.formCities = new FormCities(this.freefall);
				}
				this.ReplaceContent(this.formCities);
			}
		}

		private void Info_Click(object sender, EventArgs e)
		{
			if (!this.SameContent("Info"))
			{
				if (this.formInfo == null)
				{
					this.formInfo = new FormInfo(this.freefall);
				}
				this.formInfo.UpdateInfo();
				this.ReplaceContent(this.formInfo);
			}
		}

		/// <summary>
		/// Keeps the Simulation menu's play/pause text in step with the toolbar, since
		/// startSimulationToolStripMenuItem_Click decides by runSimulation and not by this text.
		/// </summary>
		private void Play_Click(object sender, EventArgs e)
		{
			this.startSimulationToolStripMenuItem.Text = "Pause Simulation";
			this.freefall.startSimulation();
		}

		private void Pause_Click(object sender, EventArgs e)
		{
			this.startSimulationToolStripMenuItem.Text = "Play Simulation";
			this.freefall.stopSimulation();
		}

		/// <summary>
		/// Perspective 2 is the one UpdateToolbar checks pSurface for; pCenter uses 0 and
		/// pSatellite 1.
		/// </summary>
		private void pSurface_Click(object sender, EventArgs e)
		{
			this.freefall.setPerspective(2);
			this.UpdateToolbar();
		}

		private void pCenter_Click(object sender, EventArgs e)
		{
			this.freefall.setPerspective(0);
			this.UpdateToolbar();
		}

		private void pSatellite_Click(object sender, EventArgs e)
		{
			this.freefall.setPerspective(1);
			this.UpdateToolbar();
		}

		private unsafe void preferencesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.prefs == null)
			{
				this.prefs = new Preferences(this.freefall);
			}
			int wasRunning = 0;
			// A nonzero runSimulation is treated as "running", the same test the play menu uses. A
			// running simulation is paused while the modal dialog is open and resumed only if it
			// was running before.
			if (Module1.GetSimulation(0)->runSimulation != 0)
			{
				this.freefall.stopSimulation();
				wasRunning = 1;
			}
			this.prefs.initControls();
			this.prefs.ShowDialog();
			// sWelcome is only re-read while nonzero, so once it becomes zero it stays zero for
			// the rest of the session.
			if (this.sWelcome != 0)
			{
				this.sWelcome = Module1.showWelcome();
			}
			if (wasRunning != 0)
			{
				this.freefall.startSimulation();
			}
		}

		/// <summary>
		/// The satellites panel is refreshed only if it has already been created; the view is
		/// repainted in any case.
		/// </summary>
		private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Module1.SelectAllSatellites(0);
			if (this.formSatellites != null)
			{
				this.formSatellites.UpdateSatPreferences();
			}
			this.freefall.Invalidate();
		}

		private void deselectToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Module1.ClearSelection(0);
			if (this.formSatellites != null)
			{
				this.formSatellites.UpdateSatPreferences();
			}
			this.freefall.Invalidate();
		}

		/// <summary>
		/// Brings the window into line with a freshly loaded or reset simulation: clears the
		/// modified flag without touching the title until updateTitle runs below, resets native
		/// time and network state, restarts the timer, rebuilds labels and jumps to scene 0. Then
		/// each side panel that already exists is refreshed; panels not yet created are skipped.
		/// </summary>
		private void openImpl()
		{
			this.modified = 0;
			Module1.resetNow(0);
			Module1.SetNetwork(0);
			this.freefall.setSimulationTimerAndInterval();
			this.freefall.renderLabels();
			Module1.TransitionImmediately(0, 0);
			this.UpdateToolbar();
			this.updateTitle();
			if (this.formAppearance != null)
			{
				this.formAppearance.UpdateAppearance();
			}
			if (this.formInfo != null)
			{
				this.formInfo.UpdateInfo();
			}
			if (this.formScenes != null)
			{
				this.formScenes.UpdateScenes();
			}
			if (this.formSatellites != null)
			{
				this.formSatellites.UpdateSatGroupList();
				this.formSatellites.UpdateSatTable();
				this.formSatellites.UpdateSatPreferences();
			}
			if (this.formMusic != null)
			{
				this.formMusic.postLoad();
			}
			this.freefall.Invalidate();
		}

		private unsafe void openSimulationToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.promptSaveIfModified();
			if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				// The file name is copied as an ANSI byte string into the native path buffer, at
				// most 1024 bytes, and the temporary unmanaged copy is freed straight away.
				IntPtr path = Marshal.StringToHGlobalAnsi(this.openFileDialog1.FileName);
				Module1.strncpy(Module1.GetConfig(0)->simulationPath, (sbyte*)path.ToPointer(), 1024U);
				Marshal.FreeHGlobal(path);
				// A failed load only shows a message; openImpl still runs, so the controls are
				// refreshed from whatever state Reconfigure left.
				if (Module1.Reconfigure(0, 1) < 0)
				{
					MessageBox.Show(this, "Couldn't open simulation", "File Error");
				}
				this.openImpl();
			}
		}

		private unsafe void saveSimulationToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// An empty path means the simulation was never saved, so the user is asked for a file
			// name first.
			sbyte* path = Module1.GetConfig(0)->simulationPath;
			if (*path == 0)
			{
				this.saveSimulationAsToolStripMenuItem_Click(sender, e);
			}
			else
			{
				// The music panel, if it exists, prepares its data before SaveThemes writes the
				// file.
				if (this.formMusic != null)
				{
					this.formMusic.prepSave();
				}
				if (Module1.SaveThemes(0, path) < 0)
				{
					MessageBox.Show(this, "Couldn't save simulation:\n\n" + new string(path), "Error saving simulation");
				}
				else
				{
					this.setModified(0);
					this.updateTitle();
				}
			}
		}

		private void tLEImportToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.freefall.importTLE();
		}

		private unsafe void startSimulationToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (Module1.GetSimulation(0)->runSimulation != 0)
			{
				this.startSimulationToolStripMenuItem.Text = "Play Simulation";
				this.freefall.stopSimulation();
				return;
			}
			this.startSimulationToolStripMenuItem.Text = "Pause Simulation";
			this.freefall.startSimulation();
		}

		private unsafe void simulationSpeedToolStripMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			// The clicked item's Tag string becomes the clock rate, e.g. "50" gives
			// internalClockRate 50; the toolbar, timer and native speed are then updated to match.
			Module1.GetConfig(0)->internalClockRate = Convert.ToInt32((string)e.ClickedItem.Tag);
			this.UpdateToolbar();
			this.freefall.setSimulationTimerAndInterval();
			Module1.ReconfigureSpeed(0);
		}

		private unsafe void stepSimulationToolStripMenuItem_Click(object sender, EventArgs e)
		{
			iConfig* config = Module1.GetConfig(0);
			iSimulation* simulation = Module1.GetSimulation(0);
			if (config != null && simulation != null)
			{
				// One step adds stepIncrement to the surrogate clock and copies the sum into
				// julianDay before Module1.step runs, so the step works on the new time.
				simulation->surrogateClock += config->stepIncrement;
				config->julianDay = simulation->surrogateClock;
				Module1.step(0);
				this.freefall.RenderTime();
				this.freefall.Invalidate();
			}
		}

		private unsafe void simulationStepIncrementToolStripMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			Module1.GetConfig(0)->stepIncrement = Convert.ToInt32((string)e.ClickedItem.Tag);
		}

		private unsafe void transitionSceneToolStripMenuItem_Click(object sender, EventArgs e)
		{
			iSimulation* simulation = Module1.GetSimulation(0);
			if (simulation != null)
			{
				// While running, Module1.Transition is called; when stopped, TransitionImmediately
				// is used and the toolbar is refreshed, which the running branch does not do.
				if (simulation->runSimulation != 0)
				{
					Module1.Transition(0, -1);
				}
				else
				{
					Module1.TransitionImmediately(0, -1);
					this.UpdateToolbar();
				}
				this.freefall.Invalidate();
			}
		}

		private void perspectiveToolStripMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			this.freefall.setPerspective(Convert.ToInt32((string)e.ClickedItem.Tag));
			this.UpdateToolbar();
		}

		private void recenterSceneToolStripMenuItem_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Before the menu opens, only the item whose Tag equals the current perspective is
		/// checked; all others are unchecked. The two DropDownOpening handlers below do the same
		/// for the step increment and the clock rate.
		/// </summary>
		private unsafe void perspectiveToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			ToolStripItemCollection dropDownItems = this.perspectiveToolStripMenuItem.DropDownItems;
			int* current = &Module1.GetView(0)->perspective;
			for (int i = 0; i < dropDownItems.Count; i++)
			{
				((ToolStripMenuItem)dropDownItems[i]).Checked = *current == Convert.ToInt32((string)dropDownItems[i].Tag);
			}
		}

		private unsafe void simulationStepIncrementToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			ToolStripItemCollection dropDownItems = this.simulationStepIncrementToolStripMenuItem.DropDownItems;
			int* current = &Module1.GetConfig(0)->stepIncrement;
			for (int i = 0; i < dropDownItems.Count; i++)
			{
				((ToolStripMenuItem)dropDownItems[i]).Checked = *current == Convert.ToInt32((string)dropDownItems[i].Tag);
			}
		}

		private unsafe void simulationSpeedToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			ToolStripItemCollection dropDownItems = this.simulationSpeedToolStripMenuItem.DropDownItems;
			int* current = &Module1.GetConfig(0)->internalClockRate;
			for (int i = 0; i < dropDownItems.Count; i++)
			{
				((ToolStripMenuItem)dropDownItems[i]).Checked = *current == Convert.ToInt32((string)dropDownItems[i].Tag);
			}
		}

		private void Music_Click(object sender, EventArgs e)
		{
			if (!this.SameContent("Music"))
			{
				if (this.formMusic == null)
				{
					this.formMusic = new FormMusic(this.freefall);
				}
				this.ReplaceContent(this.formMusic);
			}
		}

		/// <summary>
		/// While sWelcome is nonzero, import, new, save and save-as are disabled; preferences,
		/// open, icon import and exit stay available.
		/// </summary>
		private void fileToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
		{
			if (this.sWelcome != 0)
			{
				this.tLEImportToolStripMenuItem.Enabled = false;
				this.newSimulationToolStripMenuItem.Enabled = false;
				this.saveSimulationToolStripMenuItem.Enabled = false;
				this.saveSimulationAsToolStripMenuItem.Enabled = false;
				return;
			}
			this.tLEImportToolStripMenuItem.Enabled = true;
			this.newSimulationToolStripMenuItem.Enabled = true;
			this.saveSimulationToolStripMenuItem.Enabled = true;
			this.saveSimulationAsToolStripMenuItem.Enabled = true;
		}

		/// <summary>
		/// The icon import dialog is disposed by the using block before the icons are reloaded and
		/// the satellites panel, if created, rebuilds its icon menu.
		/// </summary>
		private void iconImportToolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (IconImport iconImport = new IconImport())
			{
				iconImport.ShowDialog();
			}
			Module1.ReloadImportedIcons();
			if (this.formSatellites != null)
			{
				this.formSatellites.initIconMenu();
			}
		}

		/// <summary>
		/// If the clock rate matches no Tag, the combo keeps its previous selection. Play and Pause
		/// are checked so that exactly one of them is on, and exactly one perspective button is
		/// checked only when the perspective is 0, 1 or 2.
		/// </summary>
		public unsafe void UpdateToolbar()
		{
			// The combo's items are in the order of the speed menu's items, so the menu item whose
			// Tag is the current speed gives the combo index.
			int speed = Module1.GetConfig(0)->internalClockRate;
			ToolStripItemCollection dropDownItems = this.simulationSpeedToolStripMenuItem.DropDownItems;
			for (int i = 0; i < dropDownItems.Count; i++)
			{
				if (Convert.ToInt32((string)dropDownItems[i].Tag) == speed)
				{
					this.puSpeed.SelectedIndex = i;
					break;
				}
			}
			int running = Module1.GetSimulation(0)->runSimulation;
			this.Play.Checked = running != 0;
			this.Pause.Checked = running == 0;
			int perspective = Module1.GetView(0)->perspective;
			this.pSurface.Checked = perspective == 2;
			this.pCenter.Checked = perspective == 0;
			this.pSatellite.Checked = perspective == 1;
		}

		private unsafe void puSpeed_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Same as choosing the speed menu's item at this index.
			Module1.GetConfig(0)->internalClockRate = Convert.ToInt32((string)this.simulationSpeedToolStripMenuItem.DropDownItems[this.puSpeed.SelectedIndex].Tag);
			// The nested UpdateToolbar sets the same index again, which raises no new event, so
			// this handler does not recurse.
			this.UpdateToolbar();
			this.freefall.setSimulationTimerAndInterval();
			Module1.ReconfigureSpeed(0);
		}

		private void newSimulationToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.promptSaveIfModified();
			// The default simulation, with no path, so Save asks for one.
			Module1.Reconfigure(0, 0);
			this.openImpl();
		}

		/// <summary>
		/// Cancelling the dialog leaves the path and the modified flag as they were.
		/// </summary>
		private unsafe void saveSimulationAsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.saveFileDialog1.ShowDialog() == DialogResult.OK)
			{
				IntPtr path = Marshal.StringToHGlobalAnsi(this.saveFileDialog1.FileName);
				// The chosen path becomes the current one, as Open does, and Save writes to it.
				Module1.strncpy(Module1.GetConfig(0)->simulationPath, (sbyte*)path.ToPointer(), 1024U);
				Marshal.FreeHGlobal(path);
				this.saveSimulationToolStripMenuItem_Click(sender, e);
			}
		}

		private void aboutFreefallToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// setAbout receives the current welcome state, and the result is handled like the
			// startup welcome dialog's.
			Welcome welcome = new Welcome();
			welcome.setAbout(this.sWelcome);
			this.answerWelcome(welcome.ShowDialog(this));
		}

		private void Help_Click(object sender, EventArgs e)
		{
			this.openPage("HelpPage");
		}

		/// <summary>
		/// Runs on Shown so the welcome dialog opens over the visible main window as its owner.
		/// </summary>
		private void Form1_Shown(object sender, EventArgs e)
		{
			if (this.sWelcome != 0)
			{
				this.welcome = new Welcome();
				this.answerWelcome(this.welcome.ShowDialog(this));
			}
		}

		/// <summary>
		/// Register (OK) opens Preferences and Purchase (Yes) the purchase page; Run Demo and the
		/// About dialog's OK (Cancel) go on.
		/// </summary>
		private void answerWelcome(DialogResult dialogResult)
		{
			if (dialogResult == DialogResult.OK)
			{
				this.preferencesToolStripMenuItem_Click(null, null);
			}
			else if (dialogResult == DialogResult.Yes)
			{
				this.openPage("PurchasePage");
			}
		}

		/// <summary>
		/// Opens the address held in the named setting in the browser. It goes to xdg-open, the
		/// desktop's browser launcher: Mono's Process.Start does not open an address by itself.
		/// </summary>
		private void openPage(string setting)
		{
			Process.Start("xdg-open", ConfigurationManager.AppSettings[setting]);
		}

		/// <summary>
		/// The close is never cancelled here. The window size is stored in the native configuration
		/// before SavePreferences writes it, and MPStop is called last.
		/// </summary>
		private unsafe void Form1_FormClosing(object sender, FormClosingEventArgs e)
		{
			this.promptSaveIfModified();
			iConfig* config = Module1.GetConfig(0);
			// 0 by 0 makes the next start open maximized.
			if (this.WindowState == FormWindowState.Maximized)
			{
				config->windowWidth = 0;
				config->windowHeight = 0;
			}
			else
			{
				config->windowWidth = this.Size.Width;
				config->windowHeight = this.Size.Height;
			}
			Module1.SavePreferences(0);
			Module1.MPStop();
		}

		/// <summary>
		/// With disposing true, the designer components are disposed first, and base.Dispose still
		/// runs in the finally block if that throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposing)
			{
				base.Dispose(false);
			}
			else
			{
				try
				{
					this.DisposeComponents();
				}
				finally
				{
					base.Dispose(true);
				}
			}
		}
	}
}
