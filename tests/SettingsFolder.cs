using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CANcutter.Tests
{
    /// <summary>
    /// Runs each test in a new empty working folder, so CCSettings.xml starts from its defaults.
    /// </summary>
    public abstract class SettingsFolder : IDisposable
    {
        readonly string previous = Directory.GetCurrentDirectory();
        protected readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        protected SettingsFolder()
        {
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(folder, true);
        }
    }
}
