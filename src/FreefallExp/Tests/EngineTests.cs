/*
 * These tests call the Module1 engine directly on simulation 0. A Freefall view is created with a
 * null argument only where a test needs its timer or its perspective. Each test starts from the
 * default simulation, which is reloaded and has its selection cleared. The tests cover clock
 * ticks, orbit bounds, save and reload round trips, rejected files, TLE import, picking by click
 * and by name, and scene transitions.
 */
using NUnit.Framework;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace FreefallExp
{
	[TestFixture]
	public unsafe class EngineTests
	{
		/// <summary>
		/// A name line followed by the two element lines, joined with "\n". Split('\n') gives the
		/// name at index 0, the lines at 1 and 2, and an empty last entry.
		/// </summary>
		const string Tle = "TEST SAT\n1 25544U 98067A   08264.51782528 -.00002182  00000-0 -11606-4 0  2927\n2 25544  51.6416 247.4627 0006703 130.5360 325.0288 15.72125391563537\n";

		/// <summary>
		/// Returns a pointer to an unmanaged ANSI copy of the string, for the engine calls that
		/// take sbyte*.
		/// </summary>
		static sbyte* Ansi(string s)
		{
			return (sbyte*)Marshal.StringToHGlobalAnsi(s).ToPointer();
		}

		/// <summary>
		/// Puts a GUID in front of the given name so the file is unique. The name stays at the end,
		/// so the extension and the base name (used as a group name) are as given.
		/// </summary>
		static string TempFile(string name, string text)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "-" + name);
			File.WriteAllText(path, text);
			return path;
		}

		[SetUp]
		public void DefaultSimulation()
		{
			Assert.AreEqual(0, Module1.Reconfigure(0, 0));
			Module1.ClearSelection(0);
		}

		/// <summary>The satellites, groups and scenes of default.ffs are the ones loaded.</summary>
		static void AssertDefaultSimulation()
		{
			// Counts for the default simulation: 3 satellites, 2 groups and 2 scenes, with
			// satellite 0 named "ISS (ZARYA)".
			Assert.AreEqual(3, Module1.GetNumSatellites(0));
			Assert.AreEqual(2, Module1.GetNumSatGroups(0));
			Assert.AreEqual(2, Module1.GetNumObservations(0));
			Assert.AreEqual("ISS (ZARYA)", new string(Module1.GetSatModelElements(0)->modelName));
		}

		[Test]
		public void DefaultSimulationHasSatellitesAndScenes()
		{
			AssertDefaultSimulation();
		}

		[Test]
		public void PlayMovesClockAndSatellites()
		{
			iSimulation* simulation = Module1.GetSimulation(0);
			iSatModel* iss = Module1.GetSatModelElements(0);
			double longitude = iss->longitude;
			using (Freefall view = new Freefall(null))
			{
				long clock = simulation->surrogateClock;
				view.startSimulation();
				for (int i = 0; i < 10; i++)
				{
					// Calls the timer handler directly with the view's private timer instead of
					// waiting for real ticks. Ten calls must move surrogateClock on by exactly 10.
					Freefall.TimerEvent(TestUtil.Get<System.Timers.Timer>(view, "tmr"), null);
				}
				view.stopSimulation();
				Assert.AreEqual(clock + 10, simulation->surrogateClock);
				Assert.AreNotEqual(longitude, iss->longitude);
			}
		}

		[Test]
		public void OrbitStaysWithinItsInclinationAndHeight()
		{
			iConfig* config = Module1.GetConfig(0);
			iSatModel* iss = Module1.GetSatModelElements(0);
			double maxLatitude = 0;
			// Runs 92 iterations, each adding 60 to julianDay and calling step. The highest
			// latitude reached must lie between 50 and 51.65, just above the 51.6416 inclination
			// in the element set's second line.
			for (int minute = 0; minute < 92; minute++)
			{
				config->julianDay += 60;
				Module1.step(0);
				maxLatitude = Math.Max(maxLatitude, Math.Abs(iss->latitude));
				Assert.That(iss->altitude, Is.InRange(330.0, 380.0));
				Assert.That(iss->longitude, Is.InRange(-180.0, 180.0));
			}
			Assert.That(maxLatitude, Is.InRange(50.0, 51.65));
		}

		[Test]
		public void SavedSimulationOpensAgainTheSame()
		{
			iConfig* config = Module1.GetConfig(0);
			iSatModel* sats = Module1.GetSatModelElements(0);
			sats[1].selected = 1;
			// Sets option 4 only on selected satellites. After the reload, satellite 1 has it set
			// and satellite 0 does not.
			Module1.ModifySelectedSatsChar(0, 4, 1);
			config->showGrid = 1;
			// Adds a scene, which becomes index 2 after the default two, so it can be named and
			// found there after reloading.
			Module1.InsertObservation(0, -1);
			Module1.SetObservationName(0, 2, Ansi("Mine"));
			string wav = TempFile("tone.wav", "RIFF\0\0\0\0WAVEfmt ");
			AEArray* tracks = Module1.AEArrayCreate(4);
			Module1.AEArrayAddElement(tracks, Module1.MPCreateTrackWithUrl(Ansi(wav)));
			// A one-track list is prepared before saving. After the reload, MPGetTracks must hold
			// that single track with the same file path.
			Module1.MPPrepSave(tracks);
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ffs");
			Assert.AreEqual(0, Module1.SaveThemes(0, Ansi(path)));

			Module1.Reconfigure(0, 0);
			Module1.strncpy(config->simulationPath, Ansi(path), 1024);
			Assert.AreEqual(0, Module1.Reconfigure(0, 1));

			// Read again after the reload rather than reusing the earlier pointer.
			sats = Module1.GetSatModelElements(0);
			Assert.AreEqual(3, Module1.GetNumSatellites(0));
			Assert.AreEqual(1, sats[1].options[4]);
			Assert.AreEqual(0, sats[0].options[4]);
			Assert.AreEqual("classic", new string(Module1.GetSatGroupName(0, sats[1].group)));
			Assert.AreEqual(1, config->showGrid);
			Assert.AreEqual("Mine", new string(Module1.GetObservationName(0, 2)));
			Assert.AreEqual(1, Module1.MPGetTracks()->count);
			Assert.AreEqual(wav, new string(((TrackInfo*)Module1.MPGetTracks()->elements[0])->path));
			Assert.AreEqual(path, new string(config->simulationPath));
		}

		[Test]
		public void UnreadableSimulationLeavesTheCurrentOneAndItsPath()
		{
			iConfig* config = Module1.GetConfig(0);
			// Starts from an empty file and saves the current simulation into it. The path is then
			// pointed at a file that cannot be read. The failed load must keep the 3 satellites
			// and put simulationPath back to the saved file.
			string saved = TempFile("saved.ffs", "");
			Module1.strncpy(config->simulationPath, Ansi(saved), 1024);
			Assert.AreEqual(0, Module1.SaveThemes(0, config->simulationPath));
			Module1.strncpy(config->simulationPath, Ansi(TempFile("bad.ffs", "not a simulation\n")), 1024);
			Assert.AreEqual(-1, Module1.Reconfigure(0, 1));
			Assert.AreEqual(3, Module1.GetNumSatellites(0));
			Assert.AreEqual(saved, new string(config->simulationPath));
		}

		[Test]
		public void BadLineFurtherOnLeavesTheCurrentSimulation()
		{
			iConfig* config = Module1.GetConfig(0);
			// The header line is accepted, but "showGrid yes" is not. The whole load is rejected,
			// and the default simulation stays exactly as it was.
			Module1.strncpy(config->simulationPath, Ansi(TempFile("bad.ffs", "FreefallSimulation 1\nshowGrid yes\n")), 1024);
			Assert.AreEqual(-1, Module1.Reconfigure(0, 1));
			AssertDefaultSimulation();
		}

		[Test]
		public void SatelliteWithoutGroupLineJoinsTheFilesGroup()
		{
			iConfig* config = Module1.GetConfig(0);
			string[] tle = Tle.Split('\n');
			// A satellite with tle1 and tle2 lines but no group line. It is put in a group named
			// after the file's base name, and the simulation can still be saved back.
			string path = TempFile("nogroup.ffs", "FreefallSimulation 1\nsatellite LONE\ntle1 " + tle[1] + "\ntle2 " + tle[2] + "\n");
			Module1.strncpy(config->simulationPath, Ansi(path), 1024);
			Assert.AreEqual(0, Module1.Reconfigure(0, 1));
			iSatModel* sat = Module1.GetSatModelElements(0);
			Assert.AreEqual(Path.GetFileNameWithoutExtension(path), new string(Module1.GetSatGroupName(0, sat->group)));
			Assert.AreEqual(0, Module1.SaveThemes(0, config->simulationPath));
		}

		[Test]
		public void PreferencesAreKeptApartFromTheSimulation()
		{
			iConfig* config = Module1.GetConfig(0);
			// windowWidth is written to preferences.txt in DataFolder and must not appear in the
			// saved simulation.
			config->windowWidth = 800;
			Module1.SavePreferences(0);
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ffs");
			Module1.SaveThemes(0, Ansi(path));
			StringAssert.DoesNotContain("windowWidth", File.ReadAllText(path));
			StringAssert.Contains("windowWidth 800", File.ReadAllText(Path.Combine(Module1.DataFolder, "preferences.txt")));
		}

		[Test]
		public void TleFileImportsAsNewGroup()
		{
			string path = TempFile("extra.txt", Tle);
			// One element set gives a result of 1 and a fourth satellite, in a new group at index
			// 2 named after the file. Text with no element lines, lines that only start with 1 and
			// 2, and a missing file all return -1, and none of them adds a group.
			Assert.AreEqual(1, Module1.ImportTLE(0, Ansi(path)));
			Assert.AreEqual(4, Module1.GetNumSatellites(0));
			Assert.AreEqual(Path.GetFileNameWithoutExtension(path), new string(Module1.GetSatGroupName(0, 2)));
			Assert.AreEqual(-1, Module1.ImportTLE(0, Ansi(TempFile("empty.txt", "no elements here\n"))));
			Assert.AreEqual(-1, Module1.ImportTLE(0, Ansi(TempFile("fruit.txt", "1 apples\n2 bananas\n"))));
			Assert.AreEqual(3, Module1.GetNumSatGroups(0));
			Assert.AreEqual(-1, Module1.ImportTLE(0, Ansi("/nonexistent/file.txt")));
		}

		[Test]
		public void ClickPicksTheNearestVisibleSatellite()
		{
			TestUtil.SetClock(TestUtil.IssInView);
			Module1.GLResize(0, 800, 600);
			iSatModel* sats = Module1.GetSatModelElements(0);
			float x, y;
			int seen = -1;
			// Uses the first satellite that projects onto the 800 by 600 view. A click 2 pixels
			// away still picks it. With a last argument of 1 the selected count goes to 1, and
			// with 0 it returns to 0, with the same index returned both times. Once the satellite
			// is made invisible, the same click returns -1.
			for (int j = 0; j < 3 && seen < 0; j++)
			{
				if (Module1.Project(sats + j, out x, out y))
				{
					seen = j;
					Assert.AreEqual(j, Module1.SelectSatellite(0, (int)x + 2, (int)y - 2, 1, 1));
					Assert.AreEqual(1, Module1.GetNumSelectedSatellites(0));
					Assert.AreEqual(j, Module1.SelectSatellite(0, (int)x, (int)y, 1, 0));
					Assert.AreEqual(0, Module1.GetNumSelectedSatellites(0));
					sats[j].visible = 0;
					Assert.AreEqual(-1, Module1.SelectSatellite(0, (int)x, (int)y, 1, 1));
				}
			}
			Assert.That(seen, Is.GreaterThanOrEqualTo(0));
		}

		[Test]
		public void SatellitePerspectiveKeepsItsSatelliteInFrontInTheCentre()
		{
			// Half an hour before IssInView the ISS is south of 45°, on the far side of the Earth.
			TestUtil.SetClock(TestUtil.IssInView - 1800);
			using (Freefall view = new Freefall(null))
			{
				// Stops the timer so no tick moves the satellite between setting the perspective
				// and checking the projection.
				view.stopTimer();
				Module1.GLResize(0, 800, 600);
				view.setPerspective(1);
				float x, y;
				Assert.IsTrue(Module1.Project(Module1.GetSatModelElements(0), out x, out y));
				// Perspective 1 must put satellite 0 at the centre of the 800 by 600 view, (400,
				// 300), to within half a pixel. A click there must pick it.
				Assert.AreEqual(400f, x, 0.5f);
				Assert.AreEqual(300f, y, 0.5f);
				Assert.AreEqual(0, Module1.SelectSatellite(0, 400, 300, 1, 1));
			}
		}

		[Test]
		public void NameSearchWrapsAndMissesGiveMinusOne()
		{
			sbyte* text = Ansi("de");
			// Repeating the search for "de" gives 2 again. Searching "A" gives 0, 1, 2 and then 0,
			// so each search starts after the last match and wraps around. No match gives -1.
			Assert.AreEqual(2, Module1.FindSatellite(0, text, 1, 1));
			Assert.AreEqual(2, Module1.FindSatellite(0, text, 1, 1));
			sbyte* a = Ansi("A");
			Assert.AreEqual(0, Module1.FindSatellite(0, a, 1, 1));
			Assert.AreEqual(1, Module1.FindSatellite(0, a, 1, 1));
			Assert.AreEqual(2, Module1.FindSatellite(0, a, 1, 1));
			Assert.AreEqual(0, Module1.FindSatellite(0, a, 1, 1));
			Assert.AreEqual(-1, Module1.FindSatellite(0, Ansi("zzz"), 1, 1));
		}

		[Test]
		public void TransitionReachesTheNextSceneAfterItsDuration()
		{
			iConfig* config = Module1.GetConfig(0);
			iView* view = Module1.GetView(0);
			// The Scenes panel shows a duration of 25 as 2.5 seconds, so a duration of 1 is a
			// tenth of a second. The 150 ms sleep outlasts it, and one step then lands exactly on
			// the target scene (cx 0, perspective 2).
			config->durationBetweenObservations = 1;
			Module1.Transition(0, -1);
			System.Threading.Thread.Sleep(150);
			Module1.step(0);
			Assert.AreEqual(0f, view->cx);
			Assert.AreEqual(2, view->perspective);
		}
	}
}
