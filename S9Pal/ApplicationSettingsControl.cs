/*
 * Settings tab page that copies the library-source options between Global.Settings and its
 * checkbox and path text box. UpdateControlValues fills the controls from the settings, and
 * ApplySettings writes them back. The checkbox handler greys out the path controls whenever the
 * device is the library source.
 */
using System;
using System.Windows.Forms;
using S9PalCommon;

namespace S9Pal
{
    /// <summary>
    /// A control used for managing application settings.
    /// </summary>
    public partial class ApplicationSettingsControl : UserControl, ISettingsControl
    {
        private string displayTitle = "General";

        /// <summary>
        /// Constructor
        /// </summary>
        public ApplicationSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Display title for the tab when available.
        /// </summary>
        public string DisplayTitle
        {
            get
            {
                return displayTitle;
            }
        }

        /// <summary>
        /// Update control values from settings
        /// </summary>
        public void UpdateControlValues()
        {
            pullLibraryFromDeviceCheckBox.Checked = Global.Settings.PullLibraryFromDevice;
            // With no stored folder the text box keeps what it already shows. Assigning Checked
            // raises CheckedChanged only when the value actually changes, and that handler sets
            // whether the path controls are enabled.
            if (Global.Settings.CustomLibraryDirectory != null)
                customLibraryPathTextBox.Text = Global.Settings.CustomLibraryDirectory.ToString();
        }

        /// <summary>
        /// Apply settings.
        /// </summary>
        public void ApplySettings()
        {           
            // Stored first so the catch block below tests the value just chosen; it stays stored
            // even when the path is rejected and the method throws.
            Global.Settings.PullLibraryFromDevice = pullLibraryFromDeviceCheckBox.Checked;
            
            try
            {
                // DirectoryInfo rejects an empty or malformed path with ArgumentException but does
                // not check that the folder exists. Example: with an empty box and the checkbox
                // ticked, the stored folder becomes null; with the checkbox unticked, the caller
                // gets an ArgumentException that wraps the original one.
                Global.Settings.CustomLibraryDirectory = new System.IO.DirectoryInfo(customLibraryPathTextBox.Text);
            }
            catch (ArgumentException e)
            {
                if (Global.Settings.PullLibraryFromDevice)
                    Global.Settings.CustomLibraryDirectory = null;
                else
                    throw new ArgumentException("Invalid custom library directory. Please enter a valid directory.", e);
            }
        }

        #region Event Handlers

        private void browseButton_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                // Cancelling the dialog leaves the typed path as it was.
                if (dialog.ShowDialog() == DialogResult.OK)
                    customLibraryPathTextBox.Text = dialog.SelectedPath;
            }
        }

        private void pullLibraryFromDeviceCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The path entry can only be used when the library is not pulled from the device.
            bool enableCustomLibraryDirectory = !pullLibraryFromDeviceCheckBox.Checked;
            customLibraryPathLabel.Enabled = enableCustomLibraryDirectory;
            customLibraryPathTextBox.Enabled = enableCustomLibraryDirectory;
            browseButton.Enabled = enableCustomLibraryDirectory;
        }
        #endregion
    }
}
