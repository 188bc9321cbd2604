using System.Collections.Generic;
using System.IO;

namespace DORRENO.Common.TextTools
{
	/// <summary>One "parameter = value" line of an ini file, with the section it stands in.</summary>
	public class Setting
	{
		public string Section { get; set; }
		public string Parameter { get; set; }
		public string Value { get; set; }
	}

	public static class IniManager
	{
		/// <summary>Reads every setting of an ini file; comment lines start with ';' or '#'.</summary>
		public static List<Setting> ReadAllSettings(string iniPath)
		{
			var settings = new List<Setting>();
			var section = string.Empty;
			foreach (var raw in File.ReadAllLines(iniPath))
			{
				var line = raw.Trim();
				if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#")) continue;
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					section = line.Substring(1, line.Length - 2).Trim();
					continue;
				}
				var split = line.IndexOf('=');
				if (split < 0) continue;
				settings.Add(new Setting
				{
					Section = section,
					Parameter = line.Substring(0, split).Trim(),
					Value = line.Substring(split + 1).Trim()
				});
			}
			return settings;
		}
	}
}
