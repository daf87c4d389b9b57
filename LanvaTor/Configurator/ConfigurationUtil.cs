using System.Globalization;
using LanvaTor.MediaEncoder;
using LanvaTorSynthWrapper;

namespace LanvaTor.Configurator
{
	/// <summary>Hands the configuration's values to the synth's settings and to the encoders.</summary>
	public static class ConfigurationUtil
	{
		public static void BindSynthesizerSettings(Settings settings, Configuration config)
		{
			settings.SynthSampleRate = double.Parse("" + config.GetValue("SRte", "44100"), CultureInfo.InvariantCulture);
		}

		public static void BindEncoderSettings(Configuration config, EncoderBase encoder)
		{
			encoder.Bitrate = (int)config.GetValue(encoder.BitrateKey, encoder.Bitrate);
		}
	}
}
