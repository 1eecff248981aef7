using System;

namespace Cs2Telemetry;

/// <summary>
/// Immutable snapshot of a single player's spatial data: position, health, velocity and
/// bounds as captured together. <see cref="UnchangedForMs"/> tells the caller how long
/// the sampled state has stayed the same.
/// </summary>
internal sealed record PlayerSample(
    int Slot,
    uint Handle,
    string Name,
    string SteamId,
    int Health,
    byte Team,
    Vec3 Position,
    Vec3 Velocity,
    Vec3 Mins,
    Vec3 Maxs,
    float SimulationTime,
    double UnchangedForMs)
{
    // Defaults to 100 when the caller doesn't supply a maximum health.
    public int? MaxHealth { get; init; } = 100;

    // Optional skeleton pose of the player.
    public SkeletonPose? Skeleton { get; init; }

    // Distance in meters, or null when not known.
    public float? DistanceMeters { get; init; }

    // Recent trail of the player. Empty when the caller didn't track per-player history.
    public TrailPoint[] Trail { get; init; } = Array.Empty<TrailPoint>();

    /// <summary>Health as a 0..1 fraction when MaxHealth is known, else null.</summary>
    public float? HealthFraction =>
        MaxHealth is { } max && max > 0
            ? Math.Clamp((float)Health / max, 0f, 1f)
            : null;
}
