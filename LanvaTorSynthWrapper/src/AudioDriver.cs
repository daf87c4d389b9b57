/*
 * Starts a native audio output driver that plays the given Synthesizer using the given Settings,
 * and deletes it on Dispose or finalization. The driver keeps using both objects while it is
 * alive, so dispose it before them.
 */
using System;
using System.Runtime.InteropServices;

namespace LanvaTorSynthWrapper
{
	public class AudioDriver : IDisposable
	{
		unsafe _fluid_audio_driver_t* driver;
		public unsafe AudioDriver(Settings settings, Synthesizer synth)
		{
			driver = NativeMethods.new_fluid_audio_driver(settings.settings, synth.GetSynthObject());
		}

		~AudioDriver()
		{
			Dispose(false);
		}

		unsafe void ReleaseDriver()
		{
			NativeMethods.delete_fluid_audio_driver(driver);
			driver = null;
		}

		/// <summary>
		/// Both branches delete the native driver and clear the pointer; the finalizer path goes
		/// through ReleaseDriver, which does the same.
		/// </summary>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				NativeMethods.delete_fluid_audio_driver(driver);
				driver = null;
			}
			else { 
				ReleaseDriver();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
