/*
 * Tests the main window by calling its private event handlers through TestUtil on an STA thread,
 * then reading the native engine state that Module1 returns as pointers. Each test starts from
 * SetUp, which rebuilds the default configuration in slot 0, creates a fresh window, pauses the
 * simulation and clears the modified flag, so no test depends on another's engine state.
 * Assertions compare window controls, fetched by field name, with the config, simulation and view
 * structs. TearDown stops the view's timer before it disposes the window.
 */
using NUnit.Framework;
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace FreefallExp
{
	/// <summary>
	/// The main window: its menus and toolbar reach the engine, and the window's state is kept.
	/// </summary>
	[TestFixture, Apartment(ApartmentState.STA)]
	public unsafe class MainWindowTests
	{
		/// <summary>
		/// The window under test, created anew in each SetUp and disposed in TearDown.
		/// </summary>
		Form1 main;
		/// <summary>
		/// Native config struct for slot 0, taken after Reconfigure so it points at the state the
		/// new window works on.
		/// </summary>
		iConfig* config;
		iSimulation* simulation;

		[SetUp]
		public void SetUp()
		{
			// Rebuilds slot 0 without reading a file; the save test below passes 1 instead, after
			// setting simulationPath, to load from that path.
			Module1.Reconfigure(0, 0);
			main = new Form1();
			config = Module1.GetConfig(0);
			simulation = Module1.GetSimulation(0);
			// Pausing first sets runSimulation to 0, so tests that check the clock or the play
			// state start from a stopped engine.
			TestUtil.Invoke(main, "Pause_Click");
			// Clearing the flag lets each test assert exactly the change its own action makes.
			main.setModified(0);
		}

		[TearDown]
		public void TearDown()
		{
			// Stops the view's timer before the window is disposed, so it raises no further ticks
			// during or after disposal.
			TestUtil.Get<Freefall>(main, "freefall").stopTimer();
			main.Dispose();
		}

		T Get<T>(string field) { return TestUtil.Get<T>(main, field); }

		void SetPath(string path)
		{
			// The path is copied as ANSI into the native fixed buffer, with strncpy bounded at
			// 1024 bytes; the unmanaged temporary is freed right after the copy.
			IntPtr p = Marshal.StringToHGlobalAnsi(path);
			Module1.strncpy(config->simulationPath, (sbyte*)p, 1024U);
			Marshal.FreeHGlobal(p);
		}

		string TempFolder()
		{
			// A GUID suffix gives each call its own new folder, so files left by earlier runs
			// cannot make a File.Exists check pass.
			string dir = Path.Combine(Path.GetTempPath(), "freefallexp-main-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Test]
		public void WindowOpensWithTheAppearancePanel()
		{
			// Panel1 holds the side panel and Panel2 the view; at start the Appearance button is
			// the checked one, and the speed combo holds ten entries.
			SplitContainer split = Get<SplitContainer>("splitContainer1");
			Assert.IsInstanceOf<FormAppearance>(split.Panel1.Controls[0]);
			Assert.IsInstanceOf<Freefall>(split.Panel2.Controls[0]);
			Assert.IsTrue(Get<ToolStripButton>("Appearance").Checked);
			Assert.AreEqual(10, Get<ToolStripComboBox>("puSpeed").Items.Count);
		}

		[Test]
		public void SpeedComboAndMenuAgree()
		{
			ToolStripComboBox puSpeed = Get<ToolStripComboBox>("puSpeed");
			// Index 5 of the speed combo maps to an internal clock rate of 50.
			puSpeed.SelectedIndex = 5;
			Assert.AreEqual(50, config->internalClockRate);

			ToolStripMenuItem menu = Get<ToolStripMenuItem>("simulationSpeedToolStripMenuItem");
			// Clicking menu item 7 sets the rate to 200, and the combo follows by showing 200x, so
			// the two controls stay in step whichever one is used.
			TestUtil.Invoke(main, "simulationSpeedToolStripMenuItem_DropDownItemClicked", menu, new ToolStripItemClickedEventArgs(menu.DropDownItems[7]));
			Assert.AreEqual(200, config->internalClockRate);
			Assert.AreEqual("200x", puSpeed.SelectedItem);
		}

		[Test]
		public void PlayAndPauseDriveTheSimulation()
		{
			// Play sets runSimulation to 1 at once, but the buttons' checked states change only
			// when UpdateToolbar runs, so the test calls it after each click.
			TestUtil.Invoke(main, "Play_Click");
			Assert.AreEqual(1, simulation->runSimulation);
			main.UpdateToolbar();
			Assert.IsTrue(Get<ToolStripButton>("Play").Checked);

			TestUtil.Invoke(main, "Pause_Click");
			Assert.AreEqual(0, simulation->runSimulation);
			main.UpdateToolbar();
			Assert.IsTrue(Get<ToolStripButton>("Pause").Checked);
			Assert.IsFalse(Get<ToolStripButton>("Play").Checked);
		}

		[Test]
		public void StepAdvancesTheClockByTheIncrement()
		{
			ToolStripMenuItem menu = Get<ToolStripMenuItem>("simulationStepIncrementToolStripMenuItem");
			// Item 5 of the step-increment menu sets an increment of 30.
			TestUtil.Invoke(main, "simulationStepIncrementToolStripMenuItem_DropDownItemClicked", menu, new ToolStripItemClickedEventArgs(menu.DropDownItems[5]));
			Assert.AreEqual(30, config->stepIncrement);

			// One step adds the increment once to surrogateClock, and julianDay takes that same
			// value as a double; for example, a clock of 1000 becomes 1030 and julianDay becomes
			// 1030.0.
			long before = simulation->surrogateClock;
			TestUtil.Invoke(main, "stepSimulationToolStripMenuItem_Click");
			Assert.AreEqual(before + 30, simulation->surrogateClock);
			Assert.AreEqual((double)(before + 30), config->julianDay);
		}

		[Test]
		public void PerspectiveButtonSetsTheViewAndIsChecked()
		{
			// The perspective buttons act as a group: satellite gives perspective 1 and surface
			// gives 2, and choosing one unchecks the one chosen before.
			TestUtil.Invoke(main, "pSatellite_Click");
			Assert.AreEqual(1, Module1.GetView(0)->perspective);
			Assert.IsTrue(Get<ToolStripButton>("pSatellite").Checked);
			Assert.IsFalse(Get<ToolStripButton>("pCenter").Checked);

			TestUtil.Invoke(main, "pSurface_Click");
			Assert.AreEqual(2, Module1.GetView(0)->perspective);
			Assert.IsTrue(Get<ToolStripButton>("pSurface").Checked);
			Assert.IsFalse(Get<ToolStripButton>("pSatellite").Checked);
		}

		[Test]
		public void SelectAllAndDeselect()
		{
			// The default simulation must hold more than one satellite, or the checks below could
			// not tell one selected satellite from all of them.
			Assert.Greater(Module1.GetNumSatellites(0), 1);
			TestUtil.Invoke(main, "selectAllToolStripMenuItem_Click");
			Assert.AreEqual(Module1.GetNumSatellites(0), Module1.GetNumSelectedSatellites(0));
			TestUtil.Invoke(main, "deselectToolStripMenuItem_Click");
			Assert.AreEqual(0, Module1.GetNumSelectedSatellites(0));
		}

		[Test]
		public void InfoPanelShowsTheOneSelectedSatellite()
		{
			// Exactly one satellite, the one at index 1, is marked as selected directly in the
			// native array before the Info panel opens.
			Module1.ClearSelection(0);
			iSatModel* sat = Module1.GetSatModelElements(0) + 1;
			sat->selected = 1;
			TestUtil.Invoke(main, "Info_Click");
			FormInfo info = Get<FormInfo>("formInfo");
			Assert.AreSame(info, Get<SplitContainer>("splitContainer1").Panel1.Controls[0]);
			// The labels come from the satellite's native name and from the name of its group,
			// looked up by the group index.
			Assert.AreEqual(new string(sat->modelName), TestUtil.Get<Label>(info, "stName").Text);
			Assert.AreEqual(new string(Module1.GetSatGroupName(0, sat->group)), TestUtil.Get<Label>(info, "stGroup").Text);
			StringAssert.EndsWith(" km", TestUtil.Get<Label>(info, "stAltitude").Text);

			// With every satellite selected there is no single satellite to show, so after
			// UpdateInfo the name label is empty.
			TestUtil.Invoke(main, "selectAllToolStripMenuItem_Click");
			info.UpdateInfo();
			Assert.AreEqual("", TestUtil.Get<Label>(info, "stName").Text);
		}

		[Test]
		public void NewGivesTheDefaultSimulationWithNoPath()
		{
			// The default satellite count is recorded so the test can show that New restores the
			// same set.
			int count = Module1.GetNumSatellites(0);
			SetPath(Path.Combine(TempFolder(), "other.ffs"));
			main.setModified(1);
			// New replaces a modified simulation stored at a temp path: the path's first byte
			// becomes 0, the satellite count returns to the default and the title becomes plain
			// Freefall.
			TestUtil.Invoke(main, "newSimulationToolStripMenuItem_Click");
			Assert.AreEqual(0, config->simulationPath[0]);
			Assert.AreEqual(count, Module1.GetNumSatellites(0));
			Assert.AreEqual("Freefall", main.Text);
		}

		[Test]
		public void SaveWritesToThePathThatOpenReadsBack()
		{
			string path = Path.Combine(TempFolder(), "saved.ffs");
			// The name is set through the native API so the saved file holds a value that the
			// defaults lack, which the reload below can then detect.
			IntPtr name = Marshal.StringToHGlobalAnsi("Saved scene");
			Module1.SetObservationName(0, 0, (sbyte*)name);
			Marshal.FreeHGlobal(name);
			SetPath(path);
			main.setModified(1);
			// A successful save writes the file and clears the modified flag.
			TestUtil.Invoke(main, "saveSimulationToolStripMenuItem_Click");
			Assert.IsTrue(File.Exists(path));
			Assert.AreEqual(0, Get<int>("modified"));

			// The reset must change the name, or the final check would pass without the file being
			// read.
			Module1.Reconfigure(0, 0);
			Assert.AreNotEqual("Saved scene", new string(Module1.GetObservationName(0, 0)));
			SetPath(path);
			// Loading from the saved path with the second argument 1 must return a value that is
			// not negative.
			Assert.GreaterOrEqual(Module1.Reconfigure(0, 1), 0);
			Assert.AreEqual("Saved scene", new string(Module1.GetObservationName(0, 0)));
		}

		[Test]
		public void FailedSaveSaysSoAndStaysModified()
		{
			// The folder named missing is never created, so the file cannot be opened for writing.
			SetPath(Path.Combine(TempFolder(), "missing", "saved.ffs"));
			main.setModified(1);
			// AnswerDialogs returns the text of the message box raised during the action; a failed
			// save must report the error and leave modified at 1.
			string seen = TestUtil.AnswerDialogs(() => TestUtil.Invoke(main, "saveSimulationToolStripMenuItem_Click"));
			StringAssert.StartsWith("Error saving simulation", seen);
			Assert.AreEqual(1, Get<int>("modified"));
		}

		[Test]
		public void ClosingKeepsTheWindowSizeAndSavesPreferences()
		{
			// At the normal state, closing at 900 by 650 pixels stores exactly those values.
			main.WindowState = FormWindowState.Normal;
			main.Size = new Size(900, 650);
			// The two seconds of slack allow for coarse file timestamps when the test checks that
			// a file in the data folder was just written.
			DateTime before = DateTime.Now.AddSeconds(-2);
			TestUtil.Invoke(main, "Form1_FormClosing", null, new FormClosingEventArgs(CloseReason.UserClosing, false));
			Assert.AreEqual(900, config->windowWidth);
			Assert.AreEqual(650, config->windowHeight);
			Assert.IsTrue(Array.Exists(Directory.GetFiles(Module1.DataFolder), f => File.GetLastWriteTime(f) >= before));

			// Closing while maximized stores 0 for both values instead of the maximized size.
			main.WindowState = FormWindowState.Maximized;
			TestUtil.Invoke(main, "Form1_FormClosing", null, new FormClosingEventArgs(CloseReason.UserClosing, false));
			Assert.AreEqual(0, config->windowWidth);
			Assert.AreEqual(0, config->windowHeight);
		}

		[Test]
		public void WelcomeRegisterOpensPreferences()
		{
			// The welcome box raised by Form1_Shown is answered OK, and that answer must lead to
			// the prefs field being set.
			string seen = TestUtil.AnswerDialogs(() => TestUtil.Invoke(main, "Form1_Shown"), DialogResult.OK);
			StringAssert.Contains("Run Demo", seen);
			Assert.IsNotNull(Get<Preferences>("prefs"));
		}

		[Test]
		public void OnlineHelpOpensTheHelpPageInTheBrowser()
		{
			// A fake xdg-open script is put first on PATH to record the address it receives; it
			// writes to a .part file and then renames it, so the wait loop never reads a
			// half-written file.
			string dir = TempFolder();
			string got = Path.Combine(dir, "address.txt");
			string browser = Path.Combine(dir, "xdg-open");
			File.WriteAllText(browser, "#!/bin/sh\necho \"$1\" > '" + got + ".part' && mv '" + got + ".part' '" + got + "'\n");
			System.Diagnostics.Process.Start("chmod", "+x " + browser).WaitForExit();
			string path = Environment.GetEnvironmentVariable("PATH");
			Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
			try
			{
				TestUtil.Invoke(main, "Help_Click");
				// Polls up to 100 times at 50 ms, about five seconds in all, because the browser
				// command runs as a separate process.
				for (int i = 0; i < 100 && !File.Exists(got); i++)
				{
					Thread.Sleep(50);
				}
			}
			finally
			{
				// PATH is restored in finally, even if the click throws, so later tests find the
				// real commands.
				Environment.SetEnvironmentVariable("PATH", path);
			}
			// The address that was passed on must equal the HelpPage app setting; Trim drops the
			// newline that echo adds.
			Assert.AreEqual(ConfigurationManager.AppSettings["HelpPage"], File.ReadAllText(got).Trim());
		}
			[Test]
		public void EachPanelOpensFromTheViewMenu()
		{
			SplitContainer split = Get<SplitContainer>("splitContainer1");
			// Each name is both a toolbar button and the prefix of a click handler, and the panel
			// it shows must be named Form plus that name.
			string[] panels = { "Scenes", "Music", "Satellites", "Cities", "Info", "Appearance" };
			foreach (string panel in panels)
			{
				TestUtil.Invoke(main, panel + "_Click");
				Assert.AreEqual("Form" + panel, split.Panel1.Controls[0].Name);
				Assert.IsTrue(Get<ToolStripButton>(panel).Checked);
			}
			Assert.Greater(TestUtil.Get<ListView>(Get<FormCities>("formCities"), "listView1").Items.Count, 10);
		}

		[Test]
		public void ClickOnASatelliteSelectsItAndInfoShowsIt()
		{
			// Info is opened first so the click's result can be checked on its name label.
			TestUtil.Invoke(main, "Info_Click");
			// The clock is set to TestUtil.IssInView, and the window is enlarged so that projected
			// points can fall inside the client area.
			TestUtil.SetClock(TestUtil.IssInView);
			main.Size = new Size(1000, 700);
			Freefall view = Get<Freefall>("freefall");
			int height = view.ClientSize.Height;
			iSatModel* sats = Module1.GetSatModelElements(0);
			for (int j = 0; j < Module1.GetNumSatellites(0); j++)
			{
				float x, y;
				// Project gives a position whose y is measured from the bottom, so y is flipped
				// with the client height before it is sent as a mouse position; only the first
				// satellite for which Project returns true is clicked.
				if (Module1.Project(sats + j, out x, out y))
				{
					TestUtil.Invoke(view, "mouseDown", view, new MouseEventArgs(MouseButtons.Left, 1, (int)x, height - (int)y, 0));
					Assert.AreEqual(1, Module1.GetNumSelectedSatellites(0));
					Assert.AreEqual(1, sats[j].selected);
					Assert.AreEqual(new string(sats[j].modelName), TestUtil.Get<Label>(Get<FormInfo>("formInfo"), "stName").Text);
					return;
				}
			}
			// Reached only when no satellite projected onto the view.
			Assert.Fail("no satellite in view");
		}

		[Test]
		public void DragWheelAndCtrlDragMoveTheView()
		{
			Freefall view = Get<Freefall>("freefall");
			iView* v = Module1.GetView(0);
			// The starting camera values are kept for comparison after each gesture.
			float cy = v->cy, sy = v->sy, tx = v->tx;
			// A 50-pixel horizontal drag with the left button must change cy.
			TestUtil.Invoke(view, "mouseDown", view, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
			TestUtil.Invoke(view, "mouseMove", view, new MouseEventArgs(MouseButtons.Left, 1, 51, 1, 0));
			TestUtil.Invoke(view, "mouseUp", view, new MouseEventArgs(MouseButtons.Left, 1, 51, 1, 0));
			Assert.AreNotEqual(cy, v->cy);

			// One wheel notch of 120 divides sy by 1.12; for example, 1.0 becomes about 0.893.
			TestUtil.Invoke(view, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
			Assert.AreEqual(sy / 1.12f, v->sy, 1e-6);

			// Ctrl held at the press makes the drag a translation.
			typeof(Freefall).GetField("inTrans", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(view, 1);
			// After inTrans is set, a further move with the button still held must increase tx.
			TestUtil.Invoke(view, "mouseMove", view, new MouseEventArgs(MouseButtons.Left, 1, 81, 1, 0));
			Assert.Greater(v->tx, tx);
		}

		[Test]
		public void TransitionSceneTakesTheNextScene()
		{
			// From the default scene, the transition leads to perspective 2, with the surface
			// button checked.
			TestUtil.Invoke(main, "transitionSceneToolStripMenuItem_Click");
			Assert.AreEqual(2, Module1.GetView(0)->perspective);
			Assert.IsTrue(Get<ToolStripButton>("pSurface").Checked);
		}

		[Test]
		public void AboutShowsTheAboutDialog()
		{
			// Cancelling the About box must not open the Preferences dialog, so prefs stays null.
			string seen = TestUtil.AnswerDialogs(() => TestUtil.Invoke(main, "aboutFreefallToolStripMenuItem_Click"), DialogResult.Cancel);
			StringAssert.StartsWith("About Freefall", seen);
			Assert.IsNull(Get<Preferences>("prefs"));
		}
	}
}
