using System;
using System.IO;
using PhoneHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalmeTra.Tests
{
    /// <summary>
    /// The app, started once for all tests as the phone starts it, against the replacement server,
    /// with an isolated store of its own (the phone's is one per app; this process's is new).
    /// </summary>
    public class AppFixture : IDisposable
    {
        public readonly Phone Phone;

        public AppFixture()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "talmetra-tests-" + Guid.NewGuid().ToString("N")));
            Phone = Phone.Start();
        }

        public void Dispose()
        {
            Phone.Dispose();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
