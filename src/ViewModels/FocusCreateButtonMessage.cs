namespace ScriptGraphicHelper.ViewModels;

/// <summary>
/// 取色后发出, LeftPart 收到后把焦点移到生成按钮
/// </summary>
public sealed class FocusCreateButtonMessage
{
}
