/*
 * Sets up a headless Avalonia application for every test through the assembly attribute, rendering
 * with Skia. It provides helpers that show a main window and build white test pictures that can
 * then be painted.
 */
using Avalonia;
using Avalonia.Headless;
using ScriptGraphicHelper.ViewModels;
using ScriptGraphicHelper.Views;
using SkiaSharp;

[assembly: AvaloniaTestApplication(typeof(ScriptGraphicHelper.Tests.TestApp))]

namespace ScriptGraphicHelper.Tests;

public static class TestApp
{
    /// <summary>
    /// Turning headless drawing off makes Skia do the real rendering.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    /// <summary>A shown main window and its view model, with a picture of the given size opened in it.</summary>
    public static (MainWindow, MainWindowViewModel) Open(int width = 0, int height = 0, Action<SKBitmap>? paint = null)
    {
        var window = new MainWindow();
        window.Show();
        var vm = (MainWindowViewModel)window.DataContext!;
        // The default width of 0 opens no picture. Height is not checked here.
        if (width > 0)
        {
            var bitmap = Picture(width, height, paint);
            // The picture is encoded as PNG at quality 100 and opened under the fixed name
            // "pic.png", which becomes the tab header.
            vm.Open("pic.png", new MemoryStream(bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray()));
        }
        return (window, vm);
    }

    /// <summary>A white picture, then painted.</summary>
    public static SKBitmap Picture(int width, int height, Action<SKBitmap>? paint = null)
    {
        var bitmap = new SKBitmap(width, height);
        // A new bitmap's pixels are not set, so it is erased to white before paint runs.
        bitmap.Erase(SKColors.White);
        paint?.Invoke(bitmap);
        return bitmap;
    }
}
