/*
 * Base for background jobs that report progress: Start runs WorkThreadMethod, and with it the
 * subclass's OnStart, on a new background thread. Pause and Stop only set Pausing or Stopping;
 * OnStart must check Status and set Paused or Stopped itself. Status, Progress and ItemCategory
 * raise their events only when the value changes, on whichever thread changes it.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;

namespace S9PalCommon
{
	public abstract class Worker
	{
		protected abstract void OnStart();

		public event EventHandler ItemCategoryChanged;
		public event EventHandler ProgressChanged;
		public event EventHandler StatusChanged;

		string currentItemName = "Item Name";
		string itemCategory = "Item";
		string name = "Untitled Job";
		WorkerStatus workerStatus = WorkerStatus.Stopped;

		int currentItemNumber;
		Image icon;
		int itemCount;
		float progress;

		public string CurrentItemName
		{
			get
			{
				return this.currentItemName;
			}
			protected set
			{
				this.currentItemName = value;
			}
		}

		public int CurrentItemNumber
		{
			get
			{
				return this.currentItemNumber;
			}
			protected set
			{
				this.currentItemNumber = value;
				// ItemCount must be set first; e.g. item 3 of 12 gives 0.25. With ItemCount 0 the
				// float division gives infinity or NaN instead of throwing.
				this.Progress = (float)this.currentItemNumber / this.itemCount;
			}
		}

		public Image Icon
		{
			get
			{
				return this.icon;
			}
			set
			{
				this.icon = value;
			}
		}

		public string ItemCategory
		{
			get
			{
				return itemCategory;
			}
			protected set
			{
				if (itemCategory.CompareTo(value) != 0)
				{
					itemCategory = value;
					OnItemCategoryChanged();
				}
			}
		}

		public int ItemCount
		{
			get
			{
				return this.itemCount;
			}
			protected set
			{
				this.itemCount = value;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public float Progress
		{
			get
			{
				return this.progress;
			}
			protected set
			{
				if (this.progress != value)
				{
					this.progress = value;
					OnProgressChanged();
				}
			}
		}

		public WorkerStatus Status
		{
			get
			{
				return this.workerStatus;
			}
			protected set
			{
				if (this.workerStatus != value)
				{
					this.workerStatus = value;
					OnStatusChanged();
				}
			}
		}

		public void Pause()
		{
			this.Status = WorkerStatus.Pausing;
		}

		public void Start()
		{
			// A second Start while Active is ignored; from Paused or Stopped it starts a new
			// thread, which for the updater resumes at its saved index.
			if (this.Status == WorkerStatus.Active)
				return;

			this.Status = WorkerStatus.Active;

			Thread thread = new Thread(WorkThreadMethod);
			// A background thread does not keep the process alive when the program exits.
			thread.IsBackground = true;
			this.workerStatus = WorkerStatus.Active;
			thread.Start();
		}

		public void Stop()
		{
			this.Status = WorkerStatus.Stopping;
		}

		protected void OnItemCategoryChanged()
		{
			if (ItemCategoryChanged != null)
				ItemCategoryChanged(this, new EventArgs());
		}

		protected void OnProgressChanged()
		{
			if (ProgressChanged != null)
				ProgressChanged(this, new EventArgs());
		}

		protected void OnStatusChanged()
		{
			if (StatusChanged != null)
				StatusChanged(this, new EventArgs());
		}

		protected virtual void WorkThreadMethod()
		{
			try
			{
				OnStart();

				// If OnStart left Status at Paused, Stopped or anything else, that value is kept.
				if (this.Status == WorkerStatus.Active)
					this.Status = WorkerStatus.Finished;
			}
			catch (ThreadAbortException)
			{
				// Mono aborts background threads when the program ends; that is no error to show.
				throw;
			}
			catch (Exception ex)
			{
				Global.Logger.Fatal(ex.ToString());
				MessageBox.Show(ex.Message.ToString(), ex.GetType().ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
				Status = WorkerStatus.Stopped;
			}

		}
	}
}
