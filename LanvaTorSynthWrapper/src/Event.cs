/*
 * Wraps one native sequencer event, which only the static factories create: each allocates an
 * empty native event, fills it as one message type, and hands ownership to the new Event. A
 * Sequencer reads the pointer through GetEventObject, sets its destination and sends it. Dispose
 * or the finalizer deletes the native event.
 */
using System;
using System.Runtime.InteropServices;

namespace LanvaTorSynthWrapper
{
	public class Event : IDisposable
	{
		private unsafe _fluid_event_t* ev;
		/// <summary>
		/// Private, so callers obtain events only through the factories; from here on the instance
		/// owns the pointer.
		/// </summary>
		private unsafe Event(_fluid_event_t* e)
		{
			ev = e;
		}

		~Event()
		{
			Dispose(false);
		}

		unsafe void ReleaseEvent()
		{
			NativeMethods.delete_fluid_event(ev);
			ev = null;
		}

		public static unsafe Event Note(int channel, short pitch, short velocity, int duration)
		{
			_fluid_event_t* ev = NativeMethods.new_fluid_event();
			// Unlike NoteOn, this single event both starts and releases the note; the duration is
			// in sequencer ticks and is cast to uint for the native call.
			NativeMethods.fluid_event_note(ev, channel, pitch, velocity, (uint)duration);
			return new Event(ev);
		}

		public static unsafe Event NoteOn(int channel, short pitch, short velocity)
		{
			_fluid_event_t* ev = NativeMethods.new_fluid_event();
			NativeMethods.fluid_event_noteon(ev, channel, pitch, velocity);
			return new Event(ev);
		}

		public static unsafe Event NoteOff(int channel, short pitch)
		{
			_fluid_event_t* ev = NativeMethods.new_fluid_event();
			NativeMethods.fluid_event_noteoff(ev, channel, pitch);
			return new Event(ev);
		}

		public static unsafe Event ControlChange(int channel, short controller, short value)
		{
			_fluid_event_t* ev = NativeMethods.new_fluid_event();
			NativeMethods.fluid_event_control_change(ev, channel, controller, value);
			return new Event(ev);
		}

		public static unsafe Event ProgChange(int channel, short patch)
		{
			_fluid_event_t* ev = NativeMethods.new_fluid_event();
			NativeMethods.fluid_event_program_change(ev, channel, patch);
			return new Event(ev);
		}

		/// <summary>
		/// The value follows the 14-bit MIDI pitch bend range 0–16383, with 8192 as the centre.
		/// </summary>
		public static unsafe Event PitchBend(int channel, int value)
		{
			_fluid_event_t* ev = NativeMethods.new_fluid_event();
			NativeMethods.fluid_event_pitch_bend(ev, channel, value);
			return new Event(ev);
		}

		public static unsafe Event Pan(int channel, short value)
		{
			_fluid_event_t* ev = NativeMethods.new_fluid_event();
			NativeMethods.fluid_event_pan(ev, channel, value);
			return new Event(ev);
		}

		public static unsafe Event Volume(int channel, short value)
		{
			_fluid_event_t* ev = NativeMethods.new_fluid_event();
			NativeMethods.fluid_event_volume(ev, channel, value);
			return new Event(ev);
		}

		/// <summary>
		/// The returned pointer stays owned by this Event and becomes null after Dispose, so
		/// callers must not keep it past that point.
		/// </summary>
		public unsafe _fluid_event_t* GetEventObject()
		{
			return ev;
		}

		/// <summary>
		/// Both branches delete the native event and clear the pointer; the finalizer path goes
		/// through ReleaseEvent.
		/// </summary>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				NativeMethods.delete_fluid_event(ev);
				ev = null;
			}
			else { 
				ReleaseEvent();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
