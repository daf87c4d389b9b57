using System;
using System.Runtime.InteropServices;

namespace LanvaTorSynthWrapper
{
	/// <summary>
	/// Owns a native sequencer. PlayEvent, PlayEventAt and SendNoteOn target the synth registered
	/// most recently through AddSynthesizer.
	/// </summary>
	public class Sequencer : IDisposable
	{
		private unsafe _fluid_sequencer_t* seq;
		private short seqSynthId;

		public unsafe Sequencer()
		{
			// No system timer: the sequencer follows the sample time of the synth registered with it.
			seq = NativeMethods.new_fluid_sequencer2(0);
		}

		~Sequencer()
		{
			Dispose(false);
		}

		unsafe void ReleaseSequencer()
		{
			NativeMethods.delete_fluid_sequencer(seq);
			seq = null;
		}

		public unsafe void AddSynthesizer(Synthesizer synth)
		{
			// Registering another synth overwrites the stored id. Before any registration the id
			// is 0, and the events are sent to that destination.
			seqSynthId = NativeMethods.fluid_sequencer_register_fluidsynth(seq, synth.GetSynthObject());
		}

		public unsafe void PlayEvent(Event ev)
		{
			NativeMethods.fluid_event_set_dest(ev.GetEventObject(), seqSynthId);
			NativeMethods.fluid_sequencer_send_now(seq, ev.GetEventObject());
		}

		public unsafe void PlayEventAt(Event ev, uint time, [MarshalAs(UnmanagedType.U1)] bool absolute)
		{
			NativeMethods.fluid_event_set_dest(ev.GetEventObject(), seqSynthId);
			NativeMethods.fluid_sequencer_send_at(seq, ev.GetEventObject(), time, absolute ? 1 : 0);
		}

		public unsafe uint GetCurrentTick()
		{
			return NativeMethods.fluid_sequencer_get_tick(seq);
		}

		public unsafe double GetTickScale()
		{
			return NativeMethods.fluid_sequencer_get_time_scale(seq);
		}

		public unsafe void SetTickScale(double tps)
		{
			NativeMethods.fluid_sequencer_set_time_scale(seq, tps);
		}

		/// <summary>
		/// Velocity is fixed at 127, the source is -1, and time is passed as absolute. The
		/// temporary event is handed to the sequencer before it is deleted here.
		/// </summary>
		public unsafe void SendNoteOn(int chan, short key, uint time)
		{
			_fluid_event_t* ev = NativeMethods.new_fluid_event();
			NativeMethods.fluid_event_set_source(ev, -1);
			NativeMethods.fluid_event_set_dest(ev, seqSynthId);
			NativeMethods.fluid_event_noteon(ev, chan, key, 127);
			NativeMethods.fluid_sequencer_send_at(seq, ev, time, 1);
			NativeMethods.delete_fluid_event(ev);
		}

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				NativeMethods.delete_fluid_sequencer(seq);
				seq = null;
			}
			else { 
				ReleaseSequencer();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
