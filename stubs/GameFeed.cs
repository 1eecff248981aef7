// Stand-in for the game's telemetry feed, which is not part of this source. It reads no game memory:
// while a process named cs2 has a main window it reports that window, the process id as the local
// identity, the local player alive, and the weapon named by the CS2_WEAPON environment variable
// (weapon_ak47 when unset). With no such window it reports nothing.
using System.Diagnostics;

namespace Cs2Telemetry;

internal static class GameFeed
{
    public static Frame? Read()
    {
        foreach (var process in Process.GetProcessesByName("cs2"))
            using (process)
                if (process.MainWindowHandle != 0)
                    return new(process.MainWindowHandle, (ulong)process.Id, Environment.GetEnvironmentVariable("CS2_WEAPON") ?? "weapon_ak47",
                        true, !Native.IsIconic(process.MainWindowHandle), Stopwatch.GetTimestamp());
        return null;
    }
}
