/*
 * Lets a Windows Forms CommonDialog be shown modal to a WPF Window by wrapping the window in an
 * IWin32Window, whose Handle is looked up on each read.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace LanvaTor.Messaging
{
	/// <summary>Shows Windows Forms dialogs over WPF windows.</summary>
	public static class CommonDialogExtensions
	{
		public static DialogResult ShowDialog(this CommonDialog dialog, Window owner)
		{
			return dialog.ShowDialog(new Wpf32Window(owner));
		}

		/// <summary>The IWin32Window of a WPF window.</summary>
		public class Wpf32Window : IWin32Window
		{
			readonly Window window;

			public Wpf32Window(Window window)
			{
				this.window = window;
			}

			public IntPtr Handle
			{
				// WindowInteropHelper gives IntPtr.Zero until the WPF window has been shown and
				// has its HWND.
				get { return new WindowInteropHelper(window).Handle; }
			}
		}
	}
}
