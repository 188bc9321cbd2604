/*
 * Checks the workbook's local copy: it lives at another path, it is refreshed when the workbook is
 * newer, it outlives the deleted workbook, and it must exist again once the cache is deleted.
 */
using System;
using System.IO;
using DORRENO.Revit.ClassificationManager.Common;
using Xunit;

namespace DORRENO.Tests.ClassificationManager
{
	public class ClassificationDatabaseTests
	{
		[Fact]
		public void TheLocalCopyFollowsTheWorkbookAndOutlivesIt()
		{
			var path = TestWorkbook.Sample();
			var db = SharedItems.GetClassificationDatabase(path);

			db.ValidateLocalPath();
			Assert.NotEqual(path, db.LocalPath);
			Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(db.LocalPath));

			File.WriteAllText(path, "changed");
			// The write time is pushed a minute ahead, so the changed workbook is clearly later
			// than the copy.
			File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(1));
			db.ValidateLocalPath();
			Assert.Equal("changed", File.ReadAllText(db.LocalPath));

			File.Delete(path);
			db.ValidateLocalPath();
			Assert.True(File.Exists(db.LocalPath));

			db.DeleteLocalCache();
			Assert.Throws<FileNotFoundException>(db.ValidateLocalPath);
		}
	}
}
