using LanvaTorSynthWrapper;

namespace LanvaTor
{
	/// <summary>
	/// One listed file's output format and effects, in the integer units of the audio settings
	/// window. The defaults are the synth's own where an integer can hold them.
	/// </summary>
	public class SynthesizerAudioConfiguration
	{
		/// <summary>MP3, AAC/MP4, OGG, FLAC, PCM Wav.</summary>
		public int SelectedCodec = 0;

		/// <summary>0-300: gain 0-3.</summary>
		public int Master = 20;

		/// <summary>0-120: room size 0-1.2.</summary>
		public int RoomSize = 20;
		/// <summary>0-100: damping 0-1.</summary>
		public int DampFactor = 0;
		/// <summary>0-100: width 0-100.</summary>
		public int Width = 1;
		/// <summary>0-100: level 0-1.</summary>
		public int ReverbLevel = 90;

		/// <summary>0-99 stages.</summary>
		public int Stages = 3;
		/// <summary>0-100: level 0-10.</summary>
		public int ChorusLevel = 20;
		/// <summary>30-500: speed 0.3-5 Hz.</summary>
		public int Speed = 30;
		/// <summary>0-210: depth 0-21 ms.</summary>
		public int Depth = 80;

		public bool ReverbEnabled = true;
		public bool ChorusEnabled = true;

		/// <summary>A copy of its own, so that editing one file's values leaves the others alone.</summary>
		public SynthesizerAudioConfiguration Clone()
		{
			return (SynthesizerAudioConfiguration)MemberwiseClone();
		}

		public void SetGain(Synthesizer synth)
		{
			synth.Set_Gain(Master / 100f);
		}

		public void SetReverbValue(Synthesizer synth)
		{
			synth.Reverb(RoomSize / 100.0, DampFactor / 100.0, Width, ReverbLevel / 100.0);
		}

		public void SetChorusValue(Synthesizer synth)
		{
			synth.Chorus(Stages, ChorusLevel / 10.0, Speed / 100.0, Depth / 10.0, synth.Get_Chorus_Type());
		}
	}
}
