/*
 * The program's own globals: the application settings, read from their file in the settings
 * folder when it exists and made with their defaults otherwise, and the plug-in loader.
 */
using System.IO;
using S9PalCommon;

namespace S9Pal
{
	public sealed class Global
	{
		private static ApplicationSettings settings;
		private static PluginServices plugins = new PluginServices();

		private Global()
		{
		}

		public static ApplicationSettings Settings
		{
			get
			{
				if (settings == null)
				{
					string fileName = S9PalCommon.Global.SettingsDirectoryPath + "ApplicationSettings.dat";

					if (File.Exists(fileName))
						settings = Helper.DeserializeObject<ApplicationSettings>(fileName);
					else
						settings = new ApplicationSettings();
				}

				return settings;
			}
		}

		public static PluginServices Plugins
		{
			get
			{
				return plugins;
			}
		}
	}
}
