/*
 * A list entry for one queued download, whose Start and Cancel buttons raise events carrying the
 * DownloadItem held in the public QueItem field. Setting ItemName writes straight into the Title
 * text element.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using SyleLin.Models;

namespace SyleLin.Controls;

public partial class DownloadQueItemControl : UserControl
{
    public event EventHandler<DownloadItem>? QueItemCancelClicked;
    public event EventHandler<DownloadItem>? QueItemStartClicked;

    public DownloadItem QueItem;

    private string _itemName = "1: Title";

    public DownloadQueItemControl()
    {
        InitializeComponent();
    }

    public string ItemName
    {
        get => _itemName;
        set
        {
            _itemName = value;
            Title.Text = _itemName;
        }
    }

    private void Button_StartClicked(object? sender, RoutedEventArgs e)
    {
        // QueItem is passed as it stands, so it must be assigned before a click for subscribers to
        // receive an item. The button's sender is forwarded unchanged.
        QueItemStartClicked?.Invoke(sender, QueItem);
    }

    private void Button_CancelClicked(object? sender, RoutedEventArgs e)
    {
        QueItemCancelClicked?.Invoke(sender, QueItem);
    }
}
