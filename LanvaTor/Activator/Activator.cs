using System.Windows.Forms;
using LanvaTor.Messaging;

namespace LanvaTor.Activator
{
	public static class Activator
	{
		/// <summary>
		/// Asks the activation server about the activation key kept in the configuration. When the
		/// server does not confirm it, the user is told and false is returned.
		/// </summary>
		public static bool CheckActivate(IWin32Window owner)
		{
			string key = "" + MessagingManager.GetObject().GlobalConfiguration.GetValue("ActivationKey", "");
			if (ActivationServer.Activate(key))
				return true;
			MessageBox.Show(owner, "This copy of the MIDI Converter is not activated.", "Activation", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			return false;
		}
	}
}
