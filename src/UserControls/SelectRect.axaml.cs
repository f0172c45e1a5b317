namespace ScriptGraphicHelper.UserControls
{
    /// <summary>
    /// 选择框控件（覆盖层）
    /// </summary>
    public partial class SelectRect : global::Avalonia.Controls.UserControl
    {
        public SelectRect()
        {
            // Loads the XAML tree; without it the outlined rectangle never exists.
            InitializeComponent();
        }
    }
}
