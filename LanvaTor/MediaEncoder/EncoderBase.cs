using System;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;

namespace LanvaTor.MediaEncoder
{
	public class EncoderProgress
	{
		/// <summary>How much of the input has been encoded, from 0 to 100.</summary>
		public double PercentDone;
	}

	/// <summary>
	/// Encodes InputFile, a WAV, into OutputFile with ffmpeg (on the PATH) in the background. Progress
	/// is raised as the encode goes on, then Done, or Canceled when ffmpeg fails.
	/// </summary>
	public abstract class EncoderBase
	{
		public delegate void ProgressEventHandler(EncoderProgress progress);
		public delegate void DoneEventHandler();
		public delegate void CanceledEventHandler();

		public event ProgressEventHandler Progress;
		public event DoneEventHandler Done;
		public event CanceledEventHandler Canceled;

		public string InputFile;
		public string OutputFile;
		/// <summary>In kbit/s; ConfigurationUtil.BindEncoderSettings reads it from BitrateKey.</summary>
		public int Bitrate = 192;

		public abstract string EncoderFileExtension { get; }
		public abstract string BitrateKey { get; }
		/// <summary>ffmpeg's name of the audio codec.</summary>
		protected abstract string Codec { get; }

		public void Start()
		{
			Process ffmpeg = new Process();
			ffmpeg.StartInfo = new ProcessStartInfo("ffmpeg", string.Format("-nostdin -y -i \"{0}\" -vn -c:a {1} -b:a {2}k \"{3}\"", InputFile, Codec, Bitrate, OutputFile))
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardError = true
			};
			ffmpeg.EnableRaisingEvents = true;

			// ffmpeg reports the input's duration first, then the time encoded so far.
			double duration = 0;
			ffmpeg.ErrorDataReceived += (sender, e) =>
			{
				if (e.Data == null)
					return;
				Match m = Regex.Match(e.Data, @"(Duration: |time=)(\d+):(\d+):(\d+\.\d+)");
				if (!m.Success)
					return;
				double seconds = int.Parse(m.Groups[2].Value) * 3600 + int.Parse(m.Groups[3].Value) * 60 + double.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture);
				if (m.Groups[1].Value == "Duration: ")
					duration = seconds;
				else if (duration > 0 && Progress != null)
					Progress(new EncoderProgress { PercentDone = Math.Min(100, seconds / duration * 100) });
			};
			ffmpeg.Exited += (sender, e) =>
			{
				ffmpeg.WaitForExit();
				if (ffmpeg.ExitCode == 0)
				{
					if (Progress != null)
						Progress(new EncoderProgress { PercentDone = 100 });
					if (Done != null)
						Done();
				}
				else if (Canceled != null)
					Canceled();
				ffmpeg.Dispose();
			};
			ffmpeg.Start();
			ffmpeg.BeginErrorReadLine();
		}
	}
}
