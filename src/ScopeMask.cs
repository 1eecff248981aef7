/*
 * Builds a dark scope overlay: black pixels that are clear inside a central circle, fade to opaque
 * across a smooth band at its rim, and keep a one-pixel opaque cross through the centre. SetView
 * pushes this mask onto the layered window through GDI, and PaintScope draws the same mask onto a
 * given Graphics.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Cs2Telemetry;

internal sealed class ScopeMask : ScopeSurface
{
    /// <summary>
    /// Size of the last mask pushed to the window; it starts empty, so a zero-size view never
    /// renders.
    /// </summary>
    Size renderedSize;

    public void SetView(Rectangle bounds)
    {
        Bounds = bounds;
        // Only a change of size rebuilds the mask.
        if (renderedSize == bounds.Size) return;
        using var bitmap = CreateMask(bounds.Size);
        var screen = ScopeNative.GetDC(0);
        var memory = ScopeNative.CreateCompatibleDC(screen);
        var hbitmap = IntPtr.Zero;
        var previous = IntPtr.Zero;
        try
        {
            if (screen == 0 || memory == 0) throw new Win32Exception("Scope drawing context unavailable.");
            hbitmap = bitmap.GetHbitmap(Color.FromArgb(0));
            previous = ScopeNative.SelectObject(memory, hbitmap);
            var source = Point.Empty;
            var top = bounds.Location;
            var size = bounds.Size;
            var blend = new ScopeNative.Blend { Alpha = 255, Format = 1 };
            // Format 1 and flag 2 are AC_SRC_ALPHA and ULW_ALPHA, so each pixel's own alpha is
            // used at full constant opacity.
            if (!ScopeNative.UpdateLayeredWindow(Handle, screen, ref top, ref size, memory, ref source, 0, ref blend, 2))
                throw new Win32Exception("Scope mask rendering failed.");
            // Set only after the update succeeds, so a failed call is retried on the next one.
            renderedSize = bounds.Size;
        }
        finally
        {
            // The original bitmap is selected back before the HBITMAP is deleted, and the DCs are
            // freed last.
            if (previous != 0) ScopeNative.SelectObject(memory, previous);
            if (hbitmap != 0) ScopeNative.DeleteObject(hbitmap);
            if (memory != 0) ScopeNative.DeleteDC(memory);
            if (screen != 0) ScopeNative.ReleaseDC(0, screen);
        }
    }

    internal static void PaintScope(Graphics graphics, Size size)
    {
        using var bitmap = CreateMask(size);
        graphics.DrawImageUnscaled(bitmap, Point.Empty);
    }

    internal static unsafe Bitmap CreateMask(Size size)
    {
        if (size.Width is < 1 or > 8192 || size.Height is < 1 or > 8192) throw new ArgumentOutOfRangeException(nameof(size));
        var bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
        var data = bitmap.LockBits(new Rectangle(Point.Empty, size), ImageLockMode.WriteOnly, bitmap.PixelFormat);
        try
        {
            // For 1000x800, radius is 352 and blur is max(5, 12.32) = 12.32.
            var radius = Math.Min(size.Width, size.Height) * 0.44;
            var blur = Math.Max(5, radius * 0.035);
            var cx = size.Width / 2;
            var cy = size.Height / 2;
            for (int y = 0; y < size.Height; y++)
            {
                var row = (uint*)((byte*)data.Scan0 + y * data.Stride);
                for (int x = 0; x < size.Width; x++)
                {
                    var d = Math.Sqrt((x - cx) * (double)(x - cx) + (y - cy) * (double)(y - cy));
                    // Edge is 0 up to radius minus blur and 1 from radius outward; at d=346 it is
                    // about 0.513, which the smoothstep turns into alpha 132.
                    var edge = Math.Clamp((d - radius + blur) / blur, 0, 1);
                    int alpha = (int)Math.Round(255 * edge * edge * (3 - 2 * edge));
                    if (x == cx || y == cy) alpha = 255;
                    // The colour channels stay zero, so each pixel is black and already
                    // premultiplied for any alpha.
                    row[x] = (uint)(alpha << 24);
                }
            }
        }
        finally { bitmap.UnlockBits(data); }
        return bitmap;
    }
}
