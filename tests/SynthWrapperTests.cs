/*
 * Checks the native synthesizer wrapper against real output: settings and effect values read back,
 * sound fonts load and unload, rendered buffers sound or stay silent, and the player, file
 * renderer, audio driver and sequencer each drive the synth. Sound is detected by rendering frames
 * with FillBuffer and testing them with Sounds. Timing is reckoned at 44100 frames a second, so
 * 4410 frames are 100 ms and 88200 are two seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LanvaTorSynthWrapper;
using Xunit;

namespace Tests
{
	public class SynthWrapperTests
	{
		/// <summary>FluidSynth dithers its 16-bit output, so silence is within one step of zero.</summary>
		static bool Sounds(short[] buffer)
		{
			// A threshold of 2 leaves room for dither, so only a real signal counts.
			return buffer.Any(s => Math.Abs((int)s) > 2);
		}

		[Fact]
		public void SettingsReachTheSynthAndDefaultsReadBack()
		{
			using (Settings settings = new Settings())
			{
				// GetStrDefault reads the built-in default, not a value that has been set.
				Assert.Equal("fluidsynth.wav", settings.GetStrDefault("audio.file.name"));
				settings.SynthGain = 0.5;
				settings.SetInt("synth.chorus.nr", 7);
				settings.SetNum("synth.reverb.level", 0.25);
				// The values are set before the synthesizer is built from these settings.
				using (Synthesizer synth = new Synthesizer(settings))
				{
					Assert.Equal(0.5f, synth.Get_Gain());
					Assert.Equal(7, synth.Get_Chorus_Stages());
					Assert.Equal(0.25, synth.Get_Reverb_Level(), 6);
				}
			}
		}

		[Fact]
		public void SoundFontsLoadSelectAndUnload()
		{
			string midi = Midi.Write("sfcheck.mid");
			Assert.True(Synthesizer.IsSoundFont(Midi.SoundFont));
			Assert.False(Synthesizer.IsSoundFont(midi));
			using (Settings settings = new Settings())
			using (Synthesizer synth = new Synthesizer(settings))
			{
				int id = synth.SFontLoad(Midi.SoundFont);
				// SoundFontCount follows each load and unload: one after the load, none after the
				// unload.
				Assert.Equal(1, synth.SoundFontCount);
				synth.SelectSoundFont(0, id);
				synth.SFontUnload((uint)id, true);
				Assert.Equal(0, synth.SoundFontCount);

				// IsSoundFont rejects the MIDI file before any load, which gives a different
				// message from the broken file below.
				Exception notSf = Assert.Throws<Exception>(() => synth.SFontLoad(midi));
				Assert.Equal("Not a valid soundfont filename.", notSf.Message);
				// The right header with nothing behind it passes the check and fails the load.
				string broken = Midi.Temp("broken.sf2");
				File.WriteAllBytes(broken, new byte[] { (byte)'R', (byte)'I', (byte)'F', (byte)'F', 4, 0, 0, 0, (byte)'s', (byte)'f', (byte)'b', (byte)'k' });
				Exception bad = Assert.Throws<Exception>(() => synth.SFontLoad(broken));
				Assert.Equal("Error loading file.", bad.Message);
			}
		}

		[Fact]
		public void LiveSynthesisSoundsOnlyAfterANoteAndStopsOnReset()
		{
			using (Settings settings = new Settings())
			using (Synthesizer synth = new Synthesizer(settings))
			{
				synth.SFontLoad(Midi.SoundFont);
				short[] silent = synth.FillBuffer(512);
				// 512 frames come back as 1024 samples, left and right interleaved.
				Assert.Equal(1024, silent.Length);
				Assert.False(Sounds(silent));

				// A church organ holds its note until something stops it.
				synth.ProgChange(0, 19);
				synth.ProgChange(0, 19, 0, 1);
				synth.BankSelect(0, 0);
				synth.ControllerChange(0, 7, 127);
				synth.PitchWheel(0, 2);
				synth.PitchBend(0, 8192);
				synth.ChannelPressure(0, 100);
				synth.NoteOn(0, 60, 100);
				Assert.True(Sounds(synth.FillBuffer(512)));
				Assert.True(synth.GetCPULoad() >= 0);

				// Two seconds of output pass before the check, so the held note still sounds well
				// after its attack.
				synth.FillBuffer(88200);
				Assert.True(Sounds(synth.FillBuffer(512)));

				// Reset stops the note, and the two seconds rendered after it let any release die
				// away before silence is checked.
				synth.Reset();
				synth.FillBuffer(88200);
				Assert.False(Sounds(synth.FillBuffer(512)));
				synth.NoteOn(0, 60, 100);
				synth.NoteOff(0, 60);
				synth.NoteOn(0, 62, 100);
				synth.AllNotesOff(0);

				// Each call's native buffer is freed: 400 calls of 256 KB leave no 100 MB behind.
				Process self = Process.GetCurrentProcess();
				long before = self.WorkingSet64;
				// 65536 frames of stereo 16-bit samples come to 256 KB per call, so the loop
				// returns 100 MB in all, and the assert below allows 50 MB of growth.
				for (int i = 0; i < 400; i++)
					synth.FillBuffer(65536);
				GC.Collect();
				self.Refresh();
				Assert.True(self.WorkingSet64 - before < 50L << 20);
			}
		}

		[Fact]
		public void GainReverbAndChorusReadBack()
		{
			using (Settings settings = new Settings())
			using (Synthesizer synth = new Synthesizer(settings))
			{
				synth.Set_Gain(1.5f);
				Assert.Equal(1.5f, synth.Get_Gain());
				synth.Reverb(0.5, 0.3, 20, 0.7);
				synth.Reverb(false);
				Assert.Equal(0.5, synth.Get_Reverb_Roomsize(), 6);
				Assert.Equal(0.3, synth.Get_Reverb_Damp(), 6);
				Assert.Equal(20, synth.Get_Reverb_Width(), 6);
				Assert.Equal(0.7, synth.Get_Reverb_Level(), 6);
				synth.Chorus(10, 2.0, 1.5, 8.0, 1);
				synth.Chorus(true);
				Assert.Equal(10, synth.Get_Chorus_Stages());
				Assert.Equal(2.0, synth.Get_Chorus_Level(), 6);
				Assert.Equal(1.5, synth.Get_Chorus_Speed(), 6);
				Assert.Equal(8.0, synth.Get_Chorus_Depth(), 6);
				Assert.Equal(1, synth.Get_Chorus_Type());
			}
		}

		[Fact]
		public void PlayerPlaysAFileThroughToItsEnd()
		{
			string midi = Midi.Write("player.mid");
			using (Settings settings = new Settings())
			{
				// With the sample timing source, the player advances as FillBuffer renders frames
				// rather than by the wall clock, so the tick checks below depend on frames
				// rendered.
				settings.SetStr("player.timing-source", "sample");
				using (Synthesizer synth = new Synthesizer(settings))
				using (Player player = new Player(synth, midi))
				{
					synth.SFontLoad(Midi.SoundFont);
					// 480 ticks per quarter note at the default 500000 microseconds per quarter note.
					Assert.Equal(500000.0 / 480 / 1000, player.DeltaTime(), 6);
					player.Play();
					Assert.Equal(1, player.Status());
					// 11025 frames are 250 ms, about 240 ticks at roughly 1.04 ms a tick, so
					// playback is partway through the one quarter note.
					synth.FillBuffer(11025);
					Assert.InRange(player.CurrentTick(), 1, 479);
					Assert.Equal(480, player.TotalTicks());
					// Allows at most 20 more quarter-second buffers, five seconds in all, for the
					// player to finish.
					for (int i = 0; i < 20 && player.Status() == 1; i++)
						synth.FillBuffer(11025);
					Assert.NotEqual(1, player.Status());
					// Halving the tempo halves the delta: 250000 / 480 / 1000 is about 0.52 ms a
					// tick.
					player.Tempo = 250000;
					Assert.Equal(250000.0 / 480 / 1000, player.DeltaTime(), 6);
					player.Stop();
				}
			}
		}

		[Fact]
		public void PlayerRefusesAFileThatIsNotMidi()
		{
			using (Settings settings = new Settings())
			using (Synthesizer synth = new Synthesizer(settings))
			{
				Exception ex = Assert.Throws<Exception>(() => new Player(synth, Midi.SoundFont));
				Assert.Equal("Not a valid MIDI file.", ex.Message);
				// The half-built player is freed by its finalizer, through the synth.
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}

		[Theory]
		[InlineData("render.wav", "RIFF")]
		[InlineData("render.flac", "fLaC")]
		public void RendererWritesTheFileNamedInTheSettings(string name, string magic)
		{
			string midi = Midi.Write("render.mid");
			string output = Midi.Temp(name);
			using (Settings settings = new Settings())
			{
				settings.SetStr("audio.file.name", output);
				using (Synthesizer synth = new Synthesizer(settings))
				{
					synth.SFontLoad(Midi.SoundFont);
					using (FileRenderer renderer = new FileRenderer(synth))
					using (Player player = renderer.StartRenderer(midi, output))
					{
						player.Play();
						renderer.Render();
						// Render returns only after the player has left the playing status.
						Assert.NotEqual(1, player.Status());
					}
				}
			}
			byte[] written = File.ReadAllBytes(output);
			// The first four bytes show which format was written: RIFF for WAV and fLaC for FLAC.
			Assert.Equal(magic, System.Text.Encoding.ASCII.GetString(written, 0, 4));
			Assert.True(written.Length > 1000);
		}

		[Fact]
		public void AudioDriverPlaysTheSynthThroughTheNamedDriver()
		{
			string output = Midi.Temp("driver.wav");
			using (Settings settings = new Settings())
			{
				// The file driver writes the synth's output to audio.file.name instead of to a
				// sound device.
				settings.AudioDriver = "file";
				settings.SetStr("audio.file.name", output);
				using (Synthesizer synth = new Synthesizer(settings))
				{
					synth.SFontLoad(Midi.SoundFont);
					using (AudioDriver driver = new AudioDriver(settings, synth))
					{
						synth.NoteOn(0, 60, 100);
						// The driver pulls audio on its own thread while the test sleeps; it is
						// disposed before the file is read.
						Thread.Sleep(300);
					}
				}
			}
			// More than 44 bytes means there is data beyond a bare WAV header.
			Assert.True(new FileInfo(output).Length > 44);
		}

		[Fact]
		public void SequencerPlaysEventsAtTheirTick()
		{
			using (Settings settings = new Settings())
			using (Synthesizer synth = new Synthesizer(settings))
			using (Sequencer seq = new Sequencer())
			{
				synth.SFontLoad(Midi.SoundFont);
				seq.AddSynthesizer(synth);
				// A scale of 1000 makes one tick one millisecond.
				seq.SetTickScale(1000);
				Assert.Equal(1000, seq.GetTickScale());
				foreach (Event setup in new[] { Event.ProgChange(0, 19), Event.ControlChange(0, 7, 127), Event.Pan(0, 64), Event.Volume(0, 127), Event.PitchBend(0, 8192) })
					using (setup)
						seq.PlayEvent(setup);

				// A note sent for tick 300 (300 ms of the synth's output) waits for that tick.
				seq.SendNoteOn(0, 60, seq.GetCurrentTick() + 300);
				Assert.False(Sounds(synth.FillBuffer(4410)));
				synth.FillBuffer(13230);
				// 100 ms plus 300 ms have been rendered, so the current tick is near 400 and the
				// note is due.
				Assert.InRange(seq.GetCurrentTick(), 300u, 500u);
				Assert.True(Sounds(synth.FillBuffer(4410)));

				using (Event off = Event.NoteOff(0, 60))
					seq.PlayEvent(off);
				// Reset and two more seconds of output clear the first note, so the next check
				// hears only the new events.
				synth.Reset();
				synth.FillBuffer(88200);
				using (Event note = Event.Note(0, 64, 100, 500))
				using (Event on = Event.NoteOn(0, 67, 100))
				{
					// Both events land 100 ticks ahead: the first as an offset from now (false),
					// the second as an absolute tick (true).
					seq.PlayEventAt(note, 100, false);
					seq.PlayEventAt(on, seq.GetCurrentTick() + 100, true);
					// At 50 ms neither event is due; after another 100 ms both are.
					Assert.False(Sounds(synth.FillBuffer(2205)));
					synth.FillBuffer(4410);
					Assert.True(Sounds(synth.FillBuffer(4410)));
				}
			}
		}
	}
}
