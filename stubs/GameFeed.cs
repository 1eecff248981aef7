// Stand-in for the game's telemetry feed, which is not part of this source. It reads no game memory:
// while a process named cs2 has a main window it reports that window, the process id as the local
// identity, the local player alive, and the weapon named by the CS2_WEAPON environment variable
// (weapon_ak47 when unset). With no such window it reports nothing.
using System.Diagnostics;

namespace Cs2Telemetry;

internal static class GameFeed
{
    static Process? game;
    static long searchedAt;

    /// <summary>
    /// The process list is searched at most once a second, not on every read.
    /// </summary>
    public static Frame? Read()
    {
        if (game is { HasExited: true }) { game.Dispose(); game = null; }
        if (game is null && Stopwatch.GetElapsedTime(searchedAt).TotalSeconds >= 1)
        {
            searchedAt = Stopwatch.GetTimestamp();
            game = Process.GetProcessesByName("cs2").FirstOrDefault(process => process.MainWindowHandle != 0);
        }
        if (game is null) return null;
        var window = game.MainWindowHandle;
        return new(window, (ulong)game.Id, Environment.GetEnvironmentVariable("CS2_WEAPON") ?? "weapon_ak47",
            true, !Native.IsIconic(window), Stopwatch.GetTimestamp());
    }
}
