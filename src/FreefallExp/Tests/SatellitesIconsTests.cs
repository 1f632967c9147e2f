/*
 * Tests the Satellites panel and the Icon Import dialog on an STA thread. SetUp resets slot 0 to
 * defaults, imports a two-satellite TLE file that forms the group testgroup, records the total
 * count n and opens the panel through the Satellites handler; the imported satellites sit at
 * indexes n-2 and n-1. Tests change panel controls or call private handlers, then read the native
 * satellite models and the window's modified flag.
 */
using NUnit.Framework;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FreefallExp
{
	/// <summary>
	/// The Satellites panel (groups, search, table, options, colours, icons) on the default
	/// simulation plus a group of two imported satellites, and the Icon Import dialog.
	/// </summary>
	[TestFixture, Apartment(System.Threading.ApartmentState.STA)]
	public unsafe class SatellitesIconsTests
	{
		/// <summary>
		/// Two satellites in TLE form, each written as a name line followed by two element lines.
		/// </summary>
		const string Tle = "TESTSAT ALPHA\n"
			+ "1 90001U 24001A   24100.50000000  .00000000  00000-0  00000-0 0  9999\n"
			+ "2 90001  51.6000 100.0000 0001000  90.0000 270.0000 15.50000000 10006\n"
			+ "TESTSAT BETA\n"
			+ "1 90002U 24001B   24100.50000000  .00000000  00000-0  00000-0 0  9990\n"
			+ "2 90002  97.5000 200.0000 0010000  45.0000 315.0000 14.20000000 10003\n";

		Form1 main;
		FormSatellites sats;
		/// <summary>
		/// The satellite total after the import; the two imported satellites are the last two.
		/// </summary>
		int n;

		[SetUp]
		public void SetUp()
		{
			Module1.Reconfigure(0, 0);
			string file = Path.Combine(Path.GetTempPath(), "testgroup.tle");
			File.WriteAllText(file, Tle);
			// ImportTLE is expected to return 2 for this file.
			Assert.AreEqual(2, Import(file));
			n = Module1.GetNumSatellites(0);
			main = new Form1();
			TestUtil.Invoke(main, "Satellites_Click");
			sats = TestUtil.Get<FormSatellites>(main, "formSatellites");
			// Cleared after the panel opens, so each test sees only its own change.
			main.setModified(0);
		}

		[TearDown]
		public void TearDown()
		{
			main.Dispose();
		}

		static int Import(string path)
		{
			IntPtr p = Marshal.StringToHGlobalAnsi(path);
			try { return Module1.ImportTLE(0, (sbyte*)p); }
			finally { Marshal.FreeHGlobal(p); }
		}

		/// <summary>
		/// Pointer arithmetic on the native model array; valid indexes run from 0 to n-1.
		/// </summary>
		static iSatModel* Sat(int j) { return Module1.GetSatModelElements(0) + j; }
		T Get<T>(string name) { return TestUtil.Get<T>(sats, name); }
		ListView List { get { return Get<ListView>("listView1"); } }
		int Modified { get { return TestUtil.Get<int>(main, "modified"); } }

		void ChooseTestGroup()
		{
			ComboBox combo = Get<ComboBox>("comboBox1");
			// Setting the index runs the panel's group handler, just as a user's choice would.
			combo.SelectedIndex = combo.Items.IndexOf("testgroup");
		}

		/// <summary>
		/// Index of the first row with exactly that text, or -1 when none has it.
		/// </summary>
		int Row(string name)
		{
			foreach (ListViewItem item in List.Items)
				if (item.Text == name) return item.Index;
			return -1;
		}

		static string Png(string folder, string name)
		{
			Directory.CreateDirectory(folder);
			string path = Path.Combine(folder, name);
			// A 16 by 16 opaque orange PNG, which is enough to load as a valid image.
			using (Bitmap b = new Bitmap(16, 16, PixelFormat.Format32bppArgb))
			{
				using (Graphics g = Graphics.FromImage(b)) g.Clear(Color.Orange);
				b.Save(path, ImageFormat.Png);
			}
			return path;
		}

		[Test]
		public void PanelListsTheGroups()
		{
			ComboBox combo = Get<ComboBox>("comboBox1");
			// The combo holds one entry per native group.
			Assert.AreEqual(Module1.GetNumSatGroups(0), combo.Items.Count);
			Assert.Contains("testgroup", combo.Items);
		}

		[Test]
		public void NewListsOnlyItsOwnGroups()
		{
			TestUtil.Invoke(main, "newSimulationToolStripMenuItem_Click");
			// After New, only the default simulation's two groups remain, in this order; the
			// imported group is gone.
			CollectionAssert.AreEqual(new[] { "stations", "classic" }, Get<ComboBox>("comboBox1").Items);
		}

		[Test]
		public void ChoosingAGroupSelectsItsSatellitesAndFillsTheTable()
		{
			ChooseTestGroup();
			// Choosing the group selects only the last two satellites, while the table still lists
			// all n, each checked as visible.
			for (int j = 0; j < n; j++)
				Assert.AreEqual(j >= n - 2 ? 1 : 0, Sat(j)->selected, "satellite " + j);
			Assert.AreEqual(n, List.Items.Count);
			foreach (ListViewItem item in List.Items)
				Assert.IsTrue(item.Checked, item.Text + " is visible");
		}

		[Test]
		public void EnterInTheComboSearchesByName()
		{
			ComboBox combo = Get<ComboBox>("comboBox1");
			combo.Text = "testsat";
			// A carriage return runs the search; lower-case text finds both upper-case names, and
			// the rows keep their import order.
			TestUtil.Invoke(sats, "comboBox1_KeyPress", combo, new KeyPressEventArgs('\r'));
			Assert.AreEqual(2, List.Items.Count);
			Assert.AreEqual(0, Row("TESTSAT ALPHA"));
			Assert.AreEqual(1, Row("TESTSAT BETA"));
		}

		[Test]
		public void OptionAppliesToTheSelectedSatellites()
		{
			ChooseTestGroup();
			sbyte before = Sat(0)->options[6];
			// v is the opposite of the last satellite's current value at index 6, so the check
			// fails if the box writes nothing; satellite 0 is not selected and must keep its
			// value.
			sbyte v = (sbyte)(Sat(n - 1)->options[6] != 0 ? 0 : 1);
			Get<CheckBox>("footprint").CheckState = v != 0 ? CheckState.Checked : CheckState.Unchecked;
			Assert.AreEqual(v, Sat(n - 2)->options[6]);
			Assert.AreEqual(v, Sat(n - 1)->options[6]);
			Assert.AreEqual(before, Sat(0)->options[6]);
			Assert.AreEqual(1, Modified);
		}

		[Test]
		public void OptionsWhereTheSelectedDifferShowIndeterminateAndStay()
		{
			// Satellite 0 and the last satellite are given differing values at indexes 4 and 2.
			Sat(0)->options[4] = 0;
			Sat(n - 1)->options[4] = 1;
			Sat(0)->options[2] = 1;
			Sat(n - 1)->options[2] = 3;
			Module1.ClearSelection(0);
			// With only satellite 0 selected, its index-2 value of 1 shows as puSize index 0.
			Sat(0)->selected = 1;
			sats.UpdateSatPreferences();
			Assert.AreEqual(0, Get<ComboBox>("puSize").SelectedIndex);
			main.setModified(0);
			// With all satellites selected, the differing flag shows Indeterminate and the
			// differing size leaves puSize with no selection; showing these must neither write
			// back to the satellites nor set modified.
			Module1.SelectAllSatellites(0);
			sats.UpdateSatPreferences();
			Assert.AreEqual(CheckState.Indeterminate, Get<CheckBox>("tail").CheckState);
			Assert.AreEqual(CheckState.Checked, Get<CheckBox>("show").CheckState);
			Assert.AreEqual(-1, Get<ComboBox>("puSize").SelectedIndex);
			Assert.AreEqual(0, Sat(0)->options[4]);
			Assert.AreEqual(1, Sat(n - 1)->options[4]);
			Assert.AreEqual(1, Sat(0)->options[2]);
			Assert.AreEqual(3, Sat(n - 1)->options[2]);
			Assert.AreEqual(0, Modified);
		}

		[Test]
		public void UncheckingARowHidesThatSatellite()
		{
			ChooseTestGroup();
			// Unchecking a row hides only that satellite and sets modified.
			List.Items[Row("TESTSAT BETA")].Checked = false;
			Assert.AreEqual(0, Sat(n - 1)->visible);
			Assert.AreEqual(1, Sat(n - 2)->visible);
			Assert.AreEqual(1, Modified);
		}

		[Test]
		public void SelectingARowSelectsThatSatelliteOnly()
		{
			ChooseTestGroup();
			// Mono raises SelectedIndexChanged once the list has its window, as it has on screen.
			Assert.AreNotEqual(IntPtr.Zero, List.Handle);
			List.Items[Row("TESTSAT BETA")].Selected = true;
			Assert.AreEqual(1, Module1.GetNumSelectedSatellites(0));
			Assert.AreEqual(1, Sat(n - 1)->selected);
		}

		[Test]
		public void ColourAppliesToTheSelectedSatellites()
		{
			ChooseTestGroup();
			float other = Sat(0)->tailColor[1];
			// The colour dialog is answered OK, and the button's back colour is expected to apply,
			// scaled from 0–255 to 0–1: 255, 0, 255 gives 1, 0, 1.
			Get<Button>("cwTail").BackColor = Color.FromArgb(255, 0, 255);
			TestUtil.AnswerDialogs(() => TestUtil.Invoke(sats, "cwTail_Click"), DialogResult.OK);
			for (int j = n - 2; j < n; j++)
			{
				Assert.AreEqual(1f, Sat(j)->tailColor[0]);
				Assert.AreEqual(0f, Sat(j)->tailColor[1]);
				Assert.AreEqual(1f, Sat(j)->tailColor[2]);
			}
			Assert.AreEqual(other, Sat(0)->tailColor[1]);
			Assert.AreEqual(1, Modified);
		}

		[Test]
		public void IconMenuListsImportedIconsAndChoosingOneSetsTheSelected()
		{
			// The PNG is added to the data folder's icons folder and deleted at the end of the
			// test.
			string folder = Path.Combine(Module1.DataFolder, "icons");
			string png = Png(folder, "zz-menu-icon.png");
			string[] files = Directory.GetFiles(folder);
			Array.Sort(files, StringComparer.Ordinal);
			sats.initIconMenu();
			ToolStripMenuItem icon = Get<ToolStripMenuItem>("icon");
			Assert.AreEqual("0", icon.DropDownItems[0].Tag);
			Assert.AreEqual("1", icon.DropDownItems[1].Tag);
			// Items 0 and 1 are fixed entries, so a file at index k of the ordinally sorted list
			// is menu item k + 2.
			ToolStripItem item = icon.DropDownItems[2 + Array.IndexOf(files, png)];
			Assert.AreEqual("zz-menu-icon", item.Text);
			Assert.IsNotNull(item.Image);

			ChooseTestGroup();
			TestUtil.Invoke(sats, "icon_DropDownItemClicked", icon, new ToolStripItemClickedEventArgs(item));
			// The item's tag must equal the character that the selected satellites hold at index
			// 13.
			Assert.AreEqual(item.Tag, Module1.GetSelectedSatsChar(0, 13).ToString());
			sats.UpdateSatPreferences();
			Assert.AreSame(item.Image, icon.Image);
			File.Delete(png);
		}

		/// <summary>
		/// Matches the signature of addImage, so a delegate can call it with a native string.
		/// </summary>
		delegate int AddImageCall(sbyte* path);

		static int AddImage(IconImport dialog, string path)
		{
			// addImage is private, so it is bound by reflection; the unmanaged string is freed
			// whether or not the call throws.
			MethodInfo m = typeof(IconImport).GetMethod("addImage", BindingFlags.Instance | BindingFlags.NonPublic);
			IntPtr p = Marshal.StringToHGlobalAnsi(path);
			try { return ((AddImageCall)Delegate.CreateDelegate(typeof(AddImageCall), dialog, m))((sbyte*)p); }
			finally { Marshal.FreeHGlobal(p); }
		}

		[Test]
		public void IconImportAddsAnImageAndRemovesIt()
		{
			string copy = Path.Combine(Module1.DataFolder, "icons", "added.png");
			using (IconImport dialog = new IconImport())
			{
				ListView list = TestUtil.Get<ListView>(dialog, "listView1");
				// addImage returns the new item's index and copies the image into the icons folder
				// under the same file name.
				int i = AddImage(dialog, Png(Path.GetTempPath(), "added.png"));
				Assert.AreEqual("added", list.Items[i].Text);
				Assert.IsTrue(File.Exists(copy));

				Assert.AreNotEqual(IntPtr.Zero, list.Handle);
				list.Items[i].Selected = true;
				// Removing the selected item deletes the copied file and drops its list entry.
				TestUtil.Invoke(dialog, "btRemove_Click");
				Assert.IsFalse(File.Exists(copy));
				Assert.AreEqual(-1, list.Items.IndexOfKey(copy));
			}
		}

		[Test]
		public void IconImportRefusesAFileThatIsNotAnImage()
		{
			string text = Path.Combine(Path.GetTempPath(), "notanimage.png");
			File.WriteAllText(text, "not a picture");
			using (IconImport dialog = new IconImport())
			{
				// A file with a .png name but text content is refused with -1, and nothing is
				// copied.
				Assert.AreEqual(-1, AddImage(dialog, text));
				Assert.IsFalse(File.Exists(Path.Combine(Module1.DataFolder, "icons", "notanimage.png")));
			}
		}
	}
}
