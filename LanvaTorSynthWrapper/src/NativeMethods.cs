/*
 * Declares P/Invoke bindings to the FluidSynth shared library for settings, synths, MIDI players,
 * file rendering, audio drivers, sequencers and events, with handles typed by empty structs.
 * String arguments are NUL-terminated sbyte* buffers, such as those from
 * InteropHelper.StringToChar. A few calls are wrapped at the end: malloc and free go through
 * Marshal's HGlobal heap, getstr_default returns its out value, and player_add, delete_player and
 * player_get_delta_time share a locked dictionary of each player's MIDI division. A player must be
 * given its file through player_add before its delta time is asked for, and freed through
 * delete_player so that its entry goes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace LanvaTorSynthWrapper
{
	// Opaque native handles; the wrapper only passes pointers to them.
	public struct _fluid_synth_t { }
	/// <summary>
	/// Each empty struct gives its handle a type of its own, so a player pointer cannot be passed
	/// where a synth pointer is expected.
	/// </summary>
	public struct _fluid_hashtable_t { }
	public struct _fluid_player_t { }
	public struct _fluid_file_renderer_t { }
	public struct _fluid_audio_driver_t { }
	public struct _fluid_sequencer_t { }
	public struct _fluid_event_t { }

	/// <summary>
	/// The native synthesizer's calls, bound to FluidSynth 2.3 under its own names. The few calls
	/// that the wrapper needs in another shape are adapted at the bottom.
	/// </summary>
	public static unsafe class NativeMethods
	{
		/// <summary>
		/// Every DllImport in the class resolves against this shared-object name, so the loader
		/// must find this exact soname.
		/// </summary>
		const string Lib = "libfluidsynth.so.3";

		// Settings
		[DllImport(Lib)]
		public static extern _fluid_hashtable_t* new_fluid_settings();
		[DllImport(Lib)]
		public static extern void delete_fluid_settings(_fluid_hashtable_t* settings);
		[DllImport(Lib)]
		public static extern int fluid_settings_setint(_fluid_hashtable_t* settings, sbyte* name, int val);
		[DllImport(Lib)]
		public static extern int fluid_settings_setstr(_fluid_hashtable_t* settings, sbyte* name, sbyte* str);
		[DllImport(Lib)]
		public static extern int fluid_settings_setnum(_fluid_hashtable_t* settings, sbyte* name, double val);
		/// <summary>
		/// This is private; the two-parameter public overload near the end wraps it.
		/// </summary>
		[DllImport(Lib)]
		static extern int fluid_settings_getstr_default(_fluid_hashtable_t* settings, sbyte* name, sbyte** def);

		// Synth
		[DllImport(Lib)]
		public static extern _fluid_synth_t* new_fluid_synth(_fluid_hashtable_t* settings);
		[DllImport(Lib)]
		public static extern void delete_fluid_synth(_fluid_synth_t* synth);
		[DllImport(Lib)]
		public static extern float fluid_synth_get_gain(_fluid_synth_t* synth);
		[DllImport(Lib)]
		public static extern void fluid_synth_set_gain(_fluid_synth_t* synth, float gain);
		[DllImport(Lib)]
		public static extern int fluid_synth_get_chorus_nr(_fluid_synth_t* synth);
		[DllImport(Lib)]
		public static extern double fluid_synth_get_chorus_level(_fluid_synth_t* synth);
		[DllImport(Lib)]
		public static extern double fluid_synth_get_chorus_speed(_fluid_synth_t* synth);
		[DllImport(Lib)]
		public static extern double fluid_synth_get_chorus_depth(_fluid_synth_t* synth);
		[DllImport(Lib)]
		public static extern int fluid_synth_get_chorus_type(_fluid_synth_t* synth);
		[DllImport(Lib)]
		public static extern double fluid_synth_get_reverb_roomsize(_fluid_synth_t* synth);
		[DllImport(Lib)]
		public static extern double fluid_synth_get_reverb_damp(_fluid_synth_t* synth);
		[DllImport(Lib)]
		public static extern double fluid_synth_get_reverb_level(_fluid_synth_t* synth);
		[DllImport(Lib)]
		public static extern double fluid_synth_get_reverb_width(_fluid_synth_t* synth);
		[DllImport(Lib)]
		public static extern int fluid_synth_set_chorus(_fluid_synth_t* synth, int nr, double level, double speed, double depth_ms, int type);
		[DllImport(Lib)]
		public static extern void fluid_synth_set_chorus_on(_fluid_synth_t* synth, int on);
		[DllImport(Lib)]
		public static extern int fluid_synth_set_reverb(_fluid_synth_t* synth, double roomsize, double damping, double width, double level);
		[DllImport(Lib)]
		public static extern void fluid_synth_set_reverb_on(_fluid_synth_t* synth, int on);
		[DllImport(Lib)]
		public static extern int fluid_synth_all_notes_off(_fluid_synth_t* synth, int chan);
		[DllImport(Lib)]
		public static extern int fluid_synth_channel_pressure(_fluid_synth_t* synth, int chan, int val);
		[DllImport(Lib)]
		public static extern int fluid_synth_noteon(_fluid_synth_t* synth, int chan, int key, int vel);
		[DllImport(Lib)]
		public static extern int fluid_synth_noteoff(_fluid_synth_t* synth, int chan, int key);
		[DllImport(Lib)]
		public static extern int fluid_synth_program_select(_fluid_synth_t* synth, int chan, uint sfont_id, uint bank_num, uint preset_num);
		[DllImport(Lib)]
		public static extern int fluid_synth_program_change(_fluid_synth_t* synth, int chan, int program);
		[DllImport(Lib)]
		public static extern int fluid_synth_cc(_fluid_synth_t* synth, int chan, int ctrl, int val);
		[DllImport(Lib)]
		public static extern int fluid_synth_pitch_bend(_fluid_synth_t* synth, int chan, int val);
		[DllImport(Lib)]
		public static extern int fluid_synth_pitch_wheel_sens(_fluid_synth_t* synth, int chan, int val);
		[DllImport(Lib)]
		public static extern int fluid_synth_bank_select(_fluid_synth_t* synth, int chan, uint bank);
		/// <summary>
		/// This returns the new SoundFont's id, or -1 when loading fails. A nonzero reset_presets
		/// makes the synth reassign presets on all channels.
		/// </summary>
		[DllImport(Lib)]
		public static extern int fluid_synth_sfload(_fluid_synth_t* synth, sbyte* filename, int reset_presets);
		[DllImport(Lib)]
		public static extern int fluid_synth_sfunload(_fluid_synth_t* synth, uint id, int reset_presets);
		[DllImport(Lib)]
		public static extern int fluid_synth_sfont_select(_fluid_synth_t* synth, int chan, uint sfont_id);
		[DllImport(Lib)]
		public static extern int fluid_synth_sfcount(_fluid_synth_t* synth);
		[DllImport(Lib)]
		public static extern double fluid_synth_get_cpu_load(_fluid_synth_t* synth);
		[DllImport(Lib)]
		public static extern int fluid_synth_system_reset(_fluid_synth_t* synth);
		/// <summary>
		/// len counts frames. Each channel's samples go to its buffer, starting at its offset and
		/// moving by its increment, so offsets 0 and 1 with increments of 2 interleave both
		/// channels into one buffer.
		/// </summary>
		[DllImport(Lib)]
		public static extern int fluid_synth_write_s16(_fluid_synth_t* synth, int len, void* lout, int loff, int lincr, void* rout, int roff, int rincr);
		[DllImport(Lib)]
		public static extern int fluid_is_soundfont(sbyte* filename);

		// Player
		[DllImport(Lib)]
		public static extern _fluid_player_t* new_fluid_player(_fluid_synth_t* synth);
		/// <summary>
		/// This is private so that callers go through delete_player, which also drops the player's
		/// division entry.
		/// </summary>
		[DllImport(Lib)]
		static extern void delete_fluid_player(_fluid_player_t* player);
		[DllImport(Lib)]
		public static extern int fluid_is_midifile(sbyte* filename);
		/// <summary>
		/// This is private; player_add reaches it only after recording the file's division.
		/// </summary>
		[DllImport(Lib)]
		static extern int fluid_player_add(_fluid_player_t* player, sbyte* midifile);
		[DllImport(Lib)]
		public static extern int fluid_player_get_status(_fluid_player_t* player);
		[DllImport(Lib)]
		public static extern int fluid_player_get_current_tick(_fluid_player_t* player);
		[DllImport(Lib)]
		public static extern int fluid_player_get_total_ticks(_fluid_player_t* player);
		/// <summary>
		/// This is private; it backs player_get_delta_time. Its value is in microseconds per
		/// quarter note.
		/// </summary>
		[DllImport(Lib)]
		static extern int fluid_player_get_midi_tempo(_fluid_player_t* player);
		[DllImport(Lib)]
		public static extern int fluid_player_play(_fluid_player_t* player);
		[DllImport(Lib)]
		public static extern int fluid_player_stop(_fluid_player_t* player);
		/// <summary>
		/// tempo is in microseconds per quarter note, the same unit that player_get_delta_time
		/// reads back.
		/// </summary>
		[DllImport(Lib)]
		public static extern int fluid_player_set_midi_tempo(_fluid_player_t* player, int tempo);

		// File renderer and audio driver
		[DllImport(Lib)]
		public static extern _fluid_file_renderer_t* new_fluid_file_renderer(_fluid_synth_t* synth);
		[DllImport(Lib)]
		public static extern void delete_fluid_file_renderer(_fluid_file_renderer_t* dev);
		/// <summary>
		/// Each call renders one block of audio to the file named by the audio.file.name setting; a
		/// caller loops it while the player is playing.
		/// </summary>
		[DllImport(Lib)]
		public static extern int fluid_file_renderer_process_block(_fluid_file_renderer_t* dev);
		[DllImport(Lib)]
		public static extern _fluid_audio_driver_t* new_fluid_audio_driver(_fluid_hashtable_t* settings, _fluid_synth_t* synth);
		[DllImport(Lib)]
		public static extern void delete_fluid_audio_driver(_fluid_audio_driver_t* driver);

		// Sequencer
		[DllImport(Lib)]
		public static extern _fluid_sequencer_t* new_fluid_sequencer2(int use_system_timer);
		[DllImport(Lib)]
		public static extern void delete_fluid_sequencer(_fluid_sequencer_t* seq);
		/// <summary>
		/// The returned id is the destination that events name through fluid_event_set_dest.
		/// </summary>
		[DllImport(Lib)]
		public static extern short fluid_sequencer_register_fluidsynth(_fluid_sequencer_t* seq, _fluid_synth_t* synth);
		[DllImport(Lib)]
		public static extern void fluid_sequencer_send_now(_fluid_sequencer_t* seq, _fluid_event_t* evt);
		/// <summary>
		/// A nonzero absolute means time is a sequencer tick; zero means it is counted from the
		/// current tick.
		/// </summary>
		[DllImport(Lib)]
		public static extern int fluid_sequencer_send_at(_fluid_sequencer_t* seq, _fluid_event_t* evt, uint time, int absolute);
		[DllImport(Lib)]
		public static extern uint fluid_sequencer_get_tick(_fluid_sequencer_t* seq);
		[DllImport(Lib)]
		public static extern double fluid_sequencer_get_time_scale(_fluid_sequencer_t* seq);
		[DllImport(Lib)]
		public static extern void fluid_sequencer_set_time_scale(_fluid_sequencer_t* seq, double scale);

		// Events
		[DllImport(Lib)]
		public static extern _fluid_event_t* new_fluid_event();
		[DllImport(Lib)]
		public static extern void delete_fluid_event(_fluid_event_t* evt);
		[DllImport(Lib)]
		public static extern void fluid_event_set_source(_fluid_event_t* evt, short src);
		[DllImport(Lib)]
		public static extern void fluid_event_set_dest(_fluid_event_t* evt, short dest);
		[DllImport(Lib)]
		public static extern void fluid_event_note(_fluid_event_t* evt, int channel, short key, short vel, uint duration);
		[DllImport(Lib)]
		public static extern void fluid_event_noteon(_fluid_event_t* evt, int channel, short key, short vel);
		[DllImport(Lib)]
		public static extern void fluid_event_noteoff(_fluid_event_t* evt, int channel, short key);
		[DllImport(Lib)]
		public static extern void fluid_event_control_change(_fluid_event_t* evt, int channel, short control, int val);
		[DllImport(Lib)]
		public static extern void fluid_event_program_change(_fluid_event_t* evt, int channel, int preset_num);
		[DllImport(Lib)]
		public static extern void fluid_event_pitch_bend(_fluid_event_t* evt, int channel, int val);
		[DllImport(Lib)]
		public static extern void fluid_event_pan(_fluid_event_t* evt, int channel, int val);
		[DllImport(Lib)]
		public static extern void fluid_event_volume(_fluid_event_t* evt, int channel, int val);

		// Adapted calls

		public static void* malloc(uint size)
		{
			// An int cast carries the size, so one call can allocate at most int.MaxValue bytes.
			return (void*)Marshal.AllocHGlobal((int)size);
		}

		public static void free(void* ptr)
		{
			// This frees blocks from malloc, and also strings from InteropHelper.StringToChar,
			// since both come from the HGlobal heap.
			Marshal.FreeHGlobal((IntPtr)ptr);
		}

		/// <summary>FluidSynth 2.3 hands the default out through a parameter.</summary>
		public static sbyte* fluid_settings_getstr_default(_fluid_hashtable_t* settings, sbyte* name)
		{
			// def starts as null, and the native status code is dropped, so a call that writes
			// nothing returns null.
			sbyte* def = null;
			fluid_settings_getstr_default(settings, name, &def);
			return def;
		}

		// The division (ticks per quarter note) of the file each player was given, for the delta
		// time that FluidSynth no longer reports.
		static readonly Dictionary<IntPtr, int> divisions = new Dictionary<IntPtr, int>();

		public static int player_add(_fluid_player_t* player, sbyte* midifile)
		{
			// A standard MIDI file begins with a 14-byte header chunk: "MThd", a 4-byte length,
			// then the format, the track count and the division, all big-endian.
			byte[] header = new byte[14];
			// The file is opened here, before any native call, so a missing file throws without
			// recording an entry or adding anything to the player.
			using (FileStream fs = File.OpenRead(new string(midifile)))
				fs.Read(header, 0, header.Length);
			lock (divisions)
				divisions[(IntPtr)player] = (header[12] << 8) | header[13];
			return fluid_player_add(player, midifile);
		}

		public static void delete_player(_fluid_player_t* player)
		{
			// The lock guards the one static dictionary that every player shares. The entry is
			// removed before the native free, so the dictionary holds only live players'
			// addresses.
			lock (divisions)
				divisions.Remove((IntPtr)player);
			delete_fluid_player(player);
		}

		/// <summary>Milliseconds per tick: the MIDI tempo (microseconds per quarter note) / division / 1000.</summary>
		public static double player_get_delta_time(_fluid_player_t* player)
		{
			// TryGetValue leaves division at 0 for a player that never went through player_add, so
			// a file must have been added first.
			int division;
			lock (divisions)
				divisions.TryGetValue((IntPtr)player, out division);
			// For example, a tempo of 500000 with a division of 480 gives 500000 / 480 / 1000 ≈
			// 1.042 ms per tick.
			return (double)fluid_player_get_midi_tempo(player) / division / 1000;
		}
	}
}
