/*
 * Base for workers that sync to a removable drive. The drive is found by a DID.bin file at its
 * root and kept in a static shared by all workers, the library updater included. The thread method
 * treats a missing file or folder as the drive being removed when the drive can no longer be
 * found.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace S9PalCommon
{
	public abstract class Syncer : Worker
	{
		private static DriveInfo drive;

		#region Static Functions
		public static DriveInfo Drive
		{
			get
			{
				return drive;
			}
			set
			{
				drive = value;
			}
		}

		public static void UpdateDrive()
		{
			// The first drive in GetLogicalDrives order that has the file wins; if none has it,
			// Drive becomes null.
			foreach (string driveName in Environment.GetLogicalDrives())
			{
				DriveInfo d = new DriveInfo(driveName);
				FileInfo fi = new FileInfo(Path.Combine(d.RootDirectory.FullName, "DID.bin"));
				if (fi.Exists)
				{
					Drive = d;
					return;
				}
			}

			Drive = null;
		}
		#endregion

		protected override void WorkThreadMethod()
		{
			try
			{
				OnStart();

				if (this.Status == WorkerStatus.Active)
					this.Status = WorkerStatus.Finished;
			}
			catch (DirectoryNotFoundException ex)
			{
				// Detects the drive again: if it is gone the worker stops without a log entry or
				// message box; otherwise the error is reported as fatal.
				UpdateDrive();

				if (Drive == null)
				{
					Status = WorkerStatus.Stopped;
				}
				else
				{
					Global.Logger.Fatal(ex.ToString());
					MessageBox.Show(ex.Message.ToString(), ex.GetType().ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
					Status = WorkerStatus.Stopped;
				}
			}
			catch (FileNotFoundException ex)
			{
				UpdateDrive();

				if (Drive == null)
				{
					Status = WorkerStatus.Stopped;
				}
				else
				{
					Global.Logger.Fatal(ex.ToString());
					MessageBox.Show(ex.Message.ToString(), ex.GetType().ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
					Status = WorkerStatus.Stopped;
				}
			}
			catch (System.Threading.ThreadAbortException)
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
