/*
 * Abstract base for settings saved by binary serialization; when its file is missing, construction
 * fills defaults through OnDefault and saves at once.
 */
using System;
using System.IO;
using System.Reflection;

namespace S9PalCommon
{
	[Serializable]
	public abstract class Settings
	{
		string fileName;

		protected abstract void OnDefault();

		public Settings(string fileName)
		{
			this.fileName = fileName;

			// OnDefault runs before the subclass constructor body, so it cannot rely on values set
			// there.
			if (!File.Exists(Global.SettingsDirectoryPath + fileName))
			{
				this.ApplyDefaultSettings();
				this.SaveSettings();
			}
		}

		public string FileName
		{
			get
			{
				return this.fileName;
			}
			protected set
			{
				this.fileName = value;
			}
		}

		public void ApplyDefaultSettings()
		{
			OnDefault();
		}

		public void SaveSettings()
		{
			Type helperClass = typeof(Helper);
			// Calls SerializeObject<T> with the runtime subclass type, so its cast to T accepts
			// this object.
			MethodInfo methodInfo = helperClass.GetMethod("SerializeObject").MakeGenericMethod(GetType());
			object[] parameters = new object[] { Global.SettingsDirectoryPath + fileName, this };
			methodInfo.Invoke(null, parameters);
		}
	}
}
