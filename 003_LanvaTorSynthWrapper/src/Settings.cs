using System;
using System.Runtime.InteropServices;

namespace LanvaTorSynthWrapper
{
	/// <summary>
	/// Owns a native settings table. Each typed property writes one fixed key and is write-only.
	/// </summary>
	public class Settings : IDisposable
	{
		public unsafe _fluid_hashtable_t* settings;
		public unsafe void SetInt(string settingName, int settingValue)
		{
			NativeMethods.fluid_settings_setint(settings, InteropHelper.StringToChar(settingName), settingValue);
		}

		public unsafe void SetStr(string settingName, string settingValue)
		{
			NativeMethods.fluid_settings_setstr(settings, InteropHelper.StringToChar(settingName), InteropHelper.StringToChar(settingValue));
		}

		public unsafe void SetNum(string settingName, double settingValue)
		{
			NativeMethods.fluid_settings_setnum(settings, InteropHelper.StringToChar(settingName), settingValue);
		}

		/// <summary>
		/// The native result is wrapped in a new managed string, so later changes to the setting do
		/// not affect the returned value.
		/// </summary>
		public unsafe string GetStrDefault(string settingName)
		{
			return new string(NativeMethods.fluid_settings_getstr_default(settings, InteropHelper.StringToChar(settingName)));
		}

		public unsafe Settings()
		{
			settings = NativeMethods.new_fluid_settings();
		}

		~Settings()
		{
			Dispose(false);
		}

		unsafe void ReleaseSettings()
		{
			NativeMethods.delete_fluid_settings(settings);
			settings = null;
		}

		public unsafe double SynthGain
		{
			set
			{
				string settingName = "synth.gain";
				NativeMethods.fluid_settings_setnum(settings, InteropHelper.StringToChar(settingName), value);
			}
		}

		public unsafe double SynthSampleRate
		{
			set
			{
				string settingName = "synth.sample-rate";
				NativeMethods.fluid_settings_setnum(settings, InteropHelper.StringToChar(settingName), value);
			}
		}

		public unsafe int SynthPolyphony
		{
			set
			{
				string settingName = "synth.polyphony";
				NativeMethods.fluid_settings_setint(settings, InteropHelper.StringToChar(settingName), value);
			}
		}

		public unsafe int SynthMidiChannels
		{
			set
			{
				string settingName = "synth.midi-channels";
				NativeMethods.fluid_settings_setint(settings, InteropHelper.StringToChar(settingName), value);
			}
		}

		public unsafe int SynthAudioGroups
		{
			set
			{
				string settingName = "synth.audio-groups";
				NativeMethods.fluid_settings_setint(settings, InteropHelper.StringToChar(settingName), value);
			}
		}

		public unsafe int SynthAudioChannels
		{
			set
			{
				string settingName = "synth.audio-channels";
				NativeMethods.fluid_settings_setint(settings, InteropHelper.StringToChar(settingName), value);
			}
		}

		public unsafe int SynthEffectsChannels
		{
			set
			{
				string settingName = "synth.effects-channels";
				NativeMethods.fluid_settings_setint(settings, InteropHelper.StringToChar(settingName), value);
			}
		}

		public unsafe string AudioDriver
		{
			set
			{
				string settingName = "audio.driver";
				NativeMethods.fluid_settings_setstr(settings, InteropHelper.StringToChar(settingName), InteropHelper.StringToChar(value));
			}
		}

		public unsafe int AudioPeriods
		{
			set
			{
				string settingName = "audio.periods";
				NativeMethods.fluid_settings_setint(settings, InteropHelper.StringToChar(settingName), value);
			}
		}

		public unsafe int AudioPeriodSize
		{
			set
			{
				string settingName = "audio.period-size";
				NativeMethods.fluid_settings_setint(settings, InteropHelper.StringToChar(settingName), value);
			}
		}

		public unsafe string AudioSampleFormat
		{
			set
			{
				string settingName = "audio.sample-format";
				NativeMethods.fluid_settings_setstr(settings, InteropHelper.StringToChar(settingName), InteropHelper.StringToChar(value));
			}
		}

		/// <summary>
		/// Exposes the raw table without transferring ownership; it is deleted on Dispose or
		/// finalization, so callers must not keep it beyond this object's lifetime.
		/// </summary>
		public unsafe _fluid_hashtable_t* GetSettingsObject()
		{
			return settings;
		}

		/// <summary>
		/// Both branches free the same handle and null it. On explicit Dispose, SuppressFinalize
		/// keeps the finalizer from freeing it a second time.
		/// </summary>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				NativeMethods.delete_fluid_settings(settings);
				settings = null;
			}
			else { 
				ReleaseSettings();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
