/*
 * Writes a temporary INI file and checks that IniManager.ReadAllSettings returns its entries in
 * file order, each tagged with its section.
 */
using System.IO;
using DORRENO.Common.TextTools;
using Xunit;

namespace DORRENO.Tests.Shared
{
	public class IniManagerTests
	{
		[Fact]
		public void ReadsSettingsBySectionAndSkipsComments()
		{
			var path = Path.GetTempFileName();
			File.WriteAllLines(path, new[]
			{
				"; comment", "[Defaults]", "ShowPublicDbs = false", "# other comment", "LocalDbFolder=C:\\Db=1", "", "[Other]", "ShowPublicDbs=true", "no value line"
			});
			var settings = IniManager.ReadAllSettings(path);
			// Three entries are expected: the comment lines, the blank line and "no value line"
			// must yield none.
			Assert.Equal(3, settings.Count);
			Assert.Equal(("Defaults", "ShowPublicDbs", "false"), (settings[0].Section, settings[0].Parameter, settings[0].Value));
			// The value must keep everything after the first equals sign, so "C:\Db=1" stays
			// whole.
			Assert.Equal("C:\\Db=1", settings[1].Value);
			Assert.Equal(("Other", "true"), (settings[2].Section, settings[2].Value));
		}
	}
}
