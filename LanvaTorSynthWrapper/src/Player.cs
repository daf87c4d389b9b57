/*
 * Loads one MIDI file into a native player bound to a Synthesizer and exposes playback control and
 * position queries. Dispose or the finalizer deletes the native player. FileRenderer reads the
 * internal pointer to poll the player's status.
 */
using System;
using System.Runtime.InteropServices;

namespace LanvaTorSynthWrapper
{
	public class Player : IDisposable
	{
		internal unsafe _fluid_player_t* player;
		public unsafe Player(Synthesizer synth, string filename)
		{
			player = NativeMethods.new_fluid_player(synth.GetSynthObject());
			// The file is checked as MIDI before it is queued; a non-MIDI path throws and nothing
			// is added.
			if (NativeMethods.fluid_is_midifile(InteropHelper.StringToChar(filename)) != 1)
				throw new Exception("Not a valid MIDI file.");
			NativeMethods.player_add(player, InteropHelper.StringToChar(filename));
		}

		~Player()
		{
			Dispose(false);
		}

		unsafe void ReleasePlayer()
		{
			NativeMethods.delete_player(player);
			player = null;
		}

		/// <summary>
		/// Returns the raw native status code; FileRenderer treats 1 as playing.
		/// </summary>
		public unsafe int Status()
		{
			return NativeMethods.fluid_player_get_status(player);
		}

		public unsafe int CurrentTick()
		{
			return NativeMethods.fluid_player_get_current_tick(player);
		}

		public unsafe int TotalTicks()
		{
			return NativeMethods.fluid_player_get_total_ticks(player);
		}

		public unsafe double DeltaTime()
		{
			return NativeMethods.player_get_delta_time(player);
		}

		public unsafe void Play()
		{
			NativeMethods.fluid_player_play(player);
		}

		public unsafe void Stop()
		{
			NativeMethods.fluid_player_stop(player);
		}

		/// <summary>
		/// Write-only. The value is a MIDI tempo in microseconds per quarter note, so 500000 gives
		/// 120 beats per minute.
		/// </summary>
		public unsafe int Tempo
		{
			set
			{
				NativeMethods.fluid_player_set_midi_tempo(player, value);
			}
		}

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				NativeMethods.delete_player(player);
				player = null;
			}
			else { 
				ReleasePlayer();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
