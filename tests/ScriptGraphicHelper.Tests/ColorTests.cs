/*
 * Runs headless UI tests of colour picking, the point list menu, the converters, similarity,
 * generated strings and searching. Each test builds a window and view model through Open, given a
 * size and a pixel painter, and the assertions expect unpainted pixels to read as white. Results
 * are checked through the view model's commands and properties, or through the window's clipboard
 * and focus.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Media;
using Avalonia.Threading;
using ScriptGraphicHelper.Models;
using ScriptGraphicHelper.Tools.Converters;
using ScriptGraphicHelper.UserControls;
using ScriptGraphicHelper.ViewModels;
using SkiaSharp;
using static ScriptGraphicHelper.Tests.TestApp;

namespace ScriptGraphicHelper.Tests;

public class ColorTests
{
    private static readonly SKColor Red = new(255, 0, 0), Blue = new(0, 0, 255);

    [AvaloniaFact]
    public void Click_AddsThePixelsColourAndFocusesGenerate()
    {
        // The image is shown at scale 1, so display point (3.5, 2.5) lies in pixel (3, 2). Pending
        // jobs run first so layout is done before the point is translated.
        var (window, vm) = Open(10, 10, b => b.SetPixel(3, 2, Red));
        Dispatcher.UIThread.RunJobs();
        var at = window.FindControl<Image>("Img")!.TranslatePoint(new Point(3.5, 2.5), window)!.Value;
        // Press and release happen at one spot with no move, so the release picks a colour rather
        // than drawing a range.
        window.MouseDown(at, MouseButton.Left);
        window.MouseUp(at, MouseButton.Left);
        var point = Assert.Single(vm.ColorInfos);
        Assert.Equal((1, new PixelPoint(3, 2), Colors.Red, true), (point.Index, point.Point, point.Color, point.IsChecked));
        Assert.True(window.FindDescendantOfType<LeftPart>()!.FindControl<Button>("Create_btn")!.IsFocused);
    }

    [AvaloniaFact]
    public async Task ListMenu_CopiesDeletesRenumbersResetsAndClears()
    {
        var (window, vm) = Open(10, 10, b => b.SetPixel(1, 1, Red));
        vm.AddColorInfo(0, 0);
        vm.AddColorInfo(1, 1);
        vm.AddColorInfo(2, 2);
        // Selects the second point, (1,1), the painted red pixel.
        vm.CurrentIndex = 1;
        await vm.Point_Copy_Click.ExecuteAsync(null);
        Assert.Equal("1,1", await window.Clipboard!.TryGetTextAsync());
        await vm.Color_Copy_Click.ExecuteAsync(null);
        Assert.Equal("#FF0000", await window.Clipboard!.TryGetTextAsync());
        vm.ColorInfo_SelectItemClear_Click.Execute(null);
        // Deleting the middle point renumbers the rest as 1 and 2.
        Assert.Equal([(1, 0), (2, 2)], vm.ColorInfos.Select(c => (c.Index, c.Point.X)));
        vm.ColorInfos[1].Color = Colors.Black;
        // The remaining second point, (2,2), is unpainted, so reset turns its black back to white.
        vm.ColorInfo_Reset_Click.Execute(null);
        Assert.Equal(Colors.White, vm.ColorInfos[1].Color);
        vm.Key_ColorInfo_Clear.Execute(null);
        Assert.Empty(vm.ColorInfos);
    }

    [AvaloniaFact]
    public void Converters_GiveHexBrushAndAnchorIndex()
    {
        var color = Color.FromRgb(10, 20, 30);
        // 10, 20 and 30 are 0A, 14 and 1E in hex.
        Assert.Equal("#0A141E", new Color2HexConverter().Convert(color, typeof(string), null, null!));
        Assert.Equal(color, ((ISolidColorBrush)new Color2BrushConverter().Convert(color, typeof(IBrush), null, null!)!).Color);
        // R is the third enum value, so its number is 2, and 1 converts back to C.
        Assert.Equal(2, new AnchorConverter().Convert(AnchorType.R, typeof(int), null, null!));
        Assert.Equal(AnchorType.C, new AnchorConverter().ConvertBack(1, typeof(AnchorType), null, null!));
    }

    [AvaloniaFact]
    public void Similarity_MatchesUpToRoundedToleranceAndReadsTheCustomValue()
    {
        var (_, vm) = Open(5, 5, b => b.SetPixel(2, 2, new SKColor(100, 100, 100)));
        vm.AddColorInfo(2, 2);
        vm.FormatSelectedIndex = 1;
        // Index 1 is similarity 0.95, a tolerance of 13: red and blue each off by 13 still match,
        // but red off by 14 does not.
        vm.SimSelectedIndex = 1;
        vm.ColorInfos[0].Color = Color.FromRgb(113, 100, 87);
        vm.Test_Click.Execute(null);
        Assert.Equal("true", vm.TestResult);
        vm.ColorInfos[0].Color = Color.FromRgb(114, 100, 100);
        vm.Test_Click.Execute(null);
        Assert.Equal("false", vm.TestResult);
        // Index 5 reads CustomSim, and the ",0.7" suffix expected below shows it is 0.7, whose
        // wider tolerance accepts the difference of 14.
        vm.SimSelectedIndex = 5;
        vm.Test_Click.Execute(null);
        Assert.Equal("true", vm.TestResult);
        vm.Create_Click.Execute(null);
        Assert.EndsWith(",0.7", vm.CreateStr);
    }

    [AvaloniaFact]
    public void Generate_WritesEachFormatFromTheCheckedPoints()
    {
        var (_, vm) = Open(20, 10, b => { b.SetPixel(2, 3, Red); b.SetPixel(5, 1, Blue); });
        // Point (9,9) is unchecked and left out; the third point gets anchor R while the first
        // keeps the default L.
        vm.AddColorInfo(2, 3);
        vm.AddColorInfo(9, 9);
        vm.AddColorInfo(5, 1);
        vm.ColorInfos[1].IsChecked = false;
        vm.ColorInfos[2].Anchor = AnchorType.R;
        // The unreadable Rect falls back to the whole image, 0,0,19,9, and (5,1) relative to (2,3)
        // is 3|-2.
        vm.Rect = "1,1,x,8";
        string[] expected =
        [
            "0,0,19,9,\"FF0000\",\"3|-2|0000FF\",1.0",
            "\"2|3|FF0000,5|1|0000FF\",1.0",
            "20,10,0,0,19,9,\"L|2|3|FF0000,R|5|1|0000FF\",1.0",
            "20,10,\"L|2|3|FF0000,R|5|1|0000FF\",1.0",
        ];
        for (var i = 0; i < 4; i++)
        {
            vm.FormatSelectedIndex = i;
            vm.Create_Click.Execute(null);
            Assert.Equal(expected[i], vm.CreateStr);
            // IsEditorOn holds only for the first two formats.
            Assert.Equal(i < 2, vm.IsEditorOn);
        }
        vm.Clear_Click.Execute(null);
        Assert.Equal("", vm.CreateStr);
    }

    [AvaloniaFact]
    public void Test_FindsTheFirstFullMatchInTheRange()
    {
        // Red then blue two pixels right: a red at (0,0) has no blue beside it, the pair stands at (4,2).
        var (_, vm) = Open(8, 5, b => { b.SetPixel(0, 0, Red); b.SetPixel(4, 2, Red); b.SetPixel(6, 2, Blue); b.SetPixel(7, 4, Red); });
        vm.AddColorInfo(4, 2);
        vm.AddColorInfo(6, 2);
        // The whole image is searched: (0,0) fails without blue two pixels to its right, so the
        // scan reaches (4,2).
        vm.Test_Click.Execute(null);
        Assert.Equal("4,2", vm.TestResult);
        // Columns 5 to 7 exclude (4,2), and the red at (7,4) would need blue at (9,4), off the
        // image, so nothing matches.
        vm.Rect = "5,0,7,4";
        vm.Test_Click.Execute(null);
        Assert.Equal("-1,-1", vm.TestResult);
        // Format 3 compares only at the picked positions, where the pair stands.
        vm.FormatSelectedIndex = 3;
        vm.Test_Click.Execute(null);
        Assert.Equal("true", vm.TestResult);
    }

    [AvaloniaFact]
    public void TestAndGenerate_SayWhatIsMissing()
    {
        // With no image, both commands ask for one to be loaded; after loading, an unchecked point
        // gives the message asking to pick and check points.
        var (_, vm) = Open();
        vm.Test_Click.Execute(null);
        vm.Create_Click.Execute(null);
        Assert.Equal("请先加载图像", vm.TestResult);
        Assert.Equal("请先加载图像", vm.CreateStr);
        vm.Open("a.png", new MemoryStream(Picture(3, 3).Encode(SKEncodedImageFormat.Png, 100).ToArray()));
        vm.AddColorInfo(1, 1);
        vm.ColorInfos[0].IsChecked = false;
        vm.Test_Click.Execute(null);
        Assert.Equal("请先取点并勾选", vm.TestResult);
    }
}
