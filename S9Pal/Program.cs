/*
 * Starts the main form as a single instance, and logs and shows any exception that escapes before
 * rethrowing it.
 */
using System;
using System.Windows.Forms;
using S9PalCommon;
using System.Threading;

namespace S9Pal
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			try
			{
				log4net.Config.XmlConfigurator.Configure();

				// A second launch finds the named mutex already owned, gets createdNew false and
				// exits without a window; KeepAlive keeps the mutex held until Run returns.
				Mutex mutex = new Mutex(true, "S9Pal", out bool createdNew);
				if (createdNew)
				{
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);
					Application.Run(new MainForm());
					GC.KeepAlive(mutex);
				}
			}
			catch (Exception ex)
			{
				S9PalCommon.Global.Logger.Fatal(ex.ToString());
				MessageBox.Show(ex.Message.ToString(), ex.GetType().ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
				throw ex;
			}
		}
	}
}
