/*
 * The main window: the library's artists on the left, a tab for each enabled plug-in main control,
 * and the job manager below. Its buttons update the artist library, sync the enabled syncers to the
 * player, and open the Settings and Plugins dialogs. The window's size and state come from the
 * application settings and are stored back on close, after the plug-ins are purged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using S9Pal.Properties;
using S9PalCommon;
using S9PalCommon.ArtistLibrary;

namespace S9Pal
{
	/// <summary>
	/// Ties the plug-ins to the window. LoadPlugins runs on Load after the device status and artist
	/// list are filled, and turns each enabled plug-in part into a tab, a running job or an entry
	/// in the syncer list. PurgePlugins runs on closing, before the settings are saved; it undoes
	/// all three and closes the plug-ins. Whether a part is enabled is read from the application
	/// settings, and a new part's key is recorded there first, so saving at close keeps new keys.
	/// Picking an artist in the list sets S9PalCommon.Global.SelectedArtist, which plug-in controls
	/// such as the photos tab follow.
	/// </summary>
	public class MainForm : Form
	{
		private System.Windows.Forms.Button updateLibraryButton;
		private System.Windows.Forms.Button syncButton;
		private System.Windows.Forms.Button settingsButton;
		private System.Windows.Forms.Button pluginsButton;
		private System.Windows.Forms.Label deviceStatusLabel;
		private System.Windows.Forms.ListBox artistListBox;
		private System.Windows.Forms.TabControl mainTabControl;
		private JobManagerControl jobManagerControl;

		/// <summary>
		/// Enabled plug-in syncers, run by Sync, and the job viewers of the plug-ins' workers and
		/// syncers, taken off the job manager when the plug-ins are purged.
		/// </summary>
		List<Syncer> syncers = new List<Syncer>();
		List<JobViewerControl> pluginJobs = new List<JobViewerControl>();

		public MainForm()
		{
			InitializeComponent();
		}

		void InitializeComponent()
		{
			this.updateLibraryButton = new System.Windows.Forms.Button();
			this.syncButton = new System.Windows.Forms.Button();
			this.settingsButton = new System.Windows.Forms.Button();
			this.pluginsButton = new System.Windows.Forms.Button();
			this.deviceStatusLabel = new System.Windows.Forms.Label();
			this.artistListBox = new System.Windows.Forms.ListBox();
			this.mainTabControl = new System.Windows.Forms.TabControl();
			this.jobManagerControl = new JobManagerControl();
			this.SuspendLayout();
			// 
			// updateLibraryButton
			// 
			this.updateLibraryButton.Image = Resources.update;
			this.updateLibraryButton.Location = new System.Drawing.Point(6, 6);
			this.updateLibraryButton.Name = "updateLibraryButton";
			this.updateLibraryButton.Size = new System.Drawing.Size(110, 28);
			this.updateLibraryButton.Text = "Update Library";
			this.updateLibraryButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.updateLibraryButton.Click += new System.EventHandler(this.updateLibraryButton_Click);
			// 
			// syncButton
			// 
			this.syncButton.Image = Resources.sync;
			this.syncButton.Location = new System.Drawing.Point(122, 6);
			this.syncButton.Name = "syncButton";
			this.syncButton.Size = new System.Drawing.Size(80, 28);
			this.syncButton.Text = "Sync";
			this.syncButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.syncButton.Click += new System.EventHandler(this.syncButton_Click);
			// 
			// settingsButton
			// 
			this.settingsButton.Image = Resources.settings;
			this.settingsButton.Location = new System.Drawing.Point(208, 6);
			this.settingsButton.Name = "settingsButton";
			this.settingsButton.Size = new System.Drawing.Size(90, 28);
			this.settingsButton.Text = "Settings";
			this.settingsButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.settingsButton.Click += new System.EventHandler(this.settingsButton_Click);
			// 
			// pluginsButton
			// 
			this.pluginsButton.Image = Resources.plugin;
			this.pluginsButton.Location = new System.Drawing.Point(304, 6);
			this.pluginsButton.Name = "pluginsButton";
			this.pluginsButton.Size = new System.Drawing.Size(90, 28);
			this.pluginsButton.Text = "Plugins";
			this.pluginsButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.pluginsButton.Click += new System.EventHandler(this.pluginsButton_Click);
			// 
			// deviceStatusLabel
			// 
			this.deviceStatusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.deviceStatusLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.deviceStatusLabel.Location = new System.Drawing.Point(464, 6);
			this.deviceStatusLabel.Name = "deviceStatusLabel";
			this.deviceStatusLabel.Size = new System.Drawing.Size(170, 28);
			this.deviceStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// artistListBox
			// 
			this.artistListBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
			this.artistListBox.IntegralHeight = false;
			this.artistListBox.Location = new System.Drawing.Point(6, 40);
			this.artistListBox.Name = "artistListBox";
			this.artistListBox.Size = new System.Drawing.Size(180, 383);
			this.artistListBox.Sorted = true;
			this.artistListBox.SelectedIndexChanged += new System.EventHandler(this.artistListBox_SelectedIndexChanged);
			// 
			// mainTabControl
			// 
			this.mainTabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.mainTabControl.Location = new System.Drawing.Point(192, 40);
			this.mainTabControl.Name = "mainTabControl";
			this.mainTabControl.Size = new System.Drawing.Size(442, 383);
			// 
			// jobManagerControl
			// 
			this.jobManagerControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.jobManagerControl.Location = new System.Drawing.Point(6, 429);
			this.jobManagerControl.Name = "jobManagerControl";
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(640, 480);
			this.Controls.Add(this.updateLibraryButton);
			this.Controls.Add(this.syncButton);
			this.Controls.Add(this.settingsButton);
			this.Controls.Add(this.pluginsButton);
			this.Controls.Add(this.deviceStatusLabel);
			this.Controls.Add(this.artistListBox);
			this.Controls.Add(this.mainTabControl);
			this.Controls.Add(this.jobManagerControl);
			this.MinimumSize = new System.Drawing.Size(480, 240);
			this.Name = "MainForm";
			this.Text = "S9Pal";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Finds the plug-ins, records each new part as enabled, then shows the enabled main controls
		/// as tabs, starts the enabled workers as jobs and keeps the enabled syncers for Sync.
		/// </summary>
		public void LoadPlugins()
		{
			// Tabs, jobs and syncers added below are appended to any already present, so
			// PurgePlugins should run before another load.
			Global.Plugins.FindPlugins();

			foreach (AvailablePlugin plugin in Global.Plugins.AvailablePlugins)
			{
				foreach (IMainControl mainControl in plugin.Instance.MainControls)
				{
					if (IsPluginComponentEnabled(mainControl))
					{
						TabPage tabPage = new TabPage(mainControl.DisplayTitle);
						((Control)mainControl).Dock = DockStyle.Fill;
						// The plug-in's own control goes into the tab, so disposing the tab in
						// PurgePlugins disposes the control too.
						tabPage.Controls.Add((Control)mainControl);
						mainTabControl.TabPages.Add(tabPage);
					}
				}

				foreach (Worker worker in plugin.Instance.Workers)
				{
					if (IsPluginComponentEnabled(worker))
						StartPluginJob(worker);
				}

				// Syncers are only collected here. They start when Sync is pressed.
				foreach (Syncer syncer in plugin.Instance.Syncers)
				{
					if (IsPluginComponentEnabled(syncer))
						syncers.Add(syncer);
				}
			}
		}

		/// <summary>
		/// Takes the plug-ins' tabs and jobs off the window and closes the plug-ins.
		/// </summary>
		public void PurgePlugins()
		{
			// Copied before Clear, because Clear only removes the pages; the copy lets them be
			// disposed afterwards.
			List<TabPage> tabPages = mainTabControl.TabPages.Cast<TabPage>().ToList();
			mainTabControl.TabPages.Clear();
			foreach (TabPage tabPage in tabPages)
				tabPage.Dispose();

			foreach (JobViewerControl job in pluginJobs)
				jobManagerControl.RemoveJob(job);
			pluginJobs.Clear();
			syncers.Clear();

			// Plug-ins are closed last, after their tabs and jobs are off the window.
			Global.Plugins.ClosePlugins();
		}

		/// <summary>
		/// Shows a plug-in's worker or syncer as a job, kept for PurgePlugins, and starts it.
		/// </summary>
		void StartPluginJob(Worker worker)
		{
			JobViewerControl job = new JobViewerControl(worker);
			pluginJobs.Add(job);
			jobManagerControl.AddJob(job);
			// Sync can call this again for the same syncer, and each call adds another job viewer
			// to the job manager.
			worker.Start();
		}

		/// <summary>
		/// Keyed by the part's type name, as the Plugins dialog keys it; a part not seen before is
		/// enabled.
		/// </summary>
		bool IsPluginComponentEnabled(object component)
		{
			// The key is the full type name, for example "LastFMPhotoCrawler.ArtistPhotoSyncer".
			string key = component.GetType().ToString();

			// The default is added only to the settings in memory. It is written when the settings
			// are saved on close.
			if (!Global.Settings.PluginComponentEnabled.ContainsKey(key))
				Global.Settings.PluginComponentEnabled.Add(key, true);

			return Global.Settings.PluginComponentEnabled[key];
		}

		void UpdateArtistList()
		{
			artistListBox.Items.Clear();
			artistListBox.Items.AddRange(S9PalCommon.Global.ArtistLibrary.GetArtistNames());
		}

		void UpdateDeviceStatus()
		{
			Syncer.UpdateDrive();

			if (Syncer.Drive != null)
			{
				deviceStatusLabel.Text = "Player connected";
				deviceStatusLabel.Image = Resources.deviceconnected;
			}
			else
			{
				deviceStatusLabel.Text = "Player not connected";
				deviceStatusLabel.Image = null;
			}
		}

		#region Event Handlers

		private void MainForm_Load(object sender, EventArgs e)
		{
			Size = Global.Settings.WindowSize;
			WindowState = Global.Settings.WindowState;
			UpdateDeviceStatus();
			UpdateArtistList();
			LoadPlugins();
		}

		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// A minimized window is stored as Normal, so the next start does not open minimized.
			// RestoreBounds gives the normal size when the window is maximized or minimized.
			Global.Settings.WindowState = (WindowState == FormWindowState.Minimized) ? FormWindowState.Normal : WindowState;
			Global.Settings.WindowSize = (WindowState == FormWindowState.Normal) ? Size : RestoreBounds.Size;
			PurgePlugins();
			Global.Settings.SaveSettings();
		}

		private void artistListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Items are artist names, used as keys into Artists. A cleared selection leaves
			// SelectedArtist as it was.
			if (artistListBox.SelectedItem != null)
				S9PalCommon.Global.SelectedArtist = S9PalCommon.Global.ArtistLibrary.Artists[(string)artistListBox.SelectedItem];
		}

		private void updateLibraryButton_Click(object sender, EventArgs e)
		{
			string path;

			UpdateDeviceStatus();

			// The library is read either from the player's root or from the custom folder,
			// whichever the setting selects.
			if (Global.Settings.PullLibraryFromDevice)
			{
				if (Syncer.Drive == null)
				{
					MessageBox.Show("The player is not connected.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
				path = Syncer.Drive.RootDirectory.FullName;
			}
			else
			{
				// A chosen folder that no longer exists is treated the same as no folder.
				if (Global.Settings.CustomLibraryDirectory == null || !Directory.Exists(Global.Settings.CustomLibraryDirectory.FullName))
				{
					MessageBox.Show("No custom library folder is chosen. Choose one in Settings.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}
				path = Global.Settings.CustomLibraryDirectory.FullName;
			}

			ArtistLibraryUpdater updater = new ArtistLibraryUpdater(S9PalCommon.Global.ArtistLibrary, path);
			// Subscribed before the job manager's handler, which holds a finished worker's thread.
			updater.StatusChanged += updater_StatusChanged;
			jobManagerControl.AddJob(new JobViewerControl(updater));
			updater.Start();
		}

		private void updater_StatusChanged(object sender, EventArgs e)
		{
			// StatusChanged is raised on the worker's thread, so the list refresh is queued onto
			// the form's thread.
			if (((Worker)sender).Status == WorkerStatus.Finished)
				BeginInvoke(new MethodInvoker(UpdateArtistList));
		}

		private void syncButton_Click(object sender, EventArgs e)
		{
			UpdateDeviceStatus();

			if (Syncer.Drive == null)
			{
				MessageBox.Show("The player is not connected.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			foreach (Syncer syncer in syncers)
			{
				// A syncer still active is skipped, so pressing Sync twice never runs it twice at
				// once. Any other status starts it again.
				if (syncer.Status != WorkerStatus.Active)
					StartPluginJob(syncer);
			}
		}

		private void settingsButton_Click(object sender, EventArgs e)
		{
			new SettingsForm().ShowDialog(this);
		}

		private void pluginsButton_Click(object sender, EventArgs e)
		{
			new PluginsForm().ShowDialog(this);
		}

		#endregion
	}
}
