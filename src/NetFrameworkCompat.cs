#if NETFRAMEWORK
namespace Cs2Telemetry;

/// <summary>
/// The two calls of newer runtimes that .NET Framework lacks and Polyfill does not supply.
/// </summary>
internal static class NetFrameworkCompat
{
    extension(float)
    {
        public static bool IsFinite(float value) => !float.IsNaN(value) && !float.IsInfinity(value);
    }

    extension(IntPtr)
    {
        public static bool operator ==(IntPtr left, int right) => left == new IntPtr(right);
        public static bool operator !=(IntPtr left, int right) => left != new IntPtr(right);
    }
}
#endif
