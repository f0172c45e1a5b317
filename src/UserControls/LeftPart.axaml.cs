/*
 * Moves keyboard focus to the create button each time a FocusCreateButtonMessage arrives through
 * the default weak messenger.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

using CommunityToolkit.Mvvm.Messaging;
using ScriptGraphicHelper.ViewModels;

namespace ScriptGraphicHelper.UserControls;

public partial class LeftPart : UserControl
{

    /// <summary>
    /// 构造函数
    /// </summary>
    public LeftPart()
    {
        // Runs before registering so Create_btn is loaded when the handler fires.
        InitializeComponent();
        WeakReferenceMessenger.Default.Register<FocusCreateButtonMessage>(this, (_, _) =>
        {
            Create_btn.Focus();
        });

    }



}
