using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace LanvaTor.Configurator
{
	/// <summary>
	/// The program's settings, kept as "key=value" lines in one file. Values are stored as
	/// invariant text and read back as the type of the default that the caller gives.
	/// </summary>
	public class Configuration
	{
		readonly Dictionary<string, string> values = new Dictionary<string, string>();
		readonly string path;

		public Configuration(string path)
		{
			this.path = path;
			if (File.Exists(path))
				foreach (string line in File.ReadAllLines(path))
				{
					int eq = line.IndexOf('=');
					if (eq > 0)
						values[line.Substring(0, eq)] = line.Substring(eq + 1);
				}
		}

		/// <summary>The stored value as the default's type, or the default when there is none.</summary>
		public object GetValue(string key, object defaultValue)
		{
			string stored;
			if (!values.TryGetValue(key, out stored))
				return defaultValue;
			if (defaultValue == null)
				return stored;
			try
			{
				return Convert.ChangeType(stored, defaultValue.GetType(), CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
				return defaultValue;
			}
		}

		public void SetValue(string key, object value)
		{
			values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> pair in values)
				lines.Add(pair.Key + "=" + pair.Value);
			File.WriteAllLines(path, lines);
		}
	}
}
