/*
 * Collects diagnostic text in memory while debug mode is on and writes it to a UTF-8 file when the
 * application exits. Startup reads the command-line switches that turn on debug mode and set the
 * log folder, so both AppendToLog overloads record nothing before that. The unhandled-exception
 * handler shows the error and, in debug mode, logs it and shuts down.
 */
using System;
using LanvaTor.Messaging;

namespace CyviZo
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application
	{
		internal static bool DebugMode = false;
		internal static string LogPath = ".";
		/// <summary>
		/// Grows for the whole run and reaches disk only in Application_Exit.
		/// </summary>
		internal static string Log = "";
		public static void AppendToLog(Exception e)
		{
			if (DebugMode)
			{
				Log += "------------------------------BEGIN OF EXCEPTION--------------------------------" + "\r\n";
				Log += "[" + DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToShortTimeString() + "]" + "\r\n";
				Log += "-[Exception]: " + e.ToString() + "\r\n";
				Log += "-[Message]: " + e.Message + "\r\n";
				Log += "-[Message2]: " + (e.InnerException != null ? e.InnerException.Message : "") + "\r\n";
				Log += "-[Source]: " + e.Source + "\r\n";
				Log += "-[CallStack]: " + e.StackTrace + "\r\n";
				Log += "------------------------------END OF EXCEPTION--------------------------------";
			}
		}
		public static void AppendToLog(string str)
		{
			if (DebugMode)
			{
				Log += "[" + DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToShortTimeString() + "]\n\r";
				Log += "-[Message]: " + str + "\n\r";
			}
		}

		void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			// The box appears in every mode, but the exception is marked handled only in debug
			// mode.
			System.Windows.MessageBox.Show(e.Exception.Message + "\n\r" + (e.Exception.InnerException != null ? e.Exception.InnerException.Message : ""));
			if (DebugMode)
			{
				AppendToLog(e.Exception);
				e.Handled = true;
				this.Shutdown();
			}
		}

		void Application_Startup(object sender, System.Windows.StartupEventArgs e)
		{
			MessagingManager.HostObject();
			for (int iFor = 0; iFor < e.Args.Length; iFor++)
			{
				// Matching is case-insensitive and trimmed, so " /Debug " matches; the path token
				// after a log switch is still visited as an argument itself.
				switch (e.Args[iFor].ToUpper().Trim())
				{
					case "-DEBUG":
						DebugMode = true;
						break;
					case "/DEBUG":
						DebugMode = true;
						break;
					case "-LOG":
						// If the log switch is the last argument, LogPath keeps its default ".".
						if (e.Args.Length > iFor + 1)
						{
							LogPath = e.Args[iFor + 1];
						}
						break;
					case "/LOG":
						if (e.Args.Length > iFor + 1)
						{
							LogPath = e.Args[iFor + 1];
						}
						break;
				}
			}
		}

		void Application_Exit(object sender, System.Windows.ExitEventArgs e)
		{
			if (DebugMode)
			{
				if (!System.IO.Directory.Exists(LogPath))
				{
					System.IO.Directory.CreateDirectory(LogPath);
				}

				// The file-time suffix gives each exit its own log file name.
				System.IO.StreamWriter sw = new System.IO.StreamWriter(LogPath + "\\" + "CyviZo" + DateTime.Now.ToFileTime() + ".log", false, System.Text.Encoding.UTF8);
				sw.WriteLine(Log);
				sw.Close();
			}
		}
	}	
}
