using System.Runtime.InteropServices;

namespace Cs2Telemetry;

/// <summary>
/// The user32 calls that read the game window.
/// </summary>
internal static class Native
{
    public struct Rect { public int Left, Top, Right, Bottom; }

    [DllImport("user32.dll")] public static extern nint GetForegroundWindow();
    [DllImport("user32.dll")] public static extern bool IsIconic(nint window);
    [DllImport("user32.dll")] static extern bool GetClientRect(nint window, out Rect rect);
    [DllImport("user32.dll")] static extern bool ClientToScreen(nint window, ref Point point);

    /// <summary>The window's client area in screen coordinates.</summary>
    public static Rectangle ClientBounds(nint window)
    {
        GetClientRect(window, out var rect);
        var origin = Point.Empty;
        ClientToScreen(window, ref origin);
        return new(origin.X, origin.Y, rect.Right - rect.Left, rect.Bottom - rect.Top);
    }
}

/// <summary>
/// The user32, gdi32 and Magnification calls behind the scope's windows.
/// </summary>
internal static class ScopeNative
{
    public struct Transform { public float M11, M12, M13, M21, M22, M23, M31, M32, M33; }
    public struct Blend { public byte Operation, Flags, Alpha, Format; }

    [DllImport("user32.dll")] public static extern short GetAsyncKeyState(int key);
    [DllImport("user32.dll", SetLastError = true)] public static extern bool SetWindowPos(nint window, nint insertAfter, int x, int y, int width, int height, uint flags);
    [DllImport("user32.dll", SetLastError = true)] public static extern bool SetLayeredWindowAttributes(nint window, uint key, byte alpha, uint flags);
    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateWindowExW")]
    public static extern nint CreateWindowEx(int exStyle, string className, string windowName, int style, int x, int y, int width, int height, nint parent, nint menu, nint instance, nint param);
    [DllImport("user32.dll")] public static extern bool InvalidateRect(nint window, nint rect, bool erase);
    [DllImport("user32.dll")] public static extern bool DestroyWindow(nint window);
    [DllImport("user32.dll")] public static extern nint GetDC(nint window);
    [DllImport("user32.dll")] public static extern int ReleaseDC(nint window, nint dc);
    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool UpdateLayeredWindow(nint window, nint screen, ref Point top, ref Size size, nint source, ref Point sourceTop, int key, ref Blend blend, int flags);
    [DllImport("gdi32.dll")] public static extern nint CreateCompatibleDC(nint dc);
    [DllImport("gdi32.dll")] public static extern nint SelectObject(nint dc, nint value);
    [DllImport("gdi32.dll")] public static extern bool DeleteObject(nint value);
    [DllImport("gdi32.dll")] public static extern bool DeleteDC(nint dc);
    [DllImport("Magnification.dll")] public static extern bool MagInitialize();
    [DllImport("Magnification.dll")] public static extern bool MagUninitialize();
    [DllImport("Magnification.dll")] public static extern bool MagSetWindowFilterList(nint window, int mode, int count, nint[] windows);
    [DllImport("Magnification.dll")] public static extern bool MagSetWindowTransform(nint window, ref Transform transform);
    [DllImport("Magnification.dll")] public static extern bool MagSetWindowSource(nint window, Native.Rect source);
}
