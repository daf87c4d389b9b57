using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using LanvaTor.Messaging;

namespace LanvaTor.Update
{
	public static class Updater
	{
		/// <summary>
		/// Reads the update manifest at the configuration's UpdateUrl (the newest version on its
		/// first line, its download page on the second) and offers the page when that version is
		/// newer than the running program. Otherwise it says so, and so it reports an unreachable
		/// address, unless the check is automatic.
		/// </summary>
		public static void CheckForUpdate(bool auto, IWin32Window owner)
		{
			string url = "" + MessagingManager.GetObject().GlobalConfiguration.GetValue("UpdateUrl", "http://www.midiconverter.example/update.txt");
			Version newest;
			string page;
			try
			{
				string[] manifest;
				using (WebClient client = new WebClient())
					manifest = client.DownloadString(url).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				newest = new Version(manifest[0].Trim());
				page = manifest[1].Trim();
			}
			catch (Exception)
			{
				if (!auto)
					MessageBox.Show(owner, "The update server could not be reached: " + url, "Update check failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			Version current = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
			if (newest > current)
			{
				if (MessageBox.Show(owner, "Version " + newest + " is available; this is " + current + ". Open its download page?", "Update available", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					Process.Start(page);
			}
			else if (!auto)
				MessageBox.Show(owner, "This is the newest version (" + current + ").", "No update", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}
