/*
 * Connects the main window's image area to the view model. Pressing and dragging draws a selection
 * box and writes Rect in image pixels, while a short click picks a colour. The box is also redrawn
 * whenever Rect, the scale factor or the displayed image changes, so typed ranges and zoom stay in
 * step with it.
 */
using Avalonia;
using Avalonia.Input;
using ScriptGraphicHelper.ViewModels;

namespace ScriptGraphicHelper.Views;

public partial class MainWindow : Window
{
    private Point? start;
    private bool dragging;

    public MainWindow()
    {
        InitializeComponent();
        DataContext = new MainWindowViewModel(this);
        ViewModel.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is nameof(ViewModel.Rect) or nameof(ViewModel.ScaleFactor) or nameof(ViewModel.Img))
            {
                ShowRect();
            }
        };
    }

    private MainWindowViewModel ViewModel => (MainWindowViewModel)DataContext!;

    /// <summary>
    /// 选择框跟随 Rect (图像像素) 与缩放系数
    /// </summary>
    private void ShowRect()
    {
        // Maps the image-pixel rect to display units: pixels 2 to 5 at scale 2 span 4 to 12,
        // because ParseRect's right edge is already exclusive.
        var r = ViewModel.ParseRect();
        var s = ViewModel.ScaleFactor;
        SelectBox.IsSelectVisible = r is not null;
        if (r is { } v)
        {
            Frame(new Point(v.Left * s, v.Top * s), new Point(v.Right * s, v.Bottom * s));
        }
    }

    private void Frame(Point p, Point q)
    {
        SelectBox.SelectMargin = new Thickness(Math.Min(p.X, q.X), Math.Min(p.Y, q.Y), 0, 0);
        SelectBox.SelectWidth = Math.Abs(q.X - p.X);
        SelectBox.SelectHeight = Math.Abs(q.Y - p.Y);
    }

    private void Img_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (e.GetCurrentPoint(Img).Properties.IsLeftButtonPressed)
        {
            start = e.GetPosition(Img);
            dragging = false;
        }
    }

    private void Img_PointerMoved(object? sender, PointerEventArgs e)
    {
        if (start is not { } p)
        {
            return;
        }
        var q = e.GetPosition(Img);
        // A move becomes a drag once the Manhattan distance from the press exceeds 4 units; after
        // that, every move redraws the box.
        if (dragging || Math.Abs(q.X - p.X) + Math.Abs(q.Y - p.Y) > 4)
        {
            dragging = true;
            Frame(p, q);
            SelectBox.IsSelectVisible = true;
        }
    }

    /// <summary>
    /// 拖动: 写入框选范围; 单击: 取色. 都换算为图像像素
    /// </summary>
    private void Img_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (start is not { } p || ViewModel.Img is not { } img)
        {
            return;
        }
        // Clearing start ends the gesture, so later moves without a new press do nothing.
        start = null;
        var q = e.GetPosition(Img);
        // Divides the display position by the scale, truncates and clamps it into the image: 7.9
        // at scale 2 gives pixel 3, and a drag past the edge stops at the last pixel.
        int X(double v) => Math.Clamp((int)(v / ViewModel.ScaleFactor), 0, img.PixelSize.Width - 1);
        int Y(double v) => Math.Clamp((int)(v / ViewModel.ScaleFactor), 0, img.PixelSize.Height - 1);
        if (dragging)
        {
            // Corners are ordered with min and max, so dragging up-left gives the same Rect as
            // dragging down-right.
            ViewModel.Rect = $"{X(Math.Min(p.X, q.X))},{Y(Math.Min(p.Y, q.Y))},{X(Math.Max(p.X, q.X))},{Y(Math.Max(p.Y, q.Y))}";
            ShowRect();
        }
        else
        {
            ViewModel.AddColorInfo(X(q.X), Y(q.Y));
        }
    }
}
