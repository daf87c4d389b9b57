/*
 * Holds a native settings table and writes named values into it. Values go in either through
 * SetInt, SetStr and SetNum with any key, or through write-only properties bound to fixed keys.
 * Synthesizer and AudioDriver take the table from this object, and FileRenderer writes to it after
 * the synth exists. Objects built from the table read many values when they are created, so set
 * those values first. Dispose or the finalizer deletes the table, after which the pointer is null.
 */
using System;
using System.Runtime.InteropServices;

namespace LanvaTorSynthWrapper
{
	public class Settings : IDisposable
	{
		/// <summary>
		/// Public so other wrappers can pass the raw table to native constructors;
		/// GetSettingsObject returns the same pointer.
		/// </summary>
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
		/// Returns the setting's default string, not its current value; the native characters are
		/// copied into a new managed string.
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

		/// <summary>
		/// Each property from here on is setter-only, and none of them reads its value back.
		/// </summary>
		public unsafe double SynthGain
		{
			set
			{
				NativeMethods.fluid_settings_setnum(settings, InteropHelper.StringToChar("synth.gain"), value);
			}
		}

		public unsafe double SynthSampleRate
		{
			set
			{
				NativeMethods.fluid_settings_setnum(settings, InteropHelper.StringToChar("synth.sample-rate"), value);
			}
		}

		public unsafe int SynthPolyphony
		{
			set
			{
				NativeMethods.fluid_settings_setint(settings, InteropHelper.StringToChar("synth.polyphony"), value);
			}
		}

		public unsafe int SynthMidiChannels
		{
			set
			{
				NativeMethods.fluid_settings_setint(settings, InteropHelper.StringToChar("synth.midi-channels"), value);
			}
		}

		public unsafe int SynthAudioGroups
		{
			set
			{
				NativeMethods.fluid_settings_setint(settings, InteropHelper.StringToChar("synth.audio-groups"), value);
			}
		}

		public unsafe int SynthAudioChannels
		{
			set
			{
				NativeMethods.fluid_settings_setint(settings, InteropHelper.StringToChar("synth.audio-channels"), value);
			}
		}

		public unsafe int SynthEffectsChannels
		{
			set
			{
				NativeMethods.fluid_settings_setint(settings, InteropHelper.StringToChar("synth.effects-channels"), value);
			}
		}

		/// <summary>
		/// AudioDriver reads this when it is created, so set it before constructing one.
		/// </summary>
		public unsafe string AudioDriver
		{
			set
			{
				NativeMethods.fluid_settings_setstr(settings, InteropHelper.StringToChar("audio.driver"), InteropHelper.StringToChar(value));
			}
		}

		public unsafe int AudioPeriods
		{
			set
			{
				NativeMethods.fluid_settings_setint(settings, InteropHelper.StringToChar("audio.periods"), value);
			}
		}

		public unsafe int AudioPeriodSize
		{
			set
			{
				NativeMethods.fluid_settings_setint(settings, InteropHelper.StringToChar("audio.period-size"), value);
			}
		}

		public unsafe string AudioSampleFormat
		{
			set
			{
				NativeMethods.fluid_settings_setstr(settings, InteropHelper.StringToChar("audio.sample-format"), InteropHelper.StringToChar(value));
			}
		}

		public unsafe _fluid_hashtable_t* GetSettingsObject()
		{
			return settings;
		}

		/// <summary>
		/// Both branches delete the table and clear the pointer; the finalizer path goes through
		/// ReleaseSettings.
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
