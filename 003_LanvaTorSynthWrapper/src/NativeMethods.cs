using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace LanvaTorSynthWrapper
{
	// Opaque native handles; the wrapper only passes pointers to them.
	public struct _lanvator_synth_t { }
	public struct _lanvator_hashtable_t { }
	public struct _lanvator_player_t { }
	public struct _lanvator_file_renderer_t { }
	public struct _lanvator_audio_driver_t { }
	public struct _lanvator_sequencer_t { }
	public struct _lanvator_event_t { }

	/// <summary>
	/// The native synthesizer's calls, bound to FluidSynth 2.3 (lanvator_X is fluid_X). The few
	/// calls that FluidSynth names or shapes otherwise are adapted at the bottom.
	/// </summary>
	public static unsafe class NativeMethods
	{
		const string Lib = "libfluidsynth.so.3";

		// Settings
		[DllImport(Lib, EntryPoint = "new_fluid_settings")]
		public static extern _lanvator_hashtable_t* new_lanvator_settings();
		[DllImport(Lib, EntryPoint = "delete_fluid_settings")]
		public static extern void delete_lanvator_settings(_lanvator_hashtable_t* settings);
		[DllImport(Lib, EntryPoint = "fluid_settings_setint")]
		public static extern int lanvator_settings_setint(_lanvator_hashtable_t* settings, sbyte* name, int val);
		[DllImport(Lib, EntryPoint = "fluid_settings_setstr")]
		public static extern int lanvator_settings_setstr(_lanvator_hashtable_t* settings, sbyte* name, sbyte* str);
		[DllImport(Lib, EntryPoint = "fluid_settings_setnum")]
		public static extern int lanvator_settings_setnum(_lanvator_hashtable_t* settings, sbyte* name, double val);
		[DllImport(Lib, EntryPoint = "fluid_settings_getstr_default")]
		static extern int fluid_settings_getstr_default(_lanvator_hashtable_t* settings, sbyte* name, sbyte** def);

		// Synth
		[DllImport(Lib, EntryPoint = "new_fluid_synth")]
		public static extern _lanvator_synth_t* new_lanvator_synth(_lanvator_hashtable_t* settings);
		[DllImport(Lib, EntryPoint = "delete_fluid_synth")]
		public static extern void delete_lanvator_synth(_lanvator_synth_t* synth);
		[DllImport(Lib, EntryPoint = "fluid_synth_get_gain")]
		public static extern float lanvator_synth_get_gain(_lanvator_synth_t* synth);
		[DllImport(Lib, EntryPoint = "fluid_synth_set_gain")]
		public static extern void lanvator_synth_set_gain(_lanvator_synth_t* synth, float gain);
		[DllImport(Lib, EntryPoint = "fluid_synth_get_chorus_nr")]
		public static extern int lanvator_synth_get_chorus_nr(_lanvator_synth_t* synth);
		[DllImport(Lib, EntryPoint = "fluid_synth_get_chorus_level")]
		public static extern double lanvator_synth_get_chorus_level(_lanvator_synth_t* synth);
		[DllImport(Lib, EntryPoint = "fluid_synth_get_chorus_speed")]
		public static extern double lanvator_synth_get_chorus_speed_Hz(_lanvator_synth_t* synth);
		[DllImport(Lib, EntryPoint = "fluid_synth_get_chorus_depth")]
		public static extern double lanvator_synth_get_chorus_depth_ms(_lanvator_synth_t* synth);
		[DllImport(Lib, EntryPoint = "fluid_synth_get_chorus_type")]
		public static extern int lanvator_synth_get_chorus_type(_lanvator_synth_t* synth);
		[DllImport(Lib, EntryPoint = "fluid_synth_get_reverb_roomsize")]
		public static extern double lanvator_synth_get_reverb_roomsize(_lanvator_synth_t* synth);
		[DllImport(Lib, EntryPoint = "fluid_synth_get_reverb_damp")]
		public static extern double lanvator_synth_get_reverb_damp(_lanvator_synth_t* synth);
		[DllImport(Lib, EntryPoint = "fluid_synth_get_reverb_level")]
		public static extern double lanvator_synth_get_reverb_level(_lanvator_synth_t* synth);
		[DllImport(Lib, EntryPoint = "fluid_synth_get_reverb_width")]
		public static extern double lanvator_synth_get_reverb_width(_lanvator_synth_t* synth);
		[DllImport(Lib, EntryPoint = "fluid_synth_set_chorus")]
		public static extern int lanvator_synth_set_chorus(_lanvator_synth_t* synth, int nr, double level, double speed, double depth_ms, int type);
		[DllImport(Lib, EntryPoint = "fluid_synth_set_chorus_on")]
		public static extern void lanvator_synth_set_chorus_on(_lanvator_synth_t* synth, int on);
		[DllImport(Lib, EntryPoint = "fluid_synth_set_reverb")]
		public static extern int lanvator_synth_set_reverb(_lanvator_synth_t* synth, double roomsize, double damping, double width, double level);
		[DllImport(Lib, EntryPoint = "fluid_synth_set_reverb_on")]
		public static extern void lanvator_synth_set_reverb_on(_lanvator_synth_t* synth, int on);
		[DllImport(Lib, EntryPoint = "fluid_synth_all_notes_off")]
		public static extern int lanvator_synth_all_notes_off(_lanvator_synth_t* synth, int chan);
		[DllImport(Lib, EntryPoint = "fluid_synth_channel_pressure")]
		public static extern int lanvator_synth_channel_pressure(_lanvator_synth_t* synth, int chan, int val);
		[DllImport(Lib, EntryPoint = "fluid_synth_noteon")]
		public static extern int lanvator_synth_noteon(_lanvator_synth_t* synth, int chan, int key, int vel);
		[DllImport(Lib, EntryPoint = "fluid_synth_noteoff")]
		public static extern int lanvator_synth_noteoff(_lanvator_synth_t* synth, int chan, int key);
		[DllImport(Lib, EntryPoint = "fluid_synth_program_select")]
		public static extern int lanvator_synth_program_select(_lanvator_synth_t* synth, int chan, uint sfont_id, uint bank_num, uint preset_num);
		[DllImport(Lib, EntryPoint = "fluid_synth_program_change")]
		public static extern int lanvator_synth_program_change(_lanvator_synth_t* synth, int chan, int program);
		[DllImport(Lib, EntryPoint = "fluid_synth_cc")]
		public static extern int lanvator_synth_cc(_lanvator_synth_t* synth, int chan, int ctrl, int val);
		[DllImport(Lib, EntryPoint = "fluid_synth_pitch_bend")]
		public static extern int lanvator_synth_pitch_bend(_lanvator_synth_t* synth, int chan, int val);
		[DllImport(Lib, EntryPoint = "fluid_synth_pitch_wheel_sens")]
		public static extern int lanvator_synth_pitch_wheel_sens(_lanvator_synth_t* synth, int chan, int val);
		[DllImport(Lib, EntryPoint = "fluid_synth_bank_select")]
		public static extern int lanvator_synth_bank_select(_lanvator_synth_t* synth, int chan, uint bank);
		[DllImport(Lib, EntryPoint = "fluid_synth_sfload")]
		public static extern int lanvator_synth_sfload(_lanvator_synth_t* synth, sbyte* filename, int reset_presets);
		[DllImport(Lib, EntryPoint = "fluid_synth_sfunload")]
		public static extern int lanvator_synth_sfunload(_lanvator_synth_t* synth, uint id, int reset_presets);
		[DllImport(Lib, EntryPoint = "fluid_synth_sfont_select")]
		public static extern int lanvator_synth_sfont_select(_lanvator_synth_t* synth, int chan, uint sfont_id);
		[DllImport(Lib, EntryPoint = "fluid_synth_sfcount")]
		public static extern int lanvator_synth_sfcount(_lanvator_synth_t* synth);
		[DllImport(Lib, EntryPoint = "fluid_synth_get_cpu_load")]
		public static extern double lanvator_synth_get_cpu_load(_lanvator_synth_t* synth);
		[DllImport(Lib, EntryPoint = "fluid_synth_system_reset")]
		public static extern int lanvator_synth_system_reset(_lanvator_synth_t* synth);
		[DllImport(Lib, EntryPoint = "fluid_synth_write_s16")]
		public static extern int lanvator_synth_write_s16(_lanvator_synth_t* synth, int len, void* lout, int loff, int lincr, void* rout, int roff, int rincr);
		[DllImport(Lib, EntryPoint = "fluid_is_soundfont")]
		public static extern int lanvator_is_soundfont(sbyte* filename);

		// Player
		[DllImport(Lib, EntryPoint = "new_fluid_player")]
		public static extern _lanvator_player_t* new_lanvator_player(_lanvator_synth_t* synth);
		[DllImport(Lib, EntryPoint = "delete_fluid_player")]
		static extern void delete_fluid_player(_lanvator_player_t* player);
		[DllImport(Lib, EntryPoint = "fluid_is_midifile")]
		public static extern int lanvator_is_midifile(sbyte* filename);
		[DllImport(Lib, EntryPoint = "fluid_player_add")]
		static extern int fluid_player_add(_lanvator_player_t* player, sbyte* midifile);
		[DllImport(Lib, EntryPoint = "fluid_player_get_status")]
		public static extern int lanvator_player_get_status(_lanvator_player_t* player);
		[DllImport(Lib, EntryPoint = "fluid_player_get_current_tick")]
		public static extern int lanvator_player_get_current_ticks(_lanvator_player_t* player);
		[DllImport(Lib, EntryPoint = "fluid_player_get_total_ticks")]
		public static extern int lanvator_player_get_total_ticks(_lanvator_player_t* player);
		[DllImport(Lib, EntryPoint = "fluid_player_get_midi_tempo")]
		static extern int fluid_player_get_midi_tempo(_lanvator_player_t* player);
		[DllImport(Lib, EntryPoint = "fluid_player_play")]
		public static extern int lanvator_player_play(_lanvator_player_t* player);
		[DllImport(Lib, EntryPoint = "fluid_player_stop")]
		public static extern int lanvator_player_stop(_lanvator_player_t* player);
		[DllImport(Lib, EntryPoint = "fluid_player_set_midi_tempo")]
		public static extern int lanvator_player_set_midi_tempo(_lanvator_player_t* player, int tempo);

		// File renderer and audio driver
		[DllImport(Lib, EntryPoint = "new_fluid_file_renderer")]
		public static extern _lanvator_file_renderer_t* new_lanvator_file_renderer(_lanvator_synth_t* synth);
		[DllImport(Lib, EntryPoint = "delete_fluid_file_renderer")]
		public static extern void delete_lanvator_file_renderer(_lanvator_file_renderer_t* dev);
		[DllImport(Lib, EntryPoint = "fluid_file_renderer_process_block")]
		public static extern int lanvator_file_renderer_process_block(_lanvator_file_renderer_t* dev);
		[DllImport(Lib, EntryPoint = "new_fluid_audio_driver")]
		public static extern _lanvator_audio_driver_t* new_lanvator_audio_driver(_lanvator_hashtable_t* settings, _lanvator_synth_t* synth);
		[DllImport(Lib, EntryPoint = "delete_fluid_audio_driver")]
		public static extern void delete_lanvator_audio_driver(_lanvator_audio_driver_t* driver);

		// Sequencer
		[DllImport(Lib, EntryPoint = "new_fluid_sequencer2")]
		static extern _lanvator_sequencer_t* new_fluid_sequencer2(int use_system_timer);
		[DllImport(Lib, EntryPoint = "delete_fluid_sequencer")]
		public static extern void delete_lanvator_sequencer(_lanvator_sequencer_t* seq);
		[DllImport(Lib, EntryPoint = "fluid_sequencer_register_fluidsynth")]
		public static extern short lanvator_sequencer_register_avnexsynth(_lanvator_sequencer_t* seq, _lanvator_synth_t* synth);
		[DllImport(Lib, EntryPoint = "fluid_sequencer_send_now")]
		public static extern void lanvator_sequencer_send_now(_lanvator_sequencer_t* seq, _lanvator_event_t* evt);
		[DllImport(Lib, EntryPoint = "fluid_sequencer_send_at")]
		public static extern int lanvator_sequencer_send_at(_lanvator_sequencer_t* seq, _lanvator_event_t* evt, uint time, int absolute);
		[DllImport(Lib, EntryPoint = "fluid_sequencer_get_tick")]
		public static extern uint lanvator_sequencer_get_tick(_lanvator_sequencer_t* seq);
		[DllImport(Lib, EntryPoint = "fluid_sequencer_get_time_scale")]
		public static extern double lanvator_sequencer_get_time_scale(_lanvator_sequencer_t* seq);
		[DllImport(Lib, EntryPoint = "fluid_sequencer_set_time_scale")]
		public static extern void lanvator_sequencer_set_time_scale(_lanvator_sequencer_t* seq, double scale);

		// Events
		[DllImport(Lib, EntryPoint = "new_fluid_event")]
		public static extern _lanvator_event_t* new_lanvator_event();
		[DllImport(Lib, EntryPoint = "delete_fluid_event")]
		public static extern void delete_lanvator_event(_lanvator_event_t* evt);
		[DllImport(Lib, EntryPoint = "fluid_event_set_source")]
		public static extern void lanvator_event_set_source(_lanvator_event_t* evt, short src);
		[DllImport(Lib, EntryPoint = "fluid_event_set_dest")]
		static extern void fluid_event_set_dest(_lanvator_event_t* evt, short dest);
		[DllImport(Lib, EntryPoint = "fluid_event_note")]
		public static extern void lanvator_event_note(_lanvator_event_t* evt, int channel, short key, short vel, uint duration);
		[DllImport(Lib, EntryPoint = "fluid_event_noteon")]
		public static extern void lanvator_event_noteon(_lanvator_event_t* evt, int channel, short key, short vel);
		[DllImport(Lib, EntryPoint = "fluid_event_noteoff")]
		public static extern void lanvator_event_noteoff(_lanvator_event_t* evt, int channel, short key);
		[DllImport(Lib, EntryPoint = "fluid_event_control_change")]
		public static extern void lanvator_event_control_change(_lanvator_event_t* evt, int channel, short control, int val);
		[DllImport(Lib, EntryPoint = "fluid_event_program_change")]
		public static extern void lanvator_event_program_change(_lanvator_event_t* evt, int channel, int preset_num);
		[DllImport(Lib, EntryPoint = "fluid_event_pitch_bend")]
		public static extern void lanvator_event_pitch_bend(_lanvator_event_t* evt, int channel, int val);
		[DllImport(Lib, EntryPoint = "fluid_event_pan")]
		public static extern void lanvator_event_pan(_lanvator_event_t* evt, int channel, int val);
		[DllImport(Lib, EntryPoint = "fluid_event_volume")]
		public static extern void lanvator_event_volume(_lanvator_event_t* evt, int channel, int val);

		// Adapted calls

		public static void* malloc(uint size)
		{
			return (void*)Marshal.AllocHGlobal((int)size);
		}

		public static void free(void* ptr)
		{
			Marshal.FreeHGlobal((IntPtr)ptr);
		}

		/// <summary>FluidSynth 2.3 hands the default out through a parameter.</summary>
		public static sbyte* lanvator_settings_getstr_default(_lanvator_hashtable_t* settings, sbyte* name)
		{
			sbyte* def = null;
			fluid_settings_getstr_default(settings, name, &def);
			return def;
		}

		/// <summary>
		/// FluidSynth 2.3 no longer runs a system timer of its own, so the sequencer follows the
		/// sample time of the synth registered with it.
		/// </summary>
		public static _lanvator_sequencer_t* new_lanvator_sequencer()
		{
			return new_fluid_sequencer2(0);
		}

		public static void lanvator_event_set_dest(_lanvator_event_t* evt, int dest)
		{
			fluid_event_set_dest(evt, (short)dest);
		}

		// The division (ticks per quarter note) of the file each player was given, for the delta
		// time that FluidSynth no longer reports.
		static readonly Dictionary<IntPtr, int> divisions = new Dictionary<IntPtr, int>();

		public static int lanvator_player_add(_lanvator_player_t* player, sbyte* midifile)
		{
			byte[] header = new byte[14];
			using (FileStream fs = File.OpenRead(new string(midifile)))
				fs.Read(header, 0, header.Length);
			lock (divisions)
				divisions[(IntPtr)player] = (header[12] << 8) | header[13];
			return fluid_player_add(player, midifile);
		}

		public static void delete_lanvator_player(_lanvator_player_t* player)
		{
			lock (divisions)
				divisions.Remove((IntPtr)player);
			delete_fluid_player(player);
		}

		/// <summary>Milliseconds per tick: the MIDI tempo (microseconds per quarter note) / division / 1000.</summary>
		public static double lanvator_player_get_delta_time(_lanvator_player_t* player)
		{
			int division;
			lock (divisions)
				divisions.TryGetValue((IntPtr)player, out division);
			return (double)fluid_player_get_midi_tempo(player) / division / 1000;
		}
	}
}
