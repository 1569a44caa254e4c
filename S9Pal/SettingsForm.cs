/*
 * The settings dialog: a tab for each settings control, the application's General tab first and
 * then each loaded plug-in's. The controls are filled when the dialog opens. OK applies every
 * control and saves the application settings; a control that rejects its values with an
 * ArgumentException has its message shown and the dialog stays open. Cancel only closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using S9PalCommon;

namespace S9Pal
{
	public class SettingsForm : Form
	{
		private System.Windows.Forms.TabControl settingsTabControl;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		/// <summary>
		/// Kept in tab order, General first, so Load fills and OK applies the controls in that
		/// order; on OK the first ArgumentException ends the loop, so the controls before it have
		/// already been applied and those after it are not applied on that click.
		/// </summary>
		List<ISettingsControl> settingsControls = new List<ISettingsControl>();

		public SettingsForm()
		{
			InitializeComponent();

			AddSettingsControl(new ApplicationSettingsControl());
			foreach (AvailablePlugin plugin in Global.Plugins.AvailablePlugins)
			{
				foreach (ISettingsControl settingsControl in plugin.Instance.SettingsControls)
					AddSettingsControl(settingsControl);
			}
		}

		void InitializeComponent()
		{
			this.settingsTabControl = new System.Windows.Forms.TabControl();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// settingsTabControl
			// 
			this.settingsTabControl.Location = new System.Drawing.Point(12, 12);
			this.settingsTabControl.Name = "settingsTabControl";
			this.settingsTabControl.Size = new System.Drawing.Size(430, 300);
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(286, 322);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(367, 322);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// SettingsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(454, 357);
			this.Controls.Add(this.settingsTabControl);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SettingsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Settings";
			this.Load += new System.EventHandler(this.SettingsForm_Load);
			this.ResumeLayout(false);
		}

		void AddSettingsControl(ISettingsControl settingsControl)
		{
			TabPage tabPage = new TabPage(settingsControl.DisplayTitle);
			// The cast requires each ISettingsControl to also be a Control; one that is not throws
			// InvalidCastException here, while the dialog is being built.
			tabPage.Controls.Add((Control)settingsControl);
			settingsTabControl.TabPages.Add(tabPage);
			settingsControls.Add(settingsControl);
		}

		private void SettingsForm_Load(object sender, EventArgs e)
		{
			foreach (ISettingsControl settingsControl in settingsControls)
				settingsControl.UpdateControlValues();
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			try
			{
				foreach (ISettingsControl settingsControl in settingsControls)
					settingsControl.ApplySettings();
			}
			catch (ArgumentException ex)
			{
				MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// Reached only when every control applied without an ArgumentException; any other
			// exception from ApplySettings is not caught here.
			Global.Settings.SaveSettings();
			Close();
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			Close();
		}
	}
}
