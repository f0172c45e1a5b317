/*
 * Loads the application's XAML and, when run under a classic desktop lifetime, creates the main
 * window before the base completion step runs.
 */
using Avalonia;
using Avalonia.Markup.Xaml;
using ScriptGraphicHelper.Views;

namespace ScriptGraphicHelper;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        // Other lifetimes get no main window here.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow();
        }
        base.OnFrameworkInitializationCompleted();
    }
}
