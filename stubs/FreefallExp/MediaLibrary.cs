// Stand-in for the media library that music mode 1 plays through: its playlists are the .m3u
// files in the folder that the PlaylistFolder setting names (relative to the program's folder).
using System;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;

namespace FreefallExp
{
	public static unsafe partial class Module1
	{
		static string PlaylistFolder
		{
			get { return Path.Combine(ProgramFolder, ConfigurationManager.AppSettings["PlaylistFolder"] ?? "playlists"); }
		}

		public static string[] MLGetPlaylists()
		{
			if (!Directory.Exists(PlaylistFolder))
			{
				return new string[0];
			}
			string[] files = Directory.GetFiles(PlaylistFolder, "*.m3u");
			Array.Sort(files);
			for (int k = 0; k < files.Length; k++)
			{
				files[k] = Path.GetFileNameWithoutExtension(files[k]);
			}
			return files;
		}

		/// <summary>The WAV tracks of a playlist, in its order; its other lines are left out.</summary>
		public static AEArray* MLGetPlaylistTracks(string name)
		{
			AEArray* tracks = AEArrayCreate(16);
			string file = Path.Combine(PlaylistFolder, name + ".m3u");
			if (!File.Exists(file))
			{
				return tracks;
			}
			foreach (string line in File.ReadAllLines(file))
			{
				if (line.Trim() == "" || line.StartsWith("#"))
				{
					continue;
				}
				IntPtr path = Marshal.StringToHGlobalAnsi(Path.Combine(PlaylistFolder, line.Trim()));
				TrackInfo* t = MPCreateTrackWithUrl((sbyte*)path.ToPointer());
				Marshal.FreeHGlobal(path);
				if (t != null)
				{
					AEArrayAddElement(tracks, t);
				}
			}
			return tracks;
		}
	}
}
