using System;
using System.IO;

namespace LorreTro.Helpers
{
    /// <summary>
    /// A new empty file in the temp folder, deleted when disposed.
    /// </summary>
    public sealed class TempFile : IDisposable
    {
        public TempFile()
        {
            Path = System.IO.Path.GetTempFileName();
        }

        public string Path { get; }

        public void Dispose()
        {
            if (File.Exists(Path))
                File.Delete(Path);
        }
    }
}
