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

			Settings settings = new Settings();
			settings.SetStr("audio.file.name", output);
			Synthesizer synth = new Synthesizer(settings);
			synth.SFontLoad(soundfont);
			FileRenderer renderer = new FileRenderer(synth);
			Player player = renderer.StartRenderer(args[0], output);
			player.Play();
			renderer.Render();

			player.Dispose();
			renderer.Dispose();
			synth.Dispose();
			settings.Dispose();
			Console.WriteLine("Wrote " + output);
			return 0;
		}
	}
}
