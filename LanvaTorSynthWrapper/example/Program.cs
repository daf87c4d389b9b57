using System;
using LanvaTorSynthWrapper;

namespace RenderMidi
{
	/// <summary>
	/// Renders a MIDI file to a WAV file, joined as the converter joins the wrapper.
	/// Usage: RenderMidi.exe song.mid [song.wav] [soundfont.sf2]
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("Usage: RenderMidi.exe song.mid [song.wav] [soundfont.sf2]");
				return 1;
			}
			string output = args.Length > 1 ? args[1] : args[0] + ".wav";
			string soundfont = args.Length > 2 ? args[2] : "/usr/share/sounds/sf2/TimGM6mb.sf2";

			using (Settings settings = new Settings())
			{
				settings.SetStr("audio.file.name", output);
				using (Synthesizer synth = new Synthesizer(settings))
				using (FileRenderer renderer = new FileRenderer(synth))
				{
					try
					{
						synth.SFontLoad(soundfont);
						using (Player player = renderer.StartRenderer(args[0], output))
						{
							player.Play();
							renderer.Render();
						}
					}
					catch (Exception e)
					{
						Console.Error.WriteLine(e.Message);
						// A player whose file was refused is freed by its finalizer, through the synth.
						GC.Collect();
						GC.WaitForPendingFinalizers();
						return 1;
					}
				}
			}
			Console.WriteLine("Wrote " + output);
			return 0;
		}
	}
}
