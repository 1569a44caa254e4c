/*
 * Serializable record of one artist photo: file names for the copy on the device and the local
 * copy, an ID for its source file, and flags for syncing and user addition. New instances start
 * needing an update and marked for sync, not user-added.
 */
using System;

namespace S9PalCommon.ArtistLibrary
{
	[Serializable]
	public class ArtistPhoto
	{

		bool needsToBeUpdated = true;
		bool syncPhoto = true;
		string deviceFileName;
		string localFilename;
		string sourceFileID;
		bool userAddedPhoto = false;

		public string DeviceFileName
		{
			get
			{
				return this.deviceFileName;
			}
			set
			{
				this.deviceFileName = value;
			}
		}
		public string LocalFileName
		{
			get
			{
				return this.localFilename;
			}
			set
			{
				this.localFilename = value;
			}
		}
		public bool NeedsToBeUpdated
		{
			get
			{
				return this.needsToBeUpdated;
			}
			set
			{
				this.needsToBeUpdated = value;
			}
		}
		public string SourceFileID
		{
			get
			{
				return this.sourceFileID;
			}
			set
			{
				this.sourceFileID = value;
			}
		}
		public bool SyncPhoto
		{
			get
			{
				return this.syncPhoto;
			}
			set
			{
				this.syncPhoto = value;
			}
		}
		public bool UserAddedPhoto
		{
			get
			{
				return this.userAddedPhoto;
			}
			set
			{
				this.userAddedPhoto = value;
			}
		}
	}
}
