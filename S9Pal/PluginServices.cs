/*
 * Finds the plug-ins: every public, non-abstract IPlugin type in the DLLs of the Plugins folder is
 * created, initialised and kept in AvailablePlugins. ClosePlugins disposes each one and empties the
 * list.
 */
using System;
using System.IO;
using System.Reflection;
using S9PalCommon;

namespace S9Pal
{
	public class PluginServices
	{
		AvailablePlugins availablePlugins = new AvailablePlugins();

		public AvailablePlugins AvailablePlugins
		{
			get
			{
				return availablePlugins;
			}
		}

		public void FindPlugins()
		{
			availablePlugins.Clear();

			if (!Directory.Exists(S9PalCommon.Global.PluginsDirectoryPath))
				return;

			foreach (string fileName in Directory.GetFiles(S9PalCommon.Global.PluginsDirectoryPath, "*.dll"))
			{
				foreach (Type type in Assembly.LoadFrom(fileName).GetTypes())
				{
					if (type.IsPublic && !type.IsAbstract && typeof(IPlugin).IsAssignableFrom(type))
					{
						AvailablePlugin plugin = new AvailablePlugin();
						plugin.Instance = (IPlugin)Activator.CreateInstance(type);
						plugin.Instance.Initialize();
						availablePlugins.Add(plugin);
					}
				}
			}
		}

		public void ClosePlugins()
		{
			foreach (AvailablePlugin plugin in availablePlugins)
				plugin.Instance.Dispose();

			availablePlugins.Clear();
		}
	}
}
