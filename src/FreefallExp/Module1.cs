using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Media;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace FreefallExp
{
	/// <summary>
	/// The simulation's settings. Some fields keep fixed byte offsets; the others fill the space
	/// between them.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public unsafe struct iConfig
	{
		[FieldOffset(0)] public int simulationRate;
		[FieldOffset(4)] public int backgroundMode;
		[FieldOffset(8)] public int interruptPlaylist;
		[FieldOffset(12)] public int usePlaylist;
		[FieldOffset(16)] public float delayBetweenObservations;
		[FieldOffset(20)] public int durationBetweenObservations;
		[FieldOffset(24)] public sbyte showImagery;
		[FieldOffset(25)] public sbyte showNight;
		[FieldOffset(26)] public sbyte showCoastlines;
		[FieldOffset(27)] public sbyte showBoundaries;
		[FieldOffset(28)] public sbyte showCities;
		[FieldOffset(29)] public sbyte showTime;
		[FieldOffset(30)] public sbyte showNetwork;
		[FieldOffset(31)] public sbyte showGrid;
		[FieldOffset(32)] public sbyte showLinks;
		[FieldOffset(36)] public int imagery;
		[FieldOffset(40)] public int gridSpacing;
		[FieldOffset(56)] public double julianDay;
		[FieldOffset(64)] public fixed sbyte playlistName[256];
		[FieldOffset(0x84c)] public fixed float gridColor[3];
		[FieldOffset(0x864)] public fixed float coastlinesColor[3];
		[FieldOffset(0x874)] public fixed float boundariesColor[3];
		[FieldOffset(0x884)] public float shadow;
		[FieldOffset(2252)] public int internalClockRate;
		[FieldOffset(2256)] public int stepIncrement;
		[FieldOffset(0x8e4)] public fixed float linksColor[3];
		[FieldOffset(0x8f4)] public fixed float networkColor[3];
		[FieldOffset(0x904)] public fixed float citiesColor[3];
		[FieldOffset(2596)] public int windowWidth;
		[FieldOffset(2600)] public int windowHeight;
		[FieldOffset(2604)] public int resolution;
		[FieldOffset(2608)] public int animation;
		[FieldOffset(2612)] public int proxyPort;
		[FieldOffset(2616)] public sbyte antialias;
		[FieldOffset(2617)] public sbyte rememberAccount;
		[FieldOffset(2618)] public sbyte useProxy;
		[FieldOffset(2620)] public fixed sbyte username[128];
		[FieldOffset(2748)] public fixed sbyte password[128];
		[FieldOffset(2876)] public fixed sbyte proxyHost[256];
		[FieldOffset(4708)] public fixed sbyte initialDirectory[1024];
		[FieldOffset(5732)] public fixed sbyte simulationPath[1024];
		[FieldOffset(6756)] public fixed sbyte startupSimulation[1024];
		[FieldOffset(0x247b)] public sbyte dayNightAvailable;
	}

	[StructLayout(LayoutKind.Explicit)]
	public struct iSimulation
	{
		[FieldOffset(8)] public long surrogateClock;
		[FieldOffset(16)] public long SimulationInterval;
		[FieldOffset(24)] public sbyte runSimulation;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct iView
	{
		public float cx;
		public float cy;
		public float sy;
		public float tx;
		public float ty;
		public int lockedOn;
		public int perspective;
	}

	/// <summary>
	/// One satellite: its TLE, its mean elements, its last computed position and its display
	/// options. options[k] holds option k of FormSatellites; option 1 is <c>visible</c>.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct iSatModel
	{
		public fixed sbyte modelName[64];
		public sbyte hasRecord;
		public sbyte visible;
		public sbyte selected;
		public fixed sbyte options[16];
		public int group;
		public int icon;
		public fixed float color[3];
		public fixed float tailColor[3];
		public fixed float footprintColor[3];
		public double latitude;
		public double longitude;
		public double altitude;
		public fixed sbyte line1[72];
		public fixed sbyte line2[72];
		public double epoch;
		public double inclination;
		public double raan;
		public double eccentricity;
		public double argPerigee;
		public double meanAnomaly;
		public double meanMotion;
	}

	[StructLayout(LayoutKind.Explicit)]
	public unsafe struct TrackInfo
	{
		[FieldOffset(16)] public fixed sbyte name[256];
		[FieldOffset(272)] public fixed sbyte path[1024];
	}

	public unsafe struct AEArray
	{
		public int count;
		public int capacity;
		public void** elements;
	}

	public unsafe struct AEIntArray
	{
		public int count;
		public int capacity;
		public int* elements;
	}

	/// <summary>
	/// The simulation engine: one configuration, clock and view, the satellites propagated from
	/// their TLEs, the scenes, the simulation files and the music tracks.
	/// </summary>
	public static unsafe partial class Module1
	{
		const double EarthRadius = 6378.137;
		const double Mu = 398600.4418;
		const sbyte Fuzzy = 2;
		const int SATELLITE_VISIBLE = 1;
		const int USE_LARGE_SAT_ICON = 2;
		const int SATELLITE_COLOR = 3;
		const int SATELLITE_TAIL_COLOR = 5;
		const int SATELLITE_FOOTPRINT_COLOR = 7;
		const int USE_SAT_ICON = 13;
		static readonly DateTime Epoch1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

		static readonly string[] SimulationFields = {
			"simulationRate", "internalClockRate", "stepIncrement", "backgroundMode", "interruptPlaylist",
			"usePlaylist", "playlistName", "delayBetweenObservations", "durationBetweenObservations",
			"showImagery", "imagery", "showNight", "showCoastlines", "showBoundaries", "showCities", "showTime",
			"showNetwork", "showGrid", "gridSpacing", "showLinks", "shadow", "gridColor", "coastlinesColor",
			"boundariesColor", "linksColor", "networkColor", "citiesColor" };
		static readonly string[] PreferenceFields = {
			"windowWidth", "windowHeight", "initialDirectory", "startupSimulation", "resolution", "antialias",
			"animation", "username", "password", "rememberAccount", "useProxy", "proxyHost", "proxyPort" };
		static readonly string[] SatelliteFields = { "visible", "options", "icon", "color", "tailColor", "footprintColor" };
		static readonly string[] ViewFields = { "cx", "cy", "sy", "tx", "ty", "lockedOn", "perspective" };

		class Observation
		{
			public IntPtr name;
			public iView view;
		}

		static iConfig* config;
		static iSimulation* simulation;
		static iView* view;
		static iSatModel* satModels;
		static int numSats;
		static int satCapacity;
		static List<IntPtr> groupNames = new List<IntPtr>();
		static List<Observation> observations = new List<Observation>();
		static int currentObservation;
		static int transitionTarget = -1;
		static iView transitionFrom;
		static DateTime transitionStart;
		static DateTime lastSceneChange;
		static string findText;
		static int findPosition = -1;
		static AEArray* loadedTracks;
		static AEArray* savedTracks;
		static string simulationFile = "";

		/// <summary>The program's folder, where the default simulation and the cities list lie.</summary>
		public static string ProgramFolder = Path.GetDirectoryName(typeof(Module1).Assembly.Location);

		/// <summary>The user's own folder: the preferences file and the imported icons.</summary>
		public static string DataFolder
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FreefallExp"); }
		}

		/// <summary>The imported icons, numbered from 2 in the order of their file names.</summary>
		public static string IconsFolder
		{
			get { return Path.Combine(DataFolder, "icons"); }
		}

		static string PreferencesFile
		{
			get { return Path.Combine(DataFolder, "preferences.txt"); }
		}

		public static iConfig* GetConfig(int i)
		{
			Init();
			return config;
		}

		public static iSimulation* GetSimulation(int i)
		{
			Init();
			return simulation;
		}

		public static iView* GetView(int i)
		{
			Init();
			return view;
		}

		/// <summary>
		/// The first call builds the one instance: defaults, the preferences file, then the startup
		/// simulation when one is set and can be read, else the default one; the clock is set to now.
		/// </summary>
		static void Init()
		{
			if (config != null)
			{
				return;
			}
			config = (iConfig*)Alloc(sizeof(iConfig));
			simulation = (iSimulation*)Alloc(sizeof(iSimulation));
			view = (iView*)Alloc(sizeof(iView));
			// The view's timer runs from the start, so the simulation starts running.
			simulation->runSimulation = 1;
			loadedTracks = AEArrayCreate(16);
			savedTracks = loadedTracks;
			config->windowWidth = 0;
			config->windowHeight = 0;
			config->resolution = 2;
			config->animation = 3;
			config->dayNightAvailable = 1;
			SetString(config->initialDirectory, Environment.GetFolderPath(Environment.SpecialFolder.Personal), 1024);
			ReadPreferences();
			strncpy(config->simulationPath, config->startupSimulation, 1024);
			if (*config->simulationPath == 0 || Reconfigure(0, 1) < 0)
			{
				Reconfigure(0, 0);
			}
			resetNow(0);
		}

		static void* Alloc(int size)
		{
			byte* p = (byte*)Marshal.AllocHGlobal(size).ToPointer();
			for (int i = 0; i < size; i++)
			{
				p[i] = 0;
			}
			return p;
		}

		public static void strncpy(sbyte* dst, sbyte* src, uint n)
		{
			uint i = 0;
			for (; i < n && src[i] != 0; i++)
			{
				dst[i] = src[i];
			}
			for (; i < n; i++)
			{
				dst[i] = 0;
			}
		}

		/// <summary>Writes s as a zero-ended ANSI string, cut to fit size bytes.</summary>
		static void SetString(sbyte* dst, string s, int size)
		{
			byte[] bytes = Encoding.Default.GetBytes(s ?? "");
			int n = Math.Min(bytes.Length, size - 1);
			for (int i = 0; i < n; i++)
			{
				dst[i] = (sbyte)bytes[i];
			}
			dst[n] = 0;
		}

		static IntPtr NewString(string s)
		{
			return Marshal.StringToHGlobalAnsi(s);
		}

		// ---------------------------------------------------------------- clock and propagation

		public static void resetNow(int i)
		{
			Init();
			simulation->surrogateClock = (long)(DateTime.UtcNow - Epoch1970).TotalSeconds;
			config->julianDay = simulation->surrogateClock;
			step(0);
		}

		/// <summary>
		/// Every satellite to the time in config->julianDay (seconds since 1970, UTC); a running
		/// transition goes on, and a running simulation takes the next scene every
		/// delayBetweenObservations seconds.
		/// </summary>
		public static void step(int i)
		{
			Init();
			for (int j = 0; j < numSats; j++)
			{
				Propagate(satModels + j, config->julianDay);
			}
			DateTime now = DateTime.UtcNow;
			if (transitionTarget >= 0)
			{
				double f = (now - transitionStart).TotalSeconds / (config->durationBetweenObservations / 10.0);
				iView to = observations[transitionTarget].view;
				if (f >= 1.0)
				{
					*view = to;
					transitionTarget = -1;
				}
				else
				{
					view->cx = (float)(transitionFrom.cx + (to.cx - transitionFrom.cx) * f);
					view->cy = (float)(transitionFrom.cy + (to.cy - transitionFrom.cy) * f);
					view->sy = (float)(transitionFrom.sy + (to.sy - transitionFrom.sy) * f);
					view->tx = (float)(transitionFrom.tx + (to.tx - transitionFrom.tx) * f);
					view->ty = (float)(transitionFrom.ty + (to.ty - transitionFrom.ty) * f);
				}
			}
			else if (simulation->runSimulation != 0 && observations.Count > 1 && (now - lastSceneChange).TotalSeconds >= config->delayBetweenObservations)
			{
				Transition(0, -1);
			}
		}

		/// <summary>Two-body Kepler orbit from the TLE's mean elements, t in seconds since 1970.</summary>
		static void Propagate(iSatModel* m, double t)
		{
			if (m->meanMotion <= 0)
			{
				return;
			}
			double a = Math.Pow(Mu / (m->meanMotion * m->meanMotion), 1.0 / 3.0);
			double e = m->eccentricity;
			double M = m->meanAnomaly + m->meanMotion * (t - m->epoch);
			double E = M;
			for (int k = 0; k < 12; k++)
			{
				E -= (E - e * Math.Sin(E) - M) / (1 - e * Math.Cos(E));
			}
			double xp = a * (Math.Cos(E) - e);
			double yp = a * Math.Sqrt(1 - e * e) * Math.Sin(E);
			double cO = Math.Cos(m->raan), sO = Math.Sin(m->raan);
			double ci = Math.Cos(m->inclination), si = Math.Sin(m->inclination);
			double cw = Math.Cos(m->argPerigee), sw = Math.Sin(m->argPerigee);
			double x = (cO * cw - sO * sw * ci) * xp + (-cO * sw - sO * cw * ci) * yp;
			double y = (sO * cw + cO * sw * ci) * xp + (-sO * sw + cO * cw * ci) * yp;
			double z = sw * si * xp + cw * si * yp;
			double r = Math.Sqrt(x * x + y * y + z * z);
			m->latitude = Math.Asin(z / r) * 180 / Math.PI;
			double lon = (Math.Atan2(y, x) - Gmst(t)) * 180 / Math.PI;
			lon = ((lon % 360) + 540) % 360 - 180;
			m->longitude = lon;
			m->altitude = r - EarthRadius;
		}

		/// <summary>The simulation time as the view and the Info panel show it.</summary>
		public static string TimeText(long clock)
		{
			return Epoch1970.AddSeconds(clock).ToString("yyyy-MM-dd HH:mm:ss") + " UTC";
		}

		/// <summary>Greenwich mean sidereal angle in radians.</summary>
		static double Gmst(double t)
		{
			double d = t / 86400.0 + 2440587.5 - 2451545.0;
			return (280.46061837 + 360.98564736629 * d) % 360 * Math.PI / 180;
		}

		/// <summary>
		/// Where a satellite appears in the view, x from the left and y from the bottom, in the size
		/// GLResize gave; false when the Earth hides it. The view turns the globe by cy about the
		/// pole and cx about the screen's horizontal, scales it by sy and shifts it by tx, ty; the
		/// inertial perspective (0) turns with the stars, the satellite perspective (1) then turns
		/// the satellite it is locked on to the front, in the centre.
		/// </summary>
		internal static bool Project(iSatModel* m, out float px, out float py)
		{
			double x, y, z;
			World(m, out x, out y, out z);
			Rotate(ref x, ref y, ref z);
			if (view->perspective == 1 && view->lockedOn >= 0 && view->lockedOn < numSats)
			{
				double lx, ly, lz;
				World(satModels + view->lockedOn, out lx, out ly, out lz);
				Rotate(ref lx, ref ly, ref lz);
				Face(lx, ly, lz, ref x, ref y, ref z);
			}
			bool hidden = z < 0 && x * x + y * y < EarthRadius * EarthRadius;
			double scale = view->sy * viewHeight / 255.0;
			px = (float)(viewWidth / 2.0 + (x + view->tx) * scale);
			py = (float)(viewHeight / 2.0 + (y + view->ty) * scale);
			return !hidden;
		}

		static void World(iSatModel* m, out double x, out double y, out double z)
		{
			double r = EarthRadius + m->altitude;
			double lat = m->latitude * Math.PI / 180;
			double lon = m->longitude * Math.PI / 180;
			if (view->perspective == 0)
			{
				lon += Gmst(config->julianDay);
			}
			x = r * Math.Cos(lat) * Math.Cos(lon);
			y = r * Math.Cos(lat) * Math.Sin(lon);
			z = r * Math.Sin(lat);
		}

		/// <summary>
		/// Turns the globe so that the point (lx, ly, lz) faces the viewer in the centre, north of
		/// it up: the satellite perspective looks at its satellite from the satellite's own side.
		/// </summary>
		static void Face(double lx, double ly, double lz, ref double x, ref double y, ref double z)
		{
			double lon = Math.Atan2(ly, lx);
			double lat = Math.Atan2(lz, Math.Sqrt(lx * lx + ly * ly));
			double east = -x * Math.Sin(lon) + y * Math.Cos(lon);
			double x1 = x * Math.Cos(lon) + y * Math.Sin(lon);
			double north = -x1 * Math.Sin(lat) + z * Math.Cos(lat);
			z = x1 * Math.Cos(lat) + z * Math.Sin(lat);
			x = east;
			y = north;
		}

		static void Rotate(ref double x, ref double y, ref double z)
		{
			double c = view->cy * Math.PI / 180;
			double x1 = x * Math.Cos(c) - y * Math.Sin(c);
			double y1 = x * Math.Sin(c) + y * Math.Cos(c);
			double a = view->cx * Math.PI / 180;
			x = x1;
			y = y1 * Math.Cos(a) - z * Math.Sin(a);
			z = y1 * Math.Sin(a) + z * Math.Cos(a);
		}

		// ---------------------------------------------------------------- satellites

		public static int GetNumSatellites(int i)
		{
			Init();
			return numSats;
		}

		public static iSatModel* GetSatModelElements(int i)
		{
			Init();
			return satModels;
		}

		public static int GetNumSelectedSatellites(int i)
		{
			int n = 0;
			for (int j = 0; j < numSats; j++)
			{
				if (satModels[j].selected != 0)
				{
					n++;
				}
			}
			return n;
		}

		public static void SelectAllSatellites(int i)
		{
			for (int j = 0; j < numSats; j++)
			{
				satModels[j].selected = 1;
			}
		}

		public static void ClearSelection(int i)
		{
			for (int j = 0; j < numSats; j++)
			{
				satModels[j].selected = 0;
			}
		}

		/// <summary>
		/// The visible satellite drawn nearest to (x, y), y counted from the bottom, within a few
		/// pixels: useNew 1 makes it the whole selection, 0 toggles it. -1 when there is none.
		/// </summary>
		public static int SelectSatellite(int i, int x, int y, int pick, int useNew)
		{
			int best = -1;
			double bestDistance = 8 * 8;
			for (int j = 0; j < numSats; j++)
			{
				float px, py;
				if (satModels[j].visible != 0 && Project(satModels + j, out px, out py))
				{
					double d = (px - x) * (px - x) + (py - y) * (py - y);
					if (d <= bestDistance)
					{
						best = j;
						bestDistance = d;
					}
				}
			}
			if (best < 0)
			{
				return -1;
			}
			if (useNew != 0)
			{
				ClearSelection(0);
				satModels[best].selected = 1;
			}
			else
			{
				satModels[best].selected = (sbyte)(satModels[best].selected != 0 ? 0 : 1);
			}
			return best;
		}

		/// <summary>
		/// The next satellite whose name holds the text, any case; after the last match it starts
		/// again from the first, so a caller collects every match by calling until the index stops
		/// growing. -1 when no name holds it.
		/// </summary>
		public static int FindSatellite(int i, sbyte* text, int forward, int wrap)
		{
			string s = new string(text).ToLowerInvariant();
			if (s != findText)
			{
				findText = s;
				findPosition = -1;
			}
			for (int k = 1; k <= numSats; k++)
			{
				int j = (findPosition + k) % numSats;
				if (new string(satModels[j].modelName).ToLowerInvariant().Contains(s))
				{
					findPosition = j > findPosition ? j : -1;
					return j;
				}
			}
			return -1;
		}

		static sbyte* Option(iSatModel* m, int option)
		{
			return option == SATELLITE_VISIBLE ? &m->visible : m->options + option;
		}

		/// <summary>
		/// Sets an option of every selected satellite. Fuzzy, the state of a box whose satellites
		/// differ, leaves an on/off option as each satellite has it.
		/// </summary>
		public static void ModifySelectedSatsChar(int i, int option, sbyte value)
		{
			if (value == Fuzzy && option != USE_LARGE_SAT_ICON)
			{
				return;
			}
			for (int j = 0; j < numSats; j++)
			{
				if (satModels[j].selected != 0)
				{
					*Option(satModels + j, option) = value;
				}
			}
		}

		public static void ModifySelectedSatsInt(int i, int option, int value)
		{
			for (int j = 0; j < numSats; j++)
			{
				if (satModels[j].selected != 0)
				{
					if (option == USE_SAT_ICON)
					{
						satModels[j].icon = value;
					}
					else
					{
						*Option(satModels + j, option) = (sbyte)value;
					}
				}
			}
		}

		/// <summary>Option 3 is the satellite's colour, 5 its tail's, 7 its footprint's.</summary>
		public static void ModifySelectedSatsColor(int i, int option, float* rgb)
		{
			for (int j = 0; j < numSats; j++)
			{
				if (satModels[j].selected != 0)
				{
					iSatModel* m = satModels + j;
					float* c = option == SATELLITE_COLOR ? m->color : option == SATELLITE_TAIL_COLOR ? m->tailColor : m->footprintColor;
					c[0] = rgb[0];
					c[1] = rgb[1];
					c[2] = rgb[2];
				}
			}
		}

		/// <summary>The value all selected satellites share for an option; -1 when they differ or none is selected.</summary>
		public static sbyte GetSelectedSatsChar(int i, int option)
		{
			int shared = -1;
			for (int j = 0; j < numSats; j++)
			{
				if (satModels[j].selected != 0)
				{
					int v = option == USE_SAT_ICON ? satModels[j].icon : *Option(satModels + j, option);
					if (shared >= 0 && v != shared)
					{
						return -1;
					}
					shared = v;
				}
			}
			return (sbyte)shared;
		}

		public static int GetNumSatGroups(int i)
		{
			return groupNames.Count;
		}

		public static sbyte* GetSatGroupName(int i, int group)
		{
			return (sbyte*)groupNames[group].ToPointer();
		}

		public static void SelectSatGroup(int i, sbyte* name)
		{
			int group = FindGroup(new string(name));
			for (int j = 0; j < numSats; j++)
			{
				if (satModels[j].group == group)
				{
					satModels[j].selected = 1;
				}
			}
		}

		static int FindGroup(string name)
		{
			for (int g = 0; g < groupNames.Count; g++)
			{
				if (new string((sbyte*)groupNames[g].ToPointer()) == name)
				{
					return g;
				}
			}
			return -1;
		}

		static int AddGroup(string name)
		{
			int g = FindGroup(name);
			if (g < 0)
			{
				groupNames.Add(NewString(name));
				g = groupNames.Count - 1;
			}
			return g;
		}

		static iSatModel* AddSatellite()
		{
			if (numSats == satCapacity)
			{
				satCapacity = satCapacity * 2 + 16;
				IntPtr size = new IntPtr(satCapacity * sizeof(iSatModel));
				satModels = (iSatModel*)(satModels == null ? Marshal.AllocHGlobal(size) : Marshal.ReAllocHGlobal((IntPtr)satModels, size)).ToPointer();
			}
			iSatModel* m = satModels + numSats;
			byte* p = (byte*)m;
			for (int k = 0; k < sizeof(iSatModel); k++)
			{
				p[k] = 0;
			}
			m->hasRecord = 1;
			m->visible = 1;
			m->group = -1;
			m->options[USE_LARGE_SAT_ICON] = 3;
			m->color[0] = 1;
			m->color[1] = 1;
			m->tailColor[2] = 1;
			m->footprintColor[1] = 1;
			numSats++;
			return m;
		}

		/// <summary>Reads the mean elements from a TLE's two lines; false when they are not a TLE.</summary>
		static bool SetTLE(iSatModel* m, string name, string line1, string line2)
		{
			if (line1.Length < 32 || line2.Length < 63 || line1[0] != '1' || line2[0] != '2')
			{
				return false;
			}
			try
			{
				double epoch = double.Parse(line1.Substring(18, 14).Trim(), Invariant);
				int yy = (int)(epoch / 1000);
				DateTime year = new DateTime(yy < 57 ? 2000 + yy : 1900 + yy, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				m->epoch = (year - Epoch1970).TotalSeconds + (epoch - yy * 1000 - 1) * 86400;
				m->inclination = double.Parse(line2.Substring(8, 8), Invariant) * Math.PI / 180;
				m->raan = double.Parse(line2.Substring(17, 8), Invariant) * Math.PI / 180;
				m->eccentricity = double.Parse("0." + line2.Substring(26, 7).Trim(), Invariant);
				m->argPerigee = double.Parse(line2.Substring(34, 8), Invariant) * Math.PI / 180;
				m->meanAnomaly = double.Parse(line2.Substring(43, 8), Invariant) * Math.PI / 180;
				m->meanMotion = double.Parse(line2.Substring(52, 11), Invariant) * 2 * Math.PI / 86400;
			}
			catch (FormatException)
			{
				return false;
			}
			SetString(m->modelName, name, 64);
			SetString(m->line1, line1, 72);
			SetString(m->line2, line2, 72);
			return true;
		}

		/// <summary>
		/// Adds the satellites of a TLE file (an optional name line, then lines 1 and 2) as the group
		/// named after the file. The number added, or -1 when the file holds none or cannot be read.
		/// </summary>
		public static int ImportTLE(int i, sbyte* path)
		{
			Init();
			string file = new string(path);
			string[] lines;
			try
			{
				lines = File.ReadAllLines(file);
			}
			catch (Exception)
			{
				return -1;
			}
			int group = -1;
			int added = 0;
			for (int k = 0; k + 1 < lines.Length; k++)
			{
				string line1 = lines[k].TrimEnd();
				string line2 = lines[k + 1].TrimEnd();
				if (!line1.StartsWith("1 ") || !line2.StartsWith("2 "))
				{
					continue;
				}
				string name = k > 0 && !lines[k - 1].StartsWith("2 ") ? lines[k - 1].Trim() : line1.Substring(2, 5).Trim();
				iSatModel* m = AddSatellite();
				if (!SetTLE(m, name, line1, line2))
				{
					numSats--;
					continue;
				}
				if (group < 0)
				{
					group = AddGroup(Path.GetFileNameWithoutExtension(file));
				}
				m->group = group;
				Propagate(m, config->julianDay);
				added++;
				k++;
			}
			return added > 0 ? added : -1;
		}

		// ---------------------------------------------------------------- scenes

		public static int GetNumObservations(int i)
		{
			return observations.Count;
		}

		public static sbyte* GetObservationName(int i, int index)
		{
			return (sbyte*)observations[index].name.ToPointer();
		}

		public static void SetObservationName(int i, int index, sbyte* name)
		{
			Marshal.FreeHGlobal(observations[index].name);
			observations[index].name = NewString(new string(name));
		}

		public static void RemoveObservation(int i, int index)
		{
			Marshal.FreeHGlobal(observations[index].name);
			observations.RemoveAt(index);
			transitionTarget = -1;
			if (currentObservation >= observations.Count)
			{
				currentObservation = Math.Max(0, observations.Count - 1);
			}
		}

		/// <summary>The current view into the current scene.</summary>
		public static void SaveCurrentObservation(int i)
		{
			if (currentObservation < observations.Count)
			{
				observations[currentObservation].view = *view;
			}
		}

		/// <summary>The current view as a new scene at index (-1 appends); it becomes the current one.</summary>
		public static void InsertObservation(int i, int index)
		{
			Observation o = new Observation();
			o.name = NewString("Scene " + (observations.Count + 1));
			o.view = *view;
			if (index < 0 || index > observations.Count)
			{
				index = observations.Count;
			}
			observations.Insert(index, o);
			currentObservation = index;
		}

		static int SceneIndex(int index)
		{
			return index < 0 ? (currentObservation + 1) % observations.Count : index;
		}

		public static void TransitionImmediately(int i, int index)
		{
			if (observations.Count == 0)
			{
				return;
			}
			currentObservation = SceneIndex(index);
			*view = observations[currentObservation].view;
			transitionTarget = -1;
			lastSceneChange = DateTime.UtcNow;
		}

		/// <summary>Moves the view to a scene over durationBetweenObservations tenths of a second.</summary>
		public static void Transition(int i, int index)
		{
			if (observations.Count == 0)
			{
				return;
			}
			currentObservation = SceneIndex(index);
			transitionFrom = *view;
			view->perspective = observations[currentObservation].view.perspective;
			view->lockedOn = observations[currentObservation].view.lockedOn;
			transitionTarget = currentObservation;
			transitionStart = DateTime.UtcNow;
			lastSceneChange = transitionStart;
		}

		// ---------------------------------------------------------------- files

		/// <summary>
		/// Writes the whole simulation as text: the simulation's settings, then each satellite with
		/// its group, TLE and options, each scene with its view, and the tracks. 0, or -1 on failure.
		/// </summary>
		public static int SaveThemes(int i, sbyte* path)
		{
			try
			{
				using (StreamWriter w = new StreamWriter(new string(path)))
				{
					w.WriteLine("FreefallSimulation 1");
					WriteFields(w, config, typeof(iConfig), SimulationFields);
					for (int j = 0; j < numSats; j++)
					{
						iSatModel* m = satModels + j;
						w.WriteLine("satellite " + new string(m->modelName));
						w.WriteLine("group " + new string(GetSatGroupName(0, m->group)));
						w.WriteLine("tle1 " + new string(m->line1));
						w.WriteLine("tle2 " + new string(m->line2));
						WriteFields(w, m, typeof(iSatModel), SatelliteFields);
					}
					foreach (Observation o in observations)
					{
						w.WriteLine("scene " + new string((sbyte*)o.name.ToPointer()));
						iView v = o.view;
						WriteFields(w, &v, typeof(iView), ViewFields);
					}
					AEArray* tracks = savedTracks;
					for (int k = 0; k < tracks->count; k++)
					{
						TrackInfo* t = (TrackInfo*)tracks->elements[k];
						w.WriteLine("track " + new string(t->path));
						w.WriteLine("trackname " + new string(t->name));
					}
				}
			}
			catch (Exception)
			{
				return -1;
			}
			simulationFile = new string(config->simulationPath);
			return 0;
		}

		/// <summary>
		/// 1: reads the simulation file at config->simulationPath (-1 when it cannot, the current
		/// simulation left as it was); 0: the default simulation shipped with the program, with no
		/// path, as File > New gives it.
		/// </summary>
		public static int Reconfigure(int i, int load)
		{
			Init();
			string file = load != 0 ? new string(config->simulationPath) : Path.Combine(ProgramFolder, "default.ffs");
			string[] lines;
			try
			{
				lines = File.ReadAllLines(file);
			}
			catch (Exception)
			{
				return Unreadable();
			}
			if (lines.Length == 0 || lines[0] != "FreefallSimulation 1")
			{
				return Unreadable();
			}
			// The file is read into new satellites, groups, scenes and tracks; the current ones
			// are let go only once it has all been read, and are put back when it cannot be.
			iConfig oldConfig = *config;
			iView oldView = *view;
			iSatModel* oldSats = satModels;
			int oldNumSats = numSats;
			int oldCapacity = satCapacity;
			List<IntPtr> oldGroups = groupNames;
			List<Observation> oldObservations = observations;
			List<IntPtr> tracks = new List<IntPtr>();
			SetSimulationDefaults();
			satModels = null;
			numSats = 0;
			satCapacity = 0;
			groupNames = new List<IntPtr>();
			observations = new List<Observation>();

			iSatModel* m = null;
			Observation scene = null;
			string tle1 = "";
			TrackInfo* track = null;
			try
			{
				foreach (string line in lines)
				{
					int space = line.IndexOf(' ');
					if (space < 0)
					{
						continue;
					}
					string key = line.Substring(0, space);
					string value = line.Substring(space + 1);
					switch (key)
					{
						case "satellite":
							m = AddSatellite();
							SetString(m->modelName, value, 64);
							scene = null;
							break;
						case "group":
							m->group = AddGroup(value);
							break;
						case "tle1":
							tle1 = value;
							break;
						case "tle2":
							SetTLE(m, new string(m->modelName), tle1, value);
							break;
						case "scene":
							scene = new Observation();
							scene.name = NewString(value);
							observations.Add(scene);
							m = null;
							break;
						case "track":
							track = (TrackInfo*)Alloc(sizeof(TrackInfo));
							SetString(track->path, value, 1024);
							SetString(track->name, Path.GetFileNameWithoutExtension(value), 256);
							tracks.Add((IntPtr)track);
							break;
						case "trackname":
							SetString(track->name, value, 256);
							break;
						default:
							if (scene != null)
							{
								iView v = scene.view;
								ReadField(&v, typeof(iView), ViewFields, key, value);
								scene.view = v;
							}
							else if (m != null)
							{
								ReadField(m, typeof(iSatModel), SatelliteFields, key, value);
							}
							else
							{
								ReadField(config, typeof(iConfig), SimulationFields, key, value);
							}
							break;
					}
			}
			}
			catch (Exception)
			{
				Release(satModels, groupNames, observations);
				foreach (IntPtr t in tracks)
				{
					Marshal.FreeHGlobal(t);
				}
				*config = oldConfig;
				*view = oldView;
				satModels = oldSats;
				numSats = oldNumSats;
				satCapacity = oldCapacity;
				groupNames = oldGroups;
				observations = oldObservations;
				return Unreadable();
			}
			Release(oldSats, oldGroups, oldObservations);
			// A satellite read without a group line belongs to the group named after the file, as
			// an imported one does.
			for (int j = 0; j < numSats; j++)
			{
				if (satModels[j].group < 0)
				{
					satModels[j].group = AddGroup(Path.GetFileNameWithoutExtension(file));
				}
			}
			if (load == 0)
			{
				*config->simulationPath = 0;
			}
			simulationFile = new string(config->simulationPath);
			currentObservation = 0;
			transitionTarget = -1;
			AEArrayRemoveAllElements(loadedTracks);
			foreach (IntPtr t in tracks)
			{
				AEArrayAddElement(loadedTracks, t.ToPointer());
			}
			savedTracks = loadedTracks;
			step(0);
			TransitionImmediately(0, 0);
			return 0;
		}

		/// <summary>Puts back the path of the simulation that is still open; -1.</summary>
		static int Unreadable()
		{
			SetString(config->simulationPath, simulationFile, 1024);
			return -1;
		}

		static void Release(iSatModel* sats, List<IntPtr> groups, List<Observation> scenes)
		{
			if (sats != null)
			{
				Marshal.FreeHGlobal((IntPtr)sats);
			}
			foreach (IntPtr g in groups)
			{
				Marshal.FreeHGlobal(g);
			}
			foreach (Observation o in scenes)
			{
				Marshal.FreeHGlobal(o.name);
			}
		}

		static void SetSimulationDefaults()
		{
			config->simulationRate = 25;
			config->internalClockRate = 1;
			config->stepIncrement = 60;
			config->backgroundMode = 0;
			config->interruptPlaylist = 0;
			config->usePlaylist = 0;
			*config->playlistName = 0;
			config->delayBetweenObservations = 10;
			config->durationBetweenObservations = 30;
			config->showImagery = 1;
			config->imagery = 0;
			config->showNight = 1;
			config->showCoastlines = 1;
			config->showBoundaries = 0;
			config->showCities = 1;
			config->showTime = 1;
			config->showNetwork = 0;
			config->showGrid = 0;
			config->gridSpacing = 15;
			config->showLinks = 0;
			config->shadow = 0.5f;
			for (int k = 0; k < 3; k++)
			{
				config->gridColor[k] = 0.5f;
				config->coastlinesColor[k] = 1;
				config->boundariesColor[k] = 0.7f;
				config->linksColor[k] = 0;
				config->networkColor[k] = 0;
				config->citiesColor[k] = 1;
			}
			config->linksColor[1] = 1;
			config->networkColor[2] = 1;
			config->citiesColor[2] = 0;
			view->perspective = 0;
			view->cx = -90;
			view->cy = 0;
			view->sy = 0.01f;
			view->tx = 0;
			view->ty = 0;
			view->lockedOn = 0;
		}

		static void ReadPreferences()
		{
			if (!File.Exists(PreferencesFile))
			{
				return;
			}
			foreach (string line in File.ReadAllLines(PreferencesFile))
			{
				int space = line.IndexOf(' ');
				if (space > 0)
				{
					ReadField(config, typeof(iConfig), PreferenceFields, line.Substring(0, space), line.Substring(space + 1));
				}
			}
		}

		/// <summary>The window size, folders, startup simulation, display, account and proxy, in their own file.</summary>
		public static void SavePreferences(int i)
		{
			Directory.CreateDirectory(DataFolder);
			using (StreamWriter w = new StreamWriter(PreferencesFile))
			{
				WriteFields(w, config, typeof(iConfig), PreferenceFields);
			}
		}

		/// <summary>Each named field as a line: its name, then its value or values, or its text.</summary>
		static void WriteFields(TextWriter w, void* p, Type t, string[] names)
		{
			foreach (string name in names)
			{
				Type element;
				int count;
				byte* a = FieldAddress(p, t, name, out element, out count);
				if (IsText(name, element, count))
				{
					w.WriteLine(name + " " + new string((sbyte*)a));
					continue;
				}
				StringBuilder line = new StringBuilder(name);
				for (int k = 0; k < count; k++)
				{
					line.Append(' ');
					if (element == typeof(double))
					{
						line.Append(((double*)a)[k].ToString("R", Invariant));
					}
					else if (element == typeof(float))
					{
						line.Append(((float*)a)[k].ToString("R", Invariant));
					}
					else if (element == typeof(int))
					{
						line.Append(((int*)a)[k].ToString(Invariant));
					}
					else
					{
						line.Append(((sbyte*)a)[k].ToString(Invariant));
					}
				}
				w.WriteLine(line.ToString());
			}
		}

		static void ReadField(void* p, Type t, string[] names, string name, string value)
		{
			if (Array.IndexOf(names, name) < 0)
			{
				return;
			}
			Type element;
			int count;
			byte* a = FieldAddress(p, t, name, out element, out count);
			if (IsText(name, element, count))
			{
				SetString((sbyte*)a, value, count);
				return;
			}
			string[] parts = value.Split(' ');
			for (int k = 0; k < count && k < parts.Length; k++)
			{
				if (element == typeof(double))
				{
					((double*)a)[k] = double.Parse(parts[k], Invariant);
				}
				else if (element == typeof(float))
				{
					((float*)a)[k] = float.Parse(parts[k], Invariant);
				}
				else if (element == typeof(int))
				{
					((int*)a)[k] = int.Parse(parts[k], Invariant);
				}
				else
				{
					((sbyte*)a)[k] = sbyte.Parse(parts[k], Invariant);
				}
			}
		}

		/// <summary>Char arrays are text, but for a satellite's option bytes.</summary>
		static bool IsText(string name, Type element, int count)
		{
			return element == typeof(sbyte) && count > 1 && name != "options";
		}

		static byte* FieldAddress(void* p, Type t, string name, out Type element, out int count)
		{
			FieldInfo f = t.GetField(name);
			FixedBufferAttribute fixedBuffer = (FixedBufferAttribute)Attribute.GetCustomAttribute(f, typeof(FixedBufferAttribute));
			element = fixedBuffer != null ? fixedBuffer.ElementType : f.FieldType;
			count = fixedBuffer != null ? fixedBuffer.Length : 1;
			return (byte*)p + Marshal.OffsetOf(t, name).ToInt32();
		}

		// ---------------------------------------------------------------- music

		static Thread player;
		static SoundPlayer sound;
		static volatile bool stopPlaying;

		/// <summary>A track for a WAV file, named after the file; null for any other file.</summary>
		public static TrackInfo* MPCreateTrackWithUrl(sbyte* url)
		{
			string path = new string(url);
			byte[] header = new byte[12];
			try
			{
				using (FileStream f = File.OpenRead(path))
				{
					if (f.Read(header, 0, 12) < 12)
					{
						return null;
					}
				}
			}
			catch (Exception)
			{
				return null;
			}
			if (Encoding.ASCII.GetString(header, 0, 4) != "RIFF" || Encoding.ASCII.GetString(header, 8, 4) != "WAVE")
			{
				return null;
			}
			TrackInfo* t = (TrackInfo*)Alloc(sizeof(TrackInfo));
			SetString(t->path, path, 1024);
			SetString(t->name, Path.GetFileNameWithoutExtension(path), 256);
			return t;
		}

		/// <summary>The tracks that the next SaveThemes writes.</summary>
		public static void MPPrepSave(AEArray* tracks)
		{
			savedTracks = tracks;
		}

		/// <summary>The tracks that the last Reconfigure read.</summary>
		public static AEArray* MPGetTracks()
		{
			Init();
			return loadedTracks;
		}

		/// <summary>Plays the tracks one after another on a background thread.</summary>
		public static void MPPlay(AEArray* tracks)
		{
			MPStop();
			List<string> paths = new List<string>();
			for (int k = 0; k < tracks->count; k++)
			{
				paths.Add(new string(((TrackInfo*)tracks->elements[k])->path));
			}
			stopPlaying = false;
			player = new Thread(() =>
			{
				foreach (string path in paths)
				{
					if (stopPlaying)
					{
						break;
					}
					try
					{
						sound = new SoundPlayer(path);
						sound.PlaySync();
					}
					catch (Exception)
					{
					}
				}
			});
			player.IsBackground = true;
			player.Start();
		}

		public static void MPStop()
		{
			stopPlaying = true;
			SoundPlayer s = sound;
			if (s != null)
			{
				s.Stop();
			}
			player = null;
		}

		public static int MPIsPlaying()
		{
			Thread t = player;
			return t != null && t.IsAlive && !stopPlaying ? 1 : 0;
		}

		// ---------------------------------------------------------------- arrays

		public static AEArray* AEArrayCreate(int capacity)
		{
			AEArray* a = (AEArray*)Alloc(sizeof(AEArray));
			a->capacity = Math.Max(capacity, 1);
			a->elements = (void**)Alloc(a->capacity * sizeof(void*));
			return a;
		}

		public static void AEArrayInsertElementAt(AEArray* a, int index, void* element)
		{
			if (a->count == a->capacity)
			{
				a->capacity *= 2;
				a->elements = (void**)Marshal.ReAllocHGlobal((IntPtr)a->elements, new IntPtr(a->capacity * sizeof(void*))).ToPointer();
			}
			for (int k = a->count; k > index; k--)
			{
				a->elements[k] = a->elements[k - 1];
			}
			a->elements[index] = element;
			a->count++;
		}

		public static void AEArrayAddElement(AEArray* a, void* element)
		{
			AEArrayInsertElementAt(a, a->count, element);
		}

		public static void AEArrayRemoveElementAt(AEArray* a, int index)
		{
			for (int k = index; k < a->count - 1; k++)
			{
				a->elements[k] = a->elements[k + 1];
			}
			a->count--;
		}

		public static void AEArrayRemoveAllElements(AEArray* a)
		{
			a->count = 0;
		}

		public static void AEArrayRelease(AEArray* a)
		{
			Marshal.FreeHGlobal((IntPtr)a->elements);
			Marshal.FreeHGlobal((IntPtr)a);
		}

		public static AEIntArray* AEIntArrayCreate(int capacity)
		{
			AEIntArray* a = (AEIntArray*)Alloc(sizeof(AEIntArray));
			a->capacity = Math.Max(capacity, 1);
			a->elements = (int*)Alloc(a->capacity * sizeof(int));
			return a;
		}

		public static void AEIntArrayAddElement(AEIntArray* a, int element)
		{
			if (a->count == a->capacity)
			{
				a->capacity *= 2;
				a->elements = (int*)Marshal.ReAllocHGlobal((IntPtr)a->elements, new IntPtr(a->capacity * sizeof(int))).ToPointer();
			}
			a->elements[a->count++] = element;
		}

		public static void AEIntArrayRemoveAllElements(AEIntArray* a)
		{
			a->count = 0;
		}

		public static void AEIntArrayRelease(AEIntArray* a)
		{
			Marshal.FreeHGlobal((IntPtr)a->elements);
			Marshal.FreeHGlobal((IntPtr)a);
		}
	}
}
