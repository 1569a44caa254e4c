/*
 * Holds process-wide static state shared by the application and its plug-ins: a logger, the
 * Plugins and Settings folder paths under the application's base directory, an artist library
 * loaded on first use, and the selected artist, whose changes are announced through a static
 * event.
 */
using System;
using System.IO;
using log4net;
using S9PalCommon.ArtistLibrary;

namespace S9PalCommon
{
	public sealed class Global
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(Global));
		private static readonly string pluginsDirectoryPath = AppDomain.CurrentDomain.BaseDirectory + "Plugins" + Path.DirectorySeparatorChar;
		private static readonly string settingsDirectoryPath = AppDomain.CurrentDomain.BaseDirectory + "Settings" + Path.DirectorySeparatorChar;
		private static Library artistLibrary;
		private static Artist selectedArtist = null;

		public static event EventHandler SelectedArtistChanged;

		private Global()
		{
		}

		public static Library ArtistLibrary
		{
			get
			{
				// On first use an empty library is made; if artistlibrary.dat exists in the
				// current directory, the deserialized library replaces it.
				if (artistLibrary == null)
				{
					artistLibrary = new Library();

					if (File.Exists("artistlibrary.dat"))
					{
						artistLibrary = Helper.DeserializeObject<Library>("artistlibrary.dat");
					}
				}

				return artistLibrary;
			}
		}

		public static ILog Logger
		{
			get
			{
				return Global.logger;
			}
		}

		public static string PluginsDirectoryPath
		{
			get
			{
				return Global.pluginsDirectoryPath;
			}
		}

		public static string SettingsDirectoryPath
		{
			get
			{
				return Global.settingsDirectoryPath;
			}
		}

		public static Artist SelectedArtist
		{
			get
			{
				return Global.selectedArtist;
			}
			set
			{
				Global.selectedArtist = value;
				// Raised on every assignment, even when the same artist is assigned again, with a
				// null sender.
				OnSelectedArtistChanged();
			}
		}

		private static void OnSelectedArtistChanged()
		{
			if (SelectedArtistChanged != null)
			{
				SelectedArtistChanged(null, new EventArgs());
			}
		}
	}
}
