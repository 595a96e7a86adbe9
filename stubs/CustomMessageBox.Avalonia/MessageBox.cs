// Stand-in for the CustomMessageBox.Avalonia package (not served by any registry here): a small
// modal window with the text, the caption as its title and Yes/No buttons, returning the choice.
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;

namespace CustomMessageBox.Avalonia;

public enum MessageBoxIcon
{
	Info
}

public enum MessageBoxButtons
{
	YesNo
}

public enum MessageBoxDefaultButton
{
	Button1
}

public enum MessageBoxResult
{
	Yes,
	No
}

public class MessageBox : Window
{
	private readonly string _text;
	private MessageBoxResult _result = MessageBoxResult.No;

	public MessageBox(string text, string caption, MessageBoxIcon icon)
	{
		_text = text;
		Title = caption;
		SizeToContent = SizeToContent.WidthAndHeight;
		CanResize = false;
		WindowStartupLocation = WindowStartupLocation.CenterOwner;
	}

	public HorizontalAlignment HorizontalButtonsPanelAlignment { get; set; } = HorizontalAlignment.Right;

	/// <summary>
	/// Shows the box over the application's main window and returns the button that closed it; closing it
	/// otherwise counts as No. The default button takes the given style class.
	/// </summary>
	public async Task<MessageBoxResult> Show(MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton, string defaultButtonClass)
	{
		var yes = new Button { Content = "Yes", IsDefault = true };
		var no = new Button { Content = "No", IsCancel = true };
		yes.Classes.Add(defaultButtonClass);
		yes.Click += (_, _) => { _result = MessageBoxResult.Yes; Close(); };
		no.Click += (_, _) => Close();
		Content = new StackPanel
		{
			Margin = new(20),
			Spacing = 15,
			Children =
			{
				new TextBlock { Text = _text, MaxWidth = 400 },
				new StackPanel
				{
					Orientation = Orientation.Horizontal, Spacing = 10,
					HorizontalAlignment = HorizontalButtonsPanelAlignment, Children = { yes, no }
				}
			}
		};
		if ((global::Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow is { IsVisible: true } owner)
			await ShowDialog(owner);
		else
		{
			var closed = new TaskCompletionSource();
			Closed += (_, _) => closed.TrySetResult();
			Show();
			await closed.Task;
		}
		return _result;
	}
}
