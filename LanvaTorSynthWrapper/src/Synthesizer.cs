/*
 * Wraps a native synthesizer built from a Settings object and forwards note, controller, program,
 * effect and soundfont calls directly to the native functions. It keeps the Settings so
 * FileRenderer can reconfigure it through GetSettings. It also exposes the raw pointer for
 * AudioDriver, Player, FileRenderer and Sequencer. FillBuffer renders audio on demand into a
 * managed array rather than through a driver. Dispose or the finalizer deletes the native synth.
 */
using System;
using System.Runtime.InteropServices;

namespace LanvaTorSynthWrapper
{
	public class Synthesizer : IDisposable
	{
		private unsafe _fluid_synth_t* synth;
		/// <summary>
		/// Kept only to hand back through GetSettings; this class does not dispose it.
		/// </summary>
		private Settings settingsObj;
		public unsafe Synthesizer(Settings settings)
		{
			synth = NativeMethods.new_fluid_synth(settings.settings);
			this.settingsObj = settings;
		}

		~Synthesizer()
		{
			Dispose(false);
		}

		unsafe void ReleaseSynth()
		{
			NativeMethods.delete_fluid_synth(synth);
			synth = null;
		}

		public unsafe float Get_Gain()
		{
			return NativeMethods.fluid_synth_get_gain(synth);
		}

		public unsafe void Set_Gain(float gain)
		{
			NativeMethods.fluid_synth_set_gain(synth, gain);
		}

		public unsafe int Get_Chorus_Stages()
		{
			return NativeMethods.fluid_synth_get_chorus_nr(synth);
		}

		public unsafe void AllNotesOff(int channel)
		{
			NativeMethods.fluid_synth_all_notes_off(synth, channel);
		}

		public unsafe double Get_Chorus_Level()
		{
			return NativeMethods.fluid_synth_get_chorus_level(synth);
		}

		public unsafe double Get_Chorus_Speed()
		{
			return NativeMethods.fluid_synth_get_chorus_speed(synth);
		}

		public unsafe double Get_Chorus_Depth()
		{
			return NativeMethods.fluid_synth_get_chorus_depth(synth);
		}

		public unsafe int Get_Chorus_Type()
		{
			return NativeMethods.fluid_synth_get_chorus_type(synth);
		}

		public unsafe double Get_Reverb_Roomsize()
		{
			return NativeMethods.fluid_synth_get_reverb_roomsize(synth);
		}

		public unsafe double Get_Reverb_Damp()
		{
			return NativeMethods.fluid_synth_get_reverb_damp(synth);
		}

		public unsafe double Get_Reverb_Level()
		{
			return NativeMethods.fluid_synth_get_reverb_level(synth);
		}

		public unsafe double Get_Reverb_Width()
		{
			return NativeMethods.fluid_synth_get_reverb_width(synth);
		}

		public unsafe void Chorus(int ChorusStages, double Level, double SpeedHz, double DepthMs, int Type)
		{
			NativeMethods.fluid_synth_set_chorus(synth, ChorusStages, Level, SpeedHz, DepthMs, Type);
		}

		/// <summary>
		/// Switches chorus processing on or off without changing the parameters set by the
		/// five-argument overload.
		/// </summary>
		public unsafe void Chorus([MarshalAs(UnmanagedType.U1)] bool enabled)
		{
			if (enabled)
			{
				NativeMethods.fluid_synth_set_chorus_on(synth, 1);
				return;
			}
			NativeMethods.fluid_synth_set_chorus_on(synth, 0);
		}

		public unsafe void Reverb(double RoomSize, double Damping, double Width, double Level)
		{
			NativeMethods.fluid_synth_set_reverb(synth, RoomSize, Damping, Width, Level);
		}

		public unsafe void Reverb([MarshalAs(UnmanagedType.U1)] bool enabled)
		{
			if (enabled)
			{
				NativeMethods.fluid_synth_set_reverb_on(synth, 1);
				return;
			}
			NativeMethods.fluid_synth_set_reverb_on(synth, 0);
		}

		public unsafe void ChannelPressure(int channel, int value)
		{
			NativeMethods.fluid_synth_channel_pressure(synth, channel, value);
		}

		public unsafe void NoteOn(int channel, short pitch, short velocity)
		{
			NativeMethods.fluid_synth_noteon(synth, channel, pitch, velocity);
		}

		public unsafe void NoteOff(int channel, short pitch)
		{
			NativeMethods.fluid_synth_noteoff(synth, channel, pitch);
		}

		/// <summary>
		/// The native call takes soundfont id, bank and preset in that order, so the arguments are
		/// reordered. For example, ProgChange(0, 5, 1, 2) selects soundfont 2, bank 1, preset 5 on
		/// channel 0.
		/// </summary>
		public unsafe void ProgChange(int channel, int prog, int bank, int id)
		{
			NativeMethods.fluid_synth_program_select(synth, channel, (uint)id, (uint)bank, (uint)prog);
		}

		public unsafe void ProgChange(int channel, int prog)
		{
			NativeMethods.fluid_synth_program_change(synth, channel, prog);
		}

		public unsafe void ControllerChange(int channel, int controller, int value)
		{
			NativeMethods.fluid_synth_cc(synth, channel, controller, value);
		}

		/// <summary>
		/// Uses the MIDI pitch bend range 0–16383, with 8192 as the centre.
		/// </summary>
		public unsafe void PitchBend(int channel, short value)
		{
			NativeMethods.fluid_synth_pitch_bend(synth, channel, value);
		}

		/// <summary>
		/// Sets the channel's pitch-wheel sensitivity rather than a bend position; PitchBend is the
		/// call that moves the wheel.
		/// </summary>
		public unsafe void PitchWheel(int channel, int value)
		{
			NativeMethods.fluid_synth_pitch_wheel_sens(synth, channel, value);
		}

		public unsafe void BankSelect(int channel, uint bank)
		{
			NativeMethods.fluid_synth_bank_select(synth, channel, bank);
		}

		/// <summary>
		/// Validates the file type first, then loads the file with preset reset enabled (third
		/// argument 1). It returns the new soundfont id, and the native failure value -1 becomes an
		/// exception.
		/// </summary>
		public unsafe int SFontLoad(string path)
		{
			if (NativeMethods.fluid_is_soundfont(InteropHelper.StringToChar(path)) != 1)
				throw new Exception("Not a valid soundfont filename.");
			int num = NativeMethods.fluid_synth_sfload(synth, InteropHelper.StringToChar(path), 1);
			if (num == -1)
				throw new Exception("Error loading file.");
			return num;
		}

		public unsafe void SFontUnload(uint id, [MarshalAs(UnmanagedType.U1)] bool reset)
		{
			NativeMethods.fluid_synth_sfunload(synth, id, reset ? 1 : 0);
		}

		/// <summary>
		/// Binds the channel to a loaded soundfont using the id that SFontLoad returned.
		/// </summary>
		public unsafe void SelectSoundFont(int channel, int id)
		{
			NativeMethods.fluid_synth_sfont_select(synth, channel, (uint)id);
		}

		public unsafe int SoundFontCount
		{
			get
			{
				return NativeMethods.fluid_synth_sfcount(synth);
			}
		}

		public unsafe _fluid_synth_t* GetSynthObject()
		{
			return synth;
		}

		public Settings GetSettings()
		{
			return settingsObj;
		}

		public unsafe double GetCPULoad()
		{
			return NativeMethods.fluid_synth_get_cpu_load(synth);
		}

		public unsafe void Reset()
		{
			NativeMethods.fluid_synth_system_reset(synth);
		}

		/// <summary>
		/// Renders length stereo frames as interleaved 16-bit samples: left goes to buffer offset 0
		/// and right to offset 1, each stepping by 2. Each frame takes 4 bytes, hence length
		/// &lt;&lt; 2. For length 512 that is 2048 bytes and 1024 shorts, which are copied into the
		/// managed array before the native buffer is freed.
		/// </summary>
		public unsafe short[] FillBuffer(int length)
		{
			int byteCount = length << 2;
			void* buffer = NativeMethods.malloc((uint)byteCount);
			NativeMethods.fluid_synth_write_s16(synth, length, buffer, 0, 2, buffer, 1, 2);
			int sampleCount = length * 2;
			short[] samples = new short[sampleCount];
			Marshal.Copy(new IntPtr(buffer), samples, 0, sampleCount);
			NativeMethods.free(buffer);
			return samples;
		}

		/// <summary>
		/// Static, so a path can be checked without creating a synth; it runs the same check as
		/// SFontLoad.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static unsafe bool IsSoundFont(string filename)
		{
			return NativeMethods.fluid_is_soundfont(InteropHelper.StringToChar(filename)) == 1;
		}

		/// <summary>
		/// Both branches delete the synth and clear the pointer; the finalizer path goes through
		/// ReleaseSynth.
		/// </summary>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				NativeMethods.delete_fluid_synth(synth);
				synth = null;
			}
			else { 
				ReleaseSynth();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
