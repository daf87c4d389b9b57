using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using LanvaTor.Configurator;
using LanvaTor.Update;

namespace LanvaTor.Messaging
{
	/// <summary>Holds this process's messenger.</summary>
	public static class MessagingManager
	{
		public static Messenger Messenger { get; private set; }

		/// <summary>Creates the messenger, which loads the configuration from the user's application data.</summary>
		public static void HostObject()
		{
			Messenger = new Messenger(new Configuration(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LanvaTor", "Configuration.cfg")));
		}

		public static Messenger GetObject()
		{
			return Messenger;
		}

		/// <summary>The window that the messenger's dialogs belong to.</summary>
		public static void AttachOwner(Window owner)
		{
			Messenger.Owner = new CommonDialogExtensions.Wpf32Window(owner);
		}
	}

	/// <summary>Carries the configuration, and the dialogs that work on it, to the program's windows.</summary>
	public class Messenger
	{
		public Configuration GlobalConfiguration { get; private set; }
		/// <summary>Raised when the settings dialog has saved the configuration.</summary>
		public event EventHandler ConfigurationLoaded;
		internal IWin32Window Owner;

		internal Messenger(Configuration configuration)
		{
			GlobalConfiguration = configuration;
		}

		public void AutoCheckForUpdate(IWin32Window owner)
		{
			Updater.CheckForUpdate(true, owner);
		}

		/// <summary>Opens the settings dialog at a page: 2 the codecs, 6 the converter's options.</summary>
		public void LoadConfigUI(int page)
		{
			using (ConfigurationDialog dialog = new ConfigurationDialog(GlobalConfiguration, page))
			{
				if (dialog.ShowDialog(Owner) == DialogResult.OK)
				{
					GlobalConfiguration.Save();
					if (ConfigurationLoaded != null)
						ConfigurationLoaded(this, EventArgs.Empty);
				}
			}
		}
	}
}
