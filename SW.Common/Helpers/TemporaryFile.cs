using System;
using System.IO;

namespace SW.Common.Helpers
{
    /// <summary>
    /// A file in the temporary folder, deleted on Dispose when asked to.
    /// </summary>
    public class TemporaryFile : IDisposable
    {
        private readonly bool _deleteOnDispose;

        public TemporaryFile(string extension, bool deleteOnDispose)
        {
            FileInfo = new FileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "." + extension.TrimStart('.')));
            _deleteOnDispose = deleteOnDispose;
        }

        public TemporaryFile(Stream content, bool deleteOnDispose) : this("tmp", deleteOnDispose)
        {
            using (var file = FileInfo.Create())
            {
                content.CopyTo(file);
            }
        }

        public FileInfo FileInfo { get; }

        public void CreateEmpty()
        {
            MakeFileWriteEnabled(FileInfo.FullName);
            FileInfo.Create().Dispose();
            FileInfo.Refresh();
        }

        /// <summary>
        /// Clears the read-only flag of the file, if there is one.
        /// </summary>
        public static void MakeFileWriteEnabled(string path)
        {
            if (File.Exists(path))
            {
                File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
            }
        }

        public void Dispose()
        {
            if (_deleteOnDispose && File.Exists(FileInfo.FullName))
            {
                MakeFileWriteEnabled(FileInfo.FullName);
                File.Delete(FileInfo.FullName);
            }
        }
    }
}
