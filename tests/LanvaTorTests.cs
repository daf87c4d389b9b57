/*
 * Exercises the converter end to end: a configuration file round trip, the scaling of user audio
 * values into synthesizer units, rendering a MIDI file to WAV with settings bound from a
 * configuration, and encoding that WAV to MP3, AAC and OGG. The Encode helper runs each encoder to
 * completion by waiting on its Done or Canceled event. Every test writes into the temporary folder
 * through the Midi helper, which deletes stale outputs first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using LanvaTor;
using LanvaTor.Configurator;
using LanvaTor.MediaEncoder;
using LanvaTorSynthWrapper;
using Xunit;

namespace Tests
{
	public class LanvaTorTests
	{
		[Fact]
		public void ConfigurationIsSavedAndReadBackWithItsTypes()
		{
			string path = Midi.Temp("saved.cfg");
			Configuration config = new Configuration(path);
			config.SetValue("CvrPlayDing", false);
			config.SetValue("CvrCnflct", 3);
			config.SetValue("SRte", "48000");
			config.SetValue("CvrSvFolder_v2", "/music/a=b");
			config.Save();

			Configuration read = new Configuration(path);
			// Each value comes back as the type it was stored with, and the '=' inside the folder
			// path survives the round trip.
			Assert.Equal(false, read.GetValue("CvrPlayDing", true));
			Assert.Equal(3, read.GetValue("CvrCnflct", 1));
			Assert.Equal("48000", read.GetValue("SRte", "44100"));
			Assert.Equal("/music/a=b", read.GetValue("CvrSvFolder_v2", ""));
			// A missing key, or a value that is not of the default's type, gives the default.
			Assert.Equal(true, read.GetValue("CvrOpenFolder", true));
			Assert.Equal(1, read.GetValue("CvrSvFolder_v2", 1));
		}

		[Fact]
		public void AudioConfigurationReachesTheSynthInItsUnits()
		{
			SynthesizerAudioConfiguration audio = new SynthesizerAudioConfiguration
			{
				Master = 150, RoomSize = 60, DampFactor = 40, Width = 30, ReverbLevel = 50,
				Stages = 12, ChorusLevel = 35, Speed = 250, Depth = 105
			};
			using (Settings settings = new Settings())
			using (Synthesizer synth = new Synthesizer(settings))
			{
				// The user values are scaled on the way in: Master 150 becomes gain 1.5; room
				// size, damping and reverb level 60, 40 and 50 become 0.6, 0.4 and 0.5; chorus
				// speed 250 becomes 2.5; chorus level 35 and depth 105 become 3.5 and 10.5. Width
				// and stages pass through unchanged.
				audio.SetGain(synth);
				audio.SetReverbValue(synth);
				audio.SetChorusValue(synth);
				Assert.Equal(1.5f, synth.Get_Gain());
				Assert.Equal(0.6, synth.Get_Reverb_Roomsize(), 6);
				Assert.Equal(0.4, synth.Get_Reverb_Damp(), 6);
				Assert.Equal(30, synth.Get_Reverb_Width(), 6);
				Assert.Equal(0.5, synth.Get_Reverb_Level(), 6);
				Assert.Equal(12, synth.Get_Chorus_Stages());
				Assert.Equal(3.5, synth.Get_Chorus_Level(), 6);
				Assert.Equal(2.5, synth.Get_Chorus_Speed(), 6);
				Assert.Equal(10.5, synth.Get_Chorus_Depth(), 6);
			}
		}

		/// <summary>Starts the encoder and waits for Done (true) or Canceled (false).</summary>
		static bool Encode(EncoderBase encoder, List<double> progress)
		{
			// Stays null until one of the two handlers runs; a timeout fails the assert below
			// before done.Value is read.
			bool? done = null;
			using (ManualResetEvent finished = new ManualResetEvent(false))
			{
				// The handlers are attached before Start so no early event is missed, and the list
				// is locked in case progress is raised off the test thread.
				encoder.Progress += p => { lock (progress) progress.Add(p.PercentDone); };
				encoder.Done += () => { done = true; finished.Set(); };
				encoder.Canceled += () => { done = false; finished.Set(); };
				encoder.Start();
				Assert.True(finished.WaitOne(60000));
			}
			return done.Value;
		}

		[Fact]
		public void ConvertsAsTheConverterJoinsTheSynthAndTheEncoders()
		{
			string midi = Midi.Write("convert.mid");
			string wav = Midi.Temp("convert.wav");
			Configuration config = new Configuration(Midi.Temp("convert.cfg"));
			config.SetValue("SRte", "22050");
			config.SetValue("OGGBitrate", 96);
			SynthesizerAudioConfiguration audio = new SynthesizerAudioConfiguration { ReverbEnabled = false };

			using (Settings settings = new Settings())
			{
				settings.SetStr("audio.file.name", wav);
				settings.SynthMidiChannels = 24;
				// Binding happens before the synthesizer is built from these settings, and the
				// sample rate of 22050 it copies in is what the WAV header check below reads back.
				ConfigurationUtil.BindSynthesizerSettings(settings, config);
				using (Synthesizer synth = new Synthesizer(settings))
				{
					synth.SFontLoad(Midi.SoundFont);
					audio.SetChorusValue(synth);
					audio.SetReverbValue(synth);
					audio.SetGain(synth);
					synth.Chorus(audio.ChorusEnabled);
					synth.Reverb(audio.ReverbEnabled);
					using (FileRenderer renderer = new FileRenderer(synth))
					using (Player player = renderer.StartRenderer(midi, wav))
					{
						player.Play();
						renderer.Render();
					}
				}
			}
			byte[] header = File.ReadAllBytes(wav);
			// Bytes 24 to 27 of a canonical WAV header hold the sample rate.
			Assert.Equal(22050, BitConverter.ToInt32(header, 24));

			var expected = new Dictionary<EncoderBase, string> { { new MP3Encoder(), "ID3" }, { new AACEncoder(), "ftyp" }, { new OGGEncoder(), "OggS" } };
			foreach (var pair in expected)
			{
				EncoderBase encoder = pair.Key;
				ConfigurationUtil.BindEncoderSettings(config, encoder);
				encoder.InputFile = wav;
				encoder.OutputFile = Midi.Temp("convert.mid." + encoder.EncoderFileExtension);
				List<double> progress = new List<double>();
				Assert.True(Encode(encoder, progress));
				Assert.Equal(100, progress[progress.Count - 1]);
				byte[] output = File.ReadAllBytes(encoder.OutputFile);
				// MP3 output starts with an ID3 tag and Ogg with its page marker, while an MP4
				// file starts with a four-byte box size, so 'ftyp' is looked for at offset 4.
				int at = pair.Value == "ftyp" ? 4 : 0;
				Assert.Equal(pair.Value, Encoding.ASCII.GetString(output, at, pair.Value.Length));
			}
			// OGG takes the 96 set above; MP3Bitrate was never set, so MP3 shows 192.
			Assert.Equal(96, expected.Keys.Single(e => e is OGGEncoder).Bitrate);
			Assert.Equal(192, expected.Keys.Single(e => e is MP3Encoder).Bitrate);
		}

		[Fact]
		public void SoundFontBankNameReadsAsTheConverterShowsIt()
		{
			Assert.NotEmpty(new NAudio.SoundFont.SoundFont(Midi.SoundFont).FileInfo.BankName);
		}

		[Fact]
		public void EncoderCancelsWhenTheInputIsNotAudio()
		{
			MP3Encoder encoder = new MP3Encoder { InputFile = Midi.Write("notaudio.mid"), OutputFile = Midi.Temp("notaudio.mp3") };
			// A MIDI file is not audio the encoder can read, so it ends through Canceled and
			// Encode returns false.
			Assert.False(Encode(encoder, new List<double>()));
		}
	}
}
