/*
 * Holds one picked colour point: its 1-based list number, pixel position, colour, whether it takes
 * part in generating and testing, and its anchor side. Every field raises change notifications for
 * bindings.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ScriptGraphicHelper.Models;

/// <summary>
/// 锚点: 左, 中, 右
/// </summary>
public enum AnchorType { L, C, R }

/// <summary>
/// 取色点
/// </summary>
public partial class ColorInfo : ObservableObject
{
    /// <summary>
    /// All anchor values in declaration order (L, C, R), offered to each instance's combo box
    /// through AnchorEnum.
    /// </summary>
    public static readonly AnchorType[] Anchors = Enum.GetValues<AnchorType>();

    [ObservableProperty] private int index;
    [ObservableProperty] private Avalonia.PixelPoint point;
    [ObservableProperty] private Color color;
    [ObservableProperty] private bool isChecked = true;
    [ObservableProperty] private AnchorType anchor;

    public AnchorType[] AnchorEnum => Anchors;

    public ColorInfo(int index, Avalonia.PixelPoint point, Color color)
    {
        Index = index;
        Point = point;
        Color = color;
    }
}
