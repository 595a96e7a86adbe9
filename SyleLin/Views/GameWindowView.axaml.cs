/*
 * Code-behind that forwards selection changes in the library and store lists to the matching
 * GameWindowViewModel command, and does nothing when the DataContext is null or another type.
 */
using Avalonia.Controls;
using SyleLin.ViewModels;

namespace SyleLin.Views;

public partial class GameWindowView : UserControl
{
	public GameWindowView()
	{
		InitializeComponent();
	}

	private void LibraryList_OnSelectionChanged(object? sender, SelectionChangedEventArgs e) =>
		(DataContext as GameWindowViewModel)?.LibrarySelectionChangedCommand.Execute(null);

	private void StoreList_OnSelectionChanged(object? sender, SelectionChangedEventArgs e) =>
		(DataContext as GameWindowViewModel)?.AvailableSelectionChangedCommand.Execute(null);
}
