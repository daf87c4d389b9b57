using System.IO;

namespace Tests
{
	/// <summary>Writes the small files the tests play.</summary>
	static class Midi
	{
		public const string SoundFont = "/usr/share/sounds/sf2/TimGM6mb.sf2";

		/// <summary>A format 0 file, 480 ticks per quarter note: middle C held for one quarter note.</summary>
		public static string Write(string name)
		{
			string path = Path.Combine(Path.GetTempPath(), name);
			byte[] track = { 0x00, 0x90, 60, 100, 0x83, 0x60, 0x80, 60, 0, 0x00, 0xFF, 0x2F, 0x00 };
			using (BinaryWriter w = new BinaryWriter(File.Create(path)))
			{
				w.Write(new byte[] { (byte)'M', (byte)'T', (byte)'h', (byte)'d', 0, 0, 0, 6, 0, 0, 0, 1, 0x01, 0xE0 });
				w.Write(new byte[] { (byte)'M', (byte)'T', (byte)'r', (byte)'k', 0, 0, 0, (byte)track.Length });
				w.Write(track);
			}
			return path;
		}

		public static string Temp(string name)
		{
			string path = Path.Combine(Path.GetTempPath(), name);
			File.Delete(path);
			return path;
		}
	}
}
