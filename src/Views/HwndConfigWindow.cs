using ScriptGraphicHelper.ViewModels;

namespace ScriptGraphicHelper.Views
{
    public partial class HwndConfigWindow : Window
    {
        public HwndConfigWindow()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Bindings resolve against an HwndConfigViewModel, which is handed this window
            // instance when it is constructed.
            DataContext = new HwndConfigViewModel(this);
        }
    }
}
