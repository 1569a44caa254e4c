namespace S9Pal
{
    partial class ApplicationSettingsControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.CheckBox pullLibraryFromDeviceCheckBox;
        private System.Windows.Forms.Label customLibraryPathLabel;
        private System.Windows.Forms.TextBox customLibraryPathTextBox;
        private System.Windows.Forms.Button browseButton;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.pullLibraryFromDeviceCheckBox = new System.Windows.Forms.CheckBox();
            this.customLibraryPathLabel = new System.Windows.Forms.Label();
            this.customLibraryPathTextBox = new System.Windows.Forms.TextBox();
            this.browseButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // pullLibraryFromDeviceCheckBox
            // 
            this.pullLibraryFromDeviceCheckBox.AutoSize = true;
            this.pullLibraryFromDeviceCheckBox.Location = new System.Drawing.Point(17, 19);
            this.pullLibraryFromDeviceCheckBox.Name = "pullLibraryFromDeviceCheckBox";
            this.pullLibraryFromDeviceCheckBox.Size = new System.Drawing.Size(131, 17);
            this.pullLibraryFromDeviceCheckBox.TabIndex = 7;
            this.pullLibraryFromDeviceCheckBox.Text = "Pull library from device";
            this.pullLibraryFromDeviceCheckBox.UseVisualStyleBackColor = true;
            this.pullLibraryFromDeviceCheckBox.CheckedChanged += new System.EventHandler(this.pullLibraryFromDeviceCheckBox_CheckedChanged);
            // 
            // customLibraryPathLabel
            // 
            this.customLibraryPathLabel.AutoSize = true;
            this.customLibraryPathLabel.Location = new System.Drawing.Point(14, 40);
            this.customLibraryPathLabel.Name = "customLibraryPathLabel";
            this.customLibraryPathLabel.Size = new System.Drawing.Size(99, 13);
            this.customLibraryPathLabel.TabIndex = 8;
            this.customLibraryPathLabel.Text = "Custom library path:";
            // 
            // customLibraryPathTextBox
            // 
            this.customLibraryPathTextBox.Location = new System.Drawing.Point(120, 37);
            this.customLibraryPathTextBox.Name = "customLibraryPathTextBox";
            this.customLibraryPathTextBox.Size = new System.Drawing.Size(202, 20);
            this.customLibraryPathTextBox.TabIndex = 9;
            // 
            // browseButton
            // 
            this.browseButton.Location = new System.Drawing.Point(327, 35);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(75, 23);
            this.browseButton.TabIndex = 10;
            this.browseButton.Text = "Browse...";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // ApplicationSettingsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoSize = true;
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.customLibraryPathTextBox);
            this.Controls.Add(this.customLibraryPathLabel);
            this.Controls.Add(this.pullLibraryFromDeviceCheckBox);
            this.Name = "ApplicationSettingsControl";
            this.Size = new System.Drawing.Size(405, 263);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
