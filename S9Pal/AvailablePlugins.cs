/*
 * Typed list of loaded plugins built on CollectionBase. Each AvailablePlugin wraps one IPlugin
 * instance, and Find looks up an entry by that instance's name.
 */
using System;
using System.Collections;
using S9PalCommon;

namespace S9Pal
{
    public class AvailablePlugins : CollectionBase
    {
        /// <summary>
        /// Add plugin to list.
        /// </summary>
        /// <param name="pluginToAdd">Plugin to add.</param>
        public void Add(AvailablePlugin pluginToAdd)
        {
            this.List.Add(pluginToAdd);
        }

        /// <summary>
        /// Removes plugin from list.
        /// </summary>
        /// <param name="pluginToRemove">Plugin to remove.</param>
        public void Remove(AvailablePlugin pluginToRemove)
        {
            // CollectionBase throws ArgumentException when the plugin is not in the list and
            // ArgumentNullException when it is null.
            this.List.Remove(pluginToRemove);
        }

        /// <summary>
        /// Find plugin in list.
        /// </summary>
        /// <param name="pluginName">Name of plugin.</param>
        public AvailablePlugin Find(string pluginName)
        {
            AvailablePlugin availablePlugin = null;
            foreach (AvailablePlugin element in this.List)
            {
                // Only Instance.Name is compared, case-sensitively, and the first match wins, so a
                // duplicate name hides later entries. Every stored entry needs a non-null
                // Instance, and the method returns null when nothing matches.
                if (element.Instance.Name.Equals(pluginName))
                {
                    availablePlugin = element;
                    break;
                }
            }
            return availablePlugin;
        }
    }
    
    /// <summary>
    /// Holds an instance of a plugin.
    /// </summary>
    public class AvailablePlugin
    {
        private IPlugin instance;

        /// <summary>
        /// The plugin instance.
        /// </summary>
        public IPlugin Instance
        {
            get
            {
                return this.instance;
            }
            set
            {
                this.instance = value;
            }
        }
    }
}
