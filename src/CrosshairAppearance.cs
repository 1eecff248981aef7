namespace Cs2Telemetry.Domain;

/// <summary>How the overlay's crosshair is drawn.</summary>
internal struct CrosshairAppearance { }
