// STAND-IN. The real dm.dmsoft is a Windows COM plug-in that binds windows and captures them; it
// cannot be had here. This plain class has only the members the program calls. Its "desktop" is the
// folder named by the environment variable DM_DESKTOP: each PNG file in it is one top-level window
// (handle = its 1-based place in name order, title = file name, no child windows), the window under
// the pointer is the first one, and a capture crops the bound window's PNG.
using System;
using System.IO;
using System.Linq;
using SkiaSharp;

namespace dm;

public class dmsoft
{
    private int bound;

    private static string[] Windows()
    {
        var dir = Environment.GetEnvironmentVariable("DM_DESKTOP");
        return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.png").Order(StringComparer.Ordinal).ToArray() : [];
    }

    private static bool Exists(int hwnd) => hwnd >= 1 && hwnd <= Windows().Length;

    /// <summary>Handles of the children of parent (0 = the desktop), comma separated.</summary>
    public string EnumWindow(int parent, string title, string class_name, int filter)
        => parent == 0 ? string.Join(",", Enumerable.Range(1, Windows().Length)) : "";

    public string GetWindowTitle(int hwnd) => Exists(hwnd) ? Path.GetFileName(Windows()[hwnd - 1]) : "";

    public string GetWindowClass(int hwnd) => Exists(hwnd) ? "PngWindow" : "";

    public int GetMousePointWindow() => Windows().Length > 0 ? 1 : 0;

    public int BindWindowEx(int hwnd, string display, string mouse, string keypad, string @public, int mode)
    {
        if (!Exists(hwnd)) return 0;
        bound = hwnd;
        return 1;
    }

    public int UnBindWindow()
    {
        bound = 0;
        return 1;
    }

    public int GetClientSize(int hwnd, out int width, out int height)
    {
        using var img = Exists(hwnd) ? SKBitmap.Decode(Windows()[hwnd - 1]) : null;
        width = img?.Width ?? 0;
        height = img?.Height ?? 0;
        return img is null ? 0 : 1;
    }

    /// <summary>Writes the part x1..x2, y1..y2 (x2, y2 excluded) of the bound window as a PNG.</summary>
    public int CapturePng(int x1, int y1, int x2, int y2, string file)
    {
        if (!Exists(bound)) return 0;
        using var img = SKBitmap.Decode(Windows()[bound - 1]);
        using var part = new SKBitmap();
        if (!img.ExtractSubset(part, new SKRectI(x1, y1, x2, y2))) return 0;
        using var stream = File.Create(file);
        return part.Encode(stream, SKEncodedImageFormat.Png, 100) ? 1 : 0;
    }
}
