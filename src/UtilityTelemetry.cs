using System;

namespace Cs2Telemetry;

/// <summary>
/// One projectile on the map.
/// </summary>
/// <param name="ActiveEffect">True while the grenade's effect is active.</param>
/// <param name="Kind">Weapon class of the throwable.</param>
/// <param name="Position">Last known world point.</param>
/// <param name="Bounces">Live bounce count.</param>
/// <param name="Radius">Effect-area radius, gu.</param>
/// <param name="FirePatches">Spawned incendiary patches while active.</param>
/// <param name="PatchHalfWidth">Square patch half-extent when <see cref="FirePatches"/> is non-empty.</param>
internal sealed record UtilitySample(
    uint Handle,
    UtilityKind Kind,
    Vec3 Position,
    int Bounces,
    bool ActiveEffect,
    float? Radius,
    Vec3[] FirePatches,
    float? PatchHalfWidth)
{
    /// <summary>Match-clock second the effect started, when known.</summary>
    public float? EffectStart { get; init; }

    /// <summary>Effect length in seconds, when known.</summary>
    public float? EffectDuration { get; init; }
}

/// <summary>
/// Snapshot-tick trail of one grenade's bounce points. Not durable history.
/// </summary>
internal sealed record UtilityTrail(uint Handle, UtilityKind Kind, TrailPoint[] Points);

/// <summary>
/// The player's held throwable. Armed (pin pulled) when <see cref="PinPulled"/>;
/// <see cref="Strength"/> is the throw power.
/// </summary>
internal sealed record HeldGrenade(UtilityKind Kind, bool PinPulled, float Strength);

/// <summary>
/// The last grenade detonation seen on the feed.
/// </summary>
internal sealed record ObservedDetonation(UtilityKind Kind, Vec3 Position, long At);

/// <summary>
/// The planted C4, between plant and detonate/defuse.
/// </summary>
/// <param name="Position">Plant site position.</param>
/// <param name="Site">Bombsite code.</param>
/// <param name="ExplodeAt">Match-clock second the bomb explodes.</param>
/// <param name="Length">Timer length, seconds.</param>
/// <param name="DefuseAt">Match-clock second tied to the running defuse; null when not being defused.</param>
internal sealed record BombSample(Vec3 Position, int Site, float ExplodeAt, float Length, float? DefuseAt);

/// <summary>
/// One snapshot of the tracked map-relevant utility state: surviving grenades,
/// their trails, the most recent detonation and the planted bomb.
/// </summary>
internal sealed record UtilityFrame(
    UtilitySample[] Items,
    UtilityTrail[] Trails,
    ObservedDetonation? LastDetonation,
    BombSample? Bomb = null);

/// <summary>
/// Effect clocks: time left of an effect from its start and duration.
/// </summary>
internal static class EffectTimers
{
    /// <summary>The server-side effect-update cadence (1/64 s).</summary>
    public const float TickInterval = 1f / 64f;

    /// <summary>
    /// Seconds left of an effect that started at <paramref name="start"/> and lasts
    /// <paramref name="duration"/>, seen at <paramref name="now"/>; null when an input is
    /// missing or implausible, or <paramref name="now"/> lies outside the effect's window.
    /// </summary>
    public static float? Remaining(float? now, float? start, float? duration)
    {
        // A start of zero or less counts as unknown, and so do NaN or infinite inputs. Durations
        // above 180 s are rejected as implausible, so each of these returns null instead of a
        // time.
        if (now is not float current || start is not float begin || duration is not float length
            || !float.IsFinite(current) || !float.IsFinite(begin) || !float.IsFinite(length)
            || begin <= 0f || length <= 0f || length > 180f)
        {
            return null;
        }

        // A time up to 0.5 s before the start or 3 s past the end still yields a value, clamped
        // below. Times farther out return null, so nothing is reported for them.
        if (current < begin - 0.5f || current > begin + length + 3f)
        {
            return null;
        }

        // Clamping keeps the result in 0..length during the grace periods. With begin 10 and
        // length 18, now 20 gives 8. Now 30 gives -2, clamped to 0. Now 9.7 gives 18.3, clamped to
        // 18.
        return Math.Clamp(begin + length - current, 0f, length);
    }
}
