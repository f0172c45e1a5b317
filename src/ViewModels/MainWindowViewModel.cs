/*
 * Drives the main window. Images are kept as SkiaSharp bitmaps, one per tab, and the selected
 * tab's bitmap is re-encoded as PNG into an Avalonia Bitmap for display. Picked points in
 * ColorInfos, the Rect text and the similarity and format choices feed two outputs: Create writes
 * a colour-search string, and Test runs the same points against the image. A window handle chosen
 * through the handle dialog lets ScreenShot capture that window's client area into a new tab.
 */
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;
using Avalonia;
using Avalonia.Input.Platform;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ScriptGraphicHelper.Models;
using ScriptGraphicHelper.Tools.Converters;
using ScriptGraphicHelper.Views;
using SkiaSharp;
using static ScriptGraphicHelper.ViewModels.HwndConfigViewModel;

namespace ScriptGraphicHelper.ViewModels;

public partial class MainWindowViewModel : ObservableObject
{
    /// <summary>
    /// Similarity for combo indices 0 to 4; any higher index reads CustomSim from settings.json
    /// instead.
    /// </summary>
    private static readonly double[] Sims = [1.0, 0.95, 0.9, 0.85, 0.8];
    /// <summary>
    /// The only emulator item shown while no window is bound.
    /// </summary>
    private const string HandleMode = "句柄";

    private readonly Window window;
    /// <summary>
    /// Handle of the bound window. Zero means none, which blocks screenshots and makes selecting
    /// the handle item open the dialog.
    /// </summary>
    private int hwnd;
    /// <summary>
    /// Set while the handle dialog is open, so a further selection change cannot open a second one.
    /// </summary>
    private bool choosing;

    [ObservableProperty] private ObservableCollection<TabItemViewModel> tabItems = new();
    [ObservableProperty] private int tabControlSelectedIndex = -1;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ImgWidth), nameof(ImgHeight))] private Bitmap? img;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ImgWidth), nameof(ImgHeight))] private double scaleFactor = 1.0;
    [ObservableProperty] private string rect = "";
    [ObservableProperty] private ObservableCollection<ColorInfo> colorInfos = new();
    [ObservableProperty] private int currentIndex = -1;
    [ObservableProperty] private int simSelectedIndex;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsEditorOn))] private int formatSelectedIndex;
    [ObservableProperty] private string testResult = "";
    [ObservableProperty] private string createStr = "";
    [ObservableProperty] private ObservableCollection<string> emulatorInfo = [HandleMode];
    [ObservableProperty] private int emulatorSelectedIndex = -1;

    public MainWindowViewModel(Window window)
    {
        this.window = window;
    }

    public string[] FormatItems { get; } = ["多点找色", "多点比色", "锚点找色", "锚点比色"];

    /// <summary>
    /// 锚点格式用带锚点列的表格, 其余用编辑表格
    /// </summary>
    public bool IsEditorOn => FormatSelectedIndex < 2;

    /// <summary>
    /// Display size in layout units: a 200-pixel-wide image at scale 1.4 is 280 wide, and with no
    /// image both sizes are 0.
    /// </summary>
    public double ImgWidth => (Img?.PixelSize.Width ?? 0) * ScaleFactor;
    public double ImgHeight => (Img?.PixelSize.Height ?? 0) * ScaleFactor;

    /// <summary>
    /// Null when the index is -1 or outside the tab list.
    /// </summary>
    private TabItemViewModel? Tab => TabItems.ElementAtOrDefault(TabControlSelectedIndex);

    /// <summary>
    /// 当前标签页的图像
    /// </summary>
    public SKBitmap? Image => Tab?.Image;

    /// <summary>
    /// The settings file is read on every access; a missing file or missing CustomSim key throws.
    /// </summary>
    private double Sim => SimSelectedIndex < Sims.Length
        ? Sims[SimSelectedIndex]
        : JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json")))!["CustomSim"]!.GetValue<double>();

    partial void OnTabControlSelectedIndexChanged(int value) => Show();

    /// <summary>
    /// Encodes at quality 100 and decodes into an Avalonia Bitmap, and with no current image the
    /// display is cleared. A tab's Image raises no change notification, so this must be called
    /// after replacing it.
    /// </summary>
    private void Show()
    {
        using var data = Image?.Encode(SKEncodedImageFormat.Png, 100);
        Img = data is null ? null : new Bitmap(data.AsStream());
    }

    /// <summary>
    /// 选中第 index 页并显示; 序号不变时 (页已换) 也重新显示
    /// </summary>
    private void Select(int index)
    {
        // Assigning an unchanged index raises no notification, so Show is called directly; this is
        // needed when closing a tab shifts another tab into the selected slot.
        if (TabControlSelectedIndex == index)
        {
            Show();
        }
        else
        {
            TabControlSelectedIndex = index;
        }
    }

    private void AddTab(string header, SKBitmap image)
    {
        // Declared before construction so the close command's lambda can capture the tab it
        // belongs to.
        TabItemViewModel? tab = null;
        tab = new TabItemViewModel(header, image, new RelayCommand(() => CloseTab(tab!)));
        TabItems.Add(tab);
        Select(TabItems.Count - 1);
    }

    private void CloseTab(TabItemViewModel tab)
    {
        // If an earlier tab closes, the same tab stays selected; otherwise the index is kept,
        // clamped to the new last tab. With tab 2 of 4 selected, closing tab 0 selects 1, and
        // closing tab 2 or 3 selects 2. Closing the only tab gives -1.
        var index = TabItems.IndexOf(tab);
        var selected = TabControlSelectedIndex;
        TabItems.RemoveAt(index);
        Select(index < selected ? selected - 1 : Math.Min(selected, TabItems.Count - 1));
    }

    /// <summary>
    /// 把图像流作为新标签页打开
    /// </summary>
    public void Open(string name, Stream stream) => AddTab(name, SKBitmap.Decode(stream));

    /// <summary>
    /// 当前图像以 PNG 写入流
    /// </summary>
    public void Save(Stream stream) => Image?.Encode(stream, SKEncodedImageFormat.Png, 100);

    public AsyncRelayCommand Load_Click => field ??= new(async () =>
    {
        var files = await window.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "加载图像",
            FileTypeFilter = [new FilePickerFileType("图像") { Patterns = ["*.png", "*.jpg", "*.jpeg", "*.bmp"] }]
        });
        // Each chosen file becomes its own tab, in picker order, and the last one ends up
        // selected.
        foreach (var file in files)
        {
            await using var stream = await file.OpenReadAsync();
            Open(file.Name, stream);
        }
    });

    public AsyncRelayCommand Save_Click => field ??= new(async () =>
    {
        if (Image is null)
        {
            return;
        }
        var file = await window.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "保存图像",
            DefaultExtension = "png",
            SuggestedFileName = Path.ChangeExtension(Tab!.Header, "png"),
            FileTypeChoices = [FilePickerFileTypes.ImagePng]
        });
        if (file is not null)
        {
            await using var stream = await file.OpenWriteAsync();
            Save(stream);
        }
    });

    /// <summary>
    /// 顺时针旋转 90 度
    /// </summary>
    public RelayCommand TurnRight_Click => field ??= new(() =>
    {
        if (Image is not { } src)
        {
            return;
        }
        // Width and height swap. Shifting right by the source height and then rotating puts the
        // source's top-left at the destination's top-right, so a 4x2 source gives a 2x4 result.
        var dst = new SKBitmap(src.Height, src.Width);
        using (var canvas = new SKCanvas(dst))
        {
            canvas.Translate(src.Height, 0);
            canvas.RotateDegrees(90);
            canvas.DrawBitmap(src, 0, 0);
        }
        // Show must follow, because replacing the tab's Image raises no notification.
        Tab!.Image = dst;
        Show();
    });

    /// <summary>
    /// 框选范围 x1,y1,x2,y2 (含 x2,y2) 与当前图像相交的部分; 没有图像或读不出时为 null
    /// </summary>
    public SKRectI? ParseRect()
    {
        // Any part that does not parse as an integer becomes null, so "1,1,x,8" is rejected as a
        // whole. The ends are inclusive, hence the +1: "0,0,9,9" gives a 10 by 10 rect. A range
        // wholly outside the image intersects to empty and returns null.
        var v = Rect.Split(',').Select(s => int.TryParse(s, out var n) ? n : (int?)null).ToArray();
        if (Image is not { } img || v.Length != 4 || v.Any(n => n is null))
        {
            return null;
        }
        var r = SKRectI.Intersect(new SKRectI(v[0]!.Value, v[1]!.Value, v[2]!.Value + 1, v[3]!.Value + 1), new SKRectI(0, 0, img.Width, img.Height));
        return r.IsEmpty ? null : r;
    }

    /// <summary>
    /// 找色范围: 框选范围, 读不出时为整张图像
    /// </summary>
    private SKRectI Range(SKBitmap img) => ParseRect() ?? new SKRectI(0, 0, img.Width, img.Height);

    public RelayCommand CutImg_Click => field ??= new(() =>
    {
        if (ParseRect() is not { } r)
        {
            return;
        }
        // ExtractSubset makes part share the source's pixels, so a copy is taken before part is
        // disposed. The new tab's name carries the top-left corner, as in shot_3_4.png.
        using var part = new SKBitmap();
        Image!.ExtractSubset(part, r);
        AddTab($"{Path.GetFileNameWithoutExtension(Tab!.Header)}_{r.Left}_{r.Top}.png", part.Copy());
    });

    public AsyncRelayCommand Rect_Copy_Click => field ??= new(() => Copy(Rect));

    public RelayCommand Rect_Clear_Click => field ??= new(() => Rect = "");

    /// <summary>
    /// Does nothing when the window has no clipboard.
    /// </summary>
    private async Task Copy(string text)
    {
        if (window.Clipboard is { } clipboard)
        {
            await clipboard.SetTextAsync(text);
        }
    }

    private static Color ToColor(SKColor c) => Color.FromRgb(c.Red, c.Green, c.Blue);

    /// <summary>
    /// 取色: 在图像像素 (x, y) 处加一个点, 然后让生成按钮获得焦点
    /// </summary>
    public void AddColorInfo(int x, int y)
    {
        // Points outside the image are ignored. Numbering by count plus one stays 1-based and
        // contiguous because deletions renumber.
        if (Image is not { } img || x < 0 || y < 0 || x >= img.Width || y >= img.Height)
        {
            return;
        }
        ColorInfos.Add(new ColorInfo(ColorInfos.Count + 1, new PixelPoint(x, y), ToColor(img.GetPixel(x, y))));
        WeakReferenceMessenger.Default.Send(new FocusCreateButtonMessage());
    }

    /// <summary>
    /// Null when CurrentIndex is -1 or past the list end, so the copy and delete commands then do
    /// nothing.
    /// </summary>
    private ColorInfo? Current => ColorInfos.ElementAtOrDefault(CurrentIndex);

    public AsyncRelayCommand Point_Copy_Click => field ??= new(() => Current is { } c ? Copy($"{c.Point.X},{c.Point.Y}") : Task.CompletedTask);

    public AsyncRelayCommand Color_Copy_Click => field ??= new(() => Current is { } c ? Copy($"#{Color2HexConverter.Hex(c.Color)}") : Task.CompletedTask);

    /// <summary>
    /// 按坐标从当前图像重新读取每个点的颜色
    /// </summary>
    public RelayCommand ColorInfo_Reset_Click => field ??= new(() =>
    {
        if (Image is not { } img)
        {
            return;
        }
        // Points lying beyond the current image, for example after switching to a smaller tab,
        // keep their old colour.
        foreach (var c in ColorInfos.Where(c => c.Point.X < img.Width && c.Point.Y < img.Height))
        {
            c.Color = ToColor(img.GetPixel(c.Point.X, c.Point.Y));
        }
    });

    public RelayCommand ColorInfo_SelectItemClear_Click => field ??= new(() =>
    {
        if (Current is not { } current)
        {
            return;
        }
        ColorInfos.Remove(current);
        // Keeps each Index equal to its position plus one, which AddColorInfo's numbering relies
        // on.
        for (var i = 0; i < ColorInfos.Count; i++)
        {
            ColorInfos[i].Index = i + 1;
        }
    });

    public RelayCommand Key_ColorInfo_Clear => field ??= new(() => ColorInfos.Clear());

    /// <summary>
    /// 勾选的点; 没有图像或没有勾选的点时返回说明
    /// </summary>
    private string? CheckInput(out List<ColorInfo> points)
    {
        // Keeps only checked points, in list order; the first is the reference point for offsets
        // in Create and Test.
        points = ColorInfos.Where(c => c.IsChecked).ToList();
        return Image is null ? "请先加载图像" : points.Count == 0 ? "请先取点并勾选" : null;
    }

    public RelayCommand Create_Click => field ??= new(() => CreateStr = Create());

    private string Create()
    {
        if (CheckInput(out var points) is { } error)
        {
            return error;
        }
        var img = Image!;
        var r = Range(img);
        // Right and Bottom are exclusive, so 1 is subtracted to get inclusive bounds: a whole
        // 20x10 image gives 0,0,19,9.
        var range = $"{r.Left},{r.Top},{r.Right - 1},{r.Bottom - 1}";
        var size = $"{img.Width},{img.Height}";
        // Writes one or two decimals with a dot in every culture: 1.0 gives "1.0", 0.95 gives
        // "0.95" and 0.7 gives "0.7".
        var sim = Sim.ToString("0.0#", CultureInfo.InvariantCulture);
        var first = points[0];
        var anchors = string.Join(",", points.Select(c => $"{c.Anchor}|{c.Point.X}|{c.Point.Y}|{Color2HexConverter.Hex(c.Color)}"));
        // Format 0 writes the range, the first colour, then each later point's offset from the
        // first; (5,1) after (2,3) gives 3|-2. Format 1 writes absolute x|y|hex entries. Format 2
        // puts image size and range before the anchor entries, and format 3 puts only the size.
        return FormatSelectedIndex switch
        {
            0 => $"{range},\"{Color2HexConverter.Hex(first.Color)}\",\"{string.Join(",", points.Skip(1).Select(c => $"{c.Point.X - first.Point.X}|{c.Point.Y - first.Point.Y}|{Color2HexConverter.Hex(c.Color)}"))}\",{sim}",
            1 => $"\"{string.Join(",", points.Select(c => $"{c.Point.X}|{c.Point.Y}|{Color2HexConverter.Hex(c.Color)}"))}\",{sim}",
            2 => $"{size},{range},\"{anchors}\",{sim}",
            _ => $"{size},\"{anchors}\",{sim}",
        };
    }

    public RelayCommand Clear_Click => field ??= new(() => CreateStr = "");

    public AsyncRelayCommand CreateStr_Copy_Click => field ??= new(() => Copy(CreateStr));

    public RelayCommand Test_Click => field ??= new(() => TestResult = Test());

    /// <summary>
    /// 比色: 每个点在原位都相符; 找色: 在范围内逐行找第一个使每个点都相符的位置
    /// </summary>
    private string Test()
    {
        if (CheckInput(out var points) is { } error)
        {
            return error;
        }
        var img = Image!;
        var pixels = img.Pixels;
        // Per-channel tolerance comes from similarity: 0.95 gives round(12.75) = 13, so each
        // channel may differ by up to 13, while 1.0 demands exact equality.
        var tolerance = (int)Math.Round(255 * (1 - Sim));
        var first = points[0].Point;
        // Places the first point on (x, y) and each other point at its offset from the first; any
        // point falling off the image fails the match. Pixels are read row-major as y times width
        // plus x.
        bool MatchAt(int x, int y) => points.All(c =>
        {
            int px = x + c.Point.X - first.X, py = y + c.Point.Y - first.Y;
            if (px < 0 || py < 0 || px >= img.Width || py >= img.Height)
            {
                return false;
            }
            var p = pixels[py * img.Width + px];
            return Math.Abs(p.Red - c.Color.R) <= tolerance && Math.Abs(p.Green - c.Color.G) <= tolerance && Math.Abs(p.Blue - c.Color.B) <= tolerance;
        });
        // The odd formats are comparisons, so only the points' own positions are checked.
        if (FormatSelectedIndex % 2 == 1)
        {
            return MatchAt(first.X, first.Y) ? "true" : "false";
        }
        var r = Range(img);
        // Scans rows top to bottom and left to right, returning the first position where every
        // point matches. The range limits only where the first point may sit; the other points may
        // fall outside it.
        for (var y = r.Top; y < r.Bottom; y++)
        {
            for (var x = r.Left; x < r.Right; x++)
            {
                if (MatchAt(x, y))
                {
                    return $"{x},{y}";
                }
            }
        }
        return "-1,-1";
    }

    partial void OnEmulatorSelectedIndexChanged(int value)
    {
        // Selecting the handle item with nothing bound opens the dialog; once a window is bound,
        // this handler opens nothing.
        if (value == 0 && hwnd == 0)
        {
            _ = ChooseHandle();
        }
    }

    /// <summary>
    /// 句柄模式: 打开句柄配置对话框, 确认后列出绑定的窗口
    /// </summary>
    private async Task ChooseHandle()
    {
        if (choosing)
        {
            return;
        }
        choosing = true;
        // The result is the handle the dialog closed with, or 0 when it was closed any other way.
        var result = await new HwndConfigWindow().ShowDialog<int>(window);
        choosing = false;
        if (result != 0)
        {
            hwnd = result;
            // hwnd is set first, so resetting the selection to 0 cannot make the change handler
            // reopen the dialog.
            EmulatorInfo = [$"{Dm.GetWindowTitle(hwnd)} ({hwnd})"];
            EmulatorSelectedIndex = 0;
        }
        else if (hwnd == 0)
        {
            // Cancelled with nothing bound: the selection is cleared, so choosing the item again
            // fires a change and reopens the dialog.
            EmulatorSelectedIndex = -1;
        }
    }

    /// <summary>
    /// Reopens the dialog only while an emulator item is selected.
    /// </summary>
    public AsyncRelayCommand GetList => field ??= new(() => EmulatorSelectedIndex >= 0 ? ChooseHandle() : Task.CompletedTask);

    public RelayCommand ResetEmulatorOptions_Click => field ??= new(() =>
    {
        // Unbinds and restores the starting state, so the next selection of the handle item opens
        // the dialog again.
        Dm.UnBindWindow();
        hwnd = 0;
        EmulatorInfo = [HandleMode];
        EmulatorSelectedIndex = -1;
    });

    /// <summary>
    /// 截取绑定窗口的客户区, 作为新标签页打开
    /// </summary>
    public RelayCommand ScreenShot_Click => field ??= new(() =>
    {
        if (hwnd == 0 || Dm.GetClientSize(hwnd, out var width, out var height) != 1)
        {
            return;
        }
        // Captures to a temporary PNG named by time of day, then decodes it into a new tab. A
        // failed size query or capture adds nothing.
        var file = Path.Combine(Path.GetTempPath(), $"screenshot_{DateTime.Now:HHmmss}.png");
        if (Dm.CapturePng(0, 0, width, height, file) == 1)
        {
            AddTab(Path.GetFileName(file), SKBitmap.Decode(file));
        }
    });
}
