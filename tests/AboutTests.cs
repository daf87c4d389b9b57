using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DorlaTor;
using Xunit;

namespace Tests
{
	/// <summary>The About dialog, run under Xvfb.</summary>
	public class AboutTests
	{
		/// <summary>
		/// GetField returns null when no private instance field has that name, and the GetValue
		/// call then throws NullReferenceException.
		/// </summary>
		static T Field<T>(frmAbout form, string name)
		{
			return (T)typeof(frmAbout).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		static void Call(frmAbout form, string name, params object[] args)
		{
			typeof(frmAbout).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
		}

		[Fact]
		public void GeneralTabShowsTheProductBuildAndReleaseDate()
		{
			using (frmAbout form = new frmAbout())
			{
				string info = Field<Label>(form, "labelInfo").Text;
				// The expected release date is the assembly file's last-write time, formatted as a
				// short date in the current culture.
				string built = File.GetLastWriteTime(typeof(frmAbout).Assembly.Location).ToShortDateString();
				Assert.StartsWith("AV MIDI Converter\n", info);
				Assert.Contains("Build: 1.0.0\n", info);
				Assert.Contains("Release date: " + built + "\n", info);
				Assert.NotEqual("", Field<Label>(form, "labelLawsNotice").Text);
				Assert.NotNull(form.Icon);
				using (Bitmap bitmap = new Bitmap(48, 48))
				using (Graphics graphics = Graphics.FromImage(bitmap))
					Call(form, "pictureBoxLogo_Paint", form, new PaintEventArgs(graphics, new Rectangle(0, 0, 48, 48)));
			}
		}

		[Fact]
		public void ComputerTabHoldsTheNativeInformationAndItsButtonCopiesIt()
		{
			using (frmAbout form = new frmAbout())
			{
				// The form is shown because a control's Visible reads false while its form is
				// hidden, which would make the visibility checks meaningless.
				form.Show();
				TextBox computer = Field<TextBox>(form, "textBoxComputer");
				Button copy = Field<Button>(form, "buttonCopyInfo");
				TabControl tabs = Field<TabControl>(form, "tabAboutPages");
				Assert.Contains("Cores: " + Environment.ProcessorCount + "\r\n", computer.Text);
				Assert.Contains("Processor: ", computer.Text);
				Assert.False(copy.Visible);

				tabs.SelectedIndex = 1;
				Assert.True(copy.Visible);
				copy.PerformClick();
				Assert.Equal(computer.Text, Clipboard.GetText());

				tabs.SelectedIndex = 2;
				Assert.False(copy.Visible);
			}
		}

		[Fact]
		public void CopyrightsPageLoadsFileUrlsOnly()
		{
			using (frmAbout form = new frmAbout())
			{
				WebBrowserNavigatingEventArgs file = new WebBrowserNavigatingEventArgs(new Uri("file:///tmp/copyrights/index.html"), "");
				WebBrowserNavigatingEventArgs other = new WebBrowserNavigatingEventArgs(new Uri("ftp://example.com/"), "");
				Call(form, "webBrowserCopyrights_Navigating", form, file);
				Call(form, "webBrowserCopyrights_Navigating", form, other);
				Assert.False(file.Cancel);
				Assert.True(other.Cancel);
			}
			Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "copyrights", "index.html")));
		}
	}
}
