using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test runs in its own new working folder (the LiteDB file and certificates are relative to it).</summary>
    public abstract class TempFolder : IDisposable
    {
        private readonly string _previous = Environment.CurrentDirectory;
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "pc-tests-" + Guid.NewGuid().ToString("N"));

        protected TempFolder()
        {
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
        }

        public virtual void Dispose()
        {
            Environment.CurrentDirectory = _previous;
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
