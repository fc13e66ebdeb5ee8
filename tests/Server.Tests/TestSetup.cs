using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

// Manager is one static class with background threads, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// The test host (xunit, vstest) keeps pool threads blocked, and a serial port hands on what
        /// it receives on a pool thread: with only as many ready as the machine has cores, an answer
        /// waits for a new one to be added (half a second or more).
        /// </summary>
        [ModuleInitializer]
        internal static void More_pool_threads()
        {
            ThreadPool.SetMinThreads(16, 16);
        }
    }
}
