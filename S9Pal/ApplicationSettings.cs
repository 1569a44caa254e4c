/*
 * Holds the user's window layout, per-plugin on/off flags and library-source choice as one
 * serializable object derived from Settings, which is given the file name ApplicationSettings.dat.
 * The properties read and write their fields directly. OnDefault is the only place that restores
 * values, and it touches only the window fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using S9PalCommon;

namespace S9Pal
{
    /// <summary>
    /// Application settings.
    /// </summary>
    [Serializable]
    public sealed class ApplicationSettings : Settings
    {
        #region Members

        private Size windowSize;
        private FormWindowState windowState;
        /// <summary>
        /// Maps a string key per plugin to whether it is enabled; it may stay null until it is
        /// first read through the property.
        /// </summary>
        private Dictionary<string, bool> pluginComponentEnabled;
        /// <summary>
        /// Starts as true, so a new object reads the library from the device rather than from
        /// customLibraryDirectory.
        /// </summary>
        private bool pullLibraryFromDevice = true;
        /// <summary>
        /// Null means no folder has been chosen; in that case the settings control leaves its path
        /// text box unchanged.
        /// </summary>
        private DirectoryInfo customLibraryDirectory;

        #endregion

        #region Constructor

        public ApplicationSettings() :
            base("ApplicationSettings.dat")
        { }

        #endregion

        #region Properties

        /// <summary>
        /// Directory for the custom library to be located when not pulled from device.
        /// </summary>
        public DirectoryInfo CustomLibraryDirectory
        {
            get
            {
                return customLibraryDirectory;
            }
            set
            {
                customLibraryDirectory = value;
            }
        }

        /// <summary>
        /// List of plugins, and their status as loaded/unloaded.
        /// </summary>
        public Dictionary<string, bool> PluginComponentEnabled
        {
            get
            {
                // Created on first read, so the getter never returns null, even after the setter
                // stores null; callers can add entries without checking first.
                if (pluginComponentEnabled == null)
                    pluginComponentEnabled = new Dictionary<string, bool>();

                return pluginComponentEnabled;
            }
            set
            {
                pluginComponentEnabled = value;
            }
        }

        /// <summary>
        /// Pull the library from the device when the device is connected.
        /// </summary>
        public bool PullLibraryFromDevice
        {
            get
            {
                return pullLibraryFromDevice;
            }
            set
            {
                pullLibraryFromDevice = value;
            }
        }

        /// <summary>
        /// Main window size.
        /// </summary>
        public Size WindowSize
        {
            get
            {
                return windowSize;
            }
            set
            {
                windowSize = value;
            }
        }

        /// <summary>
        /// Represents the visual state of the main window.
        /// </summary>
        public FormWindowState WindowState
        {
            get
            {
                return windowState;
            }
            set
            {
                windowState = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when settings are reverted to default.
        /// </summary>
        protected override void OnDefault()
        {
            // Only size and state are reset; the plugin map, the library-source flag and the
            // custom folder keep their current values.
            windowSize = new Size(640, 480);
            windowState = FormWindowState.Normal;
        }
        #endregion
    }
}
