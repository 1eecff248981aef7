using System.Diagnostics;

namespace Cs2Telemetry;

/// <summary>A point or direction in world units.</summary>
internal readonly record struct Vec3(float X, float Y, float Z);

/// <summary>One point of a trail and the match-clock second it was seen.</summary>
internal readonly record struct TrailPoint(Vec3 Position, float Time);

/// <summary>The joint positions of one player's skeleton.</summary>
internal sealed record SkeletonPose(Vec3[] Joints);

/// <summary>The throwables.</summary>
internal enum UtilityKind { Smoke, Flashbang, HighExplosive, Molotov, Incendiary, Decoy }

/// <summary>
/// One read of the game: its window, the local player's identity and held weapon, and the
/// Stopwatch timestamp of the read.
/// </summary>
internal sealed record Frame(nint Window, ulong Identity, string? Weapon, bool LocalAlive, bool Drawable, long SampledAt)
{
    public double AgeMs => Stopwatch.GetElapsedTime(SampledAt).TotalMilliseconds;
}
