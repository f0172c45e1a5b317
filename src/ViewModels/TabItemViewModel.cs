/*
 * Holds one tab's header, width and bitmap, plus the command that closes it. Image is a plain
 * property, so replacing it raises no notification and the owner must refresh the display itself.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using SkiaSharp;

namespace ScriptGraphicHelper.ViewModels;

/// <summary>
/// 标题栏的一个标签页, 存放一张图像
/// </summary>
public partial class TabItemViewModel : ObservableObject
{
    [ObservableProperty] private string header;
    [ObservableProperty] private double width = 150;

    /// <summary>
    /// 关闭本标签页
    /// </summary>
    public ICommand Command { get; }

    public SKBitmap Image { get; set; }

    public TabItemViewModel(string header, SKBitmap image, ICommand command)
    {
        this.header = header;
        Image = image;
        Command = command;
    }
}
