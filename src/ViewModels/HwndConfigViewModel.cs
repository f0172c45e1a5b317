/*
 * Lets the user pick a window, either from a tree of window handles or by releasing a crosshair
 * over a window, and choose display, public and bind modes. The whole tree is built recursively in
 * the constructor. Picking a node or releasing the crosshair fills HwndName. Confirming parses
 * that text, binds through the shared Dm object and closes the dialog with the handle as its
 * result. The three mode properties are positions in the static mode arrays.
 */
using Avalonia.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using dm;
using ScriptGraphicHelper.Models;

namespace ScriptGraphicHelper.ViewModels;

/// <summary>
/// 句柄配置: 选择窗口与绑定模式, 确认后绑定并以句柄关闭对话框
/// </summary>
public partial class HwndConfigViewModel : ObservableObject
{
    /// <summary>
    /// 绑定窗口的插件, 整个程序共用一个
    /// </summary>
    public static readonly dmsoft Dm = new();

    // The values the XAML's combo boxes list, in their order.
    public static readonly string[] GraphicModes = ["normal", "gdi", "gdi2", "dx2", "dx3", "dx.graphic.2d", "dx.graphic.2d.2", "dx.graphic.3d", "dx.graphic.3d.8", "dx.graphic.opengl", "dx.graphic.opengl.esv2", "dx.graphic.3d.10plus"];
    public static readonly string[] PublicModes = ["normal", "dx.public.active.api", "dx.public.active.message", "dx.public.hide.dll", "dx.public.graphic.protect", "dx.public.anti.api", "dx.public.prevent.block", "dx.public.inject.super"];
    /// <summary>
    /// The bind mode combo index picks the number passed as BindWindowEx's last argument, so index
    /// 2 sends 101.
    /// </summary>
    public static readonly int[] BindModes = [0, 2, 101, 103, 11, 13];

    private readonly Window window;

    [ObservableProperty] private ObservableCollection<MoveCategory> mCategories;
    [ObservableProperty] private MoveCategory? selectMoveInfo;
    [ObservableProperty] private string hwndName = "";
    [ObservableProperty] private int graphicMode;
    [ObservableProperty] private int publicMode;
    [ObservableProperty] private int bindMode;

    public HwndConfigViewModel(Window window)
    {
        this.window = window;
        mCategories = Tree(0);
    }

    /// <summary>
    /// Works depth-first. Each handle in the comma-separated enumeration becomes a node whose
    /// children are enumerated the same way, and an empty result gives an empty collection, which
    /// ends the recursion.
    /// </summary>
    private static ObservableCollection<MoveCategory> Tree(int parent) => new(
        Dm.EnumWindow(parent, "", "", 0).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse)
            .Select(hwnd => new MoveCategory(hwnd, Dm.GetWindowTitle(hwnd), Dm.GetWindowClass(hwnd), Tree(hwnd))));

    /// <summary>
    /// Searches the tree depth-first in list order and returns the first node with that handle, or
    /// null when none matches.
    /// </summary>
    private static MoveCategory? Find(IEnumerable<MoveCategory> nodes, int hwnd)
        => nodes.Select(n => n.Hwnd == hwnd ? n : Find(n.ChildInfos, hwnd)).FirstOrDefault(n => n is not null);

    partial void OnSelectMoveInfoChanged(MoveCategory? value)
    {
        if (value is not null)
        {
            HwndName = value.Hwnd.ToString();
        }
    }

    /// <summary>
    /// 按下准星: 开始选择窗口
    /// </summary>
    public RelayCommand NodeSelect => field ??= new(() => window.Cursor = new Cursor(StandardCursorType.Cross));

    /// <summary>
    /// 松开准星: 选中指针下的窗口
    /// </summary>
    public RelayCommand NodeDeselect => field ??= new(() =>
    {
        window.Cursor = Cursor.Default;
        var hwnd = Dm.GetMousePointWindow();
        // Zero means no window was found, so the current selection and text are kept.
        if (hwnd != 0)
        {
            SelectMoveInfo = Find(MCategories, hwnd);
            HwndName = hwnd.ToString();
        }
    });

    public RelayCommand Ok_Tapped => field ??= new(() =>
    {
        // A non-numeric HwndName, or a bind returning anything but 1, leaves the dialog open.
        if (int.TryParse(HwndName, out var hwnd)
            && Dm.BindWindowEx(hwnd, GraphicModes[GraphicMode], "normal", "normal", PublicModes[PublicMode], BindModes[BindMode]) == 1)
        {
            window.Close(hwnd);
        }
    });
}
