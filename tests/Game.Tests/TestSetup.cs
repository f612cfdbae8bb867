using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Game.Tests
{
    static class TestSetup
    {
        // Saved files of every test go to one temporary folder, set before any game code reads the path.
        [ModuleInitializer]
        internal static void PointSavesAtATemporaryFolder()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA")))
                Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
        }
    }
}
