namespace ScriptGraphicHelper.Utils.ViewModel;

/// <summary>
/// 触发时执行 Command 的行为动作
/// </summary>
public class InvokeCommandAction : Avalonia.Xaml.Interactions.Core.InvokeCommandAction
{
}
