using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DORRENO.Revit.ClassificationManager.Common
{
    /// <summary>
    ///     A classification workbook: the path a document stores, and the local copy that is read.
    ///     The workbook is read from a cached copy, so that a workbook on a share or open in Excel can be read,
    ///     and a workbook that can no longer be reached still loads from the last copy.
    /// </summary>
    public class ClassificationDatabase
    {
        public ClassificationDatabase(string filePath)
        {
            FilePath = filePath;
            // The folder name is the MD5 hex of the lower-cased path: 16 bytes give 32 characters
            // once the dashes are removed. Paths differing only in case share a folder. Workbooks
            // with the same file name in different folders do not collide.
            using (var md5 = MD5.Create())
            {
                var hash = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(filePath.ToLowerInvariant())))
                    .Replace("-", string.Empty);
                LocalPath = Path.Combine(SharedItems.CacheFolder, hash, Path.GetFileName(filePath));
            }
        }

        /// <summary>
        ///     The workbook's path as the document stores it.
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        ///     The local copy that is read.
        /// </summary>
        public string LocalPath { get; }

        /// <summary>
        ///     Makes sure the local copy exists and is not older than the workbook; throws when neither can be had.
        /// </summary>
        public void ValidateLocalPath()
        {
            // An existing copy is kept when the workbook cannot be reached or is not newer than
            // the copy.
            if (File.Exists(LocalPath) &&
                (!File.Exists(FilePath) || File.GetLastWriteTimeUtc(FilePath) <= File.GetLastWriteTimeUtc(LocalPath)))
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(LocalPath));
            // Overwrites a stale copy. When the workbook is missing and there is no copy, this
            // throws.
            File.Copy(FilePath, LocalPath, true);
        }

        /// <summary>
        ///     Deletes the local copy, so that the next <see cref="ValidateLocalPath" /> copies the workbook anew.
        /// </summary>
        public void DeleteLocalCache()
        {
            if (File.Exists(LocalPath)) { File.Delete(LocalPath); }
        }

        public override string ToString()
        {
            return Path.GetFileNameWithoutExtension(FilePath);
        }
    }
}
