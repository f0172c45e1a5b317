/*
 * Declares the project's global usings and a user control whose data grid selects whichever row
 * the pointer moves onto, hooking each row only once.
 */
global using Avalonia.Controls;
global using Avalonia.Controls.ApplicationLifetimes;
global using Avalonia.Controls.Documents;
global using Avalonia.Controls.Notifications;
global using Avalonia.Media;
global using Avalonia.Media.Immutable;
global using Avalonia.Threading;
global using System;
global using System.Collections.Generic;
global using System.Collections.ObjectModel;
global using System.Linq;
global using System.Runtime.InteropServices;
global using System.Threading.Tasks;
using System.Runtime.CompilerServices;


namespace ScriptGraphicHelper.UserControls;

public partial class ColorInfos : UserControl
{
    public ColorInfos()
    {
        InitializeComponent();
    }

    // Rows already given their hover handler: a recycled row loads again and must not get another.
    private readonly ConditionalWeakTable<DataGridRow, object> hookedRows = new();

    private void DataGrid_LoadingRow(object? sender, DataGridRowEventArgs e)
    {
        var dataGrid = (DataGrid)sender!;
        // Keys are held weakly, so rows the grid discards can be collected without being removed
        // here.
        if (!hookedRows.TryAdd(e.Row, dataGrid))
        {
            return;
        }
        // The row's index is read on each pointer entry, so a recycled row selects the item it
        // currently shows.
        e.Row.PointerEntered += (_, _) =>
        {
            dataGrid.SelectedIndex = e.Row.Index;
        };
    }
}
