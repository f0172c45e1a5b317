/*
 * Tests window-handle mode against two PNGs that Desktop writes into a fresh temp folder named by
 * the DM_DESKTOP variable. The tests drive MainWindowViewModel commands and the HwndConfigWindow
 * dialog that they open. Choosing a node and confirming binds it, and later screenshots take that
 * picture. Cancelling leaves the binding unchanged, and reset clears it. Dialog tests check that
 * confirming needs a selected node, that press then release of the aim selects a node, and that
 * each combo box's items match the view model's static mode lists.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using ScriptGraphicHelper.ViewModels;
using ScriptGraphicHelper.Views;
using SkiaSharp;
using static ScriptGraphicHelper.Tests.TestApp;

namespace ScriptGraphicHelper.Tests;

public class ModeTests
{
    /// <summary>The plug-in stand-in's desktop: a.png (6 x 4) and b.png (3 x 2).</summary>
    private static void Desktop()
    {
        // Each call makes a new folder and repoints the variable, so tests do not share files.
        var dir = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllBytes(Path.Combine(dir, "a.png"), Picture(6, 4).Encode(SKEncodedImageFormat.Png, 100).ToArray());
        File.WriteAllBytes(Path.Combine(dir, "b.png"), Picture(3, 2).Encode(SKEncodedImageFormat.Png, 100).ToArray());
        Environment.SetEnvironmentVariable("DM_DESKTOP", dir);
    }

    /// <summary>
    /// The dialog is opened by a command, so queued UI jobs must run before it appears among the
    /// owner's windows. There must be exactly one.
    /// </summary>
    private static HwndConfigWindow Dialog(Window owner)
    {
        Dispatcher.UIThread.RunJobs();
        return Assert.IsType<HwndConfigWindow>(Assert.Single(owner.OwnedWindows));
    }

    [AvaloniaFact]
    public void HandleMode_BindsTheChosenWindow_CapturesIt_AndResets()
    {
        Desktop();
        var (window, vm) = Open();
        // With no window bound, a screenshot opens no tab.
        vm.ScreenShot_Click.Execute(null);
        Assert.Empty(vm.TabItems);

        // Choosing option 0 opens the configuration dialog that Dialog then finds.
        vm.EmulatorSelectedIndex = 0;
        var dialog = Dialog(window);
        var config = (HwndConfigViewModel)dialog.DataContext!;
        // The second node matches b.png, so after confirming the option list holds only "b.png
        // (2)" and index 0.
        config.SelectMoveInfo = config.MCategories[1];
        config.Ok_Tapped.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(["b.png (2)"], vm.EmulatorInfo);
        Assert.Equal(0, vm.EmulatorSelectedIndex);

        vm.ScreenShot_Click.Execute(null);
        // The capture has b.png's size, 3 x 2, which shows it came from the bound entry.
        Assert.Equal((3, 2), (vm.Image!.Width, vm.Image.Height));

        vm.GetList.Execute(null);
        // Closing the reopened dialog without confirming keeps the earlier binding.
        Dialog(window).Close();
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(["b.png (2)"], vm.EmulatorInfo);

        // Reset restores the single default option with no selection, and screenshots stop adding
        // tabs.
        vm.ResetEmulatorOptions_Click.Execute(null);
        Assert.Equal(["句柄"], vm.EmulatorInfo);
        Assert.Equal(-1, vm.EmulatorSelectedIndex);
        vm.ScreenShot_Click.Execute(null);
        Assert.Single(vm.TabItems);
    }

    [AvaloniaFact]
    public void Dialog_StaysOpenWithNoWindow_AndTheAimSelectsTheNodeUnderThePointer()
    {
        Desktop();
        var dialog = new HwndConfigWindow();
        dialog.Show();
        var config = (HwndConfigViewModel)dialog.DataContext!;
        // With no node chosen, confirming leaves the dialog open.
        config.Ok_Tapped.Execute(null);
        Assert.True(dialog.IsVisible);

        // Pressing then releasing the aim selects the first node in both the view model and the
        // tree view.
        config.NodeSelect.Execute(null);
        config.NodeDeselect.Execute(null);
        Assert.Equal("1", config.HwndName);
        Assert.Same(config.MCategories[0], config.SelectMoveInfo);
        Assert.Same(config.MCategories[0], dialog.FindControl<TreeView>("HwndInfos")!.SelectedItem);
    }

    [AvaloniaFact]
    public void Dialog_ModeIndicesMapToTheValuesItsCombosList()
    {
        var dialog = new HwndConfigWindow();
        dialog.Show();
        // Combos are taken in visual order. Each item's content text must match the static list at
        // the same position, and bind modes are compared through ToString.
        var combos = dialog.GetVisualDescendants().OfType<ComboBox>()
            .Select(c => c.Items.Cast<ComboBoxItem>().Select(i => i.Content!.ToString()).ToArray()).ToArray();
        Assert.Equal(HwndConfigViewModel.GraphicModes, combos[0]);
        Assert.Equal(HwndConfigViewModel.PublicModes, combos[1]);
        Assert.Equal(HwndConfigViewModel.BindModes.Select(m => m.ToString()), combos[2]);
    }
}
