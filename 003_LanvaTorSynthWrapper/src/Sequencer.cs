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
		private unsafe _lanvator_sequencer_t* seq;
		private short seqSynthId;

		public unsafe Sequencer()
		{
			seq = NativeMethods.new_lanvator_sequencer();
		}

		~Sequencer()
		{
			Dispose(false);
		}

		unsafe void ReleaseSequencer()
		{
			NativeMethods.delete_lanvator_sequencer(seq);
			seq = null;
		}

		public unsafe void AddSynthesizer(Synthesizer synth)
		{
			// Registering another synth overwrites the stored id. Before any registration the id
			// is 0, and the events are sent to that destination.
			seqSynthId = NativeMethods.lanvator_sequencer_register_avnexsynth(seq, synth.GetSynthObject());
		}

		public unsafe void PlayEvent(Event ev)
		{
			NativeMethods.lanvator_event_set_dest(ev.GetEventObject(), (int)seqSynthId);
			NativeMethods.lanvator_sequencer_send_now(seq, ev.GetEventObject());
		}

		public unsafe void PlayEventAt(Event ev, uint time, [MarshalAs(UnmanagedType.U1)] bool absolute)
		{
			NativeMethods.lanvator_event_set_dest(ev.GetEventObject(), (int)seqSynthId);
			NativeMethods.lanvator_sequencer_send_at(seq, ev.GetEventObject(), time, absolute ? 1 : 0);
		}

		public unsafe uint GetCurrentTick()
		{
			return NativeMethods.lanvator_sequencer_get_tick(seq);
		}

		public unsafe double GetTickScale()
		{
			return NativeMethods.lanvator_sequencer_get_time_scale(seq);
		}

		public unsafe void SetTickScale(double tps)
		{
			NativeMethods.lanvator_sequencer_set_time_scale(seq, tps);
		}

		/// <summary>
		/// Velocity is fixed at 127, the source is -1, and time is passed as absolute. The
		/// temporary event is handed to the sequencer before it is deleted here.
		/// </summary>
		public unsafe void SendNoteOn(int chan, short key, uint time)
		{
			_lanvator_event_t* ev = NativeMethods.new_lanvator_event();
			NativeMethods.lanvator_event_set_source(ev, -1);
			NativeMethods.lanvator_event_set_dest(ev, (int)seqSynthId);
			NativeMethods.lanvator_event_noteon(ev, chan, key, 127);
			NativeMethods.lanvator_sequencer_send_at(seq, ev, time, 1);
			NativeMethods.delete_lanvator_event(ev);
		}

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				NativeMethods.delete_lanvator_sequencer(seq);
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
