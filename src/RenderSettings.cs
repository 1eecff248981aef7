using Cs2Telemetry.Domain;

namespace Cs2Telemetry;

/// <summary>
/// What the overlay renders on its marker + player rings. Everything
/// telemetry-derived defaults ON and the user has to clear it.
/// </summary>
internal sealed record RenderSettings(
    bool Names = true,
    bool Health = true,
    bool HealthBars = true,       // bar under each plate / ring (HP + armor)
    bool Distance = true,
    bool ShowTeammates = false,
    bool Status = true,           // weapon / grenade / utility / bomb word
    bool Recoil = true,           // recoil spread + estimated shot counter
    bool PlayerTrails = true,     // player path history
    bool GrenadeTrails = true,    // projectile origin to endpoint + apex arc
    bool Utilities = true,        // grenade-on-the-ground plates + projectile rings
    bool Radii = true,            // forecast/thrown + active smoke/fire/flash rings
    bool Timers = true,           // smoke/molotov duration
    bool Proximity = true,        // closing +rate + danger-zone dwell
    bool Crosshair = true,        // the CS2 crosshair at the view center
    float SmokeGuideMeters = 4f,  // smoke on-screen guide width; 0 OFF
    float SmokeSeconds = 20f,     // smoke radius + timer
    bool PersistentCrosshair = true) // ghost the crosshair when CS2 lacks spectate focus
{
    /// <summary>
    /// Declared outside the positional list, so it is set only through an object initializer or a
    /// with expression. It is left out of Deconstruct but still counts in record equality.
    /// </summary>
    public CrosshairAppearance CrosshairStyle { get; init; }

    public MarkerAppearance Marker { get; init; }

    /// <summary>
    /// Unlike CrosshairStyle and Marker, which start at their type's default, this starts true. A
    /// with copy keeps the source's value.
    /// </summary>
    public bool AimLaser { get; init; } = true;   // read-only yaw line when the aim feed is enabled
}
