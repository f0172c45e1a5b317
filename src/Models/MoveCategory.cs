/*
 * Builds one node of a window tree: the handle, a label joining title, class name and handle with
 * bars, and the node's child nodes.
 */
namespace ScriptGraphicHelper.Models;

/// <summary>
/// 句柄树的节点: 窗口标题, 类名与句柄, 及其子窗口
/// </summary>
public class MoveCategory
{
    public int Hwnd { get; }
    public string CateGoryName { get; }
    public ObservableCollection<MoveCategory> ChildInfos { get; }

    public MoveCategory(int hwnd, string title, string className, ObservableCollection<MoveCategory> childInfos)
    {
        Hwnd = hwnd;
        CateGoryName = $"{title} | {className} | {hwnd}";
        ChildInfos = childInfos;
    }
}
