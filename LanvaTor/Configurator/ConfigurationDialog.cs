/*
 * Builds the settings form in code rather than from a designer: two tab pages of labelled rows,
 * filled from the Configuration through GetValue with typed defaults, and an OK handler that
 * writes every control back with SetValue. Only the in-memory values change here;
 * Messenger.LoadConfigUI saves the file when the dialog returns OK. Any page number other than 6
 * opens on the codecs tab.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LanvaTor.MediaEncoder;

namespace LanvaTor.Configurator
{
	/// <summary>
	/// The settings dialog: page 2 holds the codecs' settings, page 6 the converter's options. OK
	/// writes what was chosen into the configuration; Cancel changes nothing.
	/// </summary>
	public class ConfigurationDialog : Form
	{
		readonly Configuration config;
		/// <summary>
		/// These instances supply only BitrateKey, the default Bitrate and the extension.
		/// nudBitrates has one slot per encoder, and the constructor and ok_Click index both arrays
		/// together, so they must keep the same length and order.
		/// </summary>
		readonly EncoderBase[] encoders = { new MP3Encoder(), new AACEncoder(), new OGGEncoder() };
		readonly ComboBox cbSampleRate = new ComboBox { Name = "cbSampleRate" };
		readonly NumericUpDown[] nudBitrates = new NumericUpDown[3];
		readonly CheckBox chkPlayDing = new CheckBox { Name = "chkPlayDing", Text = "Play a sound when the conversion is done" };
		readonly CheckBox chkOpenFolder = new CheckBox { Name = "chkOpenFolder", Text = "Open the destination folder afterwards" };
		readonly CheckBox chkRemoveSuccess = new CheckBox { Name = "chkRemoveSuccess", Text = "Remove converted files from the list" };
		readonly CheckBox chkTopMost = new CheckBox { Name = "chkTopMost", Text = "Keep the converter on top of other windows" };
		readonly ComboBox cbConflict = new ComboBox { Name = "cbConflict", DropDownStyle = ComboBoxStyle.DropDownList };
		readonly ComboBox cbSave = new ComboBox { Name = "cbSave", DropDownStyle = ComboBoxStyle.DropDownList };
		readonly TextBox txtSaveFolder = new TextBox { Name = "txtSaveFolder" };

		public ConfigurationDialog(Configuration config, int page)
		{
			this.config = config;
			Text = "Settings";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 300);

			TabPage codecs = new TabPage("Codecs");
			cbSampleRate.Items.AddRange(new object[] { "22050", "32000", "44100", "48000", "96000" });
			// The combo keeps its default editable style, so Text may hold a rate not in the list.
			// It is stored as text and later parsed as a double by
			// ConfigurationUtil.BindSynthesizerSettings.
			cbSampleRate.Text = "" + config.GetValue("SRte", "44100");
			AddRow(codecs, 0, "Sample rate (Hz)", cbSampleRate);
			for (int i = 0; i < encoders.Length; i++)
			{
				// Minimum and Maximum are set here, before Value, because the Value setter checks
				// the range. Increment 32 only steps the arrows, so a typed value such as 200 is
				// kept.
				nudBitrates[i] = new NumericUpDown { Name = "nud" + encoders[i].BitrateKey, Minimum = 32, Maximum = 320, Increment = 32 };
				// The cast unboxes an int: Bitrate is an int, so GetValue converts stored text
				// such as "256" to 256, or falls back to Bitrate when the text does not parse.
				nudBitrates[i].Value = (int)config.GetValue(encoders[i].BitrateKey, encoders[i].Bitrate);
				AddRow(codecs, i + 1, encoders[i].EncoderFileExtension.ToUpper() + " bitrate (kbit/s)", nudBitrates[i]);
			}

			TabPage converter = new TabPage("Converter");
			cbConflict.Items.AddRange(new object[] { "Ask", "Rename", "Overwrite", "Skip" });
			// Index 1 is "Rename" in the list just added.
			cbConflict.SelectedIndex = (int)config.GetValue("CvrCnflct", 1);
			cbSave.Items.AddRange(new object[] { "Beside the MIDI file", "Ask for a folder each time", "In this folder:" });
			// Index 1 is "Ask for a folder each time".
			cbSave.SelectedIndex = (int)config.GetValue("CvrSave", 1);
			// By default this is a "MIDI Converter Files" folder inside the user's Documents
			// folder.
			txtSaveFolder.Text = "" + config.GetValue("CvrSvFolder_v2", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MIDI Converter Files"));
			// SetValue stores a bool as "True" or "False", which ChangeType parses back.
			// Unparseable text yields the default through the FormatException catch.
			chkPlayDing.Checked = (bool)config.GetValue("CvrPlayDing", true);
			chkOpenFolder.Checked = (bool)config.GetValue("CvrOpenFolder", true);
			chkRemoveSuccess.Checked = (bool)config.GetValue("CvrRemoveSuccess", true);
			chkTopMost.Checked = (bool)config.GetValue("CnvterTopM", false);
			AddRow(converter, 0, "When the output file exists", cbConflict);
			AddRow(converter, 1, "Save converted files", cbSave);
			AddRow(converter, 2, "", txtSaveFolder);
			CheckBox[] checks = { chkPlayDing, chkOpenFolder, chkRemoveSuccess, chkTopMost };
			for (int i = 0; i < checks.Length; i++)
			{
				// The check boxes sit below the three rows, starting at y=120 and stepping 26
				// pixels; the fourth (i=3) lands at y=198.
				checks[i].SetBounds(12, 120 + i * 26, 370, 22);
				converter.Controls.Add(checks[i]);
			}

			TabControl tabs = new TabControl { Name = "tabPages", Bounds = new Rectangle(8, 8, 404, 248) };
			tabs.TabPages.Add(codecs);
			tabs.TabPages.Add(converter);
			tabs.SelectedTab = page == 6 ? converter : codecs;

			// Setting DialogResult lets the button close the modal dialog by itself. ok_Click is
			// still raised on the click before the form closes, so the values are written only on
			// OK.
			Button ok = new Button { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(236, 266, 84, 24) };
			Button cancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(328, 266, 84, 24) };
			ok.Click += ok_Click;
			AcceptButton = ok;
			CancelButton = cancel;
			Controls.AddRange(new Control[] { tabs, ok, cancel });
		}

		/// <summary>
		/// Labels sit 4 pixels lower than their controls so the text lines up, with rows 32 pixels
		/// apart. For example, row 2 puts the label at y=80 and the control at y=76, in columns
		/// starting at x=12 and x=196.
		/// </summary>
		static void AddRow(TabPage page, int row, string label, Control control)
		{
			page.Controls.Add(new Label { Text = label, Bounds = new Rectangle(12, 16 + row * 32, 180, 22) });
			control.SetBounds(196, 12 + row * 32, 180, 22);
			page.Controls.Add(control);
		}

		void ok_Click(object sender, EventArgs e)
		{
			// Whatever was typed is saved as it stands, without being checked against the list.
			config.SetValue("SRte", cbSampleRate.Text);
			for (int i = 0; i < encoders.Length; i++)
				config.SetValue(encoders[i].BitrateKey, (int)nudBitrates[i].Value);
			config.SetValue("CvrCnflct", cbConflict.SelectedIndex);
			config.SetValue("CvrSave", cbSave.SelectedIndex);
			config.SetValue("CvrSvFolder_v2", txtSaveFolder.Text);
			config.SetValue("CvrPlayDing", chkPlayDing.Checked);
			config.SetValue("CvrOpenFolder", chkOpenFolder.Checked);
			config.SetValue("CvrRemoveSuccess", chkRemoveSuccess.Checked);
			config.SetValue("CnvterTopM", chkTopMost.Checked);
		}
	}
}
