// Stand-in for the IconPacks.Avalonia.CircumIcons package (not served by any registry here): a
// blank placeholder the size of an icon, for each Kind the views use.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Metadata;

[assembly: XmlnsDefinition("https://github.com/MahApps/IconPacks.Avalonia", "IconPacks.Avalonia.CircumIcons")]

namespace IconPacks.Avalonia.CircumIcons;

public enum PackIconCircumIconsKind
{
	User,
	Lock,
	Mail
}

public class PackIconCircumIcons : Control
{
	public static readonly StyledProperty<PackIconCircumIconsKind> KindProperty =
		AvaloniaProperty.Register<PackIconCircumIcons, PackIconCircumIconsKind>(nameof(Kind));

	public PackIconCircumIconsKind Kind
	{
		get => GetValue(KindProperty);
		set => SetValue(KindProperty, value);
	}

	protected override Size MeasureOverride(Size availableSize) => new(16, 16);
}
