/*
 * Drives the settings, update and activation dialogs without a user. Each test points the
 * configuration folder at a fresh temporary directory. Answering closes every modal window with a
 * scripted reply and records its caption.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LanvaTor.Configurator;
using LanvaTor.Messaging;
using LanvaTor.Update;
using Xunit;

namespace Tests
{
	/// <summary>The messenger's dialogs, run under Xvfb against a configuration in a temporary folder.</summary>
	public class MessengerTests
	{
		public MessengerTests()
		{
			// xUnit builds a new instance for every test, so each gets its own GUID folder and
			// saved settings do not leak between tests. The variable is set before the messenger
			// is hosted, and ConfigPath is where the settings dialog is expected to save.
			string home = Path.Combine(Path.GetTempPath(), "messenger-" + Guid.NewGuid());
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
			MessagingManager.HostObject();
			ConfigPath = Path.Combine(home, "LanvaTor", "Configuration.cfg");
		}

		readonly string ConfigPath;

		/// <summary>Runs action, handing each modal window it opens to answer, which closes it; returns their captions.</summary>
		static List<string> Answering(Action action, Action<Form> answer)
		{
			List<string> captions = new List<string>();
			// The WinForms timer ticks on this thread's message loop, which a modal dialog keeps
			// pumping while action blocks, so answer runs while the dialog is open.
			using (Timer timer = new Timer { Interval = 100 })
			{
				timer.Tick += (sender, e) =>
				{
					// ToArray takes a snapshot because answer closes forms and so changes
					// OpenForms during the loop.
					foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
					{
						captions.Add(form.Text);
						answer(form);
					}
				};
				timer.Start();
				action();
			}
			return captions;
		}

		static T Find<T>(Form form, string name) where T : Control
		{
			// Searches nested containers too; Single throws when the name matches no control or
			// more than one.
			return (T)form.Controls.Find(name, true).Single();
		}

		[Fact]
		public void SettingsDialogSavesOnOkAndLeavesTheConfigurationOnCancel()
		{
			Messenger messenger = MessagingManager.GetObject();
			int loaded = 0;
			messenger.ConfigurationLoaded += (sender, e) => loaded++;

			string page = null;
			Answering(() => messenger.LoadConfigUI(6), form =>
			{
				page = Find<TabControl>(form, "tabPages").SelectedTab.Text;
				Find<CheckBox>(form, "chkPlayDing").Checked = false;
				Find<ComboBox>(form, "cbConflict").SelectedIndex = 3;
				Find<Button>(form, "btnOK").PerformClick();
			});
			// LoadConfigUI(6) opened on the Converter tab, and OK raised ConfigurationLoaded once
			// and wrote both changes to disk.
			Assert.Equal("Converter", page);
			Assert.Equal(1, loaded);
			Configuration saved = new Configuration(ConfigPath);
			Assert.Equal(false, saved.GetValue("CvrPlayDing", true));
			Assert.Equal(3, saved.GetValue("CvrCnflct", 1));

			Answering(() => messenger.LoadConfigUI(2), form =>
			{
				page = Find<TabControl>(form, "tabPages").SelectedTab.Text;
				Find<ComboBox>(form, "cbSampleRate").Text = "96000";
				Find<NumericUpDown>(form, "nudMP3Bitrate").Value = 320;
				Find<Button>(form, "btnCancel").PerformClick();
			});
			Assert.Equal("Codecs", page);
			// Cancel raises no further ConfigurationLoaded and leaves the in-memory values at
			// their defaults.
			Assert.Equal(1, loaded);
			Assert.Equal("44100", messenger.GlobalConfiguration.GetValue("SRte", "44100"));
			Assert.Equal(192, messenger.GlobalConfiguration.GetValue("MP3Bitrate", 192));
		}

		[Fact]
		public void UpdaterOffersANewerVersionAndOtherwiseSaysSoUnlessAutomatic()
		{
			string manifest = Midi.Temp("update.txt");
			MessagingManager.GetObject().GlobalConfiguration.SetValue("UpdateUrl", new Uri(manifest).AbsoluteUri);
			Action<Form> no = form => form.DialogResult = DialogResult.No;

			// 9999.0 is taken as newer, so even the check with true shows a dialog, which No
			// declines.
			File.WriteAllText(manifest, "9999.0\nhttp://www.midiconverter.example/download\n");
			Assert.Equal(new[] { "Update available" }, Answering(() => Updater.CheckForUpdate(true, null), no));

			File.WriteAllText(manifest, "0.1\nhttp://www.midiconverter.example/download\n");
			// With an older version, only the check with false says nothing is newer; with true it
			// stays silent.
			Assert.Equal(new[] { "No update" }, Answering(() => Updater.CheckForUpdate(false, null), no));
			Assert.Empty(Answering(() => Updater.CheckForUpdate(true, null), no));

			File.Delete(manifest);
			// A missing manifest is reported only by the check with false, and AutoCheckForUpdate
			// shows nothing.
			Assert.Equal(new[] { "Update check failed" }, Answering(() => Updater.CheckForUpdate(false, null), no));
			Assert.Empty(Answering(() => MessagingManager.GetObject().AutoCheckForUpdate(null), no));
		}

		[Fact]
		public void ActivationIsRefusedAndTheUserIsTold()
		{
			MessagingManager.GetObject().GlobalConfiguration.SetValue("ActivationKey", "ANY-KEY");
			bool activated = true;
			// The key is refused, so CheckActivate returns false after one Activation dialog,
			// which OK dismisses.
			List<string> shown = Answering(() => activated = LanvaTor.Activator.Activator.CheckActivate(null), form => form.DialogResult = DialogResult.OK);
			Assert.False(activated);
			Assert.Equal(new[] { "Activation" }, shown);
		}
	}
}
