/*
 * Shows one background Worker as a row: its name and status on the left, and the current item and
 * a progress bar on the right. The constructor subscribes to the worker's ProgressChanged and
 * StatusChanged events. Each handler builds the label text or bar value from the worker's
 * properties and passes it through BeginInvoke to a small update method. The controls are
 * therefore changed on the thread that owns them.
 */
using System;
using System.Windows.Forms;
using S9PalCommon;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace S9Pal
{
    public class JobViewerControl : UserControl
    {
        #region Designer Generated Code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Label currentItemLabel;
        private ProgressBar workerProgressBar;
        private Label workerNameLabel;
        private Label workerStatusLabel;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if ( components != null )
                {
                    components.Dispose();
                } 
            } 
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.workerProgressBar = new System.Windows.Forms.ProgressBar();
            this.currentItemLabel = new System.Windows.Forms.Label();
            this.workerNameLabel = new System.Windows.Forms.Label();
            this.workerStatusLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // workerProgressBar
            // 
            this.workerProgressBar.Location = new System.Drawing.Point(150, 17);
            this.workerProgressBar.Maximum = 250;
            this.workerProgressBar.Name = "workerProgressBar";
            this.workerProgressBar.Size = new System.Drawing.Size(250, 10);
            this.workerProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.workerProgressBar.TabIndex = 1;
            // 
            // currentItemLabel
            // 
            this.currentItemLabel.AutoEllipsis = true;
            this.currentItemLabel.Location = new System.Drawing.Point(150, 0);
            this.currentItemLabel.Name = "currentItemLabel";
            this.currentItemLabel.Size = new System.Drawing.Size(250, 13);
            this.currentItemLabel.TabIndex = 2;
            this.currentItemLabel.UseMnemonic = false;
            // 
            // workerNameLabel
            // 
            this.workerNameLabel.AutoSize = true;
            this.workerNameLabel.Location = new System.Drawing.Point(0, 0);
            this.workerNameLabel.MaximumSize = new System.Drawing.Size(140, 0);
            this.workerNameLabel.Name = "workerNameLabel";
            this.workerNameLabel.Size = new System.Drawing.Size(0, 13);
            this.workerNameLabel.TabIndex = 3;
            this.workerNameLabel.UseMnemonic = false;
            // 
            // workerStatusLabel
            // 
            this.workerStatusLabel.AutoSize = true;
            this.workerStatusLabel.Location = new System.Drawing.Point(0, 14);
            this.workerStatusLabel.MaximumSize = new System.Drawing.Size(140, 0);
            this.workerStatusLabel.Name = "workerStatusLabel";
            this.workerStatusLabel.Size = new System.Drawing.Size(0, 13);
            this.workerStatusLabel.TabIndex = 4;
            // 
            // JobViewerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.workerStatusLabel);
            this.Controls.Add(this.workerNameLabel);
            this.Controls.Add(this.currentItemLabel);
            this.Controls.Add(this.workerProgressBar);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "JobViewerControl";
            this.Size = new System.Drawing.Size(400, 30);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Constructor, must pass working class instance.
        /// </summary>
        public JobViewerControl(Worker worker)
        {
            InitializeComponent();
            // The worker is stored before the events are subscribed; both handlers read the sender
            // rather than this field.
            this.worker = worker;
            this.worker.ProgressChanged += this.worker_ProgressChanged;
            this.worker.StatusChanged += this.worker_StatusChanged;
            this.workerNameLabel.Text = this.worker.Name;
        }

        private Worker worker;

        /// <summary>
        /// Worker working instance.
        /// </summary>
        public Worker Worker
        {
            get
            {
                return this.worker;
            }
            private set
            {
                this.worker = value;
            }
        }

        #region Text Update Delegates

        private delegate void UpdateLabelText(string text);

        private void UpdateCurrentItemLabelText(string text)
        {
            this.currentItemLabel.Text = text;
        }

        private void UpdateWorkerNameLabelText(string text)
        {
            this.workerNameLabel.Text = text;
        }

        private void UpdateWorkerStatusLabelText(string text)
        {
            this.workerStatusLabel.Text = text;
        }

        #endregion

        #region Jobs' Progress Update

        private delegate void UpdateProgressBarValue(int value);

        private void UpdateJobProgressBarValue(int value)
        {
            this.workerProgressBar.Value = value;
        }
        #endregion

        #region Event Handlers

        private void worker_ProgressChanged(object sender, EventArgs e)
        {
            Worker changedWorker = (Worker)sender;
            string labelText = "Current " + changedWorker.ItemCategory + ": " +
                                changedWorker.CurrentItemName + " (" + changedWorker.CurrentItemNumber +
                                " of " + changedWorker.ItemCount + ")";
            // Progress is scaled by the bar's Maximum of 250 and truncated: 0.4 gives 100 and
            // 0.999 gives 249. A value outside 0 to 1 gives a number the ProgressBar rejects with
            // ArgumentOutOfRangeException.
            int progressbarValue = (int)(changedWorker.Progress * this.workerProgressBar.Maximum);
            // BeginInvoke queues the update without waiting for it and needs the control's window
            // handle to exist, so events should only arrive after the control has been created.
            this.BeginInvoke(new UpdateLabelText(UpdateCurrentItemLabelText), labelText);
            this.BeginInvoke(new UpdateProgressBarValue(UpdateJobProgressBarValue), progressbarValue);
        }

        private void worker_StatusChanged(object sender, EventArgs e)
        {
            Worker changedWorker = (Worker)sender;
            // The label is the WorkerStatus member's name plus a trailing period; a value not
            // defined in the enum gives just ".".
            string labelText = Enum.GetName(typeof(WorkerStatus), changedWorker.Status) + ".";

            this.BeginInvoke(new UpdateLabelText(UpdateWorkerStatusLabelText), labelText);
        }
        #endregion
    }
}
