/*
 * Provides binding converters. A scale factor maps to and from its position in a fixed table of
 * thirteen factors. A colour becomes an uppercase hex string or a solid brush. An anchor maps to
 * and from its enum number. When converting back, a negative index returns DoNothing, so the bound
 * source is left unchanged. The two colour converters cannot convert back.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using ScriptGraphicHelper.Models;

namespace ScriptGraphicHelper.Tools.Converters;

/// <summary>
/// 缩放系数 (double) &lt;-&gt; 下拉框序号 0..12
/// </summary>
public class ScaleFactorConverter : IValueConverter
{
    public static readonly double[] Factors = [0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1.0, 1.2, 1.4, 1.6, 1.8, 2.0];

    /// <summary>
    /// Matching is on exact doubles: 1.1 is not in the table, so it gives -1 and the combo box
    /// shows no selection.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => Array.IndexOf(Factors, (double)value!);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is int i && i >= 0 ? Factors[i] : Avalonia.Data.BindingOperations.DoNothing;
}

/// <summary>
/// 颜色 -&gt; #RRGGBB
/// </summary>
public class Color2HexConverter : IValueConverter
{
    /// <summary>
    /// Gives two uppercase hex digits per channel and drops alpha, so the colour (10, 20, 30) gives
    /// 0A141E.
    /// </summary>
    public static string Hex(Color c) => $"{c.R:X2}{c.G:X2}{c.B:X2}";

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is Color c ? $"#{Hex(c)}" : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

/// <summary>
/// 颜色 -&gt; 画刷
/// </summary>
public class Color2BrushConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is Color c ? new SolidColorBrush(c) : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

/// <summary>
/// 锚点 &lt;-&gt; 下拉框序号
/// </summary>
public class AnchorConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is AnchorType a ? (int)a : -1;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is int i && i >= 0 ? (AnchorType)i : Avalonia.Data.BindingOperations.DoNothing;
}
