namespace ScriptGraphicHelper.Views
{
    public partial class HwndConfigWindow : Avalonia.Controls.Window
    {
        public HwndConfigWindow()
        {
            InitializeComponent(true);
            this.WindowStartupLocation = global::Avalonia.Controls.WindowStartupLocation.CenterScreen;
            global::Avalonia.Controls.ControlExtensions.FindControl<global::Avalonia.Controls.TreeView>((global::Avalonia.Controls.Control)this, "HwndInfos");
            // The view model receives this window; the compiled bindings in the XAML expect an
            // HwndConfigViewModel here.
            this.DataContext = (object)(new global::ScriptGraphicHelper.ViewModels.HwndConfigViewModel(this));
        }
    }
}
