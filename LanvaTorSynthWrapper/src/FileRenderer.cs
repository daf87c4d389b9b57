/*
 * Renders a MIDI file offline to an audio file. The constructor creates a native file renderer on
 * the synth, StartRenderer writes the settings and creates a Player, and Render pumps audio blocks
 * until playback ends. StartRenderer must run before Render, which reads the stored player.
 */
using System;
using System.Runtime.InteropServices;

namespace LanvaTorSynthWrapper
{
	public class FileRenderer : IDisposable
	{
		public Synthesizer synth = null;
		public Player player = null;
		public unsafe _fluid_file_renderer_t* renderer;
		public unsafe FileRenderer(Synthesizer synth)
		{
			this.synth = synth;
			renderer = NativeMethods.new_fluid_file_renderer(synth.GetSynthObject());
		}

		~FileRenderer()
		{
			Dispose(false);
		}

		unsafe void ReleaseRenderer()
		{
			NativeMethods.delete_fluid_file_renderer(renderer);
			renderer = null;
		}

		public unsafe int ProcessBlock()
		{
			return NativeMethods.fluid_file_renderer_process_block(renderer);
		}

		public Player StartRenderer(string MidiFile, string FileName)
		{
			Settings settings = synth.GetSettings();
			// The "sample" timing source makes the player advance with rendered samples rather
			// than the wall clock, so rendering can run faster than real time.
			settings.SetStr("player.timing-source", "sample");
			settings.SetStr("audio.file.name", FileName);
			Player player = new Player(synth, MidiFile);
			this.player = player;
			return player;
		}

		public unsafe void Render()
		{
			if (NativeMethods.fluid_player_get_status(player.player) == 1)
			{
				// Status 1 means playing, and a block that returns 0 has succeeded. The loop
				// therefore ends either on a render failure or when the player leaves the playing
				// state.
				while (NativeMethods.fluid_file_renderer_process_block(renderer) == 0)
				{
					if (NativeMethods.fluid_player_get_status(player.player) != 1)
						break;
				}
			}
		}

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				NativeMethods.delete_fluid_file_renderer(renderer);
				renderer = null;
			}
			else { 
				ReleaseRenderer();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
