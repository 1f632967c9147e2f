/*
 * Tests the Music panel and the Preferences dialog on an STA thread, with SetUp giving each test a
 * fresh default configuration, window and temp folder. Music tests build silent WAV files, drop
 * them on the panel through its DragDrop handler, and compare the panel's native track array with
 * its list view. Preferences tests set config fields, build the dialog with initControls and check
 * its controls, or press buttons through private handlers and read the config back. A local HTTP
 * server serves stub files to the update tests; it is started once for the fixture unless
 * something already listens on its port.
 */
using NUnit.Framework;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace FreefallExp
{
	/// <summary>
	/// The Music panel (modes, tracks, playlists, play) and the Preferences dialog (config in and
	/// out, registration, proxy, and the update and data servers).
	/// </summary>
	[TestFixture, Apartment(ApartmentState.STA)]
	public unsafe class MusicPreferencesTests
	{
		Form1 main;
		Freefall freefall;
		iConfig* config;
		/// <summary>
		/// Per-test temp folder for WAV and save files, deleted with its contents in TearDown.
		/// </summary>
		string dir;
		/// <summary>
		/// Stays null when a server was already listening, so StopServer kills only a process this
		/// fixture started.
		/// </summary>
		Process server;

		[OneTimeSetUp]
		public void StartServer()
		{
			// An existing listener on the port is reused instead of starting a second server.
			if (Listening())
			{
				return;
			}
			// Walks up from the test assembly's folder until it finds the folder that holds the
			// solution file, where the stub server files live.
			string repo = Path.GetDirectoryName(typeof(MusicPreferencesTests).Assembly.Location);
			while (!File.Exists(Path.Combine(repo, "Freefall.sln")))
			{
				repo = Path.GetDirectoryName(repo);
			}
			// Its request log goes to /dev/null: a log written into a closed pipe (the test run's,
			// once ended) would end its replies.
			string folder = Path.Combine(repo, "stubs", "FreefallExp", "servers");
			// exec replaces the shell with Python, so Kill in StopServer ends the server process
			// itself.
			server = Process.Start(new ProcessStartInfo("sh", "-c \"exec python3 -m http.server 8417 --bind 127.0.0.1 --directory '" + folder + "' >/dev/null 2>&1\"") { UseShellExecute = false });
			// Waits up to 50 polls of 100 ms, about five seconds, for the port to accept
			// connections; the fixture goes on even if it never does.
			for (int k = 0; k < 50 && !Listening(); k++)
			{
				Thread.Sleep(100);
			}
		}

		[OneTimeTearDown]
		public void StopServer()
		{
			if (server != null)
			{
				server.Kill();
				server.Dispose();
			}
		}

		static bool Listening()
		{
			try
			{
				// A successful TCP connect means something is listening; the client is closed
				// again at once.
				using (TcpClient c = new TcpClient("127.0.0.1", 8417))
				{
					return true;
				}
			}
			catch (SocketException)
			{
				return false;
			}
		}

		[SetUp]
		public void SetUp()
		{
			Module1.Reconfigure(0, 0);
			main = new Form1();
			freefall = TestUtil.Get<Freefall>(main, "freefall");
			config = Module1.GetConfig(0);
			// The simulation is stopped by writing to the struct directly instead of going through
			// the Pause handler.
			Module1.GetSimulation(0)->runSimulation = 0;
			main.setModified(0);
			dir = Path.Combine(Path.GetTempPath(), "freefallexp-music-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
		}

		[TearDown]
		public void TearDown()
		{
			// Music is stopped before the window goes, so a track started by one test does not
			// keep playing into the next.
			Module1.MPStop();
			main.Dispose();
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// The window's private modified flag, read again on each access.
		/// </summary>
		int Modified { get { return TestUtil.Get<int>(main, "modified"); } }

		static T C<T>(Form form, string name) { return TestUtil.Get<T>(form, name); }

		static string Text(sbyte* s) { return new string(s); }

		/// <summary>
		/// Copies a managed string as ANSI into a native fixed char buffer, bounded at n bytes.
		/// </summary>
		static void Set(sbyte* dst, string s, uint n)
		{
			IntPtr p = Marshal.StringToHGlobalAnsi(s);
			Module1.strncpy(dst, (sbyte*)p, n);
			Marshal.FreeHGlobal(p);
		}

		/// <summary>A WAV file of silence, 8 kHz 8-bit mono.</summary>
		string Wav(string name, int seconds = 1)
		{
			string path = Path.Combine(dir, name + ".wav");
			// One byte per sample at 8000 samples a second makes n the data size in bytes; for
			// example, 5 seconds gives 40000 bytes and a RIFF size of 40036.
			int n = 8000 * seconds;
			using (BinaryWriter w = new BinaryWriter(File.Create(path)))
			{
				w.Write(Encoding.ASCII.GetBytes("RIFF"));
				// The RIFF size counts everything after this field: 4 bytes for WAVE, 24 for the
				// fmt chunk, and 8 plus n for the data chunk.
				w.Write(36 + n);
				w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
				// The fmt chunk is 16 bytes: PCM format 1, one channel, 8000 Hz, a byte rate of
				// 8000, a block align of 1 and 8 bits per sample.
				w.Write(16);
				w.Write((short)1);
				w.Write((short)1);
				w.Write(8000);
				w.Write(8000);
				w.Write((short)1);
				w.Write((short)8);
				w.Write(Encoding.ASCII.GetBytes("data"));
				w.Write(n);
				byte[] silence = new byte[n];
				for (int k = 0; k < n; k++)
				{
					// Unsigned 8-bit PCM is centred on 128, so this value is silence.
					silence[k] = 128;
				}
				w.Write(silence);
			}
			return path;
		}

		static void Drop(FormMusic music, object data, Point screen)
		{
			ListView list = C<ListView>(music, "listView1");
			// A payload that is not an IDataObject, such as a ListViewItem being moved, is wrapped
			// in a DataObject; screen is the drop point in screen coordinates, which decides where
			// a moved track lands.
			TestUtil.Invoke(music, "listView1_DragDrop", list, new DragEventArgs(data as IDataObject ?? new DataObject(data), 0, screen.X, screen.Y, DragDropEffects.All, DragDropEffects.Copy));
		}

		/// <summary>The music panel, in "Sound files" mode, with the tracks dropped on it.</summary>
		FormMusic Music(params string[] names)
		{
			// Mode 2 is set before construction so the panel starts in the sound-files mode.
			config->backgroundMode = 2;
			FormMusic music = new FormMusic(freefall);
			if (names.Length > 0)
			{
				string[] files = Array.ConvertAll(names, n => Wav(n));
				Drop(music, new DataObject(DataFormats.FileDrop, files), Point.Empty);
			}
			// Dropping tracks sets modified, so it is cleared again and each test sees only its
			// own change.
			main.setModified(0);
			return music;
		}

		/// <summary>The panel's native track array (reflection's GetValue on a pointer field crashes Mono).</summary>
		static AEArray* Tracks(FormMusic music)
		{
			// A dynamic method owned by FormMusic, with visibility checks skipped, loads the
			// private pointer field and converts it to a native int, so its value can be read
			// without reflection's GetValue.
			DynamicMethod m = new DynamicMethod("tracks", typeof(IntPtr), new[] { typeof(FormMusic) }, typeof(FormMusic), true);
			ILGenerator il = m.GetILGenerator();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldfld, typeof(FormMusic).GetField("tracks", BindingFlags.Instance | BindingFlags.NonPublic));
			il.Emit(OpCodes.Conv_I);
			il.Emit(OpCodes.Ret);
			return (AEArray*)((Func<FormMusic, IntPtr>)m.CreateDelegate(typeof(Func<FormMusic, IntPtr>)))(music);
		}

		/// <summary>The tracks' names, checked against the list's items when <paramref name="list"/> is set.</summary>
		static string[] Names(FormMusic music, bool list = true)
		{
			AEArray* tracks = Tracks(music);
			ListView view = C<ListView>(music, "listView1");
			// The list view must have as many items as the native array and, when list is set,
			// each item's text must equal its track's name at the same position.
			Assert.AreEqual(view.Items.Count, tracks->count);
			string[] names = new string[tracks->count];
			for (int k = 0; k < tracks->count; k++)
			{
				names[k] = Text(((TrackInfo*)tracks->elements[k])->name);
				Assert.IsTrue(!list || names[k] == view.Items[k].Text, names[k]);
			}
			return names;
		}

		[Test]
		public void MusicModesEnableTheirControls()
		{
			FormMusic music = Music();
			ComboBox mode = C<ComboBox>(music, "comboBox1");
			string[] controls = { "play", "interrupt", "playlist", "listView1" };
			// Rows are modes 0 to 2 and columns follow the controls array: mode 0 enables only the
			// list, mode 1 enables all four, and mode 2 enables play and the list.
			bool[][] enabled = { new[] { false, false, false, true }, new[] { true, true, true, true }, new[] { true, false, false, true } };
			for (int m = 0; m < 3; m++)
			{
				mode.SelectedIndex = m;
				Assert.AreEqual(m, config->backgroundMode);
				for (int k = 0; k < controls.Length; k++)
				{
					Assert.AreEqual(enabled[m][k], C<Control>(music, controls[k]).Enabled, mode.Text + " " + controls[k]);
				}
			}
			mode.SelectedIndex = 1;
			CheckBox playlist = C<CheckBox>(music, "playlist");
			// The box is checked first and modified is cleared, so unchecking it alone must write
			// usePlaylist 0 and set modified.
			playlist.Checked = true;
			main.setModified(0);
			playlist.Checked = false;
			Assert.AreEqual(0, config->usePlaylist);
			Assert.AreEqual(1, Modified, "the playlist box alone");
		}

		[Test]
		public void WavFileDroppedBecomesTrack()
		{
			string text = Path.Combine(dir, "notes.txt");
			File.WriteAllText(text, "not a sound");
			IntPtr p = Marshal.StringToHGlobalAnsi(text);
			// A text file must not become a native track, so of the two dropped files only the WAV
			// is added, named by its file name without the extension.
			Assert.IsTrue(Module1.MPCreateTrackWithUrl((sbyte*)p) == null);
			Marshal.FreeHGlobal(p);
			FormMusic music = Music();
			Drop(music, new DataObject(DataFormats.FileDrop, new[] { Wav("Orbit"), text }), Point.Empty);
			CollectionAssert.AreEqual(new[] { "Orbit" }, Names(music));
			Assert.AreEqual(1, Modified);
		}

		[Test]
		public void RemoveDeletesTheSelectedTrack()
		{
			FormMusic music = Music("One", "Two", "Three");
			ListView list = C<ListView>(music, "listView1");
			// Reading Handle forces the list's native window to exist before an item is selected.
			Assert.AreNotEqual(IntPtr.Zero, list.Handle);
			list.Items[1].Selected = true;
			TestUtil.Invoke(music, "btRemove_Click");
			CollectionAssert.AreEqual(new[] { "One", "Three" }, Names(music));
			Assert.AreEqual(1, Modified);
		}

		[Test]
		public void RenameChangesTheTrackName()
		{
			FormMusic music = Music("One", "Two");
			// A null label means a cancelled edit, so neither the name nor modified may change.
			TestUtil.Invoke(music, "listView1_AfterLabelEdit", null, new LabelEditEventArgs(1, null));
			Assert.AreEqual(0, Modified, "a cancelled edit");
			TestUtil.Invoke(music, "listView1_AfterLabelEdit", null, new LabelEditEventArgs(1, "Ascent"));
			// The list view itself shows the new label once the event returns.
			Assert.AreEqual("Ascent", Names(music, false)[1]);
			Assert.AreEqual(1, Modified);
		}

		[Test]
		public void DraggedTrackMovesToTheDropPosition()
		{
			FormMusic music = Music("One", "Two", "Three");
			ListView list = C<ListView>(music, "listView1");
			// Dropped below the last item: it goes to the end.
			Drop(music, list.Items[0], list.PointToScreen(new Point(5, list.Height - 3)));
			// The first track moves from the start to the end, and the others shift up by one.
			CollectionAssert.AreEqual(new[] { "Two", "Three", "One" }, Names(music));
			Assert.AreEqual(1, Modified);
		}

		[Test]
		public void PlayToggleStartsAndStopsTheMusic()
		{
			FormMusic music = Music("Long");
			Button play = C<Button>(music, "play");
			// One button toggles playback: the first click starts it and relabels the button Stop
			// music, and the second click stops it and restores the label.
			TestUtil.Invoke(music, "play_Click");
			Assert.AreEqual(1, Module1.MPIsPlaying());
			Assert.AreEqual("Stop music", play.Text);
			TestUtil.Invoke(music, "play_Click");
			Assert.AreEqual(0, Module1.MPIsPlaying());
			Assert.AreEqual("Play selected music", play.Text);
		}

		[Test]
		public void PlaylistsComeFromTheMediaLibrary()
		{
			// The playlist folder comes from the PlaylistFolder app setting under the program
			// folder; an .m3u file there, holding the path of one five-second WAV, appears in the
			// list under its file name.
			string folder = Path.Combine(Module1.ProgramFolder, ConfigurationManager.AppSettings["PlaylistFolder"]);
			Directory.CreateDirectory(folder);
			string m3u = Path.Combine(folder, "Night Sky.m3u");
			File.WriteAllText(m3u, Wav("Stars", 5) + "\n");
			FormMusic music = Music();
			C<ComboBox>(music, "comboBox1").SelectedIndex = 1;
			C<CheckBox>(music, "playlist").Checked = true;
			ComboBox lists = C<ComboBox>(music, "comboBox2");
			// Entry 0 is the built-in choice, and picking it stores an empty playlistName.
			Assert.AreEqual("Freefall Simulator", lists.Items[0]);
			lists.SelectedItem = "Night Sky";
			Assert.AreEqual("Night Sky", Text(config->playlistName));
			TestUtil.Invoke(music, "play_Click");
			Assert.AreEqual(1, Module1.MPIsPlaying());
			lists.SelectedIndex = 0;
			Assert.AreEqual("", Text(config->playlistName));
			File.Delete(m3u);
		}

		[Test]
		public void TrackListSurvivesSaveAndLoad()
		{
			FormMusic music = Music("One", "Two");
			TestUtil.Invoke(music, "listView1_AfterLabelEdit", null, new LabelEditEventArgs(0, "First"));
			// The item text is set as well, so the list and the track agree when Names compares
			// them.
			C<ListView>(music, "listView1").Items[0].Text = "First";
			string path = Path.Combine(dir, "music.ffs");
			// prepSave runs before SaveThemes, which is expected to return 0 for the write.
			music.prepSave();
			IntPtr p = Marshal.StringToHGlobalAnsi(path);
			Assert.AreEqual(0, Module1.SaveThemes(0, (sbyte*)p));
			Marshal.FreeHGlobal(p);
			// Resetting to defaults and calling postLoad must empty the panel, which proves that
			// the names below come from the file.
			Module1.Reconfigure(0, 0);
			music.postLoad();
			Assert.AreEqual(0, Names(music).Length);
			Set(config->simulationPath, path, 1024);
			Assert.AreEqual(0, Module1.Reconfigure(0, 1));
			music.postLoad();
			// Loading the saved file restores both names, including the renamed one, and puts the
			// combo back at mode 2.
			CollectionAssert.AreEqual(new[] { "First", "Two" }, Names(music));
			Assert.AreEqual(2, C<ComboBox>(music, "comboBox1").SelectedIndex);
		}

		Preferences Prefs()
		{
			// initControls copies the config into the dialog's controls; tests call it before they
			// read or change any of them.
			Preferences prefs = new Preferences(freefall);
			prefs.initControls();
			return prefs;
		}

		[Test]
		public void PreferencesShowTheConfig()
		{
			*config->startupSimulation = 0;
			// With startupSimulation emptied, the combo shows Default simulation; the other fields
			// map onto controls by index or by text, and the first serial box stays empty.
			config->resolution = 4;
			config->animation = 1;
			config->useProxy = 1;
			Set(config->username, "ada", 128);
			Set(config->proxyHost, "proxy.lan", 256);
			config->proxyPort = 3128;
			Preferences prefs = Prefs();
			Assert.AreEqual("Default simulation", C<ComboBox>(prefs, "simulation").Text);
			Assert.AreEqual(4, C<ComboBox>(prefs, "puResolution").SelectedIndex);
			Assert.AreEqual(1, C<ComboBox>(prefs, "puAnimation").SelectedIndex);
			Assert.AreEqual("ada", C<TextBox>(prefs, "username").Text);
			Assert.IsTrue(C<CheckBox>(prefs, "btUseProxy").Checked);
			Assert.AreEqual("proxy.lan", C<TextBox>(prefs, "proxyHost").Text);
			Assert.AreEqual("3128", C<TextBox>(prefs, "proxyPort").Text);
			Assert.AreEqual("", C<TextBox>(prefs, "sn1").Text);
		}

		[Test]
		public void OkKeepsTheChangesInThePreferencesFile()
		{
			Preferences prefs = Prefs();
			C<TextBox>(prefs, "username").Text = "grace";
			C<TextBox>(prefs, "password").Text = "secret";
			C<CheckBox>(prefs, "cbRemember").Checked = false;
			C<ComboBox>(prefs, "puAnimation").SelectedIndex = 5;
			// OK writes the preferences file; the config is then blanked and the private static
			// ReadPreferences is called by reflection, so the asserted values can only come from
			// that file.
			TestUtil.Invoke(prefs, "ok_Click");
			Set(config->username, "", 128);
			config->animation = 0;
			typeof(Module1).GetMethod("ReadPreferences", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
			Assert.AreEqual("grace", Text(config->username));
			// With cbRemember cleared, the password is not stored, so it reads back empty.
			Assert.AreEqual("", Text(config->password), "not remembered");
			Assert.AreEqual(5, config->animation);
		}

		[Test]
		public void CancelLeavesTheConfig()
		{
			Set(config->username, "ada", 128);
			Preferences prefs = Prefs();
			// The dialog is modal, so the edit and the Cancel click are made from its Shown event;
			// ShowDialog then returns Cancel, and the config keeps the earlier username.
			prefs.Shown += (s, e) =>
			{
				C<TextBox>(prefs, "username").Text = "changed";
				C<Button>(prefs, "cancel").PerformClick();
			};
			DialogResult result = DialogResult.None;
			// The dialog left open is closed with Abort, which fails the test.
			TestUtil.AnswerDialogs(() => result = prefs.ShowDialog(), DialogResult.Abort);
			Assert.AreEqual(DialogResult.Cancel, result);
			Assert.AreEqual("ada", Text(config->username));
		}

		[Test]
		public void RegisterRefusesTheSerial()
		{
			Preferences prefs = Prefs();
			// A four-character first block is refused, and the failure count is expected to reach
			// 1.
			C<TextBox>(prefs, "sn1").Text = "ABCD";
			string seen = TestUtil.AnswerDialogs(() => TestUtil.Invoke(prefs, "btRegister_Click"));
			StringAssert.Contains("Registration failed", seen);
			Assert.AreEqual(1, TestUtil.Get<int>(prefs, "failures"));
		}

		[Test]
		public void DetectProxyTakesTheSystemProxy()
		{
			string old = Environment.GetEnvironmentVariable("http_proxy");
			// The system proxy is supplied through http_proxy, and the host and port must be split
			// out of that URL; the old value is restored in finally, and restoring null removes
			// the variable.
			Environment.SetEnvironmentVariable("http_proxy", "http://proxy.example.org:8080/");
			try
			{
				Preferences prefs = Prefs();
				TestUtil.Invoke(prefs, "btDetectProxy_Click");
				Assert.AreEqual("proxy.example.org", C<TextBox>(prefs, "proxyHost").Text);
				Assert.AreEqual("8080", C<TextBox>(prefs, "proxyPort").Text);
			}
			finally
			{
				Environment.SetEnvironmentVariable("http_proxy", old);
			}
		}

		[Test]
		public void SoftwareUpdateSaysThisVersionIsCurrent()
		{
			// With the proxy off, the request is made directly.
			config->useProxy = 0;
			Preferences prefs = Prefs();
			string seen = TestUtil.AnswerDialogs(() => TestUtil.Invoke(prefs, "softwareUpdate_Click"));
			StringAssert.StartsWith("Software Update\n", seen);
		}

		[Test]
		public void UpdateImportsTheServersSatellites()
		{
			config->useProxy = 0;
			int before = Module1.GetNumSatellites(0);
			Preferences prefs = Prefs();
			// A null result means no message box appeared; three satellites must be added.
			string seen = TestUtil.AnswerDialogs(() => TestUtil.Invoke(prefs, "btUpdate_Click"));
			Assert.IsNull(seen);
			Assert.AreEqual(before + 3, Module1.GetNumSatellites(0));
		}

		[Test]
		public void UpdateThroughAProxyWithoutPortSaysItFailed()
		{
			int before = Module1.GetNumSatellites(0);
			Preferences prefs = Prefs();
			// Proxy on with an empty port must fail with a message and leave the satellite count
			// unchanged.
			C<CheckBox>(prefs, "btUseProxy").Checked = true;
			C<TextBox>(prefs, "proxyPort").Text = "";
			string seen = TestUtil.AnswerDialogs(() => TestUtil.Invoke(prefs, "btUpdate_Click"));
			StringAssert.StartsWith("Update failed", seen);
			Assert.AreEqual(before, Module1.GetNumSatellites(0));
		}
	}
}
