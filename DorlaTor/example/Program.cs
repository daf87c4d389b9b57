using System;
using System.Windows.Forms;
using DorlaTor;

namespace ShowAbout
{
	/// <summary>Shows the About dialog, as the converter's Help menu does.</summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			new frmAbout().ShowDialog();
		}
	}
}
