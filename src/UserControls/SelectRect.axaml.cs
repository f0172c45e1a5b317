/*
 * Avalonia overlay control that stores a selection rectangle's state in four styled properties:
 * width, height, margin and a visibility flag. The control is its own data context, so its markup
 * reads these properties through bindings. Setting any of them through the wrappers below raises
 * the change notifications those bindings follow.
 */
namespace ScriptGraphicHelper.UserControls
{
    /// <summary>
    /// 选择框控件（覆盖层）
    /// </summary>
    public partial class SelectRect : UserControl
    {
        /// <summary>
        /// No default value is passed, so each registration starts at its type's default: 0 for
        /// both sizes, an all-zero Thickness, and false, which leaves the rectangle hidden.
        /// </summary>
        public static readonly Avalonia.StyledProperty<double> SelectWidthProperty =
            Avalonia.AvaloniaProperty.Register<SelectRect, double>(nameof(SelectWidth));
        public static readonly Avalonia.StyledProperty<double> SelectHeightProperty =
            Avalonia.AvaloniaProperty.Register<SelectRect, double>(nameof(SelectHeight));
        public static readonly Avalonia.StyledProperty<Avalonia.Thickness> SelectMarginProperty =
            Avalonia.AvaloniaProperty.Register<SelectRect, Avalonia.Thickness>(nameof(SelectMargin));
        public static readonly Avalonia.StyledProperty<bool> IsSelectVisibleProperty =
            Avalonia.AvaloniaProperty.Register<SelectRect, bool>(nameof(IsSelectVisible));

        public SelectRect()
        {
            InitializeComponent();
            // The XAML binds to this control's own properties (x:DataType="local:SelectRect").
            DataContext = this;
        }

        /// <summary>
        /// Each wrapper goes through GetValue and SetValue, so styles and bindings see the change.
        /// </summary>
        public double SelectWidth { get => GetValue(SelectWidthProperty); set => SetValue(SelectWidthProperty, value); }
        public double SelectHeight { get => GetValue(SelectHeightProperty); set => SetValue(SelectHeightProperty, value); }
        public Avalonia.Thickness SelectMargin { get => GetValue(SelectMarginProperty); set => SetValue(SelectMarginProperty, value); }
        public bool IsSelectVisible { get => GetValue(IsSelectVisibleProperty); set => SetValue(IsSelectVisibleProperty, value); }
    }
}
