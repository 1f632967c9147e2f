/*
 * These tests build a real Form1 and reach its private fields and event handlers by name through
 * TestUtil, so they can run without user input. They check the engine's state through raw pointers
 * from Module1. SetUp resets simulation 0 to its default before the window is created, then clears
 * the modified flag. That way a later check that Modified equals 1 can only come from the test's
 * own step. The Scenes panel is opened through the same toolbar handler the user would click.
 */
using NUnit.Framework;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FreefallExp
{
	/// <summary>
	/// The Appearance and Scenes panels: each change a user makes reaches the config or the scenes,
	/// marks the simulation modified, and is kept by a save and reload.
	/// </summary>
	[TestFixture, Apartment(System.Threading.ApartmentState.STA)]
	public unsafe class AppearanceScenesTests
	{
		Form1 main;
		Freefall freefall;
		FormAppearance appearance;
		/// <summary>
		/// Points straight into the engine's config for simulation 0, so every write a panel makes
		/// is visible here at once. It is fetched again after each reset.
		/// </summary>
		iConfig* config;

		[SetUp]
		public void SetUp()
		{
			Module1.Reconfigure(0, 0);
			main = new Form1();
			freefall = TestUtil.Get<Freefall>(main, "freefall");
			appearance = TestUtil.Get<FormAppearance>(main, "formAppearance");
			config = Module1.GetConfig(0);
			// Stopping the run and clearing modified after the window is built gives each test a
			// known starting point of 0.
			Module1.GetSimulation(0)->runSimulation = 0;
			main.setModified(0);
		}

		[TearDown]
		public void TearDown()
		{
			main.Dispose();
		}

		/// <summary>
		/// Reads the window's private modified field by name rather than through a property.
		/// </summary>
		int Modified { get { return TestUtil.Get<int>(main, "modified"); } }

		T Control<T>(Form form, string name) { return TestUtil.Get<T>(form, name); }

		// The Scenes panel as the toolbar button opens it; the list gets its window so that
		// choosing an item raises SelectedIndexChanged.
		FormScenes Scenes()
		{
			TestUtil.Invoke(main, "Scenes_Click");
			FormScenes scenes = TestUtil.Get<FormScenes>(main, "formScenes");
			Assert.AreNotEqual(IntPtr.Zero, Control<ListView>(scenes, "listView1").Handle);
			return scenes;
		}

		/// <summary>
		/// Clears modified and flips one check box. It then checks that the flag became 1 and that
		/// the matching sbyte config field now holds 1 if checked or 0 if not. Flipping works from
		/// either starting state.
		/// </summary>
		sbyte Toggle(string box, sbyte* value)
		{
			main.setModified(0);
			CheckBox cb = Control<CheckBox>(appearance, box);
			cb.Checked = !cb.Checked;
			Assert.AreEqual(1, Modified, box);
			Assert.AreEqual(cb.Checked ? 1 : 0, *value, box);
			return *value;
		}

		[Test]
		public void CheckBoxesWriteConfigAndMarkModified()
		{
			Toggle("coastlines", &config->showCoastlines);
			Toggle("time", &config->showTime);
			Toggle("network", &config->showNetwork);
			Toggle("cbImagery", &config->showImagery);
			// After these toggles the Freefall view's reconfigureDisplay is 1. Choosing an imagery
			// kind in the next test leaves it at 2.
			Assert.AreEqual(1, TestUtil.Get<int>(freefall, "reconfigureDisplay"));
		}

		[Test]
		public void ImageryKindWritesConfigAndReloadsDisplay()
		{
			// The list index is stored in config->imagery unchanged.
			Control<ComboBox>(appearance, "puImagery").SelectedIndex = 3;
			Assert.AreEqual(3, config->imagery);
			Assert.AreEqual(2, TestUtil.Get<int>(freefall, "reconfigureDisplay"));
			Assert.AreEqual(1, Modified);
		}

		[Test]
		public void GridSpacingWritesDegrees()
		{
			// The grid list stores degrees, not the index: index 1 gives a spacing of 2, and later
			// tests map index 0 to 1 and a spacing of 30 to index 5.
			Control<ComboBox>(appearance, "puGrid").SelectedIndex = 1;
			Assert.AreEqual(2, config->gridSpacing);
			Assert.AreEqual(1, Modified);
		}

		[Test]
		public void ColourFromTheDialogWritesConfig()
		{
			// Colour channels become floats out of 255: 255 gives 1.0 and 51 gives 0.2.
			// AnswerDialogs answers OK to the dialog that the click handler opens.
			Control<ColorDialog>(appearance, "colorDialog1").Color = Color.FromArgb(255, 0, 51);
			TestUtil.AnswerDialogs(() => TestUtil.Invoke(appearance, "cwCities_Click"), DialogResult.OK);
			Assert.AreEqual(1f, config->citiesColor[0], 1e-6);
			Assert.AreEqual(0.2f, config->citiesColor[2], 1e-6);
			Assert.AreEqual(1, Modified);
		}

		[Test]
		public void UpdateAppearanceShowsConfigWithoutMarkingModified()
		{
			config->showTime = 1;
			config->showCities = 0;
			config->imagery = 2;
			config->gridSpacing = 30;
			// A shadow of 0.29 appears as track bar value 29, and a green channel of 1.0 appears
			// as 255 on the button's BackColor.
			config->shadow = 0.29f;
			config->linksColor[1] = 1f;
			appearance.UpdateAppearance();
			Assert.IsTrue(Control<CheckBox>(appearance, "time").Checked);
			Assert.IsFalse(Control<CheckBox>(appearance, "cities").Checked);
			Assert.AreEqual("Topography", Control<ComboBox>(appearance, "puImagery").Text);
			Assert.AreEqual(5, Control<ComboBox>(appearance, "puGrid").SelectedIndex);
			Assert.AreEqual(29, Control<TrackBar>(appearance, "tbShadow").Value);
			Assert.AreEqual(255, Control<Button>(appearance, "cwLinks").BackColor.G);
			// Refreshing the controls from the config must not count as a user change.
			Assert.AreEqual(0, Modified);
		}

		[Test]
		public void ScenesListsInsertsRemovesAndRenames()
		{
			FormScenes scenes = Scenes();
			ListView list = Control<ListView>(scenes, "listView1");
			int n = Module1.GetNumObservations(0);
			Assert.GreaterOrEqual(n, 2);
			Assert.AreEqual(n, list.Items.Count);
			Assert.AreEqual(new string(Module1.GetObservationName(0, 1)), list.Items[1].Text);

			// The insert happens with item 0 selected and the view's cx at 0.25. The view is then
			// moved to 0, and selecting item 1 brings cx back to 0.25. This shows that the new
			// scene stored the view as it was and now sits at index 1.
			list.Items[0].Selected = true;
			Module1.GetView(0)->cx = 0.25f;
			TestUtil.Invoke(scenes, "btinsert_Click");
			Assert.AreEqual(n + 1, Module1.GetNumObservations(0));
			Assert.AreEqual(n + 1, list.Items.Count);
			Assert.AreEqual(1, Modified);
			Module1.GetView(0)->cx = 0f;
			list.Items[1].Selected = true;
			Assert.AreEqual(0.25f, Module1.GetView(0)->cx);

			// A label edit on item 1 renames scene 1 in the engine.
			TestUtil.Invoke(scenes, "listView1_AfterLabelEdit", null, new LabelEditEventArgs(1, "Harbour"));
			Assert.AreEqual("Harbour", new string(Module1.GetObservationName(0, 1)));

			// Remembers the scene after "Harbour". Removing item 0 shifts both names down by one.
			string second = new string(Module1.GetObservationName(0, 2));
			list.Items[0].Selected = true;
			TestUtil.Invoke(scenes, "btremove_Click");
			Assert.AreEqual(n, list.Items.Count);
			Assert.AreEqual("Harbour", new string(Module1.GetObservationName(0, 0)));
			Assert.AreEqual(second, list.Items[1].Text);
		}

		[Test]
		public void ChoosingASceneMovesTheView()
		{
			FormScenes scenes = Scenes();
			// Jumps to scene 1 to record its cx and sy, then returns to scene 0. Selecting list
			// item 1 must reproduce those values at once, with no step in between.
			Module1.TransitionImmediately(0, 1);
			float cx = Module1.GetView(0)->cx, sy = Module1.GetView(0)->sy;
			Module1.TransitionImmediately(0, 0);
			Control<ListView>(scenes, "listView1").Items[1].Selected = true;
			Assert.AreEqual(cx, Module1.GetView(0)->cx);
			Assert.AreEqual(sy, Module1.GetView(0)->sy);
		}

		[Test]
		public void TransitionSlidersWriteConfigAndShowSeconds()
		{
			FormScenes scenes = Scenes();
			// Delay is shown in whole seconds (30 gives "30 sec"). Duration is stored as the raw
			// track bar value but shown in tenths (25 gives 2.5 sec). The expected text is built
			// with ToString so the decimal separator matches the current culture.
			Control<TrackBar>(scenes, "delay").Value = 30;
			TestUtil.Invoke(scenes, "delay_Scroll");
			Control<TrackBar>(scenes, "duration").Value = 25;
			TestUtil.Invoke(scenes, "duration_Scroll");
			Assert.AreEqual(30f, config->delayBetweenObservations);
			Assert.AreEqual(25, config->durationBetweenObservations);
			Assert.AreEqual("30 sec", Control<Label>(scenes, "stDelay").Text);
			Assert.AreEqual((2.5).ToString() + " sec", Control<Label>(scenes, "stDuration").Text);
			Assert.AreEqual(1, Modified);
		}

		[Test]
		public void ChangesSurviveSaveAndReload()
		{
			FormScenes scenes = Scenes();
			// Sets the box to the opposite of the current config value so the check is a real
			// change whatever the default is. The resulting value is then recorded.
			Control<CheckBox>(appearance, "links").Checked = config->showLinks == 0;
			sbyte links = config->showLinks;
			Control<ComboBox>(appearance, "puGrid").SelectedIndex = 0;
			config->shadow = 0.4f;
			config->networkColor[0] = 0.2f;
			Control<ComboBox>(appearance, "puImagery").SelectedIndex = 2;
			Control<TrackBar>(scenes, "duration").Value = 37;
			TestUtil.Invoke(scenes, "duration_Scroll");
			TestUtil.Invoke(scenes, "listView1_AfterLabelEdit", null, new LabelEditEventArgs(0, "Pole"));

			// The unique name keeps runs from sharing a file. The ANSI copy is freed only after
			// strncpy has copied it into simulationPath, with a limit of 1024.
			string path = Path.Combine(Path.GetTempPath(), "appearance-scenes-" + Guid.NewGuid().ToString("N") + ".ffs");
			IntPtr p = Marshal.StringToHGlobalAnsi(path);
			Assert.AreEqual(0, Module1.SaveThemes(0, (sbyte*)p));
			// Resets to the default and then loads the saved file with Reconfigure(0, 1), where -1
			// means the load failed. The checks below can only pass if the values came from the
			// file.
			Module1.Reconfigure(0, 0);
			Module1.strncpy(config->simulationPath, (sbyte*)p, 1024);
			Marshal.FreeHGlobal(p);
			Assert.AreNotEqual(-1, Module1.Reconfigure(0, 1));
			File.Delete(path);

			appearance.UpdateAppearance();
			scenes.UpdateScenes();
			Assert.AreEqual(links != 0, Control<CheckBox>(appearance, "links").Checked);
			Assert.AreEqual(1, config->gridSpacing);
			// Shadow 0.4 comes back as track bar value 40, and a network red of 0.2 comes back as
			// 51.
			Assert.AreEqual(40, Control<TrackBar>(appearance, "tbShadow").Value);
			Assert.AreEqual(51, Control<Button>(appearance, "cwNetwork").BackColor.R);
			Assert.AreEqual(2, config->imagery);
			Assert.AreEqual(37, Control<TrackBar>(scenes, "duration").Value);
			Assert.AreEqual("Pole", Control<ListView>(scenes, "listView1").Items[0].Text);
		}
	}
}
