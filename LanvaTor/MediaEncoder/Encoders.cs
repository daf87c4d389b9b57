/*
 * Three concrete encoders that differ only in the output extension, the configuration key that
 * holds their bitrate, and the codec name that EncoderBase.Start passes to ffmpeg's -c:a option.
 */
namespace LanvaTor.MediaEncoder
{
	public class MP3Encoder : EncoderBase
	{
		public override string EncoderFileExtension { get { return "mp3"; } }
		public override string BitrateKey { get { return "MP3Bitrate"; } }
		protected override string Codec { get { return "libmp3lame"; } }
	}

	/// <summary>AAC in an MP4 container.</summary>
	public class AACEncoder : EncoderBase
	{
		public override string EncoderFileExtension { get { return "m4a"; } }
		public override string BitrateKey { get { return "AACBitrate"; } }
		/// <summary>
		/// This is ffmpeg's built-in AAC encoder; the m4a extension of the output file leads ffmpeg
		/// to write the MP4 container.
		/// </summary>
		protected override string Codec { get { return "aac"; } }
	}

	public class OGGEncoder : EncoderBase
	{
		public override string EncoderFileExtension { get { return "ogg"; } }
		public override string BitrateKey { get { return "OGGBitrate"; } }
		protected override string Codec { get { return "libvorbis"; } }
	}
}
