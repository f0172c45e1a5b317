/*
 * Drives the main window headlessly through TestApp.Open, which shows it and opens a generated
 * PNG, then checks the results of view model commands. The tests cover tab names and sizes, a save
 * and reopen round trip, closing tabs, rotation, scale index conversion, drag selection at zoom
 * and cropping. Pixel checks depend on Picture filling every pixel white, so the one painted pixel
 * is the only one that differs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using ScriptGraphicHelper.Tools.Converters;
using ScriptGraphicHelper.UserControls;
using SkiaSharp;
using static ScriptGraphicHelper.Tests.TestApp;

namespace ScriptGraphicHelper.Tests;

public class ImageTests
{
    [AvaloniaFact]
    public void Start_ShowsTheFourParts()
    {
        var (window, _) = Open();
        Assert.NotNull(window.FindDescendantOfType<TitleBar>());
        Assert.NotNull(window.FindDescendantOfType<LeftPart>());
        Assert.NotNull(window.FindDescendantOfType<ColorInfos>());
        Assert.NotNull(window.FindDescendantOfType<SelectRect>());
    }

    [AvaloniaFact]
    public void Load_OpensANamedTabAndShowsIt()
    {
        var (_, vm) = Open(30, 20);
        Assert.Equal("pic.png", Assert.Single(vm.TabItems).Header);
        Assert.Equal(new PixelSize(30, 20), vm.Img!.PixelSize);
    }

    [AvaloniaFact]
    public void Save_WritesAPngThatReopensIdentical()
    {
        // The one coloured pixel makes the pixel comparison test real content, not just an
        // all-white picture.
        var (_, vm) = Open(4, 3, b => b.SetPixel(1, 2, new SKColor(10, 20, 30)));
        var stream = new MemoryStream();
        vm.Save(stream);
        // Save leaves the stream at its end, so it must be rewound before Open can read the PNG
        // back.
        stream.Position = 0;
        vm.Open("again.png", stream);
        // Reopening adds a second tab instead of replacing the first, so tabs 0 and 1 hold the
        // saved and reloaded pictures.
        Assert.Equal(vm.TabItems[0].Image.Pixels, vm.TabItems[1].Image.Pixels);
    }

    [AvaloniaFact]
    public void Tabs_ClosingTheShownTabShowsANeighbour_AndTheLastLeavesNone()
    {
        var (_, vm) = Open(10, 10);
        vm.Open("b.png", new MemoryStream(Picture(5, 5).Encode(SKEncodedImageFormat.Png, 100).ToArray()));
        // Running a tab's command closes that tab. Closing the shown second tab selects tab 0,
        // whose picture is the 10-pixel-wide one.
        vm.TabItems[1].Command.Execute(null);
        Assert.Equal(0, vm.TabControlSelectedIndex);
        Assert.Equal(10, vm.Img!.PixelSize.Width);
        vm.TabItems[0].Command.Execute(null);
        Assert.Null(vm.Img);
        Assert.Null(vm.Image);
    }

    [AvaloniaFact]
    public void Rotate_TurnsClockwise()
    {
        // Clockwise, a 3 x 2 picture becomes 2 x 3, and the top-left pixel moves to the top-right,
        // x = 2 - 1 = 1, y = 0.
        var (_, vm) = Open(3, 2, b => b.SetPixel(0, 0, SKColors.Red));
        vm.TurnRight_Click.Execute(null);
        Assert.Equal((2, 3), (vm.Image!.Width, vm.Image.Height));
        Assert.Equal(SKColors.Red, vm.Image.GetPixel(1, 0));
    }

    [AvaloniaFact]
    public void ScaleFactorConverter_MapsIndicesBothWays()
    {
        var converter = new ScaleFactorConverter();
        // Only these pairs are checked: 0.3 and 2.0 give indices 0 and 12, and indices 7 and 8
        // give 1.0 and 1.2.
        Assert.Equal(0, converter.Convert(0.3, typeof(int), null, null!));
        Assert.Equal(12, converter.Convert(2.0, typeof(int), null, null!));
        Assert.Equal(1.0, converter.ConvertBack(7, typeof(double), null, null!));
        Assert.Equal(1.2, converter.ConvertBack(8, typeof(double), null, null!));
    }

    /// <summary>
    /// Runs queued UI jobs and layout first so the Image control reflects the latest ScaleFactor,
    /// then maps a point in that control into window coordinates for the headless mouse input.
    /// </summary>
    private static Point OnImage(Window window, double x, double y)
    {
        Dispatcher.UIThread.RunJobs();
        window.UpdateLayout();
        return window.FindControl<Image>("Img")!.TranslatePoint(new Point(x, y), window)!.Value;
    }

    [AvaloniaFact]
    public void Range_DragAtZoomWritesImagePixelsAndShowsTheFrame()
    {
        var (window, vm) = Open(100, 80);
        // At zoom 2 a control point is twice the image pixel, so (20,30) becomes (10,15) and
        // (81,101) becomes (40.5,50.5). The expected "10,15,40,50" shows the halves are dropped.
        vm.ScaleFactor = 2.0;
        window.MouseDown(OnImage(window, 20, 30), MouseButton.Left);
        window.MouseMove(OnImage(window, 60, 70));
        window.MouseUp(OnImage(window, 81, 101), MouseButton.Left);
        Assert.Equal("10,15,40,50", vm.Rect);
        var frame = window.FindControl<SelectRect>("SelectBox")!;
        Assert.True(frame.IsSelectVisible);
        // The frame margin is in control units, so it is the unscaled press point (20,30).
        Assert.Equal(new Thickness(20, 30, 0, 0), frame.SelectMargin);
        vm.Rect_Clear_Click.Execute(null);
        Assert.False(frame.IsSelectVisible);
    }

    [AvaloniaFact]
    public void Crop_OpensTheRangeAsATab_AndAnUnreadableRangeDoesNothing()
    {
        var (_, vm) = Open(50, 40, b => b.SetPixel(10, 5, SKColors.Blue));
        // Width is 19 - 10 + 1 = 10, so the right edge is included. The bottom 44 lies past the
        // 40-row picture, and the expected height is 40 - 5 = 35.
        vm.Rect = "10,5,19,44";
        vm.CutImg_Click.Execute(null);
        Assert.Equal(2, vm.TabItems.Count);
        Assert.Equal((10, 35), (vm.Image!.Width, vm.Image.Height));
        // The blue pixel at (10,5) is the crop's origin, so it lands at (0,0).
        Assert.Equal(SKColors.Blue, vm.Image.GetPixel(0, 0));
        // A non-numeric field makes the crop do nothing, so no third tab is added.
        vm.Rect = "10,5,x,9";
        vm.CutImg_Click.Execute(null);
        Assert.Equal(2, vm.TabItems.Count);
    }
}
