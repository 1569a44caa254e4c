/*
 * Shows one job viewer at a time out of a list and lets the user page through them and pause,
 * resume or stop the shown job's worker. Job viewers enter and leave through the control's own
 * Controls collection, and the ControlAdded and ControlRemoved handlers keep the jobs list, the
 * displayed index and the "Job n of m" label in step. Only the displayed job's worker has
 * Worker_StatusChanged attached, which refreshes the pause/resume icon and removes the job when it
 * cancels or completes. Hover icons are swapped on mouse move and leave, and each is loaded fresh
 * from embedded resources.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using S9Pal.Properties;
using S9PalCommon;
using System.Reflection;
using System.Drawing;

namespace S9Pal
{
	public class JobManagerControl : UserControl
	{
		/// <summary>
		/// Milliseconds to wait after a job completes before it is removed; 60000 is one minute.
		/// </summary>
		const int c_FinishedJobRemoveDelay = 60000;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox previousPictureBox;
		private System.Windows.Forms.PictureBox nextPictureBox;
		private System.Windows.Forms.Label jobsLabel;
		private System.Windows.Forms.PictureBox pauseResumePictureBox;
		private System.Windows.Forms.PictureBox stopPictureBox;

		/// <summary>
		/// Kept in the order the viewers were added; CurrentDisplayedJob indexes into it and is -1
		/// while it is empty.
		/// </summary>
		List<JobViewerControl> jobs = new List<JobViewerControl>();
		int currentDisplayedJob = -1;
		/// <summary>
		/// Hover flags make the MouseMove handlers swap an image once on entry instead of on every
		/// move; MouseLeave resets them.
		/// </summary>
		bool isPauseResumeHovering;
		bool isStopHovering;
		bool isPreviousHovering;
		bool isNextHovering;

		public JobManagerControl()
		{
			InitializeComponent();

			ControlAdded += JobManagerControl_ControlAdded;
			ControlRemoved += JobManagerControl_ControlRemoved;
		}

		public int CurrentDisplayedJob
		{
			get { return currentDisplayedJob; }
			private set { currentDisplayedJob = value; }
		}

		public int JobCount { get { return jobs.Count; } }

		/// <summary>
		/// Adding to Controls triggers JobManagerControl_ControlAdded, which appends the viewer to
		/// jobs and displays it.
		/// </summary>
		public void AddJob(JobViewerControl job)
		{
			Controls.Add(job);
		}

		/// <summary>
		/// Hides the current job and moves the StatusChanged subscription to the new one, so only
		/// the visible worker updates the buttons. Does nothing when there are no jobs; otherwise
		/// an index outside 0..JobCount-1 throws.
		/// </summary>
		public void DisplayJob(int index)
		{
			if (JobCount > 0)
			{
				if (index >= 0 && index < jobs.Count)
				{
					if (CurrentDisplayedJob >= 0)
					{
						jobs[CurrentDisplayedJob].Visible = false;
						jobs[CurrentDisplayedJob].Worker.StatusChanged -= Worker_StatusChanged;
					}
					CurrentDisplayedJob = index;
					jobs[CurrentDisplayedJob].Visible = true;
					jobs[CurrentDisplayedJob].Worker.StatusChanged += Worker_StatusChanged;
				}
				else
				{
					throw new ArgumentOutOfRangeException();
				}

				UpdateJobIndexLabel();
				UpdatePauseResumePictureBox();
			}
		}

		public void RemoveJob(JobViewerControl job)
		{
			Controls.Remove(job);
		}

		/// <summary>
		/// Reads an image from the entry assembly's manifest resources under the S9Pal.Resources
		/// prefix, so "pause.png" becomes "S9Pal.Resources.pause.png"; a new Bitmap is created on
		/// every call.
		/// </summary>
		Image GetImageFromResources(string fileName)
		{
			return new Bitmap(Assembly.GetEntryAssembly().GetManifestResourceStream("S9Pal.Resources." + fileName));
		}

		/// <summary>
		/// Linear search by reference; returns null when no viewer holds that worker.
		/// </summary>
		JobViewerControl GetJobByWorker(Worker worker)
		{
			for (int i = 0; i < jobs.Count; i++)
			{
				if (jobs[i].Worker == worker)
				{
					return jobs[i];
				}
			}

			return null;
		}

		void UpdateJobIndexLabel()
		{
			if (JobCount > 0)
			{
				// The index is shown one-based: CurrentDisplayedJob 0 with three jobs reads "Job 1
				// of 3".
				jobsLabel.Text = "Job " + (CurrentDisplayedJob + 1) + " of " + JobCount;
			}
			else
			{
				jobsLabel.Text = "No Active Jobs";
			}
		}

		void UpdatePauseResumePictureBox()
		{
			// Picks one of four icons: resume when the shown worker is paused, pause for any other
			// status, and the hover variant of either while the pointer is over the box.
			if (CurrentDisplayedJob >= 0)
			{
				if (isPauseResumeHovering)
				{
					if (jobs[CurrentDisplayedJob].Worker.Status == WorkerStatus.Paused)
					{
						pauseResumePictureBox.BackgroundImage = GetImageFromResources("resumehover.png");
					}
					else
					{
						pauseResumePictureBox.BackgroundImage = GetImageFromResources("pausehover.png");
					}
				}
				else
				{
					if (jobs[CurrentDisplayedJob].Worker.Status == WorkerStatus.Paused)
					{
						pauseResumePictureBox.BackgroundImage = GetImageFromResources("resume.png");
					}
					else
					{
						pauseResumePictureBox.BackgroundImage = GetImageFromResources("pause.png");
					}
				}
			}
		}

		#region Events

		void JobManagerControl_ControlAdded(object sender, ControlEventArgs e)
		{
			if (e.Control is JobViewerControl)
			{
				// Every job viewer sits at the same spot, and only the displayed one is visible.
				e.Control.Location = new Point(20, 15);
				jobs.Add((JobViewerControl)e.Control);
				DisplayJob(JobCount - 1);
				UpdateJobIndexLabel();
			}
		}

		void JobManagerControl_ControlRemoved(object sender, ControlEventArgs e)
		{
			if (e.Control is JobViewerControl)
			{
				JobViewerControl job = (JobViewerControl)e.Control;
				int index = jobs.IndexOf(job);
				jobs.Remove(job);
				job.Worker.StatusChanged -= Worker_StatusChanged;
				// Keeps the shown job when one before it goes: removing job 1 while job 2 of 3 is
				// shown shows that job as job 1 of 2. Then clamps the index: removing the last of
				// three jobs while index 2 is shown moves to index 1. An empty list goes to -1, and
				// DisplayJob then does nothing.
				if (index < CurrentDisplayedJob)
				{
					CurrentDisplayedJob--;
				}
				if (JobCount == 0)
				{
					CurrentDisplayedJob = -1;
				}
				else if (CurrentDisplayedJob > JobCount - 1)
				{
					CurrentDisplayedJob = JobCount - 1;
				}
				DisplayJob(CurrentDisplayedJob);
				UpdateJobIndexLabel();
			}
		}

		void nextPictureBox_Click(object sender, EventArgs e)
		{
			// Wraps around, so next from the last job goes to index 0.
			int jobIndex = CurrentDisplayedJob + 1;
			if (jobIndex >= JobCount)
			{
				jobIndex = 0;
			}
			DisplayJob(jobIndex);
		}

		void nextPictureBox_MouseLeave(object sender, EventArgs e)
		{
			nextPictureBox.BackgroundImage = GetImageFromResources("arrowright.png");
			isNextHovering = false;
		}

		void nextPictureBox_MouseMove(object sender, MouseEventArgs e)
		{
			if (!isNextHovering)
			{
				nextPictureBox.BackgroundImage = GetImageFromResources("arrowrighthover.png");
				isNextHovering = true;
			}
		}

		void pauseResumePictureBox_Click(object sender, EventArgs e)
		{
			if (CurrentDisplayedJob >= 0)
			{
				var worker = jobs[CurrentDisplayedJob].Worker;
				// Only running or paused workers react; any other status is ignored.
				if (worker.Status == WorkerStatus.Active)
				{
					worker.Pause();
				}
				else if (worker.Status == WorkerStatus.Paused)
				{
					worker.Start();
				}
			}
		}

		void pauseResumePictureBox_MouseLeave(object sender, EventArgs e)
		{
			isPauseResumeHovering = false;
			UpdatePauseResumePictureBox();
		}

		void pauseResumePictureBox_MouseMove(object sender, MouseEventArgs e)
		{
			if (!isPauseResumeHovering)
			{
				isPauseResumeHovering = true;
				UpdatePauseResumePictureBox();
			}
		}

		void previousPictureBox_Click(object sender, EventArgs e)
		{
			// Wraps around, so previous from index 0 goes to the last job; with no jobs this gives
			// -1 and DisplayJob does nothing.
			int jobIndex = CurrentDisplayedJob - 1;
			if (jobIndex < 0)
			{
				jobIndex = JobCount - 1;
			}
			DisplayJob(jobIndex);
		}

		void previousPictureBox_MouseLeave(object sender, EventArgs e)
		{
			previousPictureBox.BackgroundImage = GetImageFromResources("arrowleft.png");
			isPreviousHovering = false;
		}

		void previousPictureBox_MouseMove(object sender, MouseEventArgs e)
		{
			if (!isPreviousHovering)
			{
				previousPictureBox.BackgroundImage = GetImageFromResources("arrowlefthover.png");
				isPreviousHovering = true;
			}
		}

		void stopPictureBox_Click(object sender, EventArgs e)
		{
			// Stop is sent only to a running worker; a paused one is left as it is.
			if (CurrentDisplayedJob >= 0)
			{
				var worker = jobs[CurrentDisplayedJob].Worker;
				if (worker.Status == WorkerStatus.Active)
				{
					worker.Stop();
				}
			}
		}

		void stopPictureBox_MouseLeave(object sender, EventArgs e)
		{
			stopPictureBox.BackgroundImage = GetImageFromResources("smallx.png");
			isStopHovering = false;
		}

		void stopPictureBox_MouseMove(object sender, MouseEventArgs e)
		{
			if (!isStopHovering)
			{
				stopPictureBox.BackgroundImage = GetImageFromResources("smallxhover.png");
				isStopHovering = true;
			}
		}

		/// <summary>
		/// Removal is queued through BeginInvoke so it runs on the thread that owns this control. A
		/// canceling job is queued at once. A completed job is queued only after Sleep holds the
		/// thread that raised the event for c_FinishedJobRemoveDelay.
		/// </summary>
		void Worker_StatusChanged(object sender, EventArgs e)
		{
			Worker invokingWorker = (Worker)sender;
			UpdatePauseResumePictureBox();
			if (invokingWorker.Status == WorkerStatus.Stopping)
			{
				JobViewerControl job = GetJobByWorker(invokingWorker);
				BeginInvoke(new RemoveJobDelegate(RemoveJob), job);
			}
			else if (invokingWorker.Status == WorkerStatus.Finished)
			{
				JobViewerControl job = GetJobByWorker(invokingWorker);
				System.Threading.Thread.Sleep(c_FinishedJobRemoveDelay);
				BeginInvoke(new RemoveJobDelegate(RemoveJob), job);
			}
		}

		delegate void RemoveJobDelegate(JobViewerControl job);
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JobManagerControl));
			this.jobsLabel = new System.Windows.Forms.Label();
			this.stopPictureBox = new System.Windows.Forms.PictureBox();
			this.pauseResumePictureBox = new System.Windows.Forms.PictureBox();
			this.nextPictureBox = new System.Windows.Forms.PictureBox();
			this.previousPictureBox = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.stopPictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pauseResumePictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nextPictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.previousPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// jobsLabel
			// 
			this.jobsLabel.AutoSize = true;
			this.jobsLabel.Location = new System.Drawing.Point(3, 0);
			this.jobsLabel.Name = "jobsLabel";
			this.jobsLabel.Size = new System.Drawing.Size(79, 13);
			this.jobsLabel.TabIndex = 7;
			this.jobsLabel.Text = "No Active Jobs";
			// 
			// stopPictureBox
			// 
			this.stopPictureBox.BackgroundImage = global::S9Pal.Properties.Resources.smallx;
			this.stopPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.stopPictureBox.Location = new System.Drawing.Point(407, 1);
			this.stopPictureBox.Name = "stopPictureBox";
			this.stopPictureBox.Size = new System.Drawing.Size(15, 15);
			this.stopPictureBox.TabIndex = 9;
			this.stopPictureBox.TabStop = false;
			this.stopPictureBox.Click += new System.EventHandler(this.stopPictureBox_Click);
			this.stopPictureBox.MouseLeave += new System.EventHandler(this.stopPictureBox_MouseLeave);
			this.stopPictureBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.stopPictureBox_MouseMove);
			// 
			// pauseResumePictureBox
			// 
			this.pauseResumePictureBox.BackgroundImage = global::S9Pal.Properties.Resources.pause;
			this.pauseResumePictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.pauseResumePictureBox.Location = new System.Drawing.Point(387, 1);
			this.pauseResumePictureBox.Name = "pauseResumePictureBox";
			this.pauseResumePictureBox.Size = new System.Drawing.Size(15, 15);
			this.pauseResumePictureBox.TabIndex = 8;
			this.pauseResumePictureBox.TabStop = false;
			this.pauseResumePictureBox.Click += new System.EventHandler(this.pauseResumePictureBox_Click);
			this.pauseResumePictureBox.MouseLeave += new System.EventHandler(this.pauseResumePictureBox_MouseLeave);
			this.pauseResumePictureBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pauseResumePictureBox_MouseMove);
			// 
			// nextPictureBox
			// 
			this.nextPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.nextPictureBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("nextPictureBox.BackgroundImage")));
			this.nextPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.nextPictureBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.nextPictureBox.Location = new System.Drawing.Point(424, 20);
			this.nextPictureBox.Name = "nextPictureBox";
			this.nextPictureBox.Size = new System.Drawing.Size(15, 17);
			this.nextPictureBox.TabIndex = 6;
			this.nextPictureBox.TabStop = false;
			this.nextPictureBox.Click += new System.EventHandler(this.nextPictureBox_Click);
			this.nextPictureBox.MouseLeave += new System.EventHandler(this.nextPictureBox_MouseLeave);
			this.nextPictureBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.nextPictureBox_MouseMove);
			// 
			// previousPictureBox
			// 
			this.previousPictureBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("previousPictureBox.BackgroundImage")));
			this.previousPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.previousPictureBox.ErrorImage = null;
			this.previousPictureBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.previousPictureBox.Location = new System.Drawing.Point(0, 20);
			this.previousPictureBox.Name = "previousPictureBox";
			this.previousPictureBox.Size = new System.Drawing.Size(15, 17);
			this.previousPictureBox.TabIndex = 5;
			this.previousPictureBox.TabStop = false;
			this.previousPictureBox.Click += new System.EventHandler(this.previousPictureBox_Click);
			this.previousPictureBox.MouseLeave += new System.EventHandler(this.previousPictureBox_MouseLeave);
			this.previousPictureBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.previousPictureBox_MouseMove);
			// 
			// JobManagerControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.stopPictureBox);
			this.Controls.Add(this.pauseResumePictureBox);
			this.Controls.Add(this.jobsLabel);
			this.Controls.Add(this.nextPictureBox);
			this.Controls.Add(this.previousPictureBox);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "JobManagerControl";
			this.Size = new System.Drawing.Size(440, 45);
			((System.ComponentModel.ISupportInitialize)(this.stopPictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pauseResumePictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nextPictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.previousPictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
