using System.IO;
using Xunit;
using ZenneLix;

// The session is one per process, so tests that use it must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jalmebex.Tests
{
    internal static class TestSession
    {
        private static bool cleared;

        /// <summary>
        /// The program's session, started without a model left by an earlier run.
        /// </summary>
        public static Session Instance
        {
            get
            {
                if (!cleared)
                {
                    var persistence = new Persistence();
                    File.Delete(persistence.ModelFile);
                    File.Delete(persistence.BackupFile);
                    cleared = true;
                }
                return Session.Instance;
            }
        }
    }
}
